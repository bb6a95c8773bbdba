// Stands in for the ANTLR 2 C# runtime: the input does not follow the grammar.
using System;
using antlr.collections;

namespace antlr
{
    [Serializable]
    public class RecognitionException : ANTLRException
    {
        public RecognitionException(string message) : base(message) { }

        internal static string Where(IToken tok, string fileName)
        {
            return (fileName ?? "") + "line " + tok.getLine() + ":" + tok.getColumn() + ": ";
        }

        internal static string Describe(IToken tok)
        {
            return tok.Type == 1 ? "end of input" : "'" + tok.getText() + "'";
        }

        internal static string Describe(AST node)
        {
            return node == null || node == TreeParser.ASTNULL ? "end of tree" : "'" + node.getText() + "'";
        }

        internal static string Name(string[] tokenNames, int type)
        {
            return tokenNames != null && type >= 0 && type < tokenNames.Length ? tokenNames[type] : "<" + type + ">";
        }
    }
}

// Stands in for the ANTLR 2 C# runtime: the base of a generated tree walker.
using antlr.collections;

namespace antlr
{
    public class TreeParser
    {
        // Stands for "no node here" (token type NULL_TREE_LOOKAHEAD = 3).
        public static readonly AST ASTNULL = new CommonAST(3, "<ASTNULL>");

        protected AST retTree_;
        protected string[] tokenNames;

        protected void match(AST t, int ttype)
        {
            if (t == null || t == ASTNULL || t.Type != ttype)
                throw new MismatchedTokenException(tokenNames, t, ttype);
        }
    }
}

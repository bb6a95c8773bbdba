// Stands in for the ANTLR 2 C# runtime: no grammar alternative starts with the token (or tree node) found.
using System;
using antlr.collections;

namespace antlr
{
    [Serializable]
    public class NoViableAltException : RecognitionException
    {
        public NoViableAltException(IToken token, string fileName)
            : base(Where(token, fileName) + "unexpected token: " + Describe(token)) { }

        public NoViableAltException(AST node)
            : base("unexpected tree node: " + Describe(node)) { }
    }
}

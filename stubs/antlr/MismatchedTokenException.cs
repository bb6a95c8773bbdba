// Stands in for the ANTLR 2 C# runtime: match() found another token (or tree node) than the one expected.
using System;
using antlr.collections;

namespace antlr
{
    [Serializable]
    public class MismatchedTokenException : RecognitionException
    {
        public MismatchedTokenException(string[] tokenNames, IToken found, int expecting, string fileName)
            : base(Where(found, fileName) + "expecting " + Name(tokenNames, expecting) + ", found " + Describe(found)) { }

        public MismatchedTokenException(string[] tokenNames, AST found, int expecting)
            : base("expecting " + Name(tokenNames, expecting) + ", found " + Describe(found)) { }
    }
}

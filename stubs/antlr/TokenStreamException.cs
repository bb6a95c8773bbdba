// Stands in for the ANTLR 2 C# runtime: a lexer could not make a token from its input.
using System;

namespace antlr
{
    [Serializable]
    public class TokenStreamException : ANTLRException
    {
        public TokenStreamException(string message) : base(message) { }
    }
}

// Stands in for the ANTLR 2 C# runtime: k-token lookahead over a TokenStream, with mark/rewind for syntactic predicates.
using System.Collections.Generic;

namespace antlr
{
    public class TokenBuffer
    {
        private readonly TokenStream input;
        private readonly List<IToken> tokens = new List<IToken>();
        private int pos;

        public TokenBuffer(TokenStream input)
        {
            this.input = input;
        }

        public IToken LT(int i)
        {
            while (tokens.Count < pos + i)
                tokens.Add(input.nextToken());
            return tokens[pos + i - 1];
        }

        public int LA(int i)
        {
            return LT(i).Type;
        }

        public void consume()
        {
            pos++;
        }

        public int mark()
        {
            return pos;
        }

        public void rewind(int marker)
        {
            pos = marker;
        }
    }
}

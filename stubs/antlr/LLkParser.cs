// Stands in for the ANTLR 2 C# runtime: the base of a generated LL(k) parser (lookahead, match, tree building state).
using antlr.collections;

namespace antlr
{
    public abstract class LLkParser
    {
        protected ParserSharedInputState inputState;
        protected string[] tokenNames;
        protected AST returnAST;
        protected ASTFactory astFactory;

        protected LLkParser(ParserSharedInputState state, int k)
        {
            inputState = state;
        }

        protected LLkParser(TokenBuffer tokenBuf, int k) : this(new ParserSharedInputState(tokenBuf), k) { }

        protected LLkParser(TokenStream lexer, int k) : this(new TokenBuffer(lexer), k) { }

        public int LA(int i) { return inputState.input.LA(i); }

        public IToken LT(int i) { return inputState.input.LT(i); }

        public void consume() { inputState.input.consume(); }

        public int mark() { return inputState.input.mark(); }

        public void rewind(int marker) { inputState.input.rewind(marker); }

        public string getFilename() { return inputState.filename; }

        public AST getAST() { return returnAST; }

        public void match(int t)
        {
            if (LA(1) != t)
                throw new MismatchedTokenException(tokenNames, LT(1), t, getFilename());
            consume();
        }
    }
}

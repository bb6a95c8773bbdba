// Stands in for the ANTLR 2 C# runtime: the plain token (type, text, position) a lexer hands out.
namespace antlr
{
    public class CommonToken : IToken
    {
        private readonly int type;
        private readonly string text;
        private readonly int line;
        private readonly int col;

        public CommonToken(int type, string text, int line, int col)
        {
            this.type = type;
            this.text = text;
            this.line = line;
            this.col = col;
        }

        public int Type { get { return type; } }
        public string getText() { return text; }
        public int getLine() { return line; }
        public int getColumn() { return col; }
        public override string ToString() { return text; }
    }
}

// Stands in for the ANTLR 2 C# runtime: the input a parser reads and its guessing (syntactic predicate) depth.
namespace antlr
{
    public class ParserSharedInputState
    {
        public TokenBuffer input;
        public int guessing;
        public string filename;

        public ParserSharedInputState(TokenBuffer input)
        {
            this.input = input;
        }
    }
}

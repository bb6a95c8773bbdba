// Stands in for the ANTLR 2 C# runtime: a source of tokens (a lexer); after the input ends it keeps giving EOF.
namespace antlr
{
    public interface TokenStream
    {
        IToken nextToken();
    }
}

// Stands in for the ANTLR 2 C# runtime: a token read by a lexer.
namespace antlr
{
    public interface IToken
    {
        int Type { get; }
        string getText();
        int getLine();
        int getColumn();
    }
}

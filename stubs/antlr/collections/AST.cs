// Stands in for the ANTLR 2 C# runtime: the tree node interface the generated parser and walkers use.
namespace antlr.collections
{
    public interface AST
    {
        int Type { get; }
        string getText();
        void setText(string text);
        void setType(int type);
        AST getFirstChild();
        AST getNextSibling();
        void setFirstChild(AST child);
        void setNextSibling(AST next);
        void addChild(AST child);
        int getNumberOfChildren();
        // Two nodes are equal when they have the same text and type.
        bool Equals(AST t);
    }
}

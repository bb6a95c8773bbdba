// Stands in for the ANTLR 2 C# runtime: the plain tree node (type, text, first child, next sibling).
using antlr.collections;

namespace antlr
{
    public class CommonAST : AST
    {
        private int type;
        private string text;
        private AST down;
        private AST right;

        public CommonAST() { }

        public CommonAST(int type, string text)
        {
            this.type = type;
            this.text = text;
        }

        public int Type { get { return type; } }
        public string getText() { return text; }
        public void setText(string text) { this.text = text; }
        public void setType(int type) { this.type = type; }
        public AST getFirstChild() { return down; }
        public AST getNextSibling() { return right; }
        public void setFirstChild(AST child) { down = child; }
        public void setNextSibling(AST next) { right = next; }

        public void addChild(AST child)
        {
            if (child == null)
                return;
            if (down == null)
            {
                down = child;
                return;
            }
            AST last = down;
            while (last.getNextSibling() != null)
                last = last.getNextSibling();
            last.setNextSibling(child);
        }

        public int getNumberOfChildren()
        {
            int n = 0;
            for (AST c = down; c != null; c = c.getNextSibling())
                n++;
            return n;
        }

        public bool Equals(AST t)
        {
            return t != null && type == t.Type && string.Equals(text, t.getText());
        }

        public override string ToString() { return text; }
    }
}

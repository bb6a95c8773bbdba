// Stands in for the ANTLR 2 C# runtime: makes tree nodes and links them as the generated parser asks.
using antlr.collections;

namespace antlr
{
    public class ASTFactory
    {
        private int maxNodeType = int.MaxValue;

        public void setMaxNodeType(int max)
        {
            maxNodeType = max;
        }

        public AST create(int type, string text)
        {
            if (type > maxNodeType)
                throw new System.ArgumentOutOfRangeException("type", "node type " + type + " is outside the vocabulary");
            return new CommonAST(type, text);
        }

        public AST create(IToken tok)
        {
            return tok == null ? null : create(tok.Type, tok.getText());
        }

        // Appends child (and its siblings) after the current last child.
        public void addASTChild(ASTPair currentAST, AST child)
        {
            if (child == null)
                return;
            if (currentAST.root == null)
                currentAST.root = child;
            else if (currentAST.child == null)
                currentAST.root.setFirstChild(child);
            else
                currentAST.child.setNextSibling(child);
            currentAST.child = child;
            currentAST.advanceChildToEnd();
        }

        // Makes root the new root; the old root (with its siblings) becomes its children.
        public void makeASTRoot(ASTPair currentAST, AST root)
        {
            if (root == null)
                return;
            root.addChild(currentAST.root);
            currentAST.child = currentAST.root;
            currentAST.advanceChildToEnd();
            currentAST.root = root;
        }

        // nodes[0] becomes the root; the other nodes (each with its siblings) become its children.
        public AST make(params AST[] nodes)
        {
            if (nodes == null || nodes.Length == 0)
                return null;
            AST root = nodes[0];
            AST tail = null;
            if (root != null)
                root.setFirstChild(null);
            for (int i = 1; i < nodes.Length; i++)
            {
                AST n = nodes[i];
                if (n == null)
                    continue;
                if (root == null)
                    root = tail = n;
                else if (tail == null)
                {
                    root.setFirstChild(n);
                    tail = n;
                }
                else
                {
                    tail.setNextSibling(n);
                    tail = n;
                }
                while (tail.getNextSibling() != null)
                    tail = tail.getNextSibling();
            }
            return root;
        }
    }
}

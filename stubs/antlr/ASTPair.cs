// Stands in for the ANTLR 2 C# runtime: the (root, last child) pair a parser rule builds its tree in.
using System.Collections.Generic;
using antlr.collections;

namespace antlr
{
    public class ASTPair
    {
        [System.ThreadStatic] private static Stack<ASTPair> pool;

        public AST root;
        public AST child;

        public static ASTPair GetInstance()
        {
            if (pool != null && pool.Count > 0)
                return pool.Pop();
            return new ASTPair();
        }

        public static void PutInstance(ASTPair p)
        {
            if (p == null)
                return;
            p.root = null;
            p.child = null;
            if (pool == null)
                pool = new Stack<ASTPair>();
            pool.Push(p);
        }

        public void advanceChildToEnd()
        {
            if (child == null)
                return;
            while (child.getNextSibling() != null)
                child = child.getNextSibling();
        }
    }
}

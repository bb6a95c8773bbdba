// Stands in for the ANTLR 2 C# runtime: prints a tree to the console, one node a line, children indented.
using System;
using antlr.collections;

namespace antlr
{
    public class DumpASTVisitor
    {
        public void visit(AST node)
        {
            visit(node, 0);
        }

        private void visit(AST node, int level)
        {
            for (AST n = node; n != null; n = n.getNextSibling())
            {
                Console.WriteLine(new string(' ', level * 2) + n.getText() + " <" + n.Type + ">");
                visit(n.getFirstChild(), level + 1);
            }
        }
    }
}

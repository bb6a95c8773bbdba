/*
 * Static AST utilities for finding child nodes, comparing expression trees by structure and
 * rewriting matching subtrees in place. replaceHeads turns every occurrence of a GROUP BY
 * expression into a GROUP_ELEMENT leaf named after its GroupHead. replaceSelects turns matches of
 * a column's defining expression into SELECT_ITEM leaves. Both sort their patterns by first-child
 * depth, so deeper patterns are replaced first.
 */
namespace Parser.Util
{
	using antlr.collections;
	
	using IComparer = System.Collections.IComparer;
	
	using GroupHead = Parser.Relative.GroupHead;
	
	using SqlParserTokenTypes = Parser.Walker.SqlParserTokenTypes;
	using SqlWalkerTokenTypes = Parser.Walker.SqlWalkerTokenTypes;
	using SqlParser = Parser.Walker.SqlParser;
	using SqlLexer = Parser.Walker.SqlLexer;
	using SQLException = Parser.Relative.SQLException;
	using HeadInfo = Parser.Relative.HeadInfo;
	
	using System;
	
	sealed class TreeTailor:SqlParserTokenTypes
	{
		private TreeTailor()
		{}
		
		/// <summary>
		/// Returns the first direct child of the given token type, or null if there is none.
		/// </summary>
		public static AST getSubTree(AST parent, int token)
		{
			AST node = parent.getFirstChild();
			for (; node != null; node = node.getNextSibling())
			{
				if (node.Type == token)
					break;
			}
			
			return node;
		}
		
		//	Compare expr in group by clause with arith expression in select list.
		
		private static bool equalsTree(AST left, AST right)
		{
			// Two null trees count as equal. Otherwise the nodes must be Equal and have the same
			// child count. PLUS and ASTERISK are compared as commutative, so a+b matches b+a,
			// while other nodes compare their children in order.
			if (left == null)
			{
				if (right != null)
				{
					return false;
				}
				return true;
			}
			if (!left.Equals(right) || left.getNumberOfChildren() != right.getNumberOfChildren())
			{
				return false;
			}
			if (left.Type == SqlWalkerTokenTypes.PLUS || left.Type == SqlWalkerTokenTypes.ASTERISK)
			{
				AST left1 = left.getFirstChild();
				AST left2 = left1.getNextSibling();
				AST right1 = right.getFirstChild();
				AST right2 = right1.getNextSibling();
				
				if ((equalsTree(left1, right1) && equalsTree(left2, right2)) || (equalsTree(left1, right2) && equalsTree(left2, right1)))
				{
					return true;
				}
				return false;
			}
			else
			{
				AST l = left.getFirstChild();
				AST r = right.getFirstChild();
				while (l != null)
				{
					if (!equalsTree(l, r))
					{
						return false;
					}
					l = l.getNextSibling();
					r = r.getNextSibling();
				}
				return true;
			}
		}
		
		/// <summary>
		/// Rewrites the node in place into a childless GROUP_ELEMENT leaf whose text is the head
		/// name.
		/// </summary>
		private static void  setHead(AST root, GroupHead head)
		{
			root.setText(head.getName());
			root.setType(SqlWalkerTokenTypes.GROUP_ELEMENT);
			root.setFirstChild(null);
		}
		
		/// <summary>
		/// True when the node or any descendant is a group function or an already replaced group
		/// element.
		/// </summary>
		public static bool isAggregative(AST root)
		{
			if (root.Type == SqlWalkerTokenTypes.GROUP_FUNCTION || root.Type == SqlWalkerTokenTypes.GROUP_ELEMENT)
			{
				return true;
			}
			
			for (AST node = root.getFirstChild(); node != null; node = node.getNextSibling())
			{
				if (isAggregative(node))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Checks only the children, so an aggregate counts as nested when its argument itself
		/// contains an aggregate or a group element.
		/// </summary>
		private static bool nestedGroup(AST root)
		{
			for (AST node = root.getFirstChild(); node != null; node = node.getNextSibling())
			{
				if (isAggregative(node))
				{
					return true;
				}
			}
			return false;
		}
		
		private static void  replaceChildren(AST root, GroupHead head)
		{
			for (AST node = root.getFirstChild(); node != null && node.Type != SqlWalkerTokenTypes.EOF; node = node.getNextSibling())
			{
				replaceAST(node, head);
			}
		}
		
		private static void  replaceAST(AST root, GroupHead head)
		{
			// Inside a plain aggregate such as SUM(a), nothing is replaced and recursion stops. An
			// aggregate holding another aggregate has its children processed.
			if (root.Type == SqlWalkerTokenTypes.GROUP_FUNCTION)
			{
				if (nestedGroup(root))
				{
					replaceChildren(root, head);
				}
				else
				{
					return ;
				}
			}
			
			if (equalsTree(root, head.getAST()))
			{
				setHead(root, head);
			}
			replaceChildren(root, head);
		}
		
		/// <summary>
		/// Counts nodes along the first-child chain, e.g. a+b with children a and b gives 2, and a
		/// lone column gives 1.
		/// </summary>
		private static int treeLeves(AST tree)
		{
			int i = 0;
			while (tree != null)
			{
				tree = tree.getFirstChild();
				i++;
			}
			return i;
		}
		
		private static System.Object[] iteratorArray(Iterator it)
		{
			ArrayList al = new ArrayList();
			while (it.hasNext())
			{
				al.add(it.next());
			}
			
			return al.toArray();
		}
		
		private static System.Object[] sortHeads(Iterator heads)
		{
			System.Object[] array = iteratorArray(heads);
			System.Array.Sort(array, new GroupHeadComparer());
			return array;
		}
		
		/// <summary>
		/// Heads are applied deepest first, so a larger pattern such as a+b is matched before a
		/// smaller head a rewrites part of it.
		/// </summary>
		public static void  replaceHeads(AST root, Iterator heads)
		{
			System.Object[] array = sortHeads(heads);
			
			for (int i = 0; i < array.Length; i++)
			{
				replaceAST(root, (GroupHead) array[i]);
			}
		}
		
		
		
		// Get table name.
		
		
		
		public static System.String getTableName(AST root)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (AST node = root.getFirstChild(); node != null; node = node.getNextSibling())
			{
				sb.Append(node.getText());
			}
			return sb.ToString();
		}
		
		
		
		// Dump parse tree.
		
		
		
		public static void  dumpTree(AST tree)
		{
			antlr.DumpASTVisitor dav = new antlr.DumpASTVisitor();
			dav.visit(tree);
		}
		
		
		
		// Create an AST by query string.
		
		
		
		public static AST createSelectItem(System.String name)
		{
			// Any lexer or parser failure is reported as an SQLException.
			try
			{
				System.IO.StringReader reader = new System.IO.StringReader(name);
				SqlLexer lexer = new SqlLexer(reader);
				SqlParser parser = new SqlParser(lexer);
				parser.select_item();
				return parser.getAST();
			}
			catch (System.Exception)
			{
				throw new SQLException("Invalidate table name");
			}
		}
		
		private static void  setTree(AST root, System.String name)
		{
			root.setText(name);
			root.setType(SqlWalkerTokenTypes.SELECT_ITEM);
			root.setFirstChild(null);
		}
		
		/// <summary>
		/// Rewrites each subtree equal to astID into a SELECT_ITEM leaf carrying the column name,
		/// then recurses into the children, stopping at EOF.
		/// </summary>
		private static void  replaceAST(AST root, System.String name, AST astID)
		{
			if (equalsTree(root, astID))
			{
				setTree(root, name);
			}
			for (AST node = root.getFirstChild(); node != null && node.Type != SqlWalkerTokenTypes.EOF; node = node.getNextSibling())
			{
				replaceAST(node, name, astID);
			}
		}
		
		private static System.Object[] sortHeadInfos(Iterator heads)
		{
			System.Object[] array = iteratorArray(heads);
			System.Array.Sort(array, new HeadInfoComparer());
			return array;
		}
		
		public static void  replaceSelects(AST root, Iterator heads)
		{
			System.Object[] array = sortHeadInfos(heads);
			
			for (int i = 0; i < array.Length; i++)
			{
				HeadInfo head = (HeadInfo) array[i];
				// Each head's ID must be an AST, and its first child is the pattern matched
				// against the tree.
				replaceAST(root, head.getName(), ((AST) head.getID()).getFirstChild());
			}
		}
		
		/// <summary>
		/// Orders by descending first-child depth; HeadInfoComparer below does the same for
		/// HeadInfo IDs.
		/// </summary>
		private class GroupHeadComparer : IComparer
		{

			public int Compare(System.Object x, System.Object y)
			{
				GroupHead left = (GroupHead) x;
				GroupHead right = (GroupHead) y;
				return (treeLeves(right.getAST()) - treeLeves(left.getAST()));
			}
		}

		private class HeadInfoComparer : IComparer
		{
			public int Compare(System.Object x, System.Object y)
			{
				HeadInfo left = (HeadInfo) x;
				HeadInfo right = (HeadInfo) y;
				return (treeLeves((AST) right.getID()) - treeLeves((AST) left.getID()));
			}
		}
	}
}

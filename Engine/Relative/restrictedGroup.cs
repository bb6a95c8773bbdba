/*
 * Holds query results in memory and applies the relational steps to them. Relation wraps a tuple
 * list with its MetaData and runs WHERE, GROUP BY, HAVING, SELECT and ORDER BY by handing AST
 * subtrees to walker classes. GROUP BY builds a GroupList whose GroupHeads describe each grouping
 * expression. Each tuple is evaluated against those heads and filed into the Group whose key
 * values match. HeadInfo describes one result column, and MetaData indexes those columns by name
 * and by position. groupby must run before having or getGroupSlice, because those methods read
 * Group objects from values().
 */
namespace Parser.Relative
{
	
	using SelectWalker = Parser.Walker.SelectWalker;
	
	using AST = antlr.collections.AST;
	using List = Parser.Util.List;
	using ArrayList = Parser.Util.ArrayList;
	using LinkedList = Parser.Util.LinkedList;
	using Iterator = Parser.Util.Iterator;
	using DataItem = Parser.Item.DataItem;
	
	/// <summary>
	/// One bucket of tuples that share the same key. groupID holds one value per grouping head, in
	/// head order, and headList is the same list object that the owning GroupList keeps.
	/// </summary>
	class Group
	{
		private List headList;
		private ArrayList groupID = new ArrayList();
		private List tupList = new LinkedList();
		
		/// <summary>
		/// Copies the key values into groupID but keeps the head list by reference.
		/// </summary>
		public Group(List hlist, ArrayList values)
		{
			groupID.addAll(values);
			headList = hlist;
		}
		
		/// <summary>
		/// Compares keys position by position with DataItem.eq. Keys of different length never
		/// match, and the same values in a different order do not match either.
		/// </summary>
		public  bool equalID(ArrayList ID)
		{
			if (groupID.size() != ID.size())
			{
				return false;
			}
			for (int i = 0; i < groupID.size(); i++)
			{
				DataItem o = (DataItem) groupID.get(i);
				if (!o.eq((DataItem) ID.get(i)))
				{
					return false;
				}
			}
			return true;
		}
		
		public  void  addTuple(Tuple tup)
		{
			tupList.add(tup);
		}
		
		public  Iterator tuples()
		{
			return tupList.iterator();
		}
		
		public  int size()
		{
			return tupList.size();
		}
		
		/// <summary>
		/// Finds the position of the head whose generated name equals column and returns the key
		/// value at that position; e.g. column "GS1.GT1.GI1" matches the second head and yields
		/// groupID[1]. When no head matches, index ends equal to the head count. For groups built
		/// by GroupList that equals the key length, so the SQLException is thrown.
		/// </summary>
		public  DataItem evalID(System.String column)
		{
			int index = 0;
			Iterator it = heads();
			while (it.hasNext())
			{
				System.String name = ((GroupHead) it.next()).getName();
				if (name.Equals(column))
				{
					break;
				}
				index++;
			}
			if (index < groupID.size())
			{
				return (DataItem) groupID.get(index);
			}
			throw new SQLException(groupID + " is not a group expr");
		}
		
		public  Iterator heads()
		{
			return headList.iterator();
		}
	}
	
	/// <summary>
	/// Describes one GROUP BY expression: its AST, a generated name and the item type computed for
	/// it.
	/// </summary>
	class GroupHead
	{
		//groupby expression.
		
		private AST groupAST;
		
		
		private System.String astName;
		
		//items type.
		
		private int type = -1;
		
		public GroupHead(AST tree, System.String name, int type)
		{
			groupAST = tree;
			astName = name;
			this.type = type;
		}
		
		public  AST getAST()
		{
			return groupAST;
		}
		
		public  System.String getName()
		{
			return astName;
		}
		
		public  int getGroupType()
		{
			return type;
		}
	}
	
	/// <summary>
	/// Collects grouping heads in clause order and sorts tuples into Groups. addAST must be called
	/// for every head before the first insertTuple, because each key is built from the heads
	/// present at that moment and all groups share the head list.
	/// </summary>
	class GroupList
	{
		/// <summary>
		/// Counter that makes each generated head name unique.
		/// </summary>
		private int headIndex;
		private List headList = new ArrayList();
		private List groupList = new LinkedList();
		
		
		// only used evaluate group by tuples, not tuple of table.
		
		
		private Parser.Walker.TupleWalker walker = new Parser.Walker.TupleWalker();
		
		public GroupList()
		{
		}
		
		private void  addGroup(Group g)
		{
			groupList.add(g);
		}
		
		// add arith expr in group by clause.
		
		public void addAST(AST head, int type)
		{
			// The name repeats the index in three dot-separated parts, e.g. the first head is
			// "GS0.GT0.GI0". That is the shape HeadInfo's constructor splits into schema, table
			// and column.
			GroupHead group = new GroupHead(head, "GS" + headIndex + ".GT" + headIndex + ".GI" + headIndex, type);
			headList.add(group);
			headIndex++;
		}
		
		public  Iterator groups()
		{
			return groupList.iterator();
		}
		
		public  Iterator heads()
		{
			return headList.iterator();
		}
		
		/// <summary>
		/// Linear search over all groups, so filing n tuples into g groups costs about n*g key
		/// comparisons. Returns null when no key matches.
		/// </summary>
		private Group getGroup(ArrayList groupID)
		{
			Iterator _groups = groups();
			while (_groups.hasNext())
			{
				Group g = (Group) _groups.next();
				if (g.equalID(groupID))
				{
					return g;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Adds the tuple to an existing group with the same key, or else creates a new group, so
		/// groups keep the order in which their keys were first seen.
		/// </summary>
		private void insertTuple(ArrayList groupID, Tuple tup)
		{
			Group group = getGroup(groupID);
			if (group != null)
			{
				group.addTuple(tup);
				return ;
			}
			group = new Group(headList, groupID);
			group.addTuple(tup);
			addGroup(group);
		}
		
		public void insertTuple(Tuple tup)
		{
			// Evaluates every head expression against the tuple to form its key, in head order;
			// e.g. with heads a and b, a tuple where a is 7 and b is 2 gets key [7, 2].
			ArrayList groupID = new ArrayList();
			walker.setTuple(tup);
			Iterator heads = this.heads();
			while (heads.hasNext())
			{
				AST tree = ((GroupHead) heads.next()).getAST();
				groupID.add(walker.arith_expr(tree));
			}
			insertTuple(groupID, tup);
		}
	}
	
	/// <summary>
	/// Describes one result column: its full name, its split parts, a type code, its position in
	/// the row and its nesting depth. It also carries an opaque identifier, which
	/// TreeTailor.replaceSelects treats as an AST.
	/// </summary>
	class HeadInfo 
	{
		
		// String as fullname.
    private string name;
		
		private System.String column;
		
		private System.String table;
		
		private System.String schema;
		
		// head data type.
    private int type;
		
		// location in row tuple.
    private int index;
		
		// how deep foreign key nested.
    private int depth;
		
		private object headID;
		
		public HeadInfo(System.String name, int type, int index, int depth, object id)
		{
			this.name = name;
			// A name of exactly three dotted parts with no parenthesis is split, e.g. "S.T.C"
			// gives schema S, table T and column C. Names like "T.C" or "SUM(S.T.C)" keep the
			// whole name as column and leave schema and table null.
			System.String[] parts = name.Split(new char[]{'.'});
			if (parts.Length == 3 && name.IndexOf('(') < 0)
			{
				schema = parts[0];
				table = parts[1];
				column = parts[2];
			}
			else
			{
				column = name;
			}
			this.type = type;
			this.index = index;
			this.depth = depth;
			headID = id;
		}
		
		public HeadInfo(System.String name, int type, int index) : this(name, type, index, 0, null)
		{}
		
		// Used as  Select(..).Join(..).Select(...) pattern.
		
		public HeadInfo(System.String schema, System.String table, System.String column, int type, int index, System.Object id)
		{
			this.column = column;
			this.schema = schema;
			this.table = table;
			// The parts are joined with no separator, e.g. "S", "T" and "C" give "STC"; depth is
			// left at 0.
			this.name = schema + table + column;
			this.type = type;
			this.index = index;
			this.headID = id;
		}
		
		public  int getIndex()
		{
			return index;
		}
		
		public  int getHeadType()
		{
			return type;
		}
		
		public  System.String getName()
		{
			return name;
		}
		
		public  System.String getSchema()
		{
			return schema;
		}
		
		public  System.String getTable()
		{
			return table;
		}
		
		public  System.String getColumn()
		{
			return column;
		}
		
		public  int getDepth()
		{
			return depth;
		}
		
		public  System.Object getID()
		{
			return headID;
		}
		
		/// <summary>
		/// Equality uses name, type, index and depth only; schema, table, column and headID are
		/// ignored.
		/// </summary>
		public override System.Boolean Equals(System.Object obj)
		{
			if (obj is HeadInfo)
			{
				HeadInfo info = (HeadInfo) obj;
				if (!name.Equals(info.name))
				{
					return false;
				}
				if (type != info.type)
				{
					return false;
				}
				if (index != info.index)
				{
					return false;
				}
				if (depth != info.depth)
				{
					return false;
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Hashes the same four fields that Equals compares, so equal heads hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = name.GetHashCode();
			hash ^= type.GetHashCode();
			hash ^= index.GetHashCode();
			hash ^= depth.GetHashCode();
			return hash;
		}
		
		public override System.String ToString()
		{
			return name;
		}
	}
	
	/// <summary>
	/// Column metadata built from a map of name to HeadInfo. list holds the same heads ordered by
	/// their row index, for lookup by position.
	/// </summary>
	class MetaData : IResultSetMetaData
	{
    private System.Collections.Hashtable typeMap;
		private HeadInfo[] list;
		
		public MetaData(System.Collections.Hashtable m)
		{
			typeMap = m;
			// Each head's index must be a distinct value from 0 to Count-1. A duplicate leaves a
			// slot null, and an index out of range throws while building.
			list = new HeadInfo[m.Count];
			foreach (System.Collections.DictionaryEntry entry in typeMap)
			{
				var head = (HeadInfo) entry.Value;
				list[head.getIndex()] = head;
			}
		}
		
		public  int getColumnType(string name)
		{
			var index = getColumnIndex(name);
			return GetColumnType(index);
		}
		
		public int GetColumnType(int index)
		{
			var head = getHeadInfo(index);
			return head.getHeadType();
		}
		
		public  int getColumnIndex(string name)
		{
			// Hashtable returns null for an unknown key, so the null dereference below is what
			// signals a missing column.
			try
			{
				var head = (HeadInfo) typeMap[name];
				return head.getIndex();
			}
			catch (System.NullReferenceException)
			{
				throw new SQLException("Can not find column: " + name);
			}
		}
		
		public  string getName(int index)
		{
			var head = getHeadInfo(index);
			return head.getName();
		}
		
		public  int getColumnDepth(string name)
		{
			int index = getColumnIndex(name);
			return getColumnDepth(index);
		}
		
		public int getColumnDepth(int index)
		{
			HeadInfo head = getHeadInfo(index);
			return head.getDepth();
		}
		
		public int GetColumnCount()
		{
			return list.Length;
		}
		
		public System.String GetColumnName(int column)
		{
			HeadInfo head = getHeadInfo(column);
			return head.getColumn();
		}
		
		public System.String GetTableName(int column)
		{
			HeadInfo head = getHeadInfo(column);
			return head.getTable();
		}
		
		public System.String GetSchemaName(int column)
		{
			HeadInfo head = getHeadInfo(column);
			return head.getSchema();
		}
		
		/// <summary>
		/// Any failure of the array access, such as a negative or too large index, becomes an
		/// SQLException.
		/// </summary>
		public HeadInfo getHeadInfo(int index)
		{
			try
			{
				return list[index];
			}
			catch (System.Exception)
			{
				throw new SQLException("Can not find column which index is " + index);
			}
		}

		public override System.String ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			try
			{
				// Pads each column name to at least 15 characters and adds one space, e.g. "ID"
				// becomes "ID" followed by 14 spaces. Any exception ends the loop, and the text
				// built so far is returned.
				for (int i = 0; i < GetColumnCount(); i++)
				{
					System.String str = GetColumnName(i);
					sb.Append(str).Append(" ");
					for (int j = 0; j < 15 - str.Length; j++)
					{
						sb.Append(" ");
					}
				}
			}
			catch (System.Exception)
			{}
			return sb.ToString();
		}
		
		/// <summary>
		/// Two metadata objects are equal when their heads match position by position under
		/// HeadInfo.Equals.
		/// </summary>
		public override System.Boolean Equals(System.Object obj)
		{
			if (obj is MetaData)
			{
				MetaData other = (MetaData) obj;
				if (list.Length != other.list.Length)
				{
					return false;
				}
				for (int i = 0; i < list.Length; i++)
				{
					if (!list[i].Equals(other.list[i]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		
		public override int GetHashCode()
		{
			// XOR of the head hashes, which ignores order; equal objects still hash alike.
			int hash = 0;
			for (int i = 0; i < list.Length; i++)
			{
				hash ^= list[i].GetHashCode();
			}
			return hash;
		}
	}	
	
	/// <summary>
	/// An in-memory table of tuples plus an optional grouping. having and groupby change and return
	/// this same object, while where builds a new Relation.
	/// </summary>
	class Relation
	{
		private TupleList tuples;
		private GroupList groups;
		public Relation(MetaData meta)
		{
			tuples = new TupleList(meta);
		}
		
		public Relation(TupleList tuples)
		{
			this.tuples = tuples;
		}
		
		public  void  setGroups(GroupList list)
		{
			groups = list;
		}
		
		public  MetaData getMetaData()
		{
			return (MetaData) tuples.GetMetaData();
		}
		
		public  void  addTuple(Tuple tup)
		{
			tuples.addTuple(tup);
		}
		
		public  Iterator groupsHeads()
		{
			return groups.heads();
		}
		
		public  IResultSet getResultSet()
		{
			return tuples;
		}
		
		/// <summary>
		/// Yields Group objects once groupby has run and Tuple objects otherwise, so callers must
		/// cast according to hasGroups.
		/// </summary>
		public  Iterator values()
		{
			if (hasGroups())
			{
				return groups.groups();
			}
			else
			{
				return tuples.values();
			}
		}
		
		public  int length()
		{
			return tuples.size();
		}
		
		public  bool hasGroups()
		{
			return (groups != null);
		}
		
		/// <summary>
		/// Collects the named column across every tuple of every remaining group, in group order.
		/// The array is sized for all tuples and then trimmed to the count filled, e.g. 10 tuples
		/// with a 3-tuple group removed by having give 7 values. Type and depth come from the
		/// metadata.
		/// </summary>
		public  Parser.Item.DataVector getGroupSlice(System.String name)
		{
			Parser.Item.DataItem[] slice = new Parser.Item.DataItem[length()];
			int count = 0;
			Iterator groups = values();
			while (groups.hasNext())
			{
				Group group = (Group) groups.next();
				Iterator it = group.tuples();
				while (it.hasNext())
				{
					Tuple tup = (Tuple) it.next();
					slice[count++] = tup.getValue(name);
				}
			}
			System.Array.Resize(ref slice, count);
			int t = getMetaData().getColumnType(name);
			int d = getMetaData().getColumnDepth(name);
			return new Parser.Item.DataVector(slice, d, t);
		}
		
		public  Parser.Item.DataVector getTupleSlice(System.String name)
		{
			return tuples.getSlice(name);
		}
		
		public  Parser.Item.DataVector getTupleSlice(int index)
		{
			return tuples.getSlice(index);
		}
		
		/// <summary>
		/// Parse errors from the walker are rethrown as SQLException, here and in the methods
		/// below.
		/// </summary>
		public  Relation orderby(AST tree, Relation original)
		{
			try
			{
			
				Parser.Walker.OrderWalker w = new Parser.Walker.OrderWalker(original, this);
				return w.orderby(tree);
			}
			catch (antlr.RecognitionException ex)
			{
				throw new SQLException(ex.Message);
			}
		}
		
		public  Relation orderby(AST tree)
		{
			try
			{
				Parser.Walker.OrderWalker w = new Parser.Walker.OrderWalker(this);
				return w.orderby(tree);
			}
			catch (antlr.RecognitionException ex)
			{
				throw new SQLException(ex.Message);
			}
		}
		
		/// <summary>
		/// Drops, in place, every group for which the HAVING condition is false. The iterator's
		/// remove steps its cursor back, so the next group is not skipped.
		/// </summary>
		public  Relation having(AST tree)
		{
			Parser.Walker.GroupWalker w = new Parser.Walker.GroupWalker();
			try
			{
				Iterator groups = values();
				while (groups.hasNext())
				{
					Group g = (Group) groups.next();
					w.setGroup(g);
					if (!w.having(tree))
					{
						groups.remove();
					}
				}
				return this;
			}
			catch (antlr.RecognitionException ex)
			{
				throw new SQLException(ex.Message);
			}
		}
		
		/// <summary>
		/// Replaces any earlier grouping. The AST's first child is the first grouping expression
		/// and its siblings are the rest. Each expression gets a type from TypeWalker before any
		/// tuple is filed, and then every tuple is assigned to a group by its key.
		/// </summary>
		public  Relation groupby(AST tree)
		{
			tree = tree.getFirstChild();
			groups = new GroupList();
			Parser.Walker.TypeWalker typeWalker = new Parser.Walker.TypeWalker(getMetaData());
			try
			{
				for (; tree != null; tree = tree.getNextSibling())
				{
					Parser.Item.TypeInfo info = (Parser.Item.TypeInfo) typeWalker.arith_expr(tree);
					groups.addAST(tree, info.getItemType());
				}
				Iterator it = tuples.values();
				while (it.hasNext())
				{
					Tuple tup = (Tuple) it.next();
					groups.insertTuple(tup);
				}
				return this;
			}
			catch (antlr.RecognitionException ex)
			{
				throw new SQLException(ex.Message);
			}
		}
		
		public  Relation select(AST tree)
		{
			SelectWalker w = new SelectWalker(this);
			try
			{
				return w.select(tree);
			}
			catch (antlr.RecognitionException ex)
			{
				throw new SQLException(ex.Message);
			}
		}
		
		public  Relation where(AST tree)
		{
			// The result shares this relation's metadata and keeps each tuple whose condition is
			// true, in input order.
			Relation result = new Relation(getMetaData());
			Parser.Walker.TupleWalker w = new Parser.Walker.TupleWalker();
			try
			{
				Iterator it = values();
				while (it.hasNext())
				{
					Tuple tup = (Tuple) it.next();
					w.setTuple(tup);
					if (w.where(tree))
					{
						result.addTuple(tup);
					}
				}
				return result;
			}
			catch (antlr.RecognitionException ex)
			{
				throw new SQLException(ex.Message);
			}
		}
		
		public static Relation from(Parser.Source.DataSource source, AST tree)
		{
			Parser.Walker.FromWalker walker = new Parser.Walker.FromWalker(source);
			return walker.from(tree);
		}
	}
}

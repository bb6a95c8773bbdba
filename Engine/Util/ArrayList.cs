/*
 * Wraps System.Collections.ArrayList behind the List and Iterator interfaces that the engine uses,
 * with a nested iterator that can read but cannot remove.
 */
namespace Parser.Util
{
	using System;
	
	class ArrayList : List
	{
		private System.Collections.ArrayList list;
		
		public ArrayList()
		{
			list = new System.Collections.ArrayList();
		}
		
		public ArrayList(int capacity)
		{
			list = new System.Collections.ArrayList(capacity);
		}
		
		/// <summary>
		/// Appends the other list's items in their order.
		/// </summary>
		public  void  addAll(ArrayList al)
		{
			Iterator it = al.iterator();
			while (it.hasNext())
			{
				list.Add(it.next());
			}
		}
		
		public void  add(System.Object o)
		{
			list.Add(o);
		}
		
		public  bool contains(System.Object o)
		{
			return list.Contains(o);
		}
		
		public  int size()
		{
			return list.Count;
		}
		
		public  Iterator iterator()
		{
			return new Itr(this);
		}
		
		public  System.Object[] toArray()
		{
			return list.ToArray();
		}
		
		public  System.Object get(int i)
		{
			return list[i];
		}
		
		/// <summary>
		/// Reads the live list by index, so hasNext rechecks the size on each call; remove always
		/// throws NotImplementedException.
		/// </summary>
		internal class Itr : Iterator
		{
			private ArrayList parent;
			private int cursor;
			
			public Itr(ArrayList p)
			{
				parent = p;
			}
			
			public  bool hasNext()
			{
				return (cursor != parent.size());
			}
			
			public  System.Object next()
			{
				return parent.get(cursor++);
			}
			
			public  void  remove()
			{
				throw new System.NotImplementedException("remove method not implements");
			}
		}
	}
}

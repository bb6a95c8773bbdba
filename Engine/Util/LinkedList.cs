/*
 * List whose items are kept in a System.Collections.ArrayList, so get and remove by index are
 * array operations. Its Itr supports removal during iteration.
 */
namespace Parser.Util
{
	
	using System;
	
	class LinkedList : List
	{
		private System.Collections.ArrayList list = new System.Collections.ArrayList();
		
		public void  add(System.Object o)
		{
			list.Add(o);
		}
		
		public  int size()
		{
			return list.Count;
		}

		public  bool contains(System.Object o)
		{
			return list.Contains(o);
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
		/// Removes the first item equal to o.
		/// </summary>
		public  void  remove(System.Object o)
		{
			list.Remove(o);
		}
		
		public  void  remove(int i)
		{
			list.RemoveAt(i);
		}
	}
}

/*
 * Index-based iterator over LinkedList. remove deletes the item last returned and steps the cursor
 * back, so nothing is skipped.
 */
namespace Parser.Util
{
using System;
	
	class Itr : Iterator
	{
		public bool hasNext()
		{
			return (cursor != parent.size());
		}
		
		public System.Object next()
		{
			return parent.get(cursor++);
		}
		
		public void  remove()
		{
			parent.remove(--cursor);
		}
		
		private LinkedList parent;
		private int cursor;
		
		public Itr(LinkedList p)
		{
			parent = p;
		}
	}
}

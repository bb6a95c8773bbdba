/*
 * Minimal ordered collection for the engine: append, index, count, search, iterate and copy out.
 */
using System;

namespace Parser.Util
{
    interface List
	{
		void add(Object o);
		
		Object get(int i);
		
		int size();
		
		bool contains(Object o);
		
		Iterator iterator();
		
		Object[] toArray();
	}
}

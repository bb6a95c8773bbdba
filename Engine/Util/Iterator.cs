/*
 * Forward-only cursor: hasNext tests for more items, next fetches one, and remove may be refused.
 */
using System;

namespace Parser.Util
{
	interface Iterator
	{
		bool hasNext();
	
		Object next();

		void remove();
	}
}

/*
 * Static helpers for aggregates and lists: DISTINCT filtering, SUM, MIN and MAX over DataItem
 * arrays, list copying and name sanitizing.
 */
namespace Parser.Util
{
	using System;
	using DataItem = Parser.Item.DataItem;
	using NullItem = Parser.Item.NullItem;
	
	sealed class Helper
	{
		private Helper()
		{}
		
		
		/// <summary>
		/// When all is false, keeps the first occurrence of each item in order, testing with
		/// contains; e.g. [1,2,1] gives [1,2].
		/// </summary>
		public static DataItem[] distinct(bool all, DataItem[] items)
		{
			
			if (!all)
			{
				List dl = new ArrayList();
				for (int i = 0; i < items.Length; i++)
				{
					if (!dl.contains(items[i]))
					{
						dl.add(items[i]);
					}
				}
				DataItem[] so = new DataItem[dl.size()];
				System.Array.Copy(dl.toArray(), 0, so, 0, so.Length);
				return so;
			}
			return items;
		}
		
		/// <summary>
		/// The first non-null item starts the total and later nulls are skipped, e.g. [null,2,3]
		/// gives 5. An empty or all-null array gives a NullItem.
		/// </summary>
		public static DataItem sum(DataItem[] group)
		{
			
			DataItem t = new NullItem();
			for (int i = 0; i < group.Length; i++)
			{
				DataItem o = group[i];
				if (t.isNull())
					t = o;
				else
				{
					if (!o.isNull())
						t = (DataItem) t.plus(o);
				}
			}
			return t;
		}
		
		/// <summary>
		/// Leading nulls are skipped, and because ge is used the last of several equal minimums
		/// wins; e.g. [3,1,2] gives 1.
		/// </summary>
		public static DataItem min(DataItem[] group)
		{
		
			DataItem v = new NullItem();
			for (int p = 0; p < group.Length; p++)
			{
				DataItem o = group[p];
				if (v.isNull())
					v = o;
				else if (v.ge(o))
					v = o;
			}
			return v;
		}
		
		public static DataItem max(DataItem[] group)
		{
			DataItem v = new NullItem();
			for (int p = 0; p < group.Length; p++)
			{
				DataItem o = group[p];
				if (v.isNull())
					v = o;
				else if (v.le(o))
					v = o;
			}
			return v;
		}
		
		public static ArrayList linkedToArray(List link)
		{
			Iterator it = link.iterator();
			ArrayList al = new ArrayList(link.size());
			while (it.hasNext())
			{
				al.add(it.next());
			}
			return al;
		}
		
		/// <summary>
		/// For example, "unit price(a)" becomes "unit_price_a_".
		/// </summary>
		public static System.String ReplaceName(System.String name)
		{
			return name.Replace(' ', '_').Replace('-', '_').Replace('/', '_').Replace('(', '_').Replace(')', '_');
		}
	}
}

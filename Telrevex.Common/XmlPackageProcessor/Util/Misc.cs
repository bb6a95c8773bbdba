/*
 * Array comparison and copying helpers, plus a deep clone through binary serialization.
 * CompareArrays does the null and length checks and then dispatches to an ordered
 * element-by-element check or an unordered multiset check. The private helpers assume both arrays
 * are non-null and the same length.
 */
using System.Collections;
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization.Formatters.Binary;

namespace Telrevex.XmlPackageProcessor.Util
{
	internal class Misc
	{
		private static bool compareArrays(object[] a1,object[] a2)
		{			
			for(int i=0;i<a1.Length;i++)
			{
				if (!object.Equals(a1[i],a2[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Counts each non-null element of a1 in a Hashtable, with nulls counted apart because
		/// Hashtable keys cannot be null, then consumes those counts for a2. Example: {1,1,2}
		/// against {1,2,2} gives counts 1→2 and 2→1; a2 takes 1→1 and 2→0, and its second 2 finds
		/// 0, so false. Equal lengths mean no leftover counts need checking.
		/// </summary>
		private static bool compareArraysWithoutOrder(object[] a1,object[] a2)
		{					
			Hashtable table=new Hashtable();
			int nulls=0;
			foreach (object o in a1)
			{
				if (o == null) { nulls++; continue; }
				table[o]=table.ContainsKey(o) ? (int)table[o]+1 : 1;
			}
			foreach (object o in a2)
			{
				if (o == null) { if (--nulls < 0) return false; continue; }
				if (!table.ContainsKey(o) || (int)table[o] == 0)
				{
					return false;
				}
				table[o]=(int)table[o]-1;
			}

			return true;
		}

		/// <summary>
		/// Both null gives true; exactly one null or different lengths gives false.
		/// </summary>
		public static bool CompareArrays(object[] a1,object[] a2,bool inOrder)
		{
			bool res=false;
			if (a1!=null && a2!=null && a1.Length==a2.Length)
			{
                res = inOrder ? compareArrays(a1, a2) : compareArraysWithoutOrder(a1, a2);
			}
			else if (a1==null && a2==null)
			{
				res=true;
			}
			return res;
		}
        
        /// <summary>
        /// Copies the first min(o.Length, d.Length) elements of o into d. Elements are assigned,
        /// not cloned.
        /// </summary>
        public static void CopyArray(object[] o, object[] d)
        {
            for (int i = 0; i < d.Length && i < o.Length; i++)
            {
                d[i] = o[i];
            }
        }

        /// <summary>
        /// Serializes obj into memory and deserializes a new object graph, so obj and everything it
        /// references must be serializable. GetBuffer may return a buffer longer than the written
        /// data. The formatter reads only up to the end of the serialized graph. A null argument
        /// returns null.
        /// </summary>
        public static object Clone(object obj)
        {
            if (obj != null)
            {
                MemoryStream ms = new MemoryStream();
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                
                MemoryStream ms2 = new MemoryStream(ms.GetBuffer());
                return formatter.Deserialize(ms2);
            }
            return null;
        }
	}
}

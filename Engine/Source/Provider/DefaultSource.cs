/*
 * Gives XML providers over the file of one stored snapshot. The constructor turns the snapshot
 * index into a path once through SnapshotManager, and each provider then reads one named table
 * from that file.
 */
using System.Collections.Generic;
using Parser.Source;
using Parser.Util;
using Parser.Relative;

namespace Source.Provider
{
	class DefaultSource : DataSource
	{
		private string xmlFile;

		public DefaultSource(int index)
		{
			xmlFile = GetFileName(index);
		}

		private string GetFileName(int index)
		{
			SnapshotManager manager = SnapshotManager.Instance();
			return manager.GetPath(index);
		}
		/// <param name="name">表名</param>
		public IProvider GetProvider(string name)
		{
			return new XmlProvider(xmlFile, name);
		}

		public List GetProviders(List tables)
		{
			List providers = new LinkedList();
			Iterator iter = tables.iterator();
			while (iter.hasNext())
			{
				providers.add(GetProvider((string)iter.next()));
			}
			return providers;
		}
	}
}

/*
 * Serves tables from freshly collected data. GetProviders first has SnapshotManager collect each
 * distinct section named by the requested tables into rt.xml, then opens one XML provider per
 * table over that file. Table names must have the form section.table, and single-table lookup
 * throws.
 */
using System;
using System.Collections.Generic;
using Parser.Source;
using Parser.Util;
using Parser.Relative;


namespace Source.Provider
{
	class RealtimeSource : DataSource
	{
		public RealtimeSource(){}

		private string GetSection(string name)
		{
			string[] split = name.Split('.');
			if (split.Length != 2)
			{
				throw new SQLException("Illegal table name");
			}
			return split[0];
		}

		public IProvider GetProvider(string name)
		{
			throw new SQLException("Use GetProviders for better performace");
		}

		private void CollectData(List tables, string path)
		{
			List sections = new ArrayList(tables.size());
			Iterator iter = tables.iterator();
			while (iter.hasNext())
			{
				string name = (string)iter.next();
				string section = GetSection(name);
				// Tables sharing a section, such as a.x and a.y, add section a only once.
				if (!sections.contains(section))
				{
					sections.add(section);
				}
			}

			SnapshotManager manager = SnapshotManager.Instance();

			string temp = System.Environment.GetEnvironmentVariable("temp");
			if (temp == null)
			{
				temp = System.Environment.GetEnvironmentVariable("tmp");
			}
			if (temp == null)
			{
				temp = "tmp.xml";
			}
			else
			{
				temp += "\\tmp.xml";
			}
			int i = manager.CollectSections(sections, path, temp);
			// Only -2 (file generation failed) aborts; the other result codes still leave a
			// readable file.
			if (i == -2)
			{
				throw new SQLException("Data collect failed");
			}
		}

		public List GetProviders(List tables)
		{
			string path = "rt.xml";
			CollectData(tables, path);
			List providers = new ArrayList();
			Iterator iter = tables.iterator();
			while (iter.hasNext())
			{
				IProvider provider = new XmlProvider(path, (string)iter.next());
				providers.add(provider);
			}
			return providers;
		}
	}
}

/*
 * Builds one XML provider per requested table over a single XML file given by path. Single-table
 * lookup throws SQLException, so callers must ask for all their tables in one GetProviders call.
 */
using System.Collections.Generic;
using Parser.Source;
using Parser.Util;
using Parser.Relative;

namespace Source.Provider
{
	class FileSource : DataSource
	{
		private string xml;

		public FileSource(string path)
		{
			xml = path;
		}

		public IProvider GetProvider(string name)
		{
			throw new SQLException("Use GetProviders for better performace");
		}

		public Parser.Util.List GetProviders(Parser.Util.List tables)
		{
			Parser.Util.List providers = new ArrayList();
			Iterator iter = tables.iterator();
			while (iter.hasNext())
			{
				XmlProvider provider = new XmlProvider(xml, (string)iter.next());
				providers.add(provider);
			}
			return providers;
		}
	}
}

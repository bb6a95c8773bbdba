using System;

using Telrevex.ConnectionSettings;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Traffic object factory. Creates a concrete traffic object that will be used to communicate with the internet
	/// over the selected protocol connection type <see cref="CONNECTION_TYPE"/>.
	/// </summary>
	public class FactoryFileDownloader
	{
		/// <summary>
		/// Returns the concrete object to use, null if no object could be found.
		/// </summary>
		/// <returns></returns>
		public static IFileDownloader GetInstance(ConnectionSettingsBean bean)
		{
			// Any failure, including a null bean, is only written to the console; callers get
			// null.
			try
			{
				switch(bean.ConnectionType)
				{
					case CONNECTION_TYPE.DIRECT:
					{
						return new DirectFileDownloader();
					}
					// Proxy connections use the same implementation as direct ones.
					case CONNECTION_TYPE.PROXY:
					{
						return new DirectFileDownloader();
					}
					case CONNECTION_TYPE.SOCK:
					{
						return new SocksFileDownloader();
					}
				}
			}
			catch (Exception e)
			{
				System.Console.WriteLine("An error ocurred while getting a IFileDownloader implementation: "+e.StackTrace+", "+e.Message);
			}
			// Also reached for connection types not listed above, so callers must check for null.
			return null;
		}		
	}
}

using System;
using Tvsu.Engine.Process;
using Tvsu.Environment;

namespace Tvsu.Engine
{
	/// <summary>
	/// Factory to build the correct file downloader process depending on the repository server
	/// </summary>
	public class FactoryFileDownloader
	{
		private const string STR_SUPPORTCENTER = "SUPPORTCENTER";
		private const string LOCAL = "LOCAL";
		private const string SUPPORTCENTER = "SUPPORTCENTER";
		private EnvironmentManager env = EnvironmentManager.Instance;

		/// <summary>
		///  Default constructor
		/// </summary>
		public FactoryFileDownloader()
		{
		}

		/// <summary>
		///  Get the corrcet FileDownloader process
		/// </summary>
		/// <param name="strLocalRepository">The local repository</param>
		 /// <returns>IProcess</returns>
		public IProcess GetFileDownloader(String strLocalRepository)
		{
			IProcess process = null;

			// Only an exact, case-sensitive match on SUPPORTCENTER picks the HTTPS downloader. Any
			// other value, including null, goes to the index repository downloader.
			if (strLocalRepository == SUPPORTCENTER)
			{
				 process = new HttpsFileDownloaderProcess();
			}
			else
			{
				 // The repository value is passed on unchecked, so empty or null reaches the
				 // process as given.
				 process = new IndexRepositoryDownloaderProcess(strLocalRepository);
			}

			return process;
		}
	}
}

using System;
using System.Collections;
using Telrevex.FileDownloader;
using Tvsu.FileDownloader;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// The download half of IndexRepositoryDownloaderProcess.
	/// </summary>
	public partial class IndexRepositoryDownloaderProcess
	{
		/// <summary>
		/// Downloads the files of the request. While checking applicability, the external files of packages
		/// that come from an HTTP(S) repository are fetched with the general downloader and the rest are
		/// copied from the local and shared repositories.
		/// </summary>
		public override void Start()
		{
			IsFinished();
			if (session.SessionState == Session.State.APPLICABILITY && helpCenterList.Count > 0)
			{
				GeneralDownloader httpsDownloader = new GeneralDownloader();
				foreach (FileToDownloadBean f in helpCenterList)
				{
					IsFinished();
					logger.Logger.Log(Telrevex.Util.Log.Level.INFO, "Downloading the external file " + f.ServerPath);
					httpsDownloader.Download(f);
				}
				ArrayList repositoryFiles = new ArrayList(localList);
				repositoryFiles.AddRange(shareList);
				downloader.FileToDownloadBeanList = repositoryFiles;
			}
			IsFinished();
			downloader.StartDownLoader();
			IsFinished();
		}
	}
}

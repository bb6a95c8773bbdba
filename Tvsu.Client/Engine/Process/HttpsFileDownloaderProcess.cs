using System;
using System.Collections;
using Telrevex.FileDownloader;
using Tvsu.Sdk.Event;
using Tvsu.Beans;
using Tvsu.Environment;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// Downloads the update packages hosted on HTTPS servers.
	/// </summary>
	public class HttpsFileDownloaderProcess: AbstractDownloaderProcess
	{
		/// <summary>
		/// Handler to https downloader
		/// </summary>
		private Telrevex.FileDownloader.HttpsFileDownloader httpsFiledownloader;
		/// <summary>
		/// Name of the process.
		/// </summary>
		private const string PROCESS_NAME="HttpsFileDownloaderProcess";		
		/// <summary>
		/// When True, it indicates the process has been cancelled
		/// </summary>
		private bool cancelled;


		/// <summary>
		/// The constructor blocks the calling thread, reading progress every 500 ms until it
		/// reports 100 or more, then waits for a line of console input. A null downloader or null
		/// progress skips the polling.
		/// </summary>
		private class ProgressClass
		{
			public ProgressClass(HttpsFileDownloaderProcess downloader)
			{
				try
				{					
					int durationPercentage=0;
					if (downloader!=null && downloader.progress!=null)
					{
						while ((durationPercentage=downloader.progress.Progress)<100) 
						{
							System.Console.WriteLine("Progress: "+durationPercentage.ToString());
							System.Threading.Thread.Sleep(500); 
						}								
					}					
				}
				catch(Exception e)
				{
					System.Console.WriteLine(e.Message + ", " + e.StackTrace);
					System.Console.ReadLine();
				}
				System.Console.WriteLine("Fuera del while");
				System.Console.ReadLine();
			}
		}	


		/// <summary>
		/// Default constructor
		/// </summary>
		public HttpsFileDownloaderProcess()
		{
			httpsFiledownloader= new Telrevex.FileDownloader.HttpsFileDownloader();
		}

		/// <summary>
		/// Returns the total of bytes to download.
		/// </summary>
		private long TotalBytes
		{
			get
			{				
				if (httpsFiledownloader!=null) return httpsFiledownloader.TotalBytes;
				else return 0;
			}
		}
		
		/// <summary>
		/// Returns the amount of downloaded bytes
		/// </summary>
		private long DownloadedBytes
		{
			get
			{
				if (httpsFiledownloader!=null)return httpsFiledownloader.DownloadedBytes;
				else return 0;
			}
		}

		
		/// <summary>
		/// Returns a DownloadProcessEvent to indicate the progress status.
		/// </summary>
		public override IEvent progress
		{
			get
			{
				//If the HttpsDownloader was not succesfully instantiate, return null.
				if(httpsFiledownloader==null)return null;

				DownloadProcessEvent cpe=new DownloadProcessEvent();							
				cpe.BytesDownloaded=DownloadedBytes;
				// Remaining is derived from the two counters, e.g. 1000 total and 250 downloaded
				// gives 750.
				cpe.BytesRemainig=TotalBytes-DownloadedBytes;
				cpe.ProcessName=processName;
				cpe.GroupProcessName=GroupProcessName;
				if (httpsFiledownloader!=null) cpe.Progress=httpsFiledownloader.Progress;
				else cpe.Progress=0;
				cpe.TotalBytesToDownload=TotalBytes;
				return cpe;
			}
		}
	
		/// <summary>
		/// Carries out the pre process actions.
		/// </summary>
		public override void PreProcess()
		{
			// check if the session contains packages to be downloaded using `https`, and if so, proceed.
			if ((session.UpdateRequest != null) && (session.UpdateRequest.Count > 0))
			{
				// take the first element of the session `UpdateRequest`.
				var u = new ArrayList(session.UpdateRequest)[0] as Update;
				// if the accessed element is an `Update`, and the package location is NOT from Evritra,
				// then exit the process (channel on INDEX).
				if ((u != null) && ((u.ServerURL != null) && (!u.ServerURL.ToUpper().StartsWith("HTTP"))))
				{
					throw new HostedRepositoryException("The packages are hosted by Local, exit the HttpsFileDownloaderProcess.");
				}
			}


			httpsFiledownloader.FileToDownloadBeanList = GetUpdatesList();  // this call can throw a UserCancelException.
			// Cancellation is checked between steps so a cancel stops the next step instead of
			// waiting for the download.
			IsProcessCancelled();

			//Updating values in the downloader

			httpsFiledownloader.Logger = logger.Logger;
			httpsFiledownloader.ConnectionSettingsHandler = new Tvsu.ConnectionSettings.ConnectionSettings();
			IsProcessCancelled();

			// Any parse failure skips the remaining assignments. For example, if BlockSize fails,
			// RetryLimit, RetryWaitTime and UserAgent keep the downloader's defaults, while
			// Certificates stays set.
			try
			{
				httpsFiledownloader.Certificates = em.HTTPSPackageDomains;
				httpsFiledownloader.BlockSize = int.Parse(em.HTTPSPackageBlockSize);
				httpsFiledownloader.RetryLimit = int.Parse(em.HTTPSPackageRetryLimit);
				httpsFiledownloader.RetryWaitTime = int.Parse(em.HTTPSPackageRetryWaitTime);
				string userAgent = em.HTTPCustomHeader; 

				// An empty or null custom header keeps the downloader's default user agent.
				if (userAgent != null && userAgent != String.Empty)
				{
					httpsFiledownloader.UserAgent = userAgent;
				}
			}
			catch(System.Exception ex)
			{				
				logger.Logger.Log(Telrevex.Util.Log.Level.ERROR,"An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads",ex);
			}
			IsProcessCancelled();
		}

		/// <summary>
		/// Must be used to carry out the post process actions
		/// </summary>
		public override void PostProcess()
		{		
			IsProcessCancelled();
			// A cancel raised before this point leaves UpdateResponse unassigned.
			session.UpdateResponse = session.UpdateRequest;
			IsProcessCancelled();
		}

		/// <summary>
		/// Starts the process. 
		/// NOTE THAT THE PROCESS CAN THROWS EXCEPTIONS, BE SURE TO HANDLE THEM, TO AVOID UNHANDLED EXCEPTIONS ERROR, AND TO ASSURE THE ENGINE EXECUTION
		/// </summary>
		public override void Start()
		{
			IsProcessCancelled();

			// With no file list, nothing is downloaded and only the cancellation checks run.
			if (httpsFiledownloader.FileToDownloadBeanList!=null) 
			{
				// set to the eService the current package step being downloaded
				if (EnvironmentManager.BEServiceMode)
				{
					// The step report is only updated in eService mode.
					EnvironmentManager.Instance.SearchStepReportToEService = "Downloading Descriptor files";
				}

				httpsFiledownloader.StartDownloadProcess();
			} 
			IsProcessCancelled();
		}


		private static IList getAList()
		{
			FileToDownloadBean fb=new FileToDownloadBean();
			fb.LocalPath = "c:/test/downloads/pack1.exe";
			fb.ServerPath = "https://localhost/pack1.exe";
			fb.CRC="BD889FC6F07E0D62AC0FF733F688B89B0CF94EEE";
			fb.Size=0;
			
			FileToDownloadBean fb2=new FileToDownloadBean();
			fb2.LocalPath = "c:/test/downloads/java.zip";
			fb2.ServerPath = "https://localhost/java.zip";
			fb2.CRC="BD889FC6F07E0D62AC0FF733F688B89B0CF94EEE";
			fb2.Size=0;
			
			IList l=new ArrayList();
			l.Add(fb);
			l.Add(fb2);
			return l;
		}

		/// <summary>
		/// Checks if the user has cancelled, this is used to monitor user cancellations.
		/// </summary>
		private void IsProcessCancelled()
		{
			// Cancellation reaches the engine only through this exception, so every caller of the
			// process steps must handle UserCancelException.
			if (cancelled) throw new UserCancelException("DownloaderProcess has been cancelled");
		}
	
		/// <summary>
		/// Sets the cancel, indicating the process is cancelled
		/// </summary>
		public override void Cancel()
		{
			// The flag makes the next check throw. The downloader is told as well, so a transfer
			// already running is also cancelled.
			cancelled=true;
			httpsFiledownloader.Cancel();			
		}

		/// <summary>
		/// Return the process name.
		/// </summary>
		public override string processName
		{
			get
			{
				return PROCESS_NAME;
			}
		}
	}
}

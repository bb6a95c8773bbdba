using System;
using System.Collections;
using System.Threading;
using Tvsu;
using Tvsu.Beans;
using Tvsu.Sdk.Event;

using Telrevex.FileDownloader;
using Telrevex.Util;
using Tvsu.Environment;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsu.UNC_Authenticator;


namespace Tvsu.Engine.Process
{
	/// <summary>
	/// Downloads the update packages from local or shared repositories.
	/// </summary>
	public partial class IndexRepositoryDownloaderProcess: AbstractDownloaderProcess
	{
		/// <summary>
		/// Name of the process.
		/// </summary>
		private const string PROCESS_NAME="IndexRepositoryDownloaderProcess";
		/// <summary>
		/// Used to store the download information. Extends the ICancelable interface
		/// </summary>
		private IndexRepositoryDownloader downloader;
		/// <summary>
		/// Full path where repository update will be downloaded.
		/// </summary>
		private string strRepLocation;
		/// <summary>
		/// These lists are filled in PreProcess only when the session is in the APPLICABILITY
		/// state. Each entry is sorted by the form of its repository location.
		/// </summary>
		private IList localList = new ArrayList();
		private IList helpCenterList = new ArrayList();
		private IList shareList = new ArrayList();


		/// <summary>
		/// Default constructor
		/// </summary>
		public IndexRepositoryDownloaderProcess()
		{
			downloader= new IndexRepositoryDownloader();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public IndexRepositoryDownloaderProcess(string strLocation)
		{
			strRepLocation = strLocation;
			downloader= new IndexRepositoryDownloader();
		}

		/// <summary>
		/// Returns the total of bytes to download.
		/// </summary>
		public long TotalBytes
		{
			get
			{				
				return downloader.TotalBytes;
			}
		}
		
		/// <summary>
		/// Returns the amount of downloaded bytes
		/// </summary>
		public long DownloadedBytes
		{
			get
			{
				return downloader.DownloadedBytes;
			}
		}

		/// <summary>
		/// Returns the amount of remaining bytes to download.
		/// </summary>
		public long RemainingBytes
		{
			get
			{
				return downloader.RemainingBytes;
			}
		}
	
		/// <summary>
		/// Returns a CommonProcessEvent to indicate the progress status.
		/// </summary>
		public override IEvent progress
		{
			get
			{
				CommonProcessEvent cpe=new CommonProcessEvent();
				cpe.Progress= downloader.Progress;
				cpe.ProcessName=processName;
				cpe.GroupProcessName=GroupProcessName;
				return cpe;			
			}
		}

		/// <summary>
		/// Carry out the pre process actions.
		/// </summary>
		public override void PreProcess()
		{
			// exit if the packages to be downloaded are hosted in Evritra!
			if (session.UpdateRequest != null && session.UpdateRequest.Count>0)
			{
				Update u = new ArrayList(session.UpdateRequest)[0] as Update;
				// This is the mirror of the HTTPS process check. For a non-null URL, exactly one
				// of the two processes proceeds, and that depends on whether the URL starts with
				// HTTP in any case.
				if (u!=null && u.ServerURL!=null && u.ServerURL.ToUpper().StartsWith("HTTP"))
				{
					throw new HostedRepositoryException("The packages are hosted by Evritra, exit the IndexRepositoryDownloaderProcess.");
				}
			}
			downloader.FileToDownloadBeanList=GetUpdatesList();

            #region Description
            if (session.SessionState == Session.State.APPLICABILITY)
            {
                foreach (FileToDownloadBean f in downloader.FileToDownloadBeanList)
                {
                    // The UNC prefix is tested first, so a share path never reaches the HTTP or
                    // local branches. A null RepositoryLocation throws here.
                    if (f.RepositoryLocation.StartsWith(@"\\"))
                    {
                        shareList.Add(f);
                    }
                    else
                        if (f.RepositoryLocation.ToLower().StartsWith("http"))
                    {
                        helpCenterList.Add(f);
                    }
                    else
                    {
                        localList.Add(f);
                    }

                }
            }
            #endregion

			//Updating values in the downloader
			downloader.FileToDownloadBeanList=GetUpdatesList();  // this call can throw a UserCancelException.

			downloader.Logger=logger.Logger;
			// Needed so repositories on UNC shares can be accessed.
			downloader.Authenticator=new TvsuUNCAuthenticator();
	
			try
			{
				// An unparsable block size is only logged, and the downloader keeps its default.
				downloader.BlockSize = int.Parse(em.LocalRepositoryBlockSize);
			}
			catch(Exception ex)
			{				
				logger.Logger.Log(Telrevex.Util.Log.Level.ERROR,"An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads",ex);
			}
		}

		/// <summary>
		/// Must be used to carry out the post process actions
		/// </summary>
		public override void PostProcess()
		{			
			// The response carries the same updates that were requested, so later steps read the
			// results from UpdateResponse.
			session.UpdateResponse=session.UpdateRequest;
			logger.Logger.Log(Telrevex.Util.Log.Level.INFO,"UpdateResponse has the results of UpdateRequest in PostProcess");
		}

		/// <summary>
		/// Cancels the download
		/// </summary>
		public override void Cancel()
		{
			logger.Logger.Log(Telrevex.Util.Log.Level.INFO,"The Downloading was cancelled ");
			downloader.Cancel();
		}


		/// <summary>
		/// Indicates if the process was cancelled.
		/// </summary>
		public void IsFinished()
		{
			if (downloader.Finished)
			{
				throw new UserCancelException();
			}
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


		private static IList getAnUpdatesList()
		{
			Update[] updates = new Update[5]; 
			for (int i=0; i<5; i++)
			{
				Update u = new Update(); 	
				u.ServerURL=@"\\203.0.113.10\shared\testuser\";
				u.FileName = "doc"+i+".txt";
				u.LocalPath="C:\\Documents and Settings\\testuser\\My Documents\\localRepository\\doc"+i+".txt";
				u.Status=UpdateStatus.TO_INSTALL;
				updates[i]= u;
			}
			return new ArrayList(updates);
		}

		public static void Main(string[] args)
		{
			IndexRepositoryDownloaderProcess pmp = new IndexRepositoryDownloaderProcess();
			Session userSession = new Session();
			userSession.UpdateRequest= getAnUpdatesList();
			pmp.session=userSession;
			pmp.session.SessionState=Session.State.CANDIDATE;
			pmp.PreProcess();
				
			Thread t = new Thread(new ThreadStart(pmp.Start));
			t.Start();
			ProgressClass pc = new ProgressClass(pmp);	
		}
	}

	internal class ProgressClass
	{
		private static TvsuLogger logger = TvsuLogger.Instance;
		public ProgressClass(IndexRepositoryDownloaderProcess downloader)
		{
			try
			{					
				while (true) 
				{					
					Thread.Sleep( 970 );    
					downloader.Cancel();
				}
			}
			catch(Exception e)
			{
				logger.Logger.Log(Telrevex.Util.Log.Level.INFO, "Progress: "+e);				
			}
		}
		
	}
}

/*
 * Copies the files listed as FileToDownloadBean entries from a repository path, usually a UNC
 * share, to their local paths, and keeps byte counters for progress. StartDownLoader runs the
 * whole process. It sorts the list by server path, totals the sizes and checks disk space. Then,
 * for each bean, it keeps or clears the local copy by CRC, copies the file either with its own
 * block-by-block stream copy or through the UNC connector, and checks the CRC again afterwards. A
 * finished flag, set by Cancel, is checked between steps and ends the run early. The UNC
 * authenticator is disconnected whenever StartDownLoader leaves.
 */
namespace Telrevex.FileDownloader
{
	using System;
	using System.IO;
	using System.Collections;
	using Telrevex.Util;
	using Telrevex.Util.Log;
	using Telrevex.UNC_Authenticator;
	using Telrevex.ConnectionSettings;

	public class IndexRepositoryDownloader:DownloadReporter
	{

		/// <summary>
		/// Beans to process; SortList may replace this with a sorted ArrayList copy.
		/// </summary>
		private IList filetodownloadbeanlist=null;
		/// <summary>
		/// Holds the sizes of cached files plus the bytes copied so far; Progress and
		/// RemainingBytes read it.
		/// </summary>
		private long downloadedbytes;
		private long totalbytes;
		/// <summary>
		/// Set by Cancel and cleared by Reset; every loop and step checks it and stops when it is
		/// true.
		/// </summary>
		private bool finished=false;
		/// <summary>
		/// Used to connect to a server directory that Download cannot see, and disconnected in
		/// StartDownLoader's finally block.
		/// </summary>
		private IUncAuthenticator unc=null;
		private ILogger logger=null;

		/// <summary>
		/// Two backslashes, the prefix of a UNC path.
		/// </summary>
		private const string DOUBLE_SLASHES="\\\\";  

		/// <summary>
		/// Bytes read per chunk in Download.
		/// </summary>
		private int blockSize= 8192 ;

        /// <summary>
        /// When false, CRCs are checked only for server paths that start with HTTPS; see CacheFiles
        /// and CacheAfterFiles.
        /// </summary>
        private Boolean needCheckCRC = true;
		

		public IndexRepositoryDownloader ()
		{
			
		}

        public IndexRepositoryDownloader(Boolean checkCRC)
        {
            this.needCheckCRC = checkCRC;
        }

		public ILogger Logger
		{
			get{return logger;}
			set{logger=value;}
		}

        public Boolean Finished
		{
			get{return finished;}
		}

		public IList FileToDownloadBeanList
		{
			get{return this.filetodownloadbeanlist;}
			set{this.filetodownloadbeanlist=value;}
		}

		public int Progress
		{
			get
			{
				// Integer percentage: 150 of 600 bytes gives 150*100/600 = 25. A zero total gives
				// 0 rather than dividing by zero.
				return totalbytes!=0?(int)(this.DownloadedBytes*100/this.TotalBytes):0;
			}
		}

		public long TotalBytes
		{
			get{return totalbytes;}
			set{totalbytes=value;}
		}

		public long DownloadedBytes
		{
			get{return downloadedbytes;}
			set{downloadedbytes=value;}
		}

		public long RemainingBytes
		{
			get{return this.TotalBytes-downloadedbytes;}
		}

		public int BlockSize
		{
			get{return this.blockSize;}
			set{this.blockSize=value;}
		}

		public IUncAuthenticator Authenticator
		{
			set{unc=value;}
		}

		/// <summary>
		/// Adds each bean's Size onto whatever TotalBytes already holds; a bean with Size 0 adds
		/// nothing. If Cancel was called, the loop returns and the disk check is skipped.
		/// </summary>
		public void SetTotalSize()
		{
			FileToDownloadBean fb=null;
			for(int i=0; i< this.filetodownloadbeanlist.Count; i++ )
			{
				if(!this.Finished)
				{
					fb= (FileToDownloadBean)filetodownloadbeanlist[i];
					this.TotalBytes+=fb.Size;
				}
				else
					return;
			}
			// Only the last bean's local path picks the drive, taking the text up to and including
			// the volume separator, so C:\repo\a.txt gives C:. For a path starting with two
			// backslashes the shortfall is only logged, not thrown.
			if(fb!=null)
				if(this.TotalBytes>=Telrevex.Util.DiskUtilities.AvailableDiskSpace(fb.LocalPath.Substring(0, fb.LocalPath.IndexOf(System.IO.Path.VolumeSeparatorChar) + 1)))
				{
					if(fb.LocalPath.StartsWith(IndexRepositoryDownloader.DOUBLE_SLASHES))
						this.Logger.Log(Level.Info, "The disk space not enough exception was not thrown because the diskspace can not be calculated");
					else
					{
						this.Logger.Log(Level.Severe, "The disk space is not enough");
						throw new NotEnoughDiskSpace();
					}
				}
			this.Logger.Log(Level.Info,"TotalBytes was calculated without any problems");
		}

		/// <summary>
		/// Prepares the local path before a copy. A bean without a CRC has any existing file
		/// deleted. With a CRC, an existing file that validates is counted into DownloadedBytes and
		/// marked AlreadyDownloaded; otherwise it is deleted. A file is kept only when it
		/// validates, which Download needs because FileMode.CreateNew throws if the target exists.
		/// </summary>
		public void CacheFiles(FileToDownloadBean bean)
		{
			if(this.Finished)
				return;
			if(bean.CRC==null)
			{
				if(File.Exists(bean.LocalPath))
					DiskUtilities.DeleteFileLongPath(bean.LocalPath);
				return;
			}
			if(File.Exists(bean.LocalPath))
			{             
                //add if CRC for http.
                if (this.needCheckCRC || bean.ServerPath.Trim().ToUpper().StartsWith("HTTPS"))
                {
                    if (Util.CrcGenerator.ValidateCrc(bean.LocalPath, bean.CRC, true))
                    {	
                        this.Logger.Log(Level.Fine, "the File " + bean.LocalPath + " already Exist in the local path");
                        this.DownloadedBytes += bean.Size;
                        bean.Status = DownloadStatus.AlreadyDownloaded;
                        return;
                    }
                }
                DiskUtilities.DeleteFileLongPath(bean.LocalPath);
                
			}						
		}

		/// <summary>
		/// Checks a copied file's CRC again and deletes the file on a mismatch; bean.Status is left
		/// unchanged, and beans without a CRC or without a local file are skipped.
		/// </summary>
		public void CacheAfterFiles(FileToDownloadBean bean)
		{
			//add for https
			if(!this.needCheckCRC && !bean.ServerPath.Trim().ToUpper().StartsWith("HTTPS"))
				return;

			if(this.Finished)
				return;
			if(bean.CRC!=null)
				if(File.Exists(bean.LocalPath))
					if(!Telrevex.Util.CrcGenerator.ValidateCrc(bean.LocalPath, bean.CRC, true))
					{
						DiskUtilities.DeleteFileLongPath(bean.LocalPath);
						this.Logger.Log(Level.Info, "the File " + bean.LocalPath+ " was deleted after being downloaded because didn't matched with the CRC reveived from the local repository");
					}		
		}

		/// <summary>
		/// Copies ServerPath to LocalPath in BlockSize chunks. Each chunk adds to DownloadedBytes
		/// and reports the running total for this file through ReturnDownloadedSize: a 20000-byte
		/// file with 8192-byte blocks reports 8192, 16384 and 20000.
		/// </summary>
		public void Download(FileToDownloadBean bean)
		{
			long fileBytesCopied=0;
			FileStream outputfs=null;
			FileStream inputfs=null;
			BinaryWriter outputbw=null;
			BinaryReader inputbr=null;

			// Beans marked as cached by CacheFiles are not copied again.
			if(bean.Status==DownloadStatus.AlreadyDownloaded)
				return;

			try
			{
				//Verify if it is necessary to connect to the file system.
				if(!Directory.Exists(System.IO.Path.GetDirectoryName(bean.ServerPath)))
				{
					this.unc.Disconnect();
					this.logger.Log(Level.Info, "Starting to connect to: "+bean.ServerPath);
					this.unc.Connect(System.IO.Path.GetDirectoryName(bean.ServerPath));	
				}
						
				if (!File.Exists(bean.ServerPath))
				{
					throw new Exception("the file does not exist int the server path");
				}
				if(!Directory.Exists(System.IO.Path.GetDirectoryName(bean.LocalPath)))
					Directory.CreateDirectory(System.IO.Path.GetDirectoryName(bean.LocalPath));
				outputfs=new FileStream(bean.LocalPath,FileMode.CreateNew);
				outputbw=new BinaryWriter(outputfs);
				inputfs=new FileStream(bean.ServerPath,FileMode.Open,FileAccess.Read);
				inputbr=new BinaryReader(inputfs);
				Byte[] readBytes=inputbr.ReadBytes(this.BlockSize);
				// A cancel returns here or inside the loop; the finally block still closes every
				// stream.
				if(this.Finished)
					return;

				while(readBytes.Length!=0)
				{
					outputbw.Write(readBytes);
					this.DownloadedBytes += readBytes.Length;
					fileBytesCopied += readBytes.Length;
					this.ReturnDownloadedSize(fileBytesCopied);
					readBytes=inputbr.ReadBytes(this.BlockSize);
					if(this.Finished)
						return;
				}
				
				this.logger.Log(Level.Info, "the File to download is completed: "+bean.ServerPath);
			}
			catch(Exception e)
			{
				// Every failure marks the bean Failed and is swallowed, except a
				// ConnectionFailureException with exactly this message, which is rethrown so that
				// StartDownLoader ends the whole run.
				this.logger.Log(Level.Severe,"the file did not download, some error were found",e);
				bean.Status=DownloadStatus.Failed;
				if(e is ConnectionFailureException && e.Message == "Unable to access local repository")
				{
					throw e;
				}
				return;
			}
			finally
			{
				if(outputbw!=null)
					outputbw.Close();
				if(inputfs!=null)
					inputfs.Close();
				if(outputfs!=null)
					outputfs.Close();
				if(inputbr!=null)
					inputbr.Close();
			}

		}

		/// <summary>
		/// Has the UNC server (the user-session helper behind UNCAuthenticator.UNCConnector) copy the file
		/// of the bean to bean.TempLocalPath.
		/// </summary>
		private void DownloadViaConnector(FileToDownloadBean bean)
		{
			// The connector does the copy into TempLocalPath, and its Current holds the result as
			// a DownloadStatus; only a success adds DownloadSize to the counters.
			UNCRemoting.Connector connector = UNCAuthenticator.UNCConnector;
			this.logger.Log(Level.Info, "Starting to download through the UNC server: " + bean.ServerPath);
			connector.DoEvent(UNCRemoting.UNCAction.DownloadBean, bean);
			UNCRemoting.DownloadStatus status = (UNCRemoting.DownloadStatus)connector.Current;
			if (!status.IsSuccess)
			{
				throw new DownloadException("The UNC server could not download " + bean.ServerPath);
			}
			this.DownloadedBytes += status.DownloadSize;
			this.ReturnDownloadedSize(status.DownloadSize);
		}

		/// <summary>
		/// Only sets the flag; a copy in progress stops at its next check between blocks.
		/// </summary>
		public void Cancel()
		{
			finished=true;
			if(this.Logger!=null)
				this.Logger.Log(Level.Info,"the downloader process was cancelled for the user");
		}
		
		public void SortList()
		{
			// A list of zero or one bean is left as it is, so the one-element array set by
			// GeneralDownload stays an array.
			if(this.FileToDownloadBeanList.Count<=1)
				return;
			// Sorting a copy leaves the caller's list untouched; the sorted ArrayList then
			// replaces it.
			ArrayList tmporaryList=new ArrayList(this.FileToDownloadBeanList);
			IComparer comparer =new ServerPathComparer();
			tmporaryList.Sort (comparer);
			this.FileToDownloadBeanList=tmporaryList;
			this.Logger.Log(Level.Info,"the list was satisfactorily ordered");
		}

        /// <summary>
        /// A general https files (Extended to download a single file)
        /// </summary>
        /// <param name="bean">the bean of file to download</param>
        /// <param name="downDelegate">the downloader Delegate</param>
        public void GeneralDownload(FileToDownloadBean bean, downloadingDelegate downDelegate)
        {
            if (bean != null)
            {
                // Wraps the bean in a one-element list and clears the cancel flag so that a
                // cancelled instance can run again; the byte counters are not reset.
                FileToDownloadBeanList = new FileToDownloadBean[] { bean };
                this.downDelegate = downDelegate;
                Reset();
                StartDownLoader();
            }
        }

        /// <summary>
        /// Method to reset de downloader state
        /// </summary>
        private void Reset()
        {
            this.finished = false;
        }


        public void StartDownLoader()
        {
            FileToDownloadBean fileBean = null;

            try
            {
                // Because sorting comes first, the disk check in SetTotalSize uses the local path
                // of the bean that sorts last by server path.
                SortList();
                SetTotalSize();

                if (this.Finished)
                    return;

                for (int i = 0; i < this.filetodownloadbeanlist.Count; i++)
                {
                    try
                    {
                        fileBean = (FileToDownloadBean)this.filetodownloadbeanlist[i];
                        // Must run before either copy branch: Download fails on an existing
                        // target, and both branches skip beans that this marks AlreadyDownloaded.
                        CacheFiles(fileBean);
                        if (Finished)
                            return;

                        //If connect from com_downloadcenter.dll.
                        if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv
                            && fileBean.Status != DownloadStatus.AlreadyDownloaded)
                        {
                            DownloadViaConnector(fileBean);

                            // we have to create the directory / folder first before copy the files
                            if (!Directory.Exists(System.IO.Path.GetDirectoryName(fileBean.LocalPath)))
                            {
                                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileBean.LocalPath));
                            }

                            // Overwrites any file at LocalPath with the connector's temporary
                            // copy, and the temporary file is then removed.
                            System.IO.File.Copy(fileBean.TempLocalPath, fileBean.LocalPath, true);

                            // we have to remove the temp local file to clean up before next time use it
                            if (System.IO.File.Exists(fileBean.TempLocalPath))
                            {
                                DiskUtilities.DelteFileAsUser(fileBean.TempLocalPath);
                            }
                        }
                        //if connect from my self.
                        else
                        {
                            Download(fileBean);
                        }

                        this.logger.Log(Level.Info, "download file from: " + fileBean.ServerPath
                            + "\n\rconnectFromConnector = "
                            + UNCAuthenticator.ConnectFromConnector
                            + "\n\rconnectFromMapDrv = "
                            + UNCAuthenticator.ConnectFromMapDrv
                            );

                        if (Finished)
                            return;
                        CacheAfterFiles(fileBean);
                        if (Finished)
                            return;
                    }
                    catch (Exception e)
                    {
                        // A failure here marks only this bean Failed, and the loop goes on; only
                        // the repository-access ConnectionFailureException reaches the outer
                        // catch.
                        this.Logger.Log(Level.Severe, "Some errors were found in this package " + fileBean.ServerPath + " " + e);
                        fileBean.Status = DownloadStatus.Failed;
                        if (e is ConnectionFailureException && e.Message == "Unable to access local repository")
                        {
                            throw e;
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                // Errors from sorting or sizing, such as NotEnoughDiskSpace, and the rethrown
                // connection failure are logged and rethrown.
                this.Logger.Log(Level.Severe, "Some errors were found during the downloader process and it was cancelled " + e, e);
                throw e;
            }
            finally
            {
                // Runs on every exit, including the early returns after Cancel.
                this.unc.Disconnect();
            }
            
            // Reached only when the loop ends without a cancel or an exception.
            this.Logger.Log(Level.Info, "the Downloader process was finished without problems");
        }

		public static void Main(string[] args)
		{
			// Builds ten beans that alternate between two server folders; only the first three get
			// sizes (60, 61 and 62), so TotalBytes comes to 183.
			FileToDownloadBean[] FileToDownloadBeanlist=new FileToDownloadBean[10];
			
			for(int i=0;i<10;i++)
			{
				FileToDownloadBean fileToDownloadBean=new FileToDownloadBean();
				if(i%2==0)
					fileToDownloadBean.ServerPath=@"\\203.0.113.10\shared\teama\doc"+i+".txt";
				else
					fileToDownloadBean.ServerPath=@"\\203.0.113.10\shared\teamb\doc"+i+".txt";
				fileToDownloadBean.LocalPath=@"C:\Documents and Settings\testuser\My Documents\localRepository\doc"+i+".txt";
				if(i<3)
					fileToDownloadBean.Size=60+i;
				fileToDownloadBean.CRC="123456789"+i;
				fileToDownloadBean.Status=DownloadStatus.Downloaded;
				FileToDownloadBeanlist[i]= fileToDownloadBean;
			}
			IndexRepositoryDownloader d=new IndexRepositoryDownloader(true);			
			d.FileToDownloadBeanList=FileToDownloadBeanlist;
			d.StartDownLoader();
		}
	}

	/// <summary>
	/// Orders beans by ServerPath ignoring case; the casts throw InvalidCastException for anything
	/// that is not a FileToDownloadBean.
	/// </summary>
	public class ServerPathComparer : IComparer  
	{
		// Calls CaseInsensitiveComparer.Compare 
		int IComparer.Compare( Object x, Object y )  
		{
			FileToDownloadBean a=(FileToDownloadBean)x;
			FileToDownloadBean b=(FileToDownloadBean)y;
			return ( (new CaseInsensitiveComparer()).Compare(a.ServerPath, b.ServerPath) );
		}
	} 
}

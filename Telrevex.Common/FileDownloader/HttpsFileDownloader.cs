namespace Telrevex.FileDownloader
{
	using System;
	using System.Net;
	using System.Security.Cryptography.X509Certificates;
	using System.Collections;
	using Telrevex.Util.Log;
	using System.IO;
	using System.Net.Sockets;
	using Telrevex.ConnectionSettings;

	
	/// <summary>
	/// A file downloader for Https urls.
	/// Access to this class is limited to FileDownloderManager to work like a proxy.
	/// </summary>
	public class HttpsFileDownloader
	{	
		private ILogger logger;
		private System.Collections.IList fileToDownloadBeanList;
        private IConnectionSettings connectionSettings;
		private string[] certificates;
		private long totalBytes;
		private long downloadedBytes;

		/// <summary>
		/// Milliseconds in one second; retryWaitTime is given in seconds.
		/// </summary>
		private const int MILLISECONDS_PER_SECOND=1000;

		// HTTP Methods
		private const string GET_METHOD="GET";

		private const string USER_AGENT="User-Agent";
				
		private string userAgent;

		private int blockSize=4096;

		// Maximun amount of retries if a fatal error occurs
		private int retryLimit=2;

		// Amount of time to wait between retries
		private int retryWaitTime=5;

		// Indicates if the downloader should check if there is enough disk space available before fetching the packages
		private bool checkAvailableDiskSpace=true;

		private bool finished=false;

		private IFileDownloader currentDownloader=null;

		private downloadingDelegate	downDelegate;

		/// <summary>
		/// Creates a downloader for the given list of files.
		/// </summary>
		public HttpsFileDownloader(System.Collections.IList fileBeans)
		{
			fileToDownloadBeanList=fileBeans;
		}

		public HttpsFileDownloader()		
		{		}

        private IList RearrangeFileList(IList fileToDownloadBeanList, Hashtable unique, ArrayList duplicates)
        {
            ArrayList backList = new ArrayList();
            FileToDownloadBean fileBean = null;
            for (int i = 0; i < fileToDownloadBeanList.Count; i++)
            {
                fileBean = (FileToDownloadBean)fileToDownloadBeanList[i];
                try
                {
                    if (fileBean.CRC != null && fileBean.CRC.Length > 0)
                    {
                        if (!unique.ContainsKey(fileBean.CRC))
                        {
                            backList.Add(fileBean);
                            unique.Add(fileBean.CRC, fileBean.LocalPath);
                        }
                        else
                        {
                            duplicates.Add(fileBean);
                        }
                    }
                    else
                    {
                        backList.Add(fileBean);
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(Level.Info, ex.Message);
                }
            }
            return backList;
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
                FileToDownloadBeanList = new FileToDownloadBean[] { bean };
                this.downDelegate = downDelegate;                
                Reset();
                StartDownloadProcess();
            }
        }

        /// <summary>
        /// Method to reset de downloader state
        /// </summary>
        private void Reset()
        {
            this.finished = false;
        }

		/// <summary>
		/// Starts the download of the files in the list.
		/// </summary>
		public void StartDownloadProcess()
		{
            System.Collections.ArrayList savedLocalPaths = new System.Collections.ArrayList();
            Hashtable unique;
            ArrayList duplicates;

			if (fileToDownloadBeanList==null)
			{
				DownloadException de=new DownloadException("The list of files to download is null");
				this.Logger.Log(Level.Severe, de.Message, de);
				throw de;
			}

			if (fileToDownloadBeanList.Count==0)
				return;

			if(finished)
				return;
            
            unique = new Hashtable();
            duplicates = new ArrayList();

            this.fileToDownloadBeanList = RearrangeFileList(this.fileToDownloadBeanList, unique, duplicates);

			setTotalBytes(fileToDownloadBeanList);			

			if(finished)
				return;
						
			for(int i=0;i<this.fileToDownloadBeanList.Count && !finished;i++)
			{
				FileToDownloadBean fileBean=(FileToDownloadBean)this.fileToDownloadBeanList[i];

				// Check if the file is a CIFS file
				if(fileBean.ServerPath.StartsWith(@"\\"))
                {
					continue;
                }

                if (fileBean.Status != DownloadStatus.Failed)
                {

                    // Check if we can skip this file because is already cached.
                    try
                    {
                        if (finished)
                            return;

                        if (savedLocalPaths.Contains(fileBean.LocalPath) || CacheFile(fileBean))
                        {
                            fileBean.Status = DownloadStatus.AlreadyDownloaded;
                            if (!savedLocalPaths.Contains(fileBean.LocalPath))
                            {
                                savedLocalPaths.Add(fileBean.LocalPath);
                            }
                        }

                        if (finished)
                            return;
                    }
                    catch (Exception ce)
                    {
                        this.Logger.Log(Level.Severe, ce.Message, ce);
                    }
                }

				// If the file has already been downloaded set it as downloaded.
				if(fileBean.Status == DownloadStatus.AlreadyDownloaded || fileBean.Status == DownloadStatus.Failed)
				{
					this.downloadedBytes += fileBean.Size;

					if(finished)
						return;

					continue;
				}
						
				try
				{
					// Get the proxy or socks connection for the current pack.
					ConnectionSettingsBean con=this.connectionSettings.GetConnectionForURL(fileBean.ServerPath);

					IFileDownloader client=FactoryFileDownloader.GetInstance(con);
					client.connectionSettingsBean=con;
					client.AllowRedirect=true;
					client.fileToDownloadBean=fileBean;				
					client.Certificates=this.certificates;
					client.BlockSize=this.blockSize;
					this.Logger.Log(Level.Info, "Https unique identifier: User-Agent," + this.userAgent);
					if(this.userAgent!=null)
						client.AddHeader(HttpsFileDownloader.USER_AGENT, this.userAgent);

					client.Logger=this.Logger;
					client.WriteResponseErrorStream=false;
					
					client.Method=GET_METHOD;

					int attempts=0;
					bool downloadSuccessful=false;
					
					do
					{
						// Check if the thread was intentionally interrupted
						if(finished)
							return;

						// Maintain a local reference to this downloader so that the user can cancel it
						// if needed. When the process finishes the currentDowloader should be set to null.
						this.currentDownloader=client;
                        client.SetDownloadDelegate(downDelegate);
						client.StartDownload();
						
						// Check if the thread was intentionally interrupted
						if(finished)
							return;
						
						switch((HttpStatusCode)client.ResponseStatus)
						{
							case HttpStatusCode.OK:
							case HttpStatusCode.Created:
							case HttpStatusCode.NoContent:
							case HttpStatusCode.ResetContent:
							case HttpStatusCode.PartialContent:
								currentDownloader=null;
								downloadSuccessful=true;
								fileBean.Status=DownloadStatus.Downloaded;
								if (Logger.IsLoggeable(Level.Info))
									this.Logger.Log(Level.Info, "Download finished succesfully with code: "+((HttpStatusCode)client.ResponseStatus).ToString());
								break;
							case HttpStatusCode.Forbidden:
							case HttpStatusCode.NotFound:
							case HttpStatusCode.Gone:
                                currentDownloader = null;
                                attempts = (this.retryLimit + 1);
                                fileBean.Status = DownloadStatus.Failed;
                                Logger.Log(Level.Info, "Download failed because the file " + fileBean.ServerPath + " can't be retrieved from the server. Error: " + ((HttpStatusCode)client.ResponseStatus).ToString());
								break;
							default:
                                attempts++;
                                if (attempts <= this.retryLimit)
                                {
                                    Logger.Log(Level.Info, "Failed request in attempt #" + (attempts - 1).ToString() + ", wait for " + retryWaitTime.ToString() + " seconds.");
                                    System.Threading.Thread.Sleep(retryWaitTime * MILLISECONDS_PER_SECOND);
                                }
                                else
                                {
                                    fileBean.Status = DownloadStatus.Failed;
                                }
                                break;
						}

						if (downloadSuccessful)
						{
                            if (finished)
                                return;

                            if (fileBean.CRC != null && fileBean.CRC.Length > 0)
                            {
                                if (!CacheFile(fileBean) && !savedLocalPaths.Contains(fileBean.LocalPath))
                                {
                                    fileBean.Status = DownloadStatus.Failed;
                                    Logger.Log(Level.Warning, fileBean.LocalPath + " was deleted after being downloaded because didn't matched with the CRC reveived from Quest");
                                }
                                else if (!savedLocalPaths.Contains(fileBean.LocalPath))
                                {
                                    savedLocalPaths.Add(fileBean.LocalPath);
                                }
                            }
                            if (finished)
                                return;
						}
					}
					while ((attempts <= this.retryLimit) && (!downloadSuccessful && !finished));


					lock(this)
					{
						downloadedBytes+=fileBean.Size;
						currentDownloader=null;
					}
				}
				catch(Exception e)
				{
					if(e is ConnectException)
						throw new ConnectException(e.Message);

					if(e is DownloadException)
						throw (DownloadException)e;

					// Catches the Proxy authentication exception to continue 
					// with the authentication process.
                    if (e is ProxyAuthenticationException || e is ProxyAuthenticationCanceledException)
                    {
                        throw e;
                    }
                    else  if (e is SocksConnectionException || e is ProxyConnectionException || e is CertificateValidationException)
                    {
                        throw e;
                    }
                    else
					{
						downloadedBytes+=fileBean.Size;
						fileBean.Status=DownloadStatus.Failed;
						this.Logger.Log(Level.Severe, "An exception ocurred while downloading " + fileBean.ServerPath+"\n\tStatus set to FAILED", e);
					}
				}

			} // For


            //Copy same file
            for (int i = 0; i < duplicates.Count; i++)
            {
                FileToDownloadBean fileBean = (FileToDownloadBean)duplicates[i];
                if (unique.ContainsKey(fileBean.CRC))
                {
                    string src = (string)unique[fileBean.CRC];
                    string dest = fileBean.LocalPath;

                    if (!System.IO.File.Exists(dest))
                    {
                        try
                        {
                            System.IO.File.Copy(src, dest, true);
                        }
                        catch (Exception ex)
                        {
                            this.logger.Log(Level.Warning, ex.Message);
                            continue;
                        }
                        this.logger.Log(Level.Info, "copy file from: " + src + " To: " + dest);
                    }
                }
            }
			this.finished=true;
		}				
			
		/// <summary>
		/// Cancells the download of the current list.
		/// </summary>
		public void Cancel()
		{
			// This will trigger the corresponding action if the downloader
			// is running.
			this.finished=true;
			
			// If the downloader is not null cancel the current download.
			if (this.currentDownloader!=null)
				this.currentDownloader.CancelDownload();
		}		

		/// <summary>
		/// Indicates if the process was completed.
		/// </summary>
		public bool IsCancelled
		{
			get
			{
				return this.finished;
			}
		}

		#region Utils methods

		/// <summary>
		/// Counts the total amount of bytes to download.
		/// </summary>
		/// <param name="beans"></param>
		private void setTotalBytes(System.Collections.IList beans)
		{
			// Get the size of all files to download
			for(int i=0;i<beans.Count;i++)
			{
				// Check if the Cancel method was invocked
				if (finished)
					break;

				if (((FileToDownloadBean)beans[i]).Size==0)
				{
					long size=this.GetFileSize(((FileToDownloadBean)beans[i]).ServerPath);
					
					// Prevents from throwing an exception if the Cancel method was invoked
					if (size<=0)
						((FileToDownloadBean)beans[i]).Status=DownloadStatus.Failed;
					else
					{
						((FileToDownloadBean)beans[i]).Size=size;
						totalBytes+=size;
					}
				}
				else
					totalBytes+=((FileToDownloadBean)beans[i]).Size;
			}

			// Check if there is enough disk space
			if (this.checkAvailableDiskSpace)
			{
				if (totalBytes>0 && beans.Count > 0)
				{
					string localDir=((FileToDownloadBean)beans[0]).LocalPath;
					string rootDrive=localDir.Substring(0, localDir.IndexOf(System.IO.Path.VolumeSeparatorChar.ToString()) + 1);

					if (totalBytes>=Util.DiskUtilities.AvailableDiskSpace(rootDrive))
						throw new NotEnoughDiskSpace("Insufficient disk space");
				}
			}

			this.Logger.Log(Level.Info, "Total amount of bytes to download: "+totalBytes.ToString());
		}




		/// <summary>
		/// By sending a HEAD request determines the size of a URL resource.
		/// If the file does not exist it will return -1.
		/// </summary>
		/// <param name="url">Url to requet a HEAD to and determine the size.</param>
		/// <returns>Returns the file size or -1 if there was a problem.</returns>
		public long GetFileSize(string url)
		{
            ConnectionSettingsBean con = null;
			
			try
			{
				FileToDownloadBean bean=new FileToDownloadBean();
				bean.ServerPath=url;
                con = this.connectionSettings.GetConnectionForURL( url );
                IFileDownloader httpsClient = FactoryFileDownloader.GetInstance(con);
				bean.LocalPath="";
				httpsClient.connectionSettingsBean=con;
				httpsClient.Certificates=this.Certificates;
				httpsClient.fileToDownloadBean=bean;
				httpsClient.AllowRedirect=true;				
				httpsClient.Method="HEAD";
				httpsClient.WriteResponseErrorStream=false;
				this.Logger.Log(Level.Info, "Https unique identifier: User-Agent," + this.userAgent);
				if(this.userAgent!=null)
					httpsClient.AddHeader(HttpsFileDownloader.USER_AGENT, this.userAgent);

				httpsClient.Logger=this.Logger;
				httpsClient.StartDownload();

				string len=httpsClient.GetHeader("Content-Length");
				
				if(len!=null)
					return long.Parse(len);
				else
					return -1;
			}
			catch(WebException we)
			{
				this.logger.Log(Level.Fine, we.Status.ToString()+", "+((int)we.Status).ToString());
				return -1;
			}
			catch(Exception e)
			{
                if (e is ProxyConnectionException)
                {
                    throw new ConnectException(e.Message);
                }
                
                if (e is ConnectException)
                {
                    throw e as ConnectException;
                }
                
                if (e is DownloadException)
                {
                    throw e as DownloadException;
                }

				if(e is ProxyAuthenticationException || e is ProxyAuthenticationCanceledException || e is CertificateValidationException)
					throw e;

				this.logger.Log(Level.Fine, "An exception ocurred while getting the Content-Length header for "+url, e);
				return -1;
			}
		}
		
		/// <summary>
		/// This method checks if the given url is actually an https url.
		/// </summary>
		/// <param name="url">A string containing the url to check.</param>
		/// <returns>Returns true is the url points to an https url, otherwise it returns false.</returns>
		private bool IsHttpsProtocol(String url)
		{
			try
			{
				System.Uri uri=new Uri(url);
				if(!Util.StringUtilities.Compare(uri.Scheme, System.Uri.UriSchemeHttps, true))
					return false;
			}
			catch(Exception e)
			{
				if (this.logger.IsLoggeable(Level.Fine))				
					this.logger.Log(Level.Fine, "Invalid url: "+url+", exception: "+e.Message);

				return false;
			}

			return true;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the list of FileToDownloadBean.
		/// </summary>
		public System.Collections.IList FileToDownloadBeanList
		{
			get{return this.fileToDownloadBeanList; }
			set{this.fileToDownloadBeanList=value; }
		}

        private bool CacheFile(FileToDownloadBean fileBean)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileBean.LocalPath);
            //Only file with crc will be cache.
            if (fileBean.CRC != null && fileBean.CRC != "")
            {
                if (fileInfo.Exists)
                {
                    this.logger.Log(Level.Fine, fileBean.LocalPath + " is already in the local file system, we will proceed to check the CRC against the current specified CRC for this download-> " + fileBean.CRC);
                    if (Util.CrcGenerator.ValidateCrc( fileBean.LocalPath, fileBean.CRC, true ))
                    {
                        if (this.logger.IsLoggeable(Level.Fine))
                            this.logger.Log(Level.Fine, fileBean.LocalPath + " CRC matched with the local file CRC, this file won't be downloaded");
                        return true;
                    }
                    else
                    {
                        this.logger.Log(Level.Warning, fileBean.LocalPath + " CRC " + fileBean.CRC + " didn't matched with the local file CRC, this file will be downloaded and the current file in the client system will be deleted.");
                        System.IO.File.Delete(fileBean.LocalPath);
                    }
                }
            }else if (System.IO.File.Exists(fileBean.LocalPath))
            {
                this.logger.Log(Level.Warning, fileBean.LocalPath + " does not have a CRC, since it's not a candidate file to be cached, it will be erased.");
                System.IO.File.Delete(fileBean.LocalPath);
            }
            return false;
        }

		public string[] Certificates
		{
			get{return this.certificates; }
			set{this.certificates=value; }
		}

		public long TotalBytes
		{
			get{return this.totalBytes;	}
		}
		
		public long DownloadedBytes
		{
			get
			{
				// If the client is not null, add the amount of bytes downloaded
				// for the current file plus the bytes already downloaded, but
				// not added yet to the variable that accounts for the downloaded bytes.
                if (currentDownloader != null)
                {
                    return currentDownloader.DownloadedBytes + downloadedBytes;
                }
                else
                {
                    return downloadedBytes;
                }
			}
		}

		public long RemainingBytes
		{
			get{return this.totalBytes-this.downloadedBytes;}
		}

		public int Progress
		{
			get
			{
				try
				{
					// If the process was completed then return 100
					if (finished)
						return 100;

					// If the current downloader is null, return the progress simply based on the 
					// total vs. downloaded bytes.
                    if (currentDownloader == null)
                    {
						if (totalBytes==0)
							return 0;
						else
							return (int)(((double)(downloadedBytes)/totalBytes)*100);
                    }
			
					// If there are no downloaded bytes so far and the current client is null then return 0
					if (downloadedBytes==0 && currentDownloader==null)
						return 0;

					return (int)((double)(downloadedBytes+currentDownloader.DownloadedBytes)/totalBytes*100);

				}
				catch
				{
					return 0;
				}
			}
		}

		public int BlockSize
		{
			set{this.blockSize=value;}
		}

		public int RetryLimit
		{
			set{this.retryLimit=value;}
		}

		public int RetryWaitTime
		{
			set{this.retryWaitTime=value;}
		}

		public ILogger Logger
		{
			get{return this.logger;}
			set{this.logger=value;}
		}

		public Telrevex.ConnectionSettings.IConnectionSettings ConnectionSettingsHandler
		{
			set{this.connectionSettings=value;}
		}

		public bool CheckAvailableDiskSpace
		{
			set{this.checkAvailableDiskSpace=value;}
		}

		public string UserAgent
		{
			set{this.userAgent=value;}
		}

		#endregion

		#region Main

		/// <summary>
		/// Only for test purpose.
		/// </summary>
		public static void Main()
		{
			FileToDownloadBean bean=new FileToDownloadBean();
			bean.LocalPath="c:/test/downloads/pack1.exe";
			bean.ServerPath="https://localhost/pack1.exe";
			bean.CRC="7256F21C1AFE0FAC766FC124D3D43CEFF986A045";
            bean.Size = 0;

			FileToDownloadBean bean2=new FileToDownloadBean();
			bean2.LocalPath="c:/test/downloads/java.zip";
			bean2.ServerPath="https://localhost/java.zip";
			bean2.CRC="BD889FC6F07E0D62AC0FF733F688B89B0CF94EEE";
            bean2.Size = 0;

			System.Collections.ArrayList list=new System.Collections.ArrayList();
			list.Add(bean);
			list.Add(bean2);

			string[] certificates={".vendor-one.example", "localhost", ".vendor-two.example"};

			HttpsFileDownloader hf=new HttpsFileDownloader();
			hf.fileToDownloadBeanList=list;
			hf.Certificates=certificates;
			hf.BlockSize=1024;

			System.Threading.Thread thread2=new System.Threading.Thread(new System.Threading.ThreadStart(hf.StartDownloadProcess));
			thread2.Start();
			
			//Progress class simulates the Download class
			ProgressClass p=new ProgressClass(hf);			
		}
		#endregion
	}

    class ProgressClass
    {
        //Class for testing HttpsFileDownloader process
        public ProgressClass(HttpsFileDownloader downloader)
        {
            try
            {

                Console.WriteLine("Start: " + downloader.Progress);
                while (downloader.Progress < 100)
                {
                    Console.Write("Progress: " + downloader.Progress + "%. ");
                    // Show the bytes
                    if (downloader.TotalBytes != 0)
                        Console.Write(downloader.DownloadedBytes + " / " + downloader.TotalBytes);
                    Console.WriteLine();

                    System.Threading.Thread.Sleep(500);

                }
            }
            catch (Exception)
            {				
                Console.ReadLine();				
            }
            Console.WriteLine("Fuera del while");
            Console.ReadLine();
        }

    }
}

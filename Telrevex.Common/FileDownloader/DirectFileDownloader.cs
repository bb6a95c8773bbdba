using System;
using System.Runtime.Remoting.Lifetime;
using System.Net;
using System.Collections;
using System.Text;
using System.IO;

using Telrevex.ConnectionSettings;
using Telrevex.Util.Log;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Direct connection implementation
	/// </summary>
	public class DirectFileDownloader : DownloadReporter, IFileDownloader
	{
		
		/// <summary>
		/// The logger for this class.
		/// </summary>
		private ILogger logger;
		
		/// <summary>
		/// Some constants.
		/// </summary>
		private const string HEAD_METHOD = "HEAD";
		private const string ACCEPT = "Accept";
		private const string CONTENT_TYPE = "Content-Type";
		private const string CONTENT_LENGTH = "Content-Length";
		private const string USER_AGENT = "User-Agent";

		/// <summary>
		/// The httpwebrequest response.
		/// </summary>
		private int responseStatus;
		
		/// <summary>
		/// The total size of the file to download.
		/// </summary>
		private long totalBytes=0;
		
		/// <summary>
		/// The downloaded file size.
		/// </summary>
		private long downloadedBytes=0;
		
		/// <summary>
		/// Flag to cancel the download.
		/// </summary>
		private bool cancel=false;

		/// <summary>
		/// Connection settings.
		/// </summary>
		private ConnectionSettingsBean connectionBean;
		
		/// <summary>
		/// Download configuration.
		/// </summary>
		private FileToDownloadBean fileBean;

		
		/// <summary>
		/// Content of the body in an HTTP/POST request.
		/// </summary>
		private string request;
		
		/// <summary>
		/// Holds the http method, should be HEAD, POST, GET.
		/// </summary>
		private string method;

		private bool writeErrorStream = true;
		
		/// <summary>
		/// Http request object.
		/// </summary>
		private HttpWebRequest webRequest;

		/// <summary>
		/// Http response object.
		/// </summary>
		private HttpWebResponse webResponse;
		
		/// <summary>
		/// Bytes to read in each step of the download.
		/// </summary>
		private int blockSize=4096;
		
		/// <summary>
		/// Configuration to allow or disable redirects.
		/// </summary>
		private bool allowAutoRedirect=true;
		
		/// <summary>
		/// Maximum redirects allowed for this connection.
		/// </summary>
		private int maxRedirects=6;		

		/// <summary>
		/// Request headers.
		/// </summary>
		private Hashtable requestHeaders;

		/// <summary>
		/// Certificate chain for this session.
		/// </summary>
		private string[] certificates;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public DirectFileDownloader()
		{
		}

		/// <summary>
		/// Start the download.
		/// </summary>
		public void StartDownload()
		{
			FileStream stream = null;
			try
			{
				//Check the file to download
				if ( (fileBean == null) || (fileBean.ServerPath == null) )
				{
					Logger.Log(Level.Severe,"The FileToDownloadBean instance is null or does not contains a Server Path");
					String localPath = String.Empty;
					if ( fileBean != null && fileBean.LocalPath !=null)
						localPath = fileBean.LocalPath;
					throw new NullReferenceException("No server path specified for: "+localPath);
				}
				
				//Check the local path
				if ( fileBean.LocalPath == null )
				{
					Logger.Log(Level.Severe,"No directory set in the target(local) system.");
					String serverPath = String.Empty;
					if (fileBean.ServerPath != null)
						serverPath = fileBean.ServerPath;
					throw new NullReferenceException("No local path specified for: "+serverPath);
				}
				
				if(cancel)
					return;
				
				//Request to the url
				if(Logger.IsLoggeable(Level.Info))
					Logger.Log(Level.Info,"Uri to download-> "+fileBean.ServerPath);
				TotalBytes=fileBean.Size;
				
				if(cancel)
					return;
				
				webRequest = (HttpWebRequest)WebRequest.Create(fileBean.ServerPath);

				//Setting the proxy
				WebProxy proxy = GetProxy(connectionBean);

				if (cancel)
					return;

				if (proxy != null)
					webRequest.Proxy = proxy;
				else
					webRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();

				SetRequestHeaders();

				if(cancel)
					return;

				webRequest.AllowAutoRedirect=this.AllowRedirect;

				if (this.method != null)
					webRequest.Method=this.Method;

				if (Request != null)
				{
					try
					{
						
						char[] string_chars = Request.ToCharArray();
						int total_chars = string_chars.Length;
						int contentLength = 0;
						contentLength = System.Text.Encoding.UTF8.GetByteCount(
							string_chars, 0, total_chars);

						webRequest.ContentLength=contentLength;
			
						if(cancel)
							return;

						Stream writeStream = webRequest.GetRequestStream(); 
						
						//Write the request.
						if ( writeStream != null && writeStream.CanWrite)
						{
							byte[] requestToWrite =System.Text.Encoding.UTF8.GetBytes(Request);
							writeStream.Write(requestToWrite, 0, requestToWrite.Length);
						}
						else
						{
							Logger.Log(Level.Severe,"Was not possible to write in the stream for the current request.");
							throw new DownloadException("Was not possible to write in the stream for the current request.");
						}
						
						if ( writeStream !=null )
							writeStream.Close();
						
					}
					catch(IOException ioex)
					{
						Logger.Log(Level.Severe,"IO Exception seting the request: "+request, ioex);
						throw new DownloadException("An error happened while writing the POST content",ioex);
					}
					catch (NotSupportedException nsex)
					{
						Logger.Log(Level.Severe,"Not supported operation exception", nsex);
						throw new DownloadException("Not supported operation exception",nsex);
					}
					catch (Exception ex)
					{
						if (ex is DownloadException)
							throw ex;
						Logger.Log(Level.Severe,"Unexpected exception setting the request-> "+request, ex);
						throw new DownloadException("Exception setting the request content");
					}
				}
				
				if(Logger.IsLoggeable(Level.Info))
					Logger.Log(Level.Fine,"The current download will start in "+DownloadedBytes+" bytes.");
				
				if(cancel)
					return;
				
				webRequest.AddRange(DownloadedBytes);
				webResponse =(HttpWebResponse)webRequest.GetResponse();
				
				if(cancel)
					return;
				
				Stream responseStream=webResponse.GetResponseStream();
				
				if(cancel)
					return;
				
				//Configuration of the local file.
				if ( webRequest.Method != DirectFileDownloader.HEAD_METHOD )
				{
					string localPath=(fileBean.LocalPath).Replace(@"\" , "/");
					logger.Log(Level.Info, "Local path set to: "+localPath);
					FileInfo file=new FileInfo(localPath);
					
					if (logger.IsLoggeable(Level.Info))
						logger.Log(Level.Info,"The folder structure for the current download is: "+file.Directory);
					
					if ( !( file.Directory.Exists ) )
					{
						if(logger.IsLoggeable(Level.Info))
								logger.Log(Level.Fine,"The directory structure: "+file.DirectoryName+", does not exist, it will be created");
						
						if(cancel)
							return;
						
						Directory.CreateDirectory(file.DirectoryName);
						if(logger.IsLoggeable(Level.Info))
								logger.Log(Level.Fine,"The directory structure: "+file.DirectoryName+" created successfully");
					}
	
					if((DownloadedBytes == 0) || !File.Exists(localPath) || webResponse.StatusCode != HttpStatusCode.PartialContent)
					{
						if (webResponse.StatusCode != HttpStatusCode.PartialContent)
							this.downloadedBytes = 0;
						stream= new FileStream(localPath,FileMode.Create);
					}
					else
					{
						stream = new FileStream(localPath,FileMode.OpenOrCreate);
						stream.Seek(this.downloadedBytes,SeekOrigin.Begin);
					}
				}
				
				if(cancel)
					return;
				
				//Download File.
				DownloadFile(responseStream, stream);
				
				if(cancel)
					return;
				
				responseStatus = (int)webResponse.StatusCode;

				if(Logger.IsLoggeable(Level.Info))
					Logger.Log(Level.Info,"Download for: "+fileBean.ServerPath+" finished with status code: "+ responseStatus);

				if ( stream !=null )
					stream.Close();
				responseStream.Close();
				webResponse.Close();

				if (cancel)
					return;
			}
			catch (WebException ex)
			{
				if(Logger.IsLoggeable(Level.Info))
					Logger.Log(Level.Info,"Error for-> "+fileBean.ServerPath+"\n"+ex.Message, ex);
				if ((ex != null) && (ex.Status == WebExceptionStatus.TrustFailure))
				{
					throw new CertificateValidationException("Error at DirectFileDownloader when validating certificates, or a secure channel cannot be established.");
				}
				if ( ex.Response !=null )
				{
					responseStatus=(int)((HttpWebResponse)ex.Response).StatusCode;
					
					if (this.writeErrorStream && this.downloadedBytes == 0)
					{
						Stream readStream = null;
						FileStream writeStream = null;
						try
						{
							readStream = ex.Response.GetResponseStream();
							writeStream = new FileStream(fileBean.LocalPath, FileMode.Create);

							if(cancel)
								return;
				
							DownloadFile(readStream,writeStream);
						}
						catch
						{
							logger.Log(Level.Fine,"Can't read/write the error response stream");
						}
						finally
						{
							if (readStream != null)
								readStream.Close();
							if (writeStream != null)
								writeStream.Close();

							if (ex.Response !=null)
								ex.Response.Close();
						}
					}

				}
			}
			catch (ProtocolViolationException pe)
			{
				logger.Log(Level.Severe, "Protocol Error: "+ pe.Message, pe);
				throw pe;
			}
			catch (UriFormatException ue)
			{
				logger.Log(Level.Severe, "URI Format Error: "+ ue.Message, ue);
				throw ue;
			}
			catch (NotSupportedException ns)
			{
				logger.Log(Level.Severe, "Unknown Protocol: "+ ns.Message, ns);
				throw ns;
			}
			catch (IOException iox)
			{
				logger.Log(Level.Severe, "I/O Error: "+ iox.Message, iox);
				throw iox;
			}
			catch (ProxyAuthenticationCanceledException pac)
			{
				logger.Log(Level.Severe, "The user canceled when autenticating with the proxy.");
				throw pac;
			}
			finally
			{
				if ( webResponse != null )
					webResponse.Close();
				if ( stream != null )
					stream.Close();
			}
		}
		
		/// <summary>
		/// Cancel the download.
		/// </summary>
		public void CancelDownload()
		{
			this.cancel=true;
		}
		
		/// <summary>
		/// Adds a new http header in the request.
		/// </summary>
		public void AddHeader(string header, string val)
		{
			if(requestHeaders==null)
				requestHeaders=new Hashtable();
			requestHeaders.Add(header,val);
		}
		
		/// <summary>
		/// Returns a http header in the response.
		/// </summary>
		public string GetHeader(string header)
		{
			if (webResponse != null)
				return webResponse.Headers[header];
			else
				return null;
		}
		
		/// <summary>
		/// Getter/Setter for the allow redirect flag.
		/// </summary>
		public bool AllowRedirect
		{
			set
			{
				allowAutoRedirect=value;
			}
			get
			{
				return allowAutoRedirect;
			}
		}
		
		/// <summary>
		/// Getter for the Response status.
		/// </summary>
		public int ResponseStatus
		{
			get
			{
				return responseStatus;
			}
		}
		
		/// <summary>
		/// Setter for the connection settings.
		/// </summary>
		public ConnectionSettingsBean connectionSettingsBean
		{
			set
			{
				this.connectionBean=value;
			}
		}
		
		/// <summary>
		/// Setter for the file download bean.
		/// </summary>
		public FileToDownloadBean fileToDownloadBean
		{
			set
			{
				this.fileBean=value;
			}
		}
		
		/// <summary>
		/// Setter/Getter for the request content.
		/// </summary>
		public string Request
		{
			set
			{
				this.request=value;
			}
			get
			{
				return request;
			}
		}
		
		/// <summary>
		/// Setter/Getter for the method to request.
		/// </summary>
		public string Method
		{
			set
			{
				this.method=value;
			}
			get
			{
				return method;
			}
		}
		
		/// <summary>
		/// Setter/Getter for the file size.
		/// </summary>
		public long TotalBytes
		{
			set
			{
				this.totalBytes=value;
			}
			get
			{
				return totalBytes;
			}
		}
		
		/// <summary>
		/// Getter for the bytes downloaded.
		/// </summary>
		public long DownloadedBytes
		{
			get
			{
				return downloadedBytes;
			}
		}
		
		/// <summary>
		/// Setter/Getter for the certificate chain.
		/// </summary>
		public string[] Certificates
		{
			get
			{
				return certificates;
			}
			set
			{
				this.certificates = value;
			}
		}
		
		/// <summary>
		/// Setter/getter for the maximum redirects.
		/// </summary>
		public int MaxRedirects
		{
			set
			{
				this.maxRedirects=value;
			}
			get
			{
				return maxRedirects;
			}
		}
				
		/// <summary>
		/// Setter/getter for the block size.
		/// </summary>
		public int BlockSize
		{
			set
			{
				this.blockSize=value;
			}
			get
			{
				return blockSize;
			}
		}
		
		/// <summary>
		/// Logger instance.
		/// </summary>
		public ILogger Logger
		{
			set
			{
				this.logger=value;
			}
			get
			{
				return logger;
			}
		}

		public bool WriteResponseErrorStream
		{
			set
			{
				this.writeErrorStream = value;
			}
		}

		/// <summary>
		/// Internal method to write the response in a file.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="fstream"></param>
		private void DownloadFile(Stream stream, FileStream fstream)
		{
			try
			{
				
			int bytesRead=0;
			long totalRead=0;
			byte[] buffer=new byte[BlockSize];
			bytesRead=stream.Read(buffer,0,this.BlockSize);
			
				while ( (bytesRead >0) && (!cancel) )
				{
					downloadedBytes+=bytesRead;
					fstream.Write(buffer,0,bytesRead);
					totalRead+=bytesRead;
					
					//Return the callback with the current dl status
					ReturnDownloadedSize(totalRead);
					
					bytesRead=stream.Read(buffer,0,BlockSize);
				}
			}
			catch (Exception ex)
			{
				if ( fstream != null )
					fstream.Close();
				Logger.Log(Level.Severe,"Exception while reading from the response stream",ex);
				throw ex;
			}
		}
		
		//Helper methods

		/// <summary>
		/// Checks the kind of proxy
		/// </summary>

		WebProxy GetProxy(ConnectionSettingsBean connBean)
		{
			WebProxy proxy = null;
			NetworkCredential credentials = null;
			if (connBean.ConnectionType == CONNECTION_TYPE.DIRECT)
			{
				logger.Log(Level.Fine, "Connection type set to DIRECT in ConnectionSettingsBean");
				return null;
			}
			else if (connBean.ConnectionType == CONNECTION_TYPE.SOCK)
			{
				Logger.Log(Level.Severe, "Unexpected error, you shouldn't have a Socks proxy configuration when using a DirectFileDownloader instance.");
				throw new ConnectException("Can't use this implementation to connect with a Socks proxy");
			}
			else 
			{
				if (connBean.HostAddress != null)
				{
					logger.Log(Level.Fine, "The proxy server is-> "+connBean.HostAddress);
					if (connBean.HostPort != 0)
					{
						logger.Log(Level.Fine, "The host port is-> "+connBean.HostPort);
						proxy = new WebProxy(connBean.HostAddress, connBean.HostPort);
					}
					else
					{
						proxy = new WebProxy(connBean.HostAddress);
					}
					if (connBean.NeedsAuthentication)
					{
						logger.Log(Level.Fine, "The proxy server requires authentication");
						if (connBean.User != null)
						{
							if (connBean.Password != null)
							{
								logger.Log(Level.Finer, "Password set to connect to the proxy server");
								credentials = connBean.NetworkCredential(connBean.User, connBean.Password);
							}
							else
							{
								logger.Log(Level.Finer, "No password set to connect to the proxy server");
								credentials = connBean.NetworkCredential(connBean.User, "");
							}
							proxy.Credentials = credentials;
						}
						else
						{
							logger.Log(Level.Finest, "Authentication required but not User was provided");
							throw new ConnectException("Authentication required but not User was provided");
						}
					}
				}
				else
				{
					logger.Log(Level.Finest, "The connection type was to a proxy server but not HostAddress was provided");
					throw new ConnectException("The connection type was to a proxy server but not HostAddress was provided");
				}
			}
			return proxy;
		}
		
		/// <summary>
		/// Sets the request in the connection.
		/// </summary>
		private void SetRequest()
		{
			Stream writeStream = webRequest.GetRequestStream();
			if (writeStream != null)
			{
				try
				{ 
					byte[] requestToWrite=Encoding.ASCII.GetBytes(request);
					writeStream.Write(requestToWrite, 0, requestToWrite.Length);
				}
				catch {}
				writeStream.Close();
			}
		}
		
		/// <summary>
		/// Sets the request headers in the webRequest.
		/// </summary>
		private void SetRequestHeaders()
		{
			if (requestHeaders != null)
			{
				IDictionaryEnumerator reqHeaders = requestHeaders.GetEnumerator();
				while (reqHeaders.MoveNext())
				{
					string header = (string)reqHeaders.Entry.Key;
					string val = (string)reqHeaders.Entry.Value;
					try
					{
						switch (header)
						{
							case ACCEPT:
								webRequest.Accept = val;
								break;
							case CONTENT_TYPE:
								webRequest.ContentType = val;
								break;
							case CONTENT_LENGTH:
								webRequest.ContentLength = int.Parse(val);
								break;
							case USER_AGENT:
								webRequest.UserAgent = val;
								break;
							default:
								webRequest.Headers.Add((string)reqHeaders.Entry.Key, (string)reqHeaders.Entry.Value);
								break;
						}
					}
					catch (Exception e)
					{
						logger.Log(Level.Severe, "An error ocurred while setting the header: "+header, e);
					}
				}
			}
		}

		/// <summary>
		/// Setter for external callback.
		/// </summary>
		/// <param name="downDelegate"></param>
		public void SetDownloadDelegate(downloadingDelegate downDelegate)
		{
			this.downDelegate = downDelegate;
		}
	}
}

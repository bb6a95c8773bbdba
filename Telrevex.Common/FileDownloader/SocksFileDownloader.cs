/*
 * Downloads one file through a SOCKS proxy by configuring a SocksConnector and driving it through
 * connect, request, certificate check and response. Callers set the connection settings, the file
 * bean, Logger and usually Certificates through the setters before calling StartDownload, which
 * logs through the logger at once. StartDownload checks the paths, prepares the local directory
 * and pushes proxy, server, object, block size, certificates and request text into the connector.
 * It then sends the headers gathered by AddHeader, checks the server subject and lets Download
 * read the response and parse its headers for GetHeader. DownloadedBytes and CancelDownload work
 * on the same connector while it runs.
 */
using System;
using System.Collections;
using SocksSSLConnector;
using Telrevex.ConnectionSettings;
using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.Helpcenter.LocalRepositoryIndexProcessor;

namespace Telrevex.FileDownloader
{
  	public class SocksFileDownloader : DownloadReporter, IFileDownloader
  	{
  	    const string METHOD = null;
        private String request;
  		SocksConnector socksConnector;
  		private ConnectionSettingsBean connectionBean;
        private FileToDownloadBean fileBean;

        /// <summary>
        /// Passed to the connector on each StartDownload; the BlockSize setter replaces this
        /// default of 4096.
        /// </summary>
        private int blockSize = 4096;
        /// <summary>
        /// Created lazily by AddHeader, so it stays null when no header was added and
        /// SetRequestHeaders then sends none.
        /// </summary>
        private Hashtable requestHeaders;
        private String method;
        /// <summary>
        /// Filled only by SetResponseHeaders after a response is read, so it is null before a
        /// download.
        /// </summary>
        private Hashtable webResponse;
        private bool allowAutoRedirect = true;
        private int maxRedirects = 6;
        /// <summary>
        /// Parsed from the connector only when writeErrorStream is false; otherwise it keeps its
        /// last value, starting at 0.
        /// </summary>
        private int responseStatus = 0;
		private long totalBytes  = 0;
        /// <summary>
        /// When true, the response status is not checked and the response is read whatever the
        /// status.
        /// </summary>
        private bool writeErrorStream = true;

        /// <summary>
        /// Static, so the list set through Certificates on any instance is the one every instance
        /// validates against.
        /// </summary>
        private static string[] certificates;
        private ILogger logger;

        public SocksFileDownloader()
  		{
  			socksConnector = new SocksConnector();
  		}

        private string ProxyName
        {
            get
            {
                return String.Format("socks={0}:{1}" ,connectionBean.HostAddress, connectionBean.HostPort);
            }
        }

        private string ServerName
        {
            get
            {
                System.Uri uri = new Uri(fileBean.ServerPath);
                return uri.Host;
            }
        }

        private string ObjectName
        {
            get
            {
                return (fileBean != null)
                    ? (fileBean.ServerPath != null) ? new Uri(fileBean.ServerPath).AbsolutePath : null
                    : null;               
            }
        }

        public void SetDownloadDelegate(downloadingDelegate downDelegate)
        {
            this.downDelegate = downDelegate;
        }

         /// <summary>
         /// The value is cast to uint before reaching the connector, so only its low 32 bits are
         /// passed.
         /// </summary>
         public  long AddRange
        {
            set
            { 
                socksConnector.AddRange((uint)value);
            }
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException if the same header name is added twice.
        /// </summary>
        public void AddHeader(String header, String val)
        {
            if (requestHeaders == null)
            {
                requestHeaders = new Hashtable();
            }
            requestHeaders.Add(header, val);
        }
        
        /// <summary>
        /// Returns null before a download has completed or when the name is absent; lookups are
        /// case-sensitive.
        /// </summary>
        public String GetHeader(String headerKey)
        {
            if (webResponse != null)
            {
                return (String)webResponse[headerKey];
            }
            return null;
        }

        public void StartDownload()
        {
            logger.Log(Level.Info, "Starting the download process");

            try
            {
                    // A missing server path is reported with the local path, when known, to
                    // identify the file.
                    if (fileBean == null || fileBean.ServerPath == null)
                    {
                        Logger.Log(Level.Severe, "The FileToDownloadBean instance is null or does not contains a Server Path");
                        string path = string.Empty;
                        if (fileBean != null && fileBean.LocalPath != null)
                        {
                            path = fileBean.LocalPath;
                        }
                        throw new NullReferenceException(string.Format("No server path specified for: {0}", path));
                    }
                    if (fileBean.LocalPath == null)
                    {
                        Logger.Log(Level.Severe, "No directory set in the target(local) system.");
                        string path = string.Empty;
                        if (fileBean.ServerPath != null)
                        {
                            path = fileBean.ServerPath;
                        }
                        throw new NullReferenceException("No local path specified for: " + path);
                    }
                // Seeds TotalBytes from the size recorded on the bean.
                totalBytes = fileBean.Size;
                socksConnector.AllowAutoRedirect(allowAutoRedirect);
                // A failure to create the directory is only logged; the download still proceeds.
                if (fileBean.LocalPath.Length > 0)
                {
                    string l_sDirectory = System.IO.Path.GetDirectoryName(fileBean.LocalPath);
                    if (l_sDirectory != null && l_sDirectory.Length > 0 && !System.IO.Directory.Exists(l_sDirectory))
                    {
                        try
                        {
                            System.IO.Directory.CreateDirectory(l_sDirectory);
                        }
                        catch (Exception ex)
                        {
                            logger.Log(Level.Warning, "The directory " + l_sDirectory + " specified in the local path " + fileBean.LocalPath + " could not be created", ex);
                        }
                    }
                }
                // Backslashes become forward slashes, so "C:\tmp\a.zip" is passed as
                // "C:/tmp/a.zip".
                socksConnector.LocalPath(fileBean.LocalPath.Replace(@"\", "/"));
                logger.Log(Level.Info, string.Format("Local path = {0}", fileBean.LocalPath));
                // Without a Method value the connector keeps whatever method it already has.
                if (method != null)
                {
                    socksConnector.Method(method);
                }
                socksConnector.url = fileBean.ServerPath;
                logger.Log(Level.Info, "File to download = " + fileBean.ServerPath);
                socksConnector.ProxyName(ProxyName);
                logger.Log(Level.Info, "Proxy name = " + ProxyName);
                socksConnector.ServerName(ServerName);
                socksConnector.ObjectName(ObjectName);
                socksConnector.BlockSize(blockSize);
                socksConnector.Certificates(certificates);
                socksConnector.Request(request);
                logger.Log(Level.Info, "Requested headers = " + request);
                // The connection is opened first, then the headers are added, then the request is
                // sent.
                socksConnector.SocksWebConnect();
                SetRequestHeaders();
                // If the request call returns false, the certificate and status checks are skipped
                // and Download still runs.
                if (socksConnector.SocksWebRequest())
                {
                    logger.Log(Level.Info, string.Format("Subject info {0}", socksConnector.SubjectInfo));
                    // Handles are closed before throwing so the failed connection is released.
                    if (!CertificateValidation(socksConnector.SubjectInfo))
                    {
                        logger.Log(Level.Severe, "Invalidate Certificates recieved from the server");
                        socksConnector.CloseInternetHandles();
                        throw new CertificateValidationException("Invalidate Certificates recieved from the server");
                    }
                    // If parsing fails, the old status (initially 0) is kept and fails the range
                    // test; a 404 returns without downloading, a 302 passes.
                    if (!writeErrorStream)
                    {
                        try
                        {
                            this.responseStatus = Int32.Parse(socksConnector.ResponseStatus());
                        }
                        catch (Exception)
                        {
                        }
                        if (this.responseStatus < 200 || this.responseStatus >= 400)
                        {
                            socksConnector.CloseInternetHandles();
                            logger.Log(Level.Warning, String.Format("WebResonse error. Response status: {0}", this.responseStatus));
                            return;
                        }
                    }
                }
                Download();
            }
            catch(Exception exception)
            {
                // Logs the connector's own error text and code alongside the message, then
                // rethrows so the caller sees the failure.
                logger.Log(Level.Severe, "An Error ocurred while downoading the file " + ObjectName + " Error message = " + socksConnector.GetError() + " error code = " + socksConnector.GetErorCode());
                throw exception;
            }
        }
        /// <summary>
        /// Errors raised while cancelling are logged and not passed to the caller.
        /// </summary>
        public void CancelDownload()
        {
            try
            {
                if (socksConnector != null)
                {
                    logger.Log(Level.Info, "Canceling the download " + ObjectName);
                    socksConnector.Cancel();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Level.Severe, ex.Message);
            }
        }

        public int ResponseStatus
        {
            get
            {
                return this.responseStatus;
             }
        }

        public bool AllowRedirect
        {
            set
            { 
             allowAutoRedirect = value; 
            }
        }

        public ConnectionSettingsBean connectionSettingsBean
        {
            set
            { 
                this.connectionBean = value;
            }
        }

        public FileToDownloadBean fileToDownloadBean
        {
            set
            { 
                this.fileBean = value;
            }
        }

        public String Request
        {
            set
            { 
                this.request = value;
            }
        }

        public String Method
        {
            set
            { 
                this.method = value;
            }
        }

        public long TotalBytes
        {
            get 
            {
                return this.totalBytes;
            }
            set
            {
                this.totalBytes = value;
            }
        }

        /// <summary>
        /// Reads progress live from the connector; an exception while reading yields 0.
        /// </summary>
        public long DownloadedBytes
        {
            get 
            {
                try
                {
                    if (socksConnector != null)
                    {
                        return socksConnector.Progress();
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(Level.Severe, ex.Message);
                }
                return 0;
            }
        }

        public String[] Certificates
        {
            set 
            {
                certificates = value;
            }
        }

        public Int32 MaxRedirects
        {
            set 
            {
                maxRedirects = value;
            }
        }

        public Int32 BlockSize
        {
            set 
            {
                blockSize = value;
            }
        }

        public Telrevex.Util.Log.ILogger Logger
        {
            get{ return logger;}
            set{ logger = value;}
        }

        public bool WriteResponseErrorStream
        {
            set 
            {
                writeErrorStream = value;
            }
        }


        /// <summary>
        /// True when the server subject belongs to any configured certificate; with no list set the
        /// loop throws, the catch swallows it and the result is false.
        /// </summary>
        private bool CertificateValidation(String certificate)
        {
            try
            {
                foreach (string cert in certificates)
                {
                    if (CertificateValidator.SubjectBelongsTo(certificate, cert))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                System.Console.WriteLine("Exception in the CertificateValidator class");
            }
            return false;
        }

        /// <summary>
        /// Errors here are only logged, so StartDownload returns normally even when reading the
        /// response fails.
        /// </summary>
        private void Download()
        {

            try
            {
                logger.Log(Level.Info, "Download started");
                socksConnector.SocksWebResponse();
                SetResponseHeaders();
            }
            catch(Exception exception)
            {
                logger.Log(Level.Severe, exception.Message);
            }
        }

        /// <summary>
        /// Each entry is sent separately as "Key: Value" followed by "\n\r", in Hashtable
        /// enumeration order rather than the order added.
        /// </summary>
        private void SetRequestHeaders()
        {
            String headerString = "";
            try
            {
                if (null != requestHeaders)
                {
                    IDictionaryEnumerator headerEnumerator = requestHeaders.GetEnumerator();
                    while (headerEnumerator.MoveNext())
                    {
                        headerString = headerEnumerator.Key + ": " + headerEnumerator.Value + "\n\r";
                        socksConnector.AddRequestHeaders(headerString);
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Log(Level.Warning, "Error ocurred formating the header for the WebRequest",exception);
            }
        }

        /// <summary>
        /// Splits the raw header text on '\n', takes text before the first colon as the name and
        /// the trimmed rest as the value, so "Content-Type: text/plain\r" becomes "Content-Type"
        /// and "text/plain".
        /// </summary>
        private void SetResponseHeaders()
        {
            try
            {
                webResponse = new Hashtable();
                String headers = socksConnector.responseHeaders;

                this.webResponse.Add("Content-Length", socksConnector.ContentLength);
                webResponse = new Hashtable();
                string[] headerLines = headers.Split('\n');
                foreach (String line in headerLines)
                {
                    int l_nIndex = line.IndexOf(":");
                    // Lines without a colon, such as the status line, and lines starting with a
                    // colon are skipped.
                    if (l_nIndex > 0)
                    {
                        // A repeated header name makes Add throw; the catch leaves the entries
                        // parsed so far in the table.
                        webResponse.Add(line.Substring(0, l_nIndex).Trim(), line.Substring(l_nIndex + 1).Trim());
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                logger.Log(Level.Warning, "An error ocurred quering server for headers");
            }
        }
        private void SetCertificates()
        {
            try
            {
                if (!CertificateValidator.Equals(certificates))
                {
                    Logger.Log(Level.Info, "Setting certificates...");
                }
            }
            catch (Exception exception)
            {
                Logger.Log(Level.Severe, "An error ocurred while setting the digital certificates for this download", exception);
            }
        }
    }
}

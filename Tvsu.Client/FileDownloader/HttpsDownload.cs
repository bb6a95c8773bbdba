/*
 * Downloads one file over HTTP or HTTPS with HttpWebRequest into a temp file, resuming from the
 * byte offset already recorded in FileDownloadInfo. StartDownload runs a retry loop around
 * doDownloadByHttps. On each attempt, doDownloadByHttps calls Init to build a fresh request
 * (proxy, headers, method, retry and block-size settings), sends it with a Range starting at that
 * offset, and passes the response stream to writeToFile, which writes blocks and reports progress.
 * The instance fields webRequest, webResponse, the cancel flag and downloadingstates are shared by
 * these calls. Every stage polls IsCancel between steps, so a Cancel from another thread stops the
 * work at the next check.
 */
using System;
using System.IO;
using System.Net;
using Telrevex;
using Telrevex.ConnectionSettings;
using SocksSSLConnector;
using Telrevex.FileDownloader;
using System.Security.Cryptography.X509Certificates;




namespace Tvsu.FileDownloader
{
    /// <summary>
    /// Summary description for HttpsDownload.
    /// </summary>
    public class HttpsDownload : NetWorkDownloadBase, IFileDownloadBase
    {

        /// <summary>
        /// Replaced by Init on every attempt. setRequestHeaders and doDownloadByHttps use whichever
        /// request Init created last.
        /// </summary>
        private HttpWebRequest webRequest;
        /// <summary>
        /// Holds the response from the latest attempt that got one. It stays referenced after
        /// doDownloadByHttps closes it, and GetResponseHeader reads from it.
        /// </summary>
        private HttpWebResponse webResponse;
        /// <summary>
        /// Only StartDownload moves this between IDLE and DOWNLOADING, under lock(this). Cancel
        /// reads it under the same lock.
        /// </summary>
        private DOWNLOADING_STATES downloadingstates = DOWNLOADING_STATES.IDLE;

   
        /// <summary>
        /// Static, so every instance writes the same value. In BE service mode, writeToFile sets it
        /// to the bytes written so far. After the loop ends short of TotalSize, StartDownload
        /// replaces it with the bytes still missing.
        /// </summary>
        private static long curPackageDownloadSize = 0;
        public static long CurPackageDownloadSize
        {
            set
            {
                curPackageDownloadSize = value;
            }
            get
            {
                return curPackageDownloadSize;
            }
        }



        /// <summary>
        /// The settings are kept for GetProxy, which Init calls on every attempt.
        /// </summary>
        public HttpsDownload(ConnectionSettingsBean hConectBean)
        {
            connectionBean = hConectBean;
        }

        /// <summary>
        /// Add all Request headers.
        /// </summary>
        private void setRequestHeaders()
        {
            // Accept, Content-Type, Content-Length and User-Agent are assigned through their
            // HttpWebRequest properties because WebHeaderCollection.Add rejects these restricted
            // names. Every other entry is added as a raw header. The string casts run before the
            // try, so a non-string key or value is not caught here and propagates to the caller.
            if (requestHeaders != null)
            {
                System.Collections.IDictionaryEnumerator e = requestHeaders.GetEnumerator();

                while (e.MoveNext())
                {
                    String key = (String)e.Entry.Key;
                    String val = (String)e.Entry.Value;
                    try
                    {
                        switch (key)
                        {
                            case ACCEPT:
                                webRequest.Accept = val;
                                break;
                            case CONTENT_TYPE:
                                webRequest.ContentType = val;
                                break;
                            case CONTENT_LENGTH:
                                // int.Parse throws on a non-numeric value. The catch below logs
                                // and skips only this header, so the remaining headers are still
                                // applied.
                                webRequest.ContentLength = int.Parse(val);
                                break;
                            case USER_AGENT:
                                webRequest.UserAgent = val;
                                break;
                            default:
                                webRequest.Headers.Add((String)e.Entry.Key, (String)e.Entry.Value);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Info("An error ocurred while setting the header: " + key, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Return header response from server in WebResponse object from HttpDownloader.
        /// </summary>
        /// <param name="header">header to quering</param>
        /// <returns>header response </returns>
        public String GetResponseHeader(String header)
        {
            // Returns null until an attempt has received a response. After that, it returns the
            // header from the latest response.
            if (webResponse != null)
                return webResponse.Headers[header];

            return null;
        }

        /// <summary>
        /// Make WebProxy
        /// </summary>
        /// <param name="connBean">ConnectionSettingsBean with connection attributtes</param>
        /// <returns>WebProxy with connection atrributes.</returns>
        private WebProxy GetProxy(ConnectionSettingsBean connBean)
        {

            // Returns null for DIRECT, and Init then installs an empty proxy. Otherwise a proxy is
            // built from HostAddress, with the port used only when it is non-zero.
            WebProxy proxy = null;
            NetworkCredential nc = null;

            if (connBean.ConnectionType == CONNECTION_TYPE.DIRECT)
            {
                logger.Info("Connection type set to DIRECT in ConnectionSettingsBean");
                return null;
            }

            // SOCKS settings belong to SocksDownload. Here they raise ConnectException, which
            // reaches StartDownload's catch and marks the file Failed.
            if (connBean.ConnectionType == CONNECTION_TYPE.SOCKS)
            {
                Logger.Info("Unexpected error, you shouldn't have a Socks proxy configuration when using a DirectFileDownloader instance.");
                throw new ConnectException("Can't use this implementation to connect with a Socks proxy");
            }

            if (connBean.HostAddress != null)
            {
                logger.Info("The proxy server is-> " + connBean.HostAddress);
                // A HostPort of 0 means no port was configured, so the single-argument WebProxy
                // constructor is used instead.
                if (connBean.HostPort != 0)
                {
                    logger.Info("The host port is-> " + connBean.HostPort.ToString());

                    proxy = new WebProxy(connBean.HostAddress, connBean.HostPort);
                }
                else
                {
                    proxy = new WebProxy(connBean.HostAddress);
                }

                // When authentication is required, a User must be present. A null Password becomes
                // the empty string rather than failing.
                if (connBean.NeedsAuthentication)
                {
                    logger.Info("The proxy server requires authentication");
                    if (connBean.User != null)
                    {
                        if (connBean.Password != null)
                        {
                            logger.Info("Password set to connect to the proxy server");

                            nc = connBean.NetworkCredential(connBean.User, connBean.Password);
                        }
                        else
                        {
                            logger.Info("No password set to connect to the proxy server");
                            nc = connBean.NetworkCredential(connBean.User, "");
                        }
                        proxy.Credentials = nc;
                    }
                    else
                    {
                        logger.Info("Authentication required but not User was provided");

                        throw new ConnectException("Authentication required but not User was provided");
                    }
                }
            }
            else
            {
                logger.Info("The connection type was to a proxy server but not HostAddress was provided");

                throw new ConnectException("The connection type was to a proxy server but not HostAddress was provided");
            }


            return proxy;
        }

        /// <summary>
        /// cancel download.
        /// </summary>
        public void Cancel()
        {
            // The flag is set only while DOWNLOADING. A Cancel before StartDownload runs, or after
            // it finishes, has no effect, and StartDownload clears the flag when it starts anyway.
            lock (this)
            {
                if (this.downloadingstates == DOWNLOADING_STATES.DOWNLOADING)
                {
                    this.cancel = true;
                }
            }
        }

        /// <summary>
        /// Starts a file download using info from FileDownloadInfo argument.
        /// </summary>
        /// <param name="fileInfo">file attributes for download.</param>
        public void Init(FileDownloadInfo fileInfo)
        {

            try
            {
                // When the file is already complete, the method returns before any request is
                // built. doDownloadByHttps repeats this check and returns before touching
                // webRequest.
                if (IsAlreadyDownload(fileInfo)) return;

                // Begin runs on every attempt because doDownloadByHttps calls Init again on each
                // retry.
                fileInfo.Begin();
                if (IsCancel(fileInfo)) return;

                if (IsCancel(fileInfo)) return;

                // The cast requires an http or https URL. For other schemes, WebRequest.Create
                // returns a different request type and the cast throws.
                webRequest = (HttpWebRequest)WebRequest.Create(fileInfo.Bean.ServerPath);

                WebProxy proxy = GetProxy(this.connectionBean);

                if (proxy != null)
                {
                    webRequest.Proxy = proxy;
                }
                else
                {
                    // The empty proxy makes DIRECT connections bypass any system default proxy.
                    webRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                }

                // The user agent is stored in requestHeaders first. setRequestHeaders then moves
                // it onto webRequest.UserAgent through the USER_AGENT case.
                if (userAgent != null && userAgent != string.Empty)
                {
                    this.AddRequestHeader(NetWorkDownloadBase.USER_AGENT, this.userAgent);
                }

                setRequestHeaders();
                if (IsCancel(fileInfo)) return;

                webRequest.AllowAutoRedirect = AllowRedirect;

                webRequest.Method = Method;
                Logger.Severe("Init method:" + this.method);

                // The method name is compared case-insensitively against HEAD_METHOD. Keep-alive
                // is turned off only for HEAD requests.
                if (this.Method.ToUpper() == HEAD_METHOD)
                {
                    webRequest.KeepAlive = false;
                    Logger.Severe("Init method here i set keepalive to false:" + fileInfo.Bean.ServerPath);
                }

                // These values are re-read on every attempt and are used by StartDownload's loop
                // after the first attempt. An empty or non-numeric setting throws here and fails
                // the whole download.
                retryLimit = int.Parse(NetWorkDownloadBase.em.HTTPSPackageRetryLimit);
                retryWaitTime = int.Parse(NetWorkDownloadBase.em.HTTPSPackageRetryWaitTime);
                // BlockSize changes only for a positive configured value. An empty, zero or
                // negative setting keeps the previous BlockSize.
                if (NetWorkDownloadBase.em.HTTPSPackageBlockSize != null && NetWorkDownloadBase.em.HTTPSPackageBlockSize != string.Empty)
                {
                    int bs = int.Parse(NetWorkDownloadBase.em.HTTPSPackageBlockSize);
                    if (bs > 0)
                    {
                        this.BlockSize = bs;
                    }
                }

            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        public void StartDownload(FileDownloadInfo fileInfo, Telrevex.FileDownloader.downloadingDelegate downDelegate)
        {

            // When Request is non-null, the method returns without starting the loop, changing
            // state or calling End.
            if (this.Request != null) return;

            // Clearing the flag and entering DOWNLOADING happen under the same lock Cancel uses.
            // This discards any stale cancel from an earlier download.
            lock (this)
            {
                this.cancel = false;
                this.downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
            }

            try
            {

                // With retryLimit 3, failures one to three each wait retryWaitTime seconds, and
                // the fourth sets Failed. That allows at most 1 + retryLimit attempts. The logged
                // attempt number is zero-based.
                int tryCount = 0;
                do
                {
                    if (IsCancel(fileInfo)) return;
                    this.doDownloadByHttps(fileInfo, downDelegate);
                    if (IsCancel(fileInfo)) return;

                    // Only NeedRetryAgain repeats the attempt. Any other status ends the loop at
                    // once.
                    if (fileInfo.DlStatus == FileDownloadStatus.NeedRetryAgain)
                    {
                        tryCount++;
                        if (tryCount <= this.retryLimit)
                        {
                            Logger.Info("Failed request in attempt #" + (tryCount - 1) + ", wait for " + this.retryWaitTime + " seconds.");
                            System.Threading.Thread.Sleep(this.retryWaitTime * MILLISECONDS_PER_SECOND);
                        }
                        else
                        {
                            fileInfo.DlStatus = FileDownloadStatus.Failed;
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                    if (IsCancel(fileInfo)) return;
                } while (tryCount <= this.retryLimit);

                // Example: TotalSize 1000 and DownloadSize 600 leave CurPackageDownloadSize at
                // 400, the bytes still missing.
                if (Environment.EnvironmentManager.BEServiceMode && fileInfo.DownloadSize < fileInfo.TotalSize)
                {
                    CurPackageDownloadSize = fileInfo.TotalSize - fileInfo.DownloadSize;
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping an attempt, including a configuration error in Init,
                // marks the file Failed and stops retrying.
                fileInfo.DlStatus = FileDownloadStatus.Failed;
                Logger.Info("An exception ocurred while downloading " + fileInfo.Bean.ServerPath + "\n\tStatus set to FAILED", ex);
                throw ex;
            }
            finally
            {
                // End runs on every exit path, including the early returns after a cancel. The
                // state then returns to IDLE, so later Cancel calls are ignored.
                if (fileInfo != null)
                    fileInfo.End();

                lock (this)
                {
                    this.downloadingstates = DOWNLOADING_STATES.IDLE;
                }
            }
        }

        /// <summary>
        /// Start a file download using FileDownloadInfo in argument.
        /// </summary>
        /// <param name="fileInfo">file data atributes.</param>
        /// <param name="downDelegate">delegated call while downloading, if it's not null.</param>
        private void doDownloadByHttps(FileDownloadInfo fileInfo, Telrevex.FileDownloader.downloadingDelegate downDelegate)
        {
            Stream stream = null;

            // Set when the server ignored the Range request. It tells writeToFile to empty the
            // temp file before writing.
            bool Clear = false;

            try
            {

                Init(fileInfo);



                // A complete file is reported once through the delegate with its full size, and no
                // request is sent.
                if (IsAlreadyDownload(fileInfo))
                {
                    if (downDelegate != null)
                        downDelegate(fileInfo.DownloadSize);
                    return;
                }

                if (IsCancel(fileInfo)) return;

                // This asks for bytes from the stored offset to the end, so an offset of 0
                // requests the whole file.
                webRequest.AddRange(fileInfo.DownloadSize);

                webResponse = (HttpWebResponse)webRequest.GetResponse();



                // A 200 reply to a non-zero offset means the server sent the whole body instead of
                // 206 Partial Content. The offset is reset to 0 and the delegate is called with
                // -999 before writing restarts from the beginning.
                if ((int)fileInfo.DownloadSize != 0 && webResponse.StatusCode == HttpStatusCode.OK)
                {
                    fileInfo.DownloadSize = 0;
                    if (downDelegate != null)
                        downDelegate(-999);
                    Clear = true;
                }

                if (IsCancel(fileInfo)) return;

                stream = webResponse.GetResponseStream();

                if (IsCancel(fileInfo)) return;

                if (IsCancel(fileInfo)) return;

                writeToFile(fileInfo, stream, downDelegate, Clear);
                // The result is discarded. The call only lets IsCancel update fileInfo after the
                // write.
                IsCancel(fileInfo);
            }
            catch (WebException webException)
            {
                // WebExceptions are logged and recorded but not rethrown, except TrustFailure. The
                // attempt then returns normally with DlStatus left as this method found it, so
                // StartDownload's loop decides whether to retry.
                _exceptionMessage = webException.Message;
                if (webException.InnerException != null)
                {
                    Logger.Severe("doDownloadByHttps InterExcpetion content string:" + webException.InnerException.ToString() + " uri:" + fileInfo.Bean.ServerPath);
                    if (webException.InnerException is WebException)
                    {
                        WebException WebInnerExcpetion = webException.InnerException as WebException;
                        if (WebInnerExcpetion.Response != null)
                        {
                            int StatusCode = (int)((HttpWebResponse)WebInnerExcpetion.Response).StatusCode;
                            Logger.Severe("doDownloadByHttps InterExcpetion is WebExcpetion, StatusCode is:" + StatusCode);
                        }
                        else
                        {
                            Logger.Severe("doDownloadByHttps InterExcpetion is WebExcpetion, response is null");
                        }

                    }
                    else
                    {
                        if (webException.InnerException.StackTrace != null)
                        {
                            Logger.Severe("doDownloadByHttps InterExcpetion is not WebExcpetion StackTrace: " + webException.InnerException.StackTrace);
                        }
                        else
                        {
                            Logger.Severe("doDownloadByHttps InterExcpetion is not WebExcpetion, stack trace is null");
                        }

                        if (webException.InnerException.Message != null)
                        {
                            Logger.Severe("doDownloadByHttps InterExcpetion is not WebExcpetion message: " + webException.InnerException.Message);
                        }
                        else
                        {
                            Logger.Severe("doDownloadByHttps InterExcpetion is not WebExcpetion, Message is null");
                        }
                        if (webException.InnerException.Source != null)
                        {
                            Logger.Severe("doDownloadByHttps InterExcpetion is not WebExcpetion Source: " + webException.InnerException.Source);
                        }
                        else
                        {
                            Logger.Severe("InterExcpetion is not WebExcpetion, source is null");
                        }
                    }
                }
                else
                {
                    Logger.Severe("doDownloadByHttps InterException is null, uri:" + fileInfo.Bean.ServerPath);
                }
                Logger.Severe("Debug Log doDownloadByHttps webException message:" + webException.Message);


                // A TrustFailure escapes as CertificateValidationException. StartDownload's catch
                // then marks the file Failed without retrying.
                if (webException.Status == WebExceptionStatus.TrustFailure)
                {
                    throw new CertificateValidationException("Error at DirectFileDownloader when validating certificates, or a secure channel cannot be established.");
                }

                // A failed name lookup is recorded as responseStatus -1. An HTTP status from a
                // response, if one is present, overwrites it just below.
                if (webException.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    responseStatus = -1;
                }

                if (webException.Response != null)
                {
                    responseStatus = (int)((HttpWebResponse)webException.Response).StatusCode;
                    Logger.Severe("Debug Log server path: " + fileInfo.Bean.ServerPath + " responseStatus:" + responseStatus);
                    webException.Response.Close();
                }
                if (webException.StackTrace != null)
                {
                    Logger.Severe("Debug Log server path: " + fileInfo.Bean.ServerPath + " webException.StackTrace:" + webException.StackTrace);
                }
            }
            catch (ProtocolViolationException pve)
            {
                // The remaining exception types are logged and rethrown. They end the retry loop
                // in StartDownload, which marks the file Failed.
                Logger.Info("Protocol Error: " + pve.Message, pve);
                throw pve;
            }
            catch (UriFormatException uriFormatException)
            {
                Logger.Info("URI Format Error: " + uriFormatException.Message, uriFormatException);
                throw uriFormatException;
            }
            catch (NotSupportedException notSupportedException)
            {
                Logger.Info("NotSupported Error: " + notSupportedException.Message, notSupportedException);
                throw notSupportedException;
            }
            catch (IOException ioException)
            {
                Logger.Info("I/O Error: " + ioException.Message, ioException);
                throw ioException;
            }
            catch (Exception e)
            {
                Logger.Info("Unexpected Error: " + e.Message, e);
                throw e;
            }
            finally
            {
                // The response and stream are closed on every path, including cancels. The
                // webResponse field keeps the closed object.
                if (webResponse != null)
                    webResponse.Close();
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// Write to disk the downloaded file.
        /// </summary>
        /// <param name="fileInfo">file attributes.</param>
        /// <param name="stream">memory stream.</param>
        /// <param name="downDelegate">delegated call while downloading.</param>
        private void writeToFile(FileDownloadInfo fileInfo, Stream stream, Telrevex.FileDownloader.downloadingDelegate downDelegate, bool Clear)
        {
            FileStream fileStream = null;

            // Backslashes in the temp path are turned into forward slashes before any file access.
            string tempFilePath = fileInfo.TempFilePath.Replace("\\", "/");

            try
            {
                // Restarting from zero deletes the companion ".$tmp.cfg" file and opens a
                // StreamWriter with append false, which empties the temp file. Failures here are
                // ignored.
                if (Clear)
                {
                    try
                    {
                        File.Delete(tempFilePath.Replace(".$tmp", ".$tmp.cfg"));

                        StreamWriter Fsw = new StreamWriter(tempFilePath, false);
                        Fsw.Close();
                    }
                    catch { }
                }

                // OpenOrCreate keeps the existing bytes. The seek then places writing at the
                // resume offset, so bytes before it are preserved.
                fileStream = new FileStream(tempFilePath, FileMode.OpenOrCreate);

                fileStream.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);

                if (IsCancel(fileInfo)) return;

                // Read may return fewer bytes than BlockSize. Only bytesRead bytes are written
                // each time, and a return of 0 ends the loop.
                byte[] readData = new byte[this.BlockSize];
                int bytesRead = stream.Read(readData, 0, this.BlockSize);

                if (IsCancel(fileInfo)) return;

                while (bytesRead > 0)
                {
                    if (IsCancel(fileInfo)) return;
                    fileStream.Write(readData, 0, bytesRead);
                    // Example: an offset of 600 and a full 4096-byte block give a DownloadSize of
                    // 4696. The delegate receives this running total, not the block size.
                    fileInfo.DownloadSize += bytesRead;
                    if (Environment.EnvironmentManager.BEServiceMode)
                    {
                        CurPackageDownloadSize = fileInfo.DownloadSize;
                    }
                    if (downDelegate != null)
                    {
                        downDelegate(fileInfo.DownloadSize); //delegate while downloading.
                    }
                    if (IsCancel(fileInfo)) return;
                    bytesRead = stream.Read(readData, 0, this.BlockSize);
                    if (IsCancel(fileInfo)) return;
                }
                // The status is recorded only after the body has been read to the end. A cancel
                // return skips this and checkHttpsStatus.
                responseStatus = (int)webResponse.StatusCode;
                checkHttpsStatus(fileInfo);
            }
            catch (Exception e)
            {
                Logger.Info("Exception while reading from the response stream", e);
                throw e;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }
    }
}

/*
 * Downloads one file through a SOCKS proxy by driving a single SocksConnector that the object
 * keeps for its whole life. StartDownload marks the object as downloading and calls
 * doDownloadBySocks in a retry loop, then ends the file info and goes back to idle. Each attempt
 * runs Init to set up the connector and connect, then sends the request, checks the server subject
 * against the certificate list, and checks the status. It then reads the body into the temp file
 * and adds the connector's progress to DownloadSize. Cancel can run from another thread;
 * downloadingstates is read and written only under lock(this).
 */
using System;
using System.Collections;
using System.IO;
using Telrevex;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using SocksSSLConnector;
using System.Threading;

namespace Tvsu.FileDownloader
{
    /// <summary>
    /// Summary description for SocksDownload.
    /// </summary>
    public class SocksDownload : NetWorkDownloadBase, IFileDownloadBase
    {
        /// <summary>
        /// Guarded by lock(this). Cancel reads it to decide whether to set the cancel flag, so a
        /// cancel while IDLE leaves the next download unaffected.
        /// </summary>
        DOWNLOADING_STATES downloadingstates = DOWNLOADING_STATES.IDLE;
        /// <summary>
        /// Created once in the constructor and reused by every Init call across retries, and by
        /// Cancel.
        /// </summary>
        private SocksConnector socksConnector;

        public SocksDownload(ConnectionSettingsBean hConectBean)
        {
            socksConnector = new SocksConnector();
            // HostAddress and HostPort of this bean become the proxy string in Init.
            connectionBean = hConectBean;
        }

        /// <summary>
        /// Add all request headers to the WebRequest
        /// </summary>
        private void setRequestHeaders()
        {
            string headers = "";
            try
            {
                if (requestHeaders != null)
                {
                    System.Collections.IDictionaryEnumerator requestHeadersEnumerator = requestHeaders.GetEnumerator();

                    while (requestHeadersEnumerator.MoveNext())
                    {
                        headers = requestHeadersEnumerator.Key + ": " + requestHeadersEnumerator.Value + "\n\r";
                        socksConnector.AddRequestHeaders(headers);
                    }
                }
            }
            catch (Exception exp)
            {
                logger.Info("Error ocurred formating the header for the WebRequest", exp);
            }
        }

        /// <summary>
        /// Check the Remote Server Certificate with the valid ones
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        private bool CertificateValidation(string certificate)
        {
            try
            {
                // Returns true on the first fingerprint that SubjectBelongsTo accepts. An empty
                // list, or any exception in the loop (a null certificates collection included),
                // yields false.
                foreach (string fingerprint in certificates)
                {
                    if (Telrevex.Util.CertificateValidator.SubjectBelongsTo(certificate, fingerprint))
                    {
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Setup the environment for HTTPS/SOCKS connection to the server
        /// </summary>
        /// <param name="fileInfo"></param>
        private void Init(FileDownloadInfo fileInfo)
        {
            try
            {
                // Returns before Begin when the file is already downloaded, and right after Begin
                // when cancelled, leaving the connector as the previous attempt set it.
                if (IsAlreadyDownload(fileInfo)) return;

                fileInfo.Begin();
                if (IsCancel(fileInfo)) return;

                socksConnector.AllowAutoRedirect(allowAutoRedirect);
                // Backslashes become forward slashes, e.g. C:\tmp\a.$tmp becomes C:/tmp/a.$tmp.
                string tempFilePath = fileInfo.TempFilePath.Replace("\\", "/");
                socksConnector.LocalPath(tempFilePath);
                Logger.Info(string.Format("Local path = {0}", tempFilePath));

                socksConnector.Method(method);

                socksConnector.url = (fileInfo.Bean.ServerPath);
                Logger.Info("File to download = " + fileInfo.Bean.ServerPath);

                // With HostAddress "proxy" and HostPort 1080 this gives "socks=proxy:1080".
                string proxyName = String.Format("socks={0}:{1}", connectionBean.HostAddress, connectionBean.HostPort);
                socksConnector.ProxyName(proxyName);
                Logger.Info("Proxy name = " + proxyName);

                // A malformed ServerPath throws UriFormatException here, which doDownloadBySocks
                // logs and rethrows. Host and AbsolutePath are passed on separately.
                System.Uri myUri = new Uri(fileInfo.Bean.ServerPath);

                socksConnector.ServerName(myUri.Host);
                socksConnector.ObjectName(myUri.AbsolutePath);
                socksConnector.BlockSize(this.blockSize);
                socksConnector.Certificates(this.certificates);

                if (requestString != null)
                {
                    socksConnector.Request(requestString);
                    logger.Info("Requested headers = " + requestString);
                }

                if (userAgent != null && userAgent != string.Empty)
                {
                    string userAgentStr = "User-Agent: " + userAgent + "\n\r";
                    socksConnector.AddRequestHeaders(userAgentStr);
                }

                // The connection is made before setRequestHeaders runs. User-Agent and
                // requestString are set before connecting, while the requestHeaders entries are
                // added after it.
                socksConnector.SocksWebConnect();
                this.setRequestHeaders();

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Download the file via HTTPS/SOCKS
        /// </summary>
        /// <param name="fileInfo"></param>
        public void StartDownload(FileDownloadInfo fileInfo, Telrevex.FileDownloader.downloadingDelegate downDelegate)
        {

            // A non-null Request makes this return at once, without changing state or calling
            // Begin or End.
            if (this.Request != null) return;
            lock (this)
            {
                this.downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
            }

            try
            {

                // tryCount counts retries, so up to retryLimit + 1 attempts run. With retryLimit
                // 2, the third NeedRetryAgain makes tryCount 3, which exceeds 2, so the status
                // becomes Failed. The log shows tryCount - 1, so the first failure is reported as
                // attempt #0.
                int tryCount = 0;
                do
                {
                    if (IsCancel(fileInfo)) return;
                    this.doDownloadBySocks(fileInfo, downDelegate);
                    if (IsCancel(fileInfo)) return;

                    if (fileInfo.DlStatus == FileDownloadStatus.NeedRetryAgain)
                    {
                        tryCount++;
                        if (tryCount <= this.retryLimit)
                        {
                            Logger.Info("Failed request in attempt #" + (tryCount - 1) + ", wait for " + this.retryWaitTime + " seconds.");
                            // retryWaitTime is in seconds and is converted to milliseconds for
                            // Sleep.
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
                        // Any status other than NeedRetryAgain ends the loop after a single
                        // attempt.
                        break;
                    }
                    if (IsCancel(fileInfo)) return;

                } while (tryCount <= this.retryLimit);
            }
            catch (Exception e)
            {
                Logger.Info("An exception ocurred while downloading " + fileInfo.Bean.ServerPath + "\n\tStatus set to FAILED", e);
                // The file is marked Failed and the exception propagates, but the finally block
                // still ends the file and returns the state to IDLE.
                fileInfo.DlStatus = FileDownloadStatus.Failed;
                throw e;

            }
            finally
            {
                // Runs on every exit, including the early returns on cancel, so End pairs with the
                // Begin done in Init.
                if (fileInfo != null)
                    fileInfo.End();

                lock (this)
                {
                    this.downloadingstates = DOWNLOADING_STATES.IDLE;
                }
            }
        }

        /// <summary>
        /// Main method for HTTPS/SOCKS download which connects with the server and process the response. 
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="downDelegate">usd to notify the progress download</param>
        private void doDownloadBySocks(FileDownloadInfo fileInfo, Telrevex.FileDownloader.downloadingDelegate downDelegate)
        {
            try
            {
                Init(fileInfo);
                // When SocksWebRequest returns false, the certificate and status checks are
                // skipped and the code goes straight to reading the body.
                if (socksConnector.SocksWebRequest())
                {
                    Logger.Info(String.Format("Subject info {0}", socksConnector.SubjectInfo));
                    if (this.CertificateValidation(socksConnector.SubjectInfo) == false)
                    {
                        Logger.Info("Invalidate Certificates recieved from the server");
                        socksConnector.CloseInternetHandles();
                        throw new CertificateValidationException("Invalidate Certificates recieved from the server");
                    }

                    try
                    {
                        // If parsing fails, responseStatus keeps its previous value.
                        responseStatus = int.Parse(socksConnector.ResponseStatus());
                    }
                    catch (Exception) { }

                    // Only 200 to 399 are accepted. The return happens before the try/finally
                    // below, so DownloadSize is not increased for a rejected response.
                    if (responseStatus < 200 || responseStatus >= 400)
                    {
                        socksConnector.CloseInternetHandles();
                        Logger.Info(String.Format("WebResponse error. Response status: {0}", responseStatus));
                        return;
                    }
                }
                
                try
                {
                    try
                    {
                        // A non-zero DownloadSize means an earlier attempt left partial data. The
                        // size is reset, -999 is sent to the delegate, the companion file is
                        // deleted (a.$tmp gives a.$tmp.cfg), and the temp file is truncated by
                        // opening it with append set to false. Failures in the file steps are
                        // ignored.
                        if ((int)fileInfo.DownloadSize != 0)
                        {
                            string tempFilePath = fileInfo.TempFilePath.Replace("\\", "/");

                            fileInfo.DownloadSize = 0;
                            if (downDelegate != null)
                                downDelegate(-999);
                            try
                            {
                                File.Delete(tempFilePath.Replace(".$tmp", ".$tmp.cfg"));

                                StreamWriter Fsw = new StreamWriter(tempFilePath, false);
                                Fsw.Close();
                            }
                            catch { }
                        }

                        logger.Info("Download started...");
                        if (downDelegate == null)
                        {
                            socksConnector.SocksWebResponse();
                        }
                        else
                        {
                            // The caller's delegate is wrapped so the connector can report
                            // progress while the body is read.
                            socksConnector.SocksWebResponse(new socksDownloadingDelegate(downDelegate));
                        }

                        try
                        {
                            // The status is read again after the body, so checkHttpsStatus sees
                            // the final value. Exceptions in this block are logged and not
                            // rethrown.
                            responseStatus = int.Parse(socksConnector.ResponseStatus());
                        }
                        catch (Exception) { }


                        if (IsCancel(fileInfo)) return;

                        this.checkHttpsStatus(fileInfo);
                    }
                    catch(Exception e) 
                    {
                        logger.Info(e.Message);
                    }
                }
                finally
                {
                    // Runs after the status checks on every path, including the cancel return and
                    // swallowed errors, adding what the connector read in this attempt.
                    fileInfo.DownloadSize = (fileInfo.DownloadSize + socksConnector.Progress());
                }
            }
            catch (System.Net.WebException webException)
            {
                // A trust failure becomes CertificateValidationException. Other WebExceptions
                // record the HTTP status, when a response exists, and return normally so the retry
                // loop decides what to do.
                if (webException.Status == System.Net.WebExceptionStatus.TrustFailure)
                {
                    throw new CertificateValidationException("Error at DirectFileDownloader when validating certificates, or a secure channel cannot be established.");
                }

                if (webException.Response != null)
                {
                    responseStatus = (int)((System.Net.HttpWebResponse)webException.Response).StatusCode;
                    webException.Response.Close();
                }
            }
            catch (System.Net.ProtocolViolationException pve)
            {
                // Protocol, URI, NotSupported and I/O errors are logged with their message and
                // rethrown to StartDownload, which marks the file Failed.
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
            catch (System.IO.IOException ioException)
            {
                Logger.Info("I/O Error: " + ioException.Message, ioException);
                throw ioException;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Extract the headers sent by the server in the response. 
        /// Sets to the hashtable responseHeaders property.
        /// Exists for retrocompatibility (old HttpDownload helps).
        /// </summary>
        private void getResponseHeaders()
        {
            try
            {
                if (this.responseHeaders == null)
                {
                    // The table is created lazily and kept, so later calls add to the same
                    // instance.
                    this.responseHeaders = new Hashtable();
                }

                string allHeaders = socksConnector.responseHeaders;
                // Hashtable.Add throws on a repeated key. The catch then logs and stops parsing,
                // so a header already present halts the loop.
                responseHeaders.Add(NetWorkDownloadBase.CONTENT_LENGTH, socksConnector.ContentLength);

                string[] splitedHeader = allHeaders.Split('\n');
                foreach (string header in splitedHeader)
                {
                    // Splits on the first colon only, so "Host: h:443" gives key "Host" and value
                    // "h:443". Lines with no colon, or with the colon first, are skipped.
                    int index = header.IndexOf(":");

                    if (index > 0)
                    {
                        responseHeaders.Add(header.Substring(0, index).Trim(), header.Substring(index + 1).Trim());
                    }
                }
            }
            catch (Exception)
            {
                logger.Info("An error ocurred quering server for headers");
                return;
            }
        }

        public void Cancel()
        {
            try
            {
                // The connector is told to stop first. The cancel flag is set only while a
                // download is in progress, so a cancel while idle does not abort the next
                // StartDownload.
                if (socksConnector != null)
                {
                    logger.Info("Canceling the download ");
                    socksConnector.Cancel();
                }
                lock (this)
                {
                    if (this.downloadingstates == DOWNLOADING_STATES.DOWNLOADING)
                    {
                        this.cancel = true;
                    }
                }
            }
            catch(Exception ex)
            {
                logger.Info(ex.Message);
            }
        }
    }
}

using System;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.UNC_Authenticator;
using Telrevex.Util.Log;
using Tvsu.Environment;
using Tvsu.UNC_Authenticator;
using Tvsu.Util.Log;

namespace Tvsu.FileDownloader
{
    /// <summary>
    /// Downloads one file with the downloader its location needs: HTTPS (direct or through an HTTP proxy),
    /// SOCKS, or a local/UNC repository copy.
    /// </summary>
    public class GeneralDownloader : IGeneralDownloader
    {
        private static EnvironmentManager em = EnvironmentManager.Instance;
        private TvsuLogger logger = TvsuLogger.Instance;

        private IConnectionSettings connectionSettings;
        private IUncAuthenticator unc;
        private string[] domains;
        private string userAgent;
        private int socksBlockSize = 0;
        private int socksRetryLimit = -1;
        private int socksRetryWaitTime = -1;
        private int localBlockSize = 0;

        private IFileDownloadBase currentDownloader;
        private string exceptionMessage = string.Empty;

        /// <summary>
        /// Message of the last failed download.
        /// </summary>
        public string ExceptionMessage
        {
            get { return exceptionMessage; }
        }

        public bool Initialize(IConnectionSettings isetting, ILogger logger, String[] pkgDomains, String httpsBlockSize, String httpsRetryLimit, String httpsRetryWaitTime, String httpsAgent, String localBlockSize, IUncAuthenticator iunc)
        {
            this.connectionSettings = isetting;
            this.domains = pkgDomains;
            this.userAgent = httpsAgent;
            this.unc = iunc;
            int.TryParse(httpsBlockSize, out this.socksBlockSize);
            if (!int.TryParse(httpsRetryLimit, out this.socksRetryLimit)) this.socksRetryLimit = -1;
            if (!int.TryParse(httpsRetryWaitTime, out this.socksRetryWaitTime)) this.socksRetryWaitTime = -1;
            int.TryParse(localBlockSize, out this.localBlockSize);
            return true;
        }

        public bool Download(FileToDownloadBean bean)
        {
            return Download(bean, null);
        }

        public bool Download(FileToDownloadBean bean, downloadingDelegate downDelegate)
        {
            exceptionMessage = string.Empty;
            FileDownloadInfo info = new FileDownloadInfo(bean);
            // Proxy and connection errors reach the caller, which decides whether to go on.
            IFileDownloadBase downloader = CreateDownloader(bean);
            try
            {
                lock (this)
                {
                    currentDownloader = downloader;
                }
                downloader.StartDownload(info, downDelegate);
                if (downloader is NetWorkDownloadBase && ((NetWorkDownloadBase)downloader).ExceptionMessage != string.Empty)
                {
                    exceptionMessage = ((NetWorkDownloadBase)downloader).ExceptionMessage;
                }
            }
            catch (Exception e)
            {
                logger.Info("The download of " + bean.ServerPath + " failed", e);
                exceptionMessage = e.Message;
                bean.Status = DownloadStatus.Failed;
                if (e is ConnectException)
                {
                    throw;
                }
                return false;
            }
            finally
            {
                lock (this)
                {
                    currentDownloader = null;
                }
            }

            if (info.DlStatus == FileDownloadStatus.DownLoadFinished || info.DlStatus == FileDownloadStatus.AlreadyDownloaded)
            {
                return true;
            }
            if (info.DlStatus != FileDownloadStatus.Cancel)
            {
                bean.Status = DownloadStatus.Failed;
                if (exceptionMessage == string.Empty)
                {
                    exceptionMessage = "The download of " + bean.ServerPath + " ended with status " + info.DlStatus;
                }
            }
            return false;
        }

        public void Stop()
        {
            lock (this)
            {
                if (currentDownloader != null)
                {
                    currentDownloader.Cancel();
                }
            }
        }

        private IFileDownloadBase CreateDownloader(FileToDownloadBean bean)
        {
            Uri uri;
            if (!Uri.TryCreate(bean.ServerPath, UriKind.Absolute, out uri) || uri.IsFile || uri.IsUnc)
            {
                LocalDownload local = new LocalDownload(unc != null ? unc : new TvsuUNCAuthenticator());
                if (localBlockSize > 0)
                {
                    local.BlockSize = localBlockSize;
                }
                return local;
            }

            IConnectionSettings settings = connectionSettings != null ? connectionSettings : new Tvsu.ConnectionSettings.ConnectionSettings();
            ConnectionSettingsBean connBean = settings.GetConnectionForURL(bean.ServerPath);
            NetWorkDownloadBase network;
            if (connBean.ConnectionType == CONNECTION_TYPE.SOCKS)
            {
                network = new SocksDownload(connBean);
                // The HTTPS downloader reads these from the environment settings; the SOCKS one takes them from here.
                if (socksBlockSize > 0)
                {
                    network.BlockSize = socksBlockSize;
                }
                if (socksRetryLimit >= 0)
                {
                    network.RetryLimit = socksRetryLimit;
                }
                if (socksRetryWaitTime >= 0)
                {
                    network.RetryWaitTime = socksRetryWaitTime;
                }
            }
            else
            {
                network = new HttpsDownload(connBean);
            }
            string[] certificates = domains != null ? domains : em.HTTPSPackageDomains;
            if (certificates != null)
            {
                network.Certificates = certificates;
            }
            if (userAgent != null)
            {
                network.UserAgent = userAgent;
            }
            return (IFileDownloadBase)network;
        }
    }
}

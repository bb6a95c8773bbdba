using System;
using System.Collections;
using System.IO;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Tvsu.Environment;
using Tvsu.Util.Log;

namespace Tvsu.FileDownloader
{
    /// <summary>
    /// What the network downloaders (HTTPS and SOCKS) share: request settings, cancel and cache checks,
    /// and the mapping of the server's answer to a download status.
    /// </summary>
    public abstract class NetWorkDownloadBase
    {
        public const string HEAD_METHOD = "HEAD";
        public const string GET_METHOD = "GET";
        public const string ACCEPT = "Accept";
        public const string CONTENT_TYPE = "Content-Type";
        public const string CONTENT_LENGTH = "Content-Length";
        public const string USER_AGENT = "User-Agent";

        // Retry wait times are given in seconds.
        protected const int MILLISECONDS_PER_SECOND = 1000;

        protected static EnvironmentManager em = EnvironmentManager.Instance;

        protected TvsuLogger logger = TvsuLogger.Instance;
        protected ConnectionSettingsBean connectionBean;
        protected Hashtable requestHeaders;
        protected Hashtable responseHeaders;
        protected string[] certificates = new string[0];
        protected string userAgent = em.HTTPCustomHeader;
        protected string method = GET_METHOD;
        protected string requestString;
        protected bool allowAutoRedirect = true;
        protected int blockSize = 4096;
        protected int retryLimit = 3;
        protected int retryWaitTime = 5;
        protected int responseStatus;
        protected bool cancel = false;
        protected string _exceptionMessage = string.Empty;

        public TvsuLogger Logger
        {
            get { return logger; }
        }

        public string Method
        {
            get { return method; }
        }

        /// <summary>
        /// Body of a POST request; the file downloaders only send GET/HEAD requests.
        /// </summary>
        public string Request
        {
            get { return requestString; }
        }

        public bool AllowRedirect
        {
            get { return allowAutoRedirect; }
        }

        public int BlockSize
        {
            get { return blockSize; }
            set { blockSize = value; }
        }

        public string[] Certificates
        {
            get { return certificates; }
            set { certificates = value; }
        }

        public string UserAgent
        {
            get { return userAgent; }
            set { userAgent = value; }
        }

        public int RetryLimit
        {
            get { return retryLimit; }
            set { retryLimit = value; }
        }

        /// <summary>
        /// Seconds to wait before a request is repeated.
        /// </summary>
        public int RetryWaitTime
        {
            get { return retryWaitTime; }
            set { retryWaitTime = value; }
        }

        public string ExceptionMessage
        {
            get { return _exceptionMessage; }
        }

        public void AddRequestHeader(string key, string value)
        {
            if (requestHeaders == null)
            {
                requestHeaders = new Hashtable();
            }
            requestHeaders[key] = value;
        }

        /// <summary>
        /// True when the download was cancelled; the file status becomes Cancel.
        /// </summary>
        protected bool IsCancel(FileDownloadInfo fileInfo)
        {
            if (this.cancel)
            {
                fileInfo.DlStatus = FileDownloadStatus.Cancel;
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the local file is already there with the expected CRC; a file whose CRC differs is removed.
        /// </summary>
        protected bool IsAlreadyDownload(FileDownloadInfo fileInfo)
        {
            if (fileInfo.DlStatus == FileDownloadStatus.AlreadyDownloaded)
            {
                return true;
            }
            string crc = fileInfo.Bean.CRC;
            if (crc == null || crc == string.Empty || !File.Exists(fileInfo.Bean.LocalPath))
            {
                return false;
            }
            if (CrcGenerator.ValidateCrc(fileInfo.Bean.LocalPath, crc, true))
            {
                fileInfo.Bean.Status = DownloadStatus.AlreadyDownloaded;
                fileInfo.DlStatus = FileDownloadStatus.AlreadyDownloaded;
                return true;
            }
            File.Delete(fileInfo.Bean.LocalPath);
            return false;
        }

        /// <summary>
        /// Sets the file status from the server's answer: success codes finish the download,
        /// a missing or forbidden file fails it, anything else is tried again.
        /// </summary>
        protected void checkHttpsStatus(FileDownloadInfo fileInfo)
        {
            switch (responseStatus)
            {
                case 200:
                case 201:
                case 204:
                case 205:
                case 206:
                    fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
                    break;
                case 403:
                case 404:
                case 410:
                    logger.Info("The file " + fileInfo.Bean.ServerPath + " can't be retrieved from the server, status: " + responseStatus);
                    fileInfo.DlStatus = FileDownloadStatus.Failed;
                    break;
                default:
                    logger.Info("The server answered " + responseStatus + " for " + fileInfo.Bean.ServerPath + ", the request will be repeated.");
                    fileInfo.DlStatus = FileDownloadStatus.NeedRetryAgain;
                    break;
            }
        }
    }
}

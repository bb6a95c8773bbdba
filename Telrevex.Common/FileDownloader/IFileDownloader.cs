using System;
using Telrevex.ConnectionSettings;

namespace Telrevex.FileDownloader
{
    /// <summary>
    /// Delegates allows to attach itself to the events raised 
    /// by object to a function in the other object which will
    /// be called when building the delegate has been raised.
    /// </summary>
    /// <param name="DownloadedSize">Size of the downloaded file</param>
    public delegate void downloadingDelegate(long DownloadedSize);

    /// <summary>
    /// Most configuration members are write-only, so the request, method, certificates, limits and
    /// block size cannot be read back once set. Only ResponseStatus, TotalBytes, DownloadedBytes
    /// and Logger are readable.
    /// </summary>
    public interface IFileDownloader
    {
        #region Properties

        /// <summary>
        /// Stores the response status
        /// </summary>
        int ResponseStatus { get; }

        /// <summary>
        /// The httpFileDownloader parameter to indicate if the request 
        /// should redirectly to the Response URL.
        /// </summary>
        bool AllowRedirect { set; }

        /// <summary>
        /// The httpFileDownloader parameter if ResponseStream should be 
        /// written with the responseContent Data
        /// </summary>
        bool WriteResponseErrorStream { set; }

        /// <summary>
        /// ConnectionSettings
        /// </summary>
        ConnectionSettingsBean connectionSettingsBean { set; }

        /// <summary>
        /// Write-only like connectionSettingsBean, so the file description cannot be read back
        /// through this interface.
        /// </summary>
        FileToDownloadBean fileToDownloadBean { set; }

        /// <summary>
        /// Set HTTP request URL
        /// </summary>
        String Request { set; }

        /// <summary>
        /// Set HTTP method
        /// </summary>
        String Method { set; }

        /// <summary>
        /// Get total bytest of downloading.
        /// </summary>
        long TotalBytes { get; set; }

        /// <summary>
        /// Get downloaded bytes.
        /// </summary>
        long DownloadedBytes { get; }

        /// <summary>
        /// Get certiciaties.
        /// </summary>
        String[] Certificates { set; }

        /// <summary>
        /// Set MaxRedirects
        /// </summary>
        int MaxRedirects { set; }

        /// <summary>
        /// Set the BlockSize
        /// </summary>
        int BlockSize { set; }

        /// <summary>
        /// Unlike the other settings, Logger can be read back as well as replaced.
        /// </summary>
        Telrevex.Util.Log.ILogger Logger { get; set; }

        #endregion

        #region Methods

        void AddHeader(String header, String val);
        String GetHeader(String headerKey);
        /// <summary>
        /// StartDownload and CancelDownload return nothing, so the outcome is read through
        /// ResponseStatus and DownloadedBytes.
        /// </summary>
        void StartDownload();
        void CancelDownload();
        /// <summary>
        /// SetDownloadedDelegate will attach a delegate process
        /// that will keep track of the file <see cref="DownloadedBytes"/>
        /// every time a Block of the file is read.
        /// </summary>
        /// <param name="downDelegate"></param>
        void SetDownloadDelegate(downloadingDelegate downDelegate);

        #endregion
    }
}

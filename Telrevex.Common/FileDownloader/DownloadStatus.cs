using System;

namespace Telrevex.FileDownloader
{
  /// <summary>
  /// This <see cref="DownloadStatus"/> is used to check the download of the files to the client machine.
  /// A file download will succeed <see><cref>Downloaded</cref></see>, 
  /// fail <see><cref>Failed</cref></see> or be ignored because the files are 
  /// already speciified <see><cref>AlreadyDownloaded</cref></see>.
  /// </summary>
  /// <seealso cref="IFileDownloader"/>
  [Serializable()]
  public enum DownloadStatus
  {
    /// <summary>
    /// The file has been downloaded.
    /// </summary>
    Downloaded,

    /// <summary>
    /// The file download has failed.
    /// </summary>
    Failed,

    /// <summary>
    /// The file has already exist in the client machine.
    /// </summary>
    AlreadyDownloaded,
    DOWNLOADED = Downloaded,
    DownloadSuccess = Downloaded,
    ALREADY_DOWNLOADED = AlreadyDownloaded,
    FAILED = Failed,
    FAIL = Failed,
    Fail = Failed,
    DOWNLOAD = Failed
  }
}

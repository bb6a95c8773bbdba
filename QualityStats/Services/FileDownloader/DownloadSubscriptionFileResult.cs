namespace QualityStats.Services.FileDownloader
{
    /// <summary>
    /// Outcome of an attempt to download the subscription file.
    /// </summary>
    public enum DownloadSubscriptionFileResult
    {
        Success,
        Untrusted,
        NotModified,
        NotFound,
        ServerCannotBeFound,
        Failed,
        AlreadyAttemptedDownloadToday
    }
}

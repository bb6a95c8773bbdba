namespace Tvsu.Util
{
    /// <summary>
    /// Values recorded with the usage events of MetricCollection.
    /// </summary>
    public class MetricCollectionSub
    {
        /// <summary>
        /// The outcome of a search for updates.
        /// </summary>
        public enum CheckResult
        {
            CHECKSUCCESSED,
            CHECKFAILED,
            NewUpdatesAvailable,
            SearchUpdateFailed,
            SystemPropertiesSearchFailed
        }
    }
}

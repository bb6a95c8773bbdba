namespace Tvsu.Util.MetricCollectionSub
{
    /// <summary>
    /// The outcome of a search for updates, recorded with the usage events of MetricCollection.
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

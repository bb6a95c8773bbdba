namespace QualityStats.Services.EventOfflineCache
{
    internal interface IEventCacheProvider
    {
        bool AddEventToCache(string eventData);
    }
}

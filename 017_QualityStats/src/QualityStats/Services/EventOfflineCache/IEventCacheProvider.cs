using System.Collections.Generic;

namespace QualityStats.Services.EventOfflineCache
{
    internal interface IEventCacheProvider
    {
        long MaxCacheSize { get; set; }
        bool CacheHasData { get; }
        void UpdateIndexFile(int index);
        bool AddEventToCache(string eventData);
        bool AddEventsToCache(List<string> eventList);
        List<string> ReadEventsFromCache();
        void ClearCache();
    }
}

using System;
using System.Collections.Generic;
using QualityStats.CoreTypes;
using QualityStats.Services.FileDownloader;

namespace QualityStats.Services.SubscriptionCache
{
    internal interface ISubscriptionManager
    {
        Boolean SubscriptionFileLoaded { get; }
        SettingReason DataCollectionGetLocation(string appId, string settingName);
        bool DataCollectionSetByAdminOrEvritra(string appId, string settingName);
        string GetSettingsValue(string settingName);
        UInt32 GetDaysBetweenSubscriptionDownloads();
        int GetMaxMinutesForSession();
        int GetMaxMinutesBetweenPosts();
        Dictionary<string, string> GetSettings(string appId);
        bool DataCollectionEnabled(string appId, string setting);
        DownloadSubscriptionFileResult DownloadSubscriptionFile(UInt32 MinDaysBetweenFileDownloads, ref DateTime lastModifiedDate, ref DateTime lastCheckedDate);
    }
}

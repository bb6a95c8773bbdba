using System;

namespace QualityStats.Services.Settings
{
    internal interface ISystemSettingsManager
    {
        UInt32 NumberofDaysBetweenSubscriptionFileDownloads { get; set; }
        DateTime SubscriptionFileLastModified { get; set; }
        DateTime SubscriptionFileLastChecked { get; set; }
    }
}

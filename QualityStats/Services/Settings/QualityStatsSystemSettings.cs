using System;
using System.Xml.Serialization;

namespace QualityStats.Services.Settings
{
    /// <summary>
    /// Machine-wide settings as stored in Settings.xml.
    /// </summary>
    [Serializable()]
    [XmlRoot("QualityStatsSystemSettings")]
    public class QualityStatsSystemSettings
    {
        public string NumberofDaysBetweenSubscriptionFileDownloads { get; set; }
        public string SubscriptionFileLastModified { get; set; }
        public string SubscriptionFileLastChecked { get; set; }
    }
}

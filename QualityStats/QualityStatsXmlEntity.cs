/*
 * Defines XML-serializable types for a subscription document. Its root QualityStatsSubscription
 * element holds a Settings list and an AppList. Each App element carries AppId and
 * ReportUsageStatistics attributes and its own SettingList.
 */
using System;
using System.Xml.Serialization;

using QualityStats;

namespace QualityStats
{
    [Serializable()]
    public class QualityStatsApp
    {
        [XmlAttribute("AppId")]
        public string AppId { get; set; }
        /// <summary>
        /// Kept as a string, so any attribute text is accepted when reading.
        /// </summary>
        [XmlAttribute("ReportUsageStatistics")]
        public string ReportUsageStatistics { get; set; }
        /// <summary>
        /// XmlArray names the wrapper element and XmlArrayItem the entry element, giving
        /// SettingList with Setting children.
        /// </summary>
        [XmlArray("SettingList")]
        [XmlArrayItem("Setting", typeof(QualityStatsSetting))]
        public QualityStatsSetting[] Setting { get; set; }
    }

    [Serializable()]
    [XmlRoot("QualityStatsSubscription")]
    public class QualityStatsSubscription
    {
        [XmlArray("Settings")]
        [XmlArrayItem("Setting", typeof(QualityStatsSetting))]
        public QualityStatsSetting[] Settings { get; set; }
        [XmlArray("AppList")]
        [XmlArrayItem("App", typeof(QualityStatsApp))]
        public QualityStatsApp[] App { get; set; }
    }


}

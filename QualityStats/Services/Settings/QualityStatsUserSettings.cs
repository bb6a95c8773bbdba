using System;
using System.Xml.Serialization;

namespace QualityStats.Services.Settings
{
    /// <summary>
    /// Per-user settings as stored in UserSettings.xml.
    /// </summary>
    [Serializable()]
    [XmlRoot("QualityStatsUserSettings")]
    public class QualityStatsUserSettings
    {
        public string UserOptedIn { get; set; }

        public SessionInfo SessionInformation { get; set; } = new SessionInfo();

        [Serializable()]
        public class SessionInfo
        {
            public string SessionID { get; set; }
            public string SessionCreated { get; set; }
            public string LastEventLogged { get; set; }
        }
    }
}

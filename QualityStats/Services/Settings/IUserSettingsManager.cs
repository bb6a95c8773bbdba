using System;

namespace QualityStats.Services.Settings
{
    internal interface IUserSettingsManager
    {
        bool UserOptedIn { get; set; }
        String SessionID { get; set; }
        String SessionCreated { get; set; }
        String LastEventLogged { get; set; }
    }
}

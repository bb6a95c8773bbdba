namespace QualityStats.Services.Settings
{
    internal interface ISystemSettingsManager
    {
    }
}

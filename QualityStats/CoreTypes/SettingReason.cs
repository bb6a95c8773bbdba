namespace QualityStats.CoreTypes
{
    /// <summary>
    /// Why data collection for a setting is on or off.
    /// </summary>
    public enum SettingReason
    {
        NotSet,
        DisabledBySubscription,
        EnabledByPolicy,
        DisabledByPolicy
    }
}

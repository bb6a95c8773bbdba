/*
 * Holds one setting's outcome as two enums: whether it is enabled or disabled, and whether it came
 * from a policy or a preference. A new instance reports NotConfigured for both.
 */
namespace QualityStats.Services.ActiveDirectory
{
    public class ActiveDirectoryResults
    {
        public enum SettingValue
        {
            NotConfigured = 0,
            Disabled = 1,
            Enabled = 2
        }
        public enum SettingType
        {
            NotConfigured = 0,
            Policy = 1,
            Preference = 2
        }

        public ActiveDirectoryResults()
        {
            Value = SettingValue.NotConfigured;
            Type = SettingType.NotConfigured;
        }

        public SettingValue Value { get; set; }
        public SettingType Type { get; set; }
    }
}

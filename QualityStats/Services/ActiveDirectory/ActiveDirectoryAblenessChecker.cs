using System;
using Microsoft.Win32;

namespace QualityStats.Services.ActiveDirectory
{
    /// <summary>
    /// Reads whether a setting has been enabled or disabled by group policy.
    /// </summary>
    public static class ActiveDirectoryAblenessChecker
    {
        private const string PolicyKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Evritra\QualityStats";

        /// <summary>
        /// Returns the policy value of settingName: a DWORD (0 = disabled, other = enabled)
        /// or a string (Enabled/True/1, Disabled/False/0); anything else is not configured.
        /// </summary>
        public static ActiveDirectoryResults GetSettingValue(string settingName)
        {
            var result = new ActiveDirectoryResults();
            object value = Registry.GetValue(PolicyKey, settingName, null);
            string text = value is int ? ((int)value == 0 ? "0" : "1") : value as string;

            if (text != null)
            {
                text = text.Trim();
                if (text.Equals("Enabled", StringComparison.OrdinalIgnoreCase) || text.Equals("True", StringComparison.OrdinalIgnoreCase) || text == "1")
                    result.Value = ActiveDirectoryResults.SettingValue.Enabled;
                else if (text.Equals("Disabled", StringComparison.OrdinalIgnoreCase) || text.Equals("False", StringComparison.OrdinalIgnoreCase) || text == "0")
                    result.Value = ActiveDirectoryResults.SettingValue.Disabled;
            }

            if (result.Value != ActiveDirectoryResults.SettingValue.NotConfigured)
                result.Type = ActiveDirectoryResults.SettingType.Policy;

            return result;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Tvsu.Environment;

namespace SystemUpdate.Tests.Client
{
    /// <summary>Writes the settings that System Update's installer puts in the registry, as EnvironmentManager reads them
    /// (Mono's file registry under MONO_REGISTRY_PATH), and the folders the client writes to.</summary>
    static class ClientRegistry
    {
        static readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "DebugEnable", "NO" }, { "RecoveryFlag", "FALSE" }, { "RetryLimit", "1" }, { "RetryWaitTime", "0" },
            { "BlockSize", "4096" }, { "CSMaxAttempts", "3" }, { "UNCMaxAttempts", "3" }, { "MetricsEnabled", "NO" },
        };

        public static void Seed()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "client014-registry"));
            if (Environment.GetEnvironmentVariable("ALLUSERSPROFILE") == null)
                Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Path.Combine(Path.GetTempPath(), "client014-allusers"));
            // TvsuLogger writes to the all-users data folder's logs, which the installer creates (the name joined with '\').
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Evritra\SystemUpdate\", @"logs\"));

            var settings = (KeySetting[])typeof(RegistrySetting).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LocalRegistrySetting.Instance);
            FieldInfo isArray = typeof(KeySetting).GetField("_isStringArray", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (KeySetting setting in settings)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(setting.KeyPath))
                {
                    if (setting is AryStrLocalRepositoriesSetting)
                        key.SetValue(setting._field + "1", "SUPPORTCENTER");
                    else if ((bool)isArray.GetValue(setting))
                        key.SetValue(setting._field, new[] { "localhost" });
                    else if (key.GetValue(setting._field) == null)
                        key.SetValue(setting._field, Values.TryGetValue(setting._field, out string value) ? value : "");
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Tvsu.Environment;

namespace SystemUpdate.Tests.Client
{
    /// <summary>Writes the settings that System Update's installer puts in the registry, as EnvironmentManager reads them
    /// (Mono's file registry under MONO_REGISTRY_PATH, which the test settings name), and the folders the client writes to. The install folder is the
    /// test's output folder, which holds the engine's files (resources\, egather\, the schemas) through its project reference.</summary>
    static class ClientRegistry
    {
        public const string Server = "https://download.evritra.com/";
        public const string HelloLevel = "05.03.00";

        // The values a run needs; every other setting of the installer is there, empty.
        static readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "DebugEnable", "NO" }, { "RecoveryFlag", "FALSE" }, { "RetryLimit", "1" }, { "RetryWaitTime", "0" },
            { "BlockSize", "4096" }, { "Valid_TimeSpan", "30" }, { "CSMaxAttempts", "3" }, { "UNCMaxAttempts", "3" }, { "MetricsEnabled", "NO" },
            { "ContactQuest", "YES" }, { "SelectionServer", Server + "catalog" }, { "ServerName", Server.TrimEnd('/') },
        };

        public static void Seed()
        {
            // The data the client keeps (session copies, update database, history) starts empty in each test run.
            if (Environment.GetEnvironmentVariable("ALLUSERSPROFILE") == null)
                Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Path.Combine(Path.GetTempPath(), "client014-allusers-" + Guid.NewGuid().ToString("N")));
            // TvsuLogger writes to the all-users data folder's logs, which the installer creates (the name joined with '\').
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Evritra\SystemUpdate\", @"logs\"));
            // Every Windows user has the Internet Settings key (the proxy settings); a direct connection unless a test sets one.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings").Close();

            using (RegistryKey product = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\System Update"))
            {
                product.SetValue("InstallationDir", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/");
                product.SetValue("DefaultLanguage", "EN");
                product.SetValue("HelloClientLevel", HelloLevel);
            }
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
                    else if (Values.TryGetValue(setting._field, out string value))
                        key.SetValue(setting._field, value);
                    else if (key.GetValue(setting._field) == null)
                        key.SetValue(setting._field, "");
                }
            }
        }
    }
}

using System;
using Microsoft.Win32;

namespace QualityStats.Services.Settings
{
    /// <summary>
    /// Provides cross-process settings access via the registry.
    /// </summary>
    internal static class Settings
    {
        const string REGISTRY_SETTINGS_KEY = @"SOFTWARE\Evritra\Customer Feedback";
        const string REGISTRY_SETTINGS_REDIRECT_KEY = @"SOFTWARE\Wow6432Node\Evritra\Customer Feedback";

        const string SETTINGS_MACHINE_ID = "MachineId";
        const string SETTINGS_USER_ID = "UserId";

        /// <summary>
        /// Cached values. Null means not yet read or not present in the registry.
        /// </summary>
        static string m_MachineId;
        static string m_UserId;

        public static string MachineId
        {
            get
            {
                // A missing value stays null and is not cached, so each access reads the registry
                // again until a value is stored.
                if (m_MachineId == null)
                    m_MachineId = Read(SETTINGS_MACHINE_ID, false);

                return m_MachineId;
            }
            set
            {
                // Write first, so the cached value changes only if the registry write did not
                // throw.
                Write(SETTINGS_MACHINE_ID, value, false);
                m_MachineId = value;
            }
        }

        public static string UserId
        {
            get
            {
                if (m_UserId == null)
                {
                    m_UserId = Read(SETTINGS_USER_ID, true);
                    if (m_UserId == null)
                    {
                        string userId = Guid.NewGuid().ToString("N");
                        // Persist the generated id through the setter so that later reads, in this
                        // process or another, get the same value instead of a new GUID each time.
                        // The "N" format gives 32 hex digits without hyphens.
                        UserId = userId;
                        m_UserId = userId;
                    }
                }
                return m_UserId;
            }
            set
            {
                Write(SETTINGS_USER_ID, value, true);
                m_UserId = value;
            }
        }

        private static string Read(string name, bool perUser)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            string subkey;

            // The system already redirects a 32-bit process's HKLM\SOFTWARE access to Wow6432Node,
            // so it uses the plain path. Only a 64-bit process needs the explicit Wow6432Node
            // path.
            if (perUser || IntPtr.Size == 4)
            {
                // Under 64-bit Windows interactive mode, a 32-bit executable accessing the
                // 64-bit HKCU\SOFTWARE\Evritra\Customer Feedback key can't get the value to work
                // when the application is elevated via "Run As"; it gets the default value instead.
                // So per-user keys can't be redirected like machine ones unfortunately.
                // When running in services mode this doesn't matter; in that case settings should
                // never be written to by the per-user app, so the value returned here will always
                // be the default value, which is null.
                subkey = REGISTRY_SETTINGS_KEY;
            }
            else
            {
                // We want the value stored in the 32-bit registry regardless of whether the
                // application is 32-bit or 64-bit. So specify the path starting at Wow6432Node.
                // Doesn't apply to per-user keys as per above.
                subkey = REGISTRY_SETTINGS_REDIRECT_KEY;
            }

            // Yields null when the key or value is absent, or when the stored value is not a
            // string.
            return Registry.GetValue(
                (perUser ? @"HKEY_CURRENT_USER\" : @"HKEY_LOCAL_MACHINE\") + subkey, name, null)
                as string;
        }

        private static void Write(string name, string value, bool perUser)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            string subkey;

            if (perUser || IntPtr.Size == 4)
            {
                // Under 64-bit Windows interactive mode, a 32-bit executable accessing the
                // 64-bit HKCU\SOFTWARE\Evritra\Customer Feedback key can't get the value to work
                // when the application is elevated via "Run As"; it gets the default value instead.
                // So per-user keys can't be redirected like machine ones unfortunately.
                subkey = REGISTRY_SETTINGS_KEY;
            }
            else
            {
                // We want the value stored in the 32-bit registry regardless of whether the
                // application is 32-bit or 64-bit. So specify the path starting at Wow6432Node.
                // Doesn't apply to per-user keys as per above.
                subkey = REGISTRY_SETTINGS_REDIRECT_KEY;
            }

            using (RegistryKey key = (perUser ? Registry.CurrentUser : Registry.LocalMachine).CreateSubKey(subkey))
            {
                if (key != null)
                {
                    // A null value removes the entry. Passing false stops this from throwing when
                    // the entry doesn't exist.
                    if (value == null)
                        key.DeleteValue(name, false);
                    else
                        key.SetValue(name, value);
                    key.Close();
                }
            }
        }       
    }
}

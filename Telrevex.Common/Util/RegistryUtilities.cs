using System;
using Microsoft.Win32;

namespace Telrevex.Util
{
    /// <summary>
    /// Registry helpers. Write/delete methods return 0 on success and 1 on failure.
    /// </summary>
    public class RegistryUtilities
    {
        public enum REGUTIL_KEYS
        {
            HKEY_LOCAL_MACHINE = 0,
            HKEY_CURRENT_USER = 1,
            /// <summary>
            /// The user settings of the product; their key paths are under HKEY_LOCAL_MACHINE.
            /// </summary>
            INI_KEY2_USERSETTINGS = 2,
            HKLM = HKEY_LOCAL_MACHINE
        }

        public enum REGUTIL_KEYS_TYPE
        {
            BINRARY = 0
        }

        private RegistryUtilities()
        {
        }

        private static RegistryKey GetRoot(REGUTIL_KEYS root)
        {
            return (root == REGUTIL_KEYS.HKEY_CURRENT_USER) ? Registry.CurrentUser : Registry.LocalMachine;
        }

        private static object ReadValue(REGUTIL_KEYS root, string keyPath, string name)
        {
            try
            {
                using (RegistryKey key = GetRoot(root).OpenSubKey(keyPath, false))
                {
                    return (key == null) ? null : key.GetValue(name);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a value as a string; an empty string when the key or value is missing.
        /// </summary>
        public static string ReadSZ(REGUTIL_KEYS root, string keyPath, string name)
        {
            object value = ReadValue(root, keyPath, name);
            return (value == null) ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Reads a binary value; null when the key or value is missing or not binary.
        /// </summary>
        public static byte[] ReadBinary(REGUTIL_KEYS root, string keyPath, string name)
        {
            return ReadValue(root, keyPath, name) as byte[];
        }

        /// <summary>
        /// Writes a value as a string (REG_SZ), creating the key when needed.
        /// </summary>
        public static int WriteRegistryValue(REGUTIL_KEYS root, string keyPath, string name, object value)
        {
            return Write(root, keyPath, name, Convert.ToString(value), RegistryValueKind.String);
        }

        public static int WriteRegistryValueWithType(REGUTIL_KEYS root, string keyPath, REGUTIL_KEYS_TYPE type, string name, object value)
        {
            // BINRARY is the only type the callers write.
            return Write(root, keyPath, name, value, RegistryValueKind.Binary);
        }

        private static int Write(REGUTIL_KEYS root, string keyPath, string name, object value, RegistryValueKind kind)
        {
            try
            {
                using (RegistryKey key = GetRoot(root).CreateSubKey(keyPath))
                {
                    key.SetValue(name, value, kind);
                }
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        public static int DeleteRegName(REGUTIL_KEYS root, string keyPath, string name)
        {
            return DeleteRegName(root, keyPath, name, false);
        }

        /// <summary>
        /// Deletes the value <paramref name="name"/> of the key, or the subkey tree <paramref name="name"/> when isKey is true.
        /// </summary>
        public static int DeleteRegName(REGUTIL_KEYS root, string keyPath, string name, bool isKey)
        {
            try
            {
                using (RegistryKey key = GetRoot(root).OpenSubKey(keyPath, true))
                {
                    if (key == null)
                    {
                        return 1;
                    }
                    if (isKey)
                    {
                        key.DeleteSubKeyTree(name);
                    }
                    else
                    {
                        key.DeleteValue(name);
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }
    }
}

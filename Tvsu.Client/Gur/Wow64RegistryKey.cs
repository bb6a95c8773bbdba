using System;
using System.Text;
using Microsoft.Win32;

namespace Tvsu.Gur
{
    /// <summary>
    /// Reads registry values as raw bytes, from the 64-bit view while Wow64 redirection is disabled
    /// and from the process' own view otherwise.
    /// </summary>
    public static class Wow64RegistryKey
    {
        /// <summary>
        /// True when the key opens and holds the field.
        /// </summary>
        public static bool OpenRegKey(string root, string key, string field)
        {
            using (RegistryKey regKey = Open(root, key))
            {
                if (regKey == null)
                {
                    return false;
                }
                return regKey.GetValue(field) != null;
            }
        }

        /// <summary>
        /// The value's data as Windows stores it: strings NUL-terminated in the default encoding, string arrays
        /// NUL-separated, integers as 4 little-endian bytes; null when the value is missing.
        /// </summary>
        public static byte[] QueryRegValue(string root, string key, string field, RegType type)
        {
            object value;
            using (RegistryKey regKey = Open(root, key))
            {
                if (regKey == null)
                {
                    return null;
                }
                value = regKey.GetValue(field);
            }
            if (value == null)
            {
                return null;
            }
            switch (type)
            {
                case RegType.STRING:
                    return Encoding.Default.GetBytes(value.ToString() + "\0");
                case RegType.STRINGARRAY:
                    string[] values = value as string[];
                    if (values == null)
                    {
                        values = new string[] { value.ToString() };
                    }
                    return Encoding.Default.GetBytes(string.Join("\0", values) + "\0\0");
                case RegType.INT32:
                    return BitConverter.GetBytes(Convert.ToInt32(value));
                case RegType.BYTEARRAY:
                    byte[] bytes = value as byte[];
                    return bytes != null ? bytes : Encoding.Default.GetBytes(value.ToString());
                default:
                    return null;
            }
        }

        internal static RegistryKey Open(string root, string key)
        {
            RegistryHive hive;
            switch (root.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    hive = RegistryHive.CurrentUser;
                    break;
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    hive = RegistryHive.LocalMachine;
                    break;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    hive = RegistryHive.ClassesRoot;
                    break;
                case "HKEY_USERS":
                case "HKU":
                    hive = RegistryHive.Users;
                    break;
                case "HKEY_CURRENT_CONFIG":
                    hive = RegistryHive.CurrentConfig;
                    break;
                default:
                    throw new ArgumentException("Unknown registry root: " + root);
            }
            RegistryView view = Wow64.IsRedirectionDisabled ? RegistryView.Registry64 : RegistryView.Default;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
            {
                return baseKey.OpenSubKey(key);
            }
        }
    }
}

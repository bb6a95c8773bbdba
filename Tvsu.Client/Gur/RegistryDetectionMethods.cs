using System;
using Microsoft.Win32;
using Tvsu.Util.Log;

namespace Tvsu.Gur
{
    /// <summary>
    /// Evaluates the registry detection rules (_RegistryKey, _RegistryKeyValue) against the Windows registry.
    /// Keys are written with their root first, e.g. HKLM\SOFTWARE\Vendor or HKEY_LOCAL_MACHINE\SOFTWARE\Vendor.
    /// </summary>
    public class RegistryDetectionMethods
    {
        private static TvsuLogger logger = TvsuLogger.Instance;

        /// <summary>
        /// True when any of the keys exists.
        /// </summary>
        public bool EvalRegistryKey(string[] keys)
        {
            bool ret = false;
            foreach (string key in keys)
            {
                using (RegistryKey regKey = OpenKey(key))
                {
                    if (regKey != null)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Registry keys: " + string.Join(", ", keys) + " Result: " + ret);
            return ret;
        }

        public bool EvalRegistryKeyValueByValue(string key, string name, string value)
        {
            object data = ReadValue(key, name);
            bool ret = false;
            if (data is string[])
            {
                foreach (string item in (string[])data)
                {
                    if (string.Compare(item, value, true) == 0)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            else if (data != null)
            {
                ret = string.Compare(data.ToString(), value, true) == 0;
            }
            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, key + "\\" + name + " = " + data + ", expected " + value + " Result: " + ret);
            return ret;
        }

        public bool EvalRegistryKeyValueByValue(string key, string name, int value)
        {
            object data = ReadValue(key, name);
            bool ret = data is int && (int)data == value;
            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, key + "\\" + name + " = " + data + ", expected " + value + " Result: " + ret);
            return ret;
        }

        public bool EvalRegistryKeyValueByValue(string key, string name, byte[] value)
        {
            byte[] data = ReadValue(key, name) as byte[];
            bool ret = data != null && data.Length == value.Length;
            for (int i = 0; ret && i < data.Length; i++)
            {
                ret = data[i] == value[i];
            }
            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, key + "\\" + name + " binary value Result: " + ret);
            return ret;
        }

        public bool EvalRegistryValueByLevel(string key, string name, string level)
        {
            object data = ReadValue(key, name);
            return data != null && LevelVersionParser.parseLevel(level, data.ToString());
        }

        public bool EvalRegistryValueByVersion(string key, string name, string version)
        {
            object data = ReadValue(key, name);
            return data != null && LevelVersionParser.parseVersion(version, data.ToString());
        }

        private static object ReadValue(string key, string name)
        {
            using (RegistryKey regKey = OpenKey(key))
            {
                return regKey == null ? null : regKey.GetValue(name);
            }
        }

        private static RegistryKey OpenKey(string key)
        {
            string path = key.Trim().TrimEnd('\\');
            int separator = path.IndexOf('\\');
            string root = separator < 0 ? path : path.Substring(0, separator);
            string subKey = separator < 0 ? string.Empty : path.Substring(separator + 1);
            return Wow64RegistryKey.Open(root, subKey);
        }
    }
}

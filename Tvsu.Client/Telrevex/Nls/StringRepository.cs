using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Telrevex.Nls
{
    /// <summary>
    /// The strings of one resource file (.rpo): lines "KEY=value", '#' starts a comment line,
    /// "\n" in a value is a line break and %1, %2 ... are filled by GetString's wildcards.
    /// A key missing here is looked up in the fallback repository.
    /// </summary>
    public class StringRepository
    {
        private Dictionary<string, string> strings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private StringRepository fallback;

        public StringRepository(string file)
            : this(file, null)
        {
        }

        public StringRepository(string file, StringRepository fallback)
        {
            this.fallback = fallback;
            try
            {
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    string text = line.Trim();
                    int separator = text.IndexOf('=');
                    if (text.Length == 0 || text.StartsWith("#") || separator <= 0)
                    {
                        continue;
                    }
                    strings[text.Substring(0, separator).Trim()] = text.Substring(separator + 1).Trim().Replace("\\n", System.Environment.NewLine);
                }
            }
            catch (Exception e)
            {
                throw new ResourceNotLoadedException("The resource file " + file + " could not be loaded", e);
            }
        }

        public string this[string key]
        {
            get { return GetString(key); }
        }

        /// <summary>
        /// The string of the key; the key itself when no repository holds it.
        /// </summary>
        public string GetString(string key)
        {
            string value;
            if (strings.TryGetValue(key, out value))
            {
                return value;
            }
            return fallback != null ? fallback.GetString(key) : key;
        }

        public string GetString(string key, params string[] wildcards)
        {
            string value = GetString(key);
            if (wildcards != null)
            {
                for (int i = wildcards.Length; i > 0; i--)
                {
                    value = value.Replace("%" + i, wildcards[i - 1]);
                }
            }
            return value;
        }
    }
}

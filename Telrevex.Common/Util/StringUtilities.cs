using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Telrevex.Util
{
    /// <summary>
    /// String helpers: comparison, case-insensitive replace and the package return code lists.
    /// A return code list ("rc", "rccancel") is a comma separated list of integers, e.g. "0,3010";
    /// a failure list ("rcfailure") is a comma separated list of bit positions (1 = lowest bit).
    /// </summary>
    public class StringUtilities
    {
        private const char SEPARATOR = ',';

        private StringUtilities()
        {
        }

        public static bool Compare(string first, string second, bool ignoreCase)
        {
            return string.Compare(first, second, ignoreCase, CultureInfo.InvariantCulture) == 0;
        }

        public static string IncaseSensitiveReplace(string source, string oldValue, string newValue)
        {
            if (source == null || string.IsNullOrEmpty(oldValue))
            {
                return source;
            }
            return Regex.Replace(source, Regex.Escape(oldValue), (newValue == null) ? "" : newValue.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        public static bool ValidateReturnCode(string returnCodes)
        {
            return ParseList(returnCodes, long.MinValue, long.MaxValue) != null;
        }

        public static bool ValidateRCfailure(string failureBits)
        {
            return ParseList(failureBits, 1, 64) != null;
        }

        public static long[] ExtractDataFromRCString(string returnCodes)
        {
            ArrayList codes = ParseList(returnCodes, long.MinValue, long.MaxValue);
            return (codes == null) ? new long[0] : (long[])codes.ToArray(typeof(long));
        }

        public static long[] ExtractDataFromRCFailureString(string failureBits)
        {
            ArrayList bits = ParseList(failureBits, 1, 64);
            if (bits == null)
            {
                return new long[0];
            }
            long[] masks = new long[bits.Count];
            for (int i = 0; i < masks.Length; i++)
            {
                masks[i] = 1L << (int)((long)bits[i] - 1);
            }
            return masks;
        }

        private static ArrayList ParseList(string list, long min, long max)
        {
            long value;
            if (list == null || list.Trim().Length == 0)
            {
                return null;
            }
            ArrayList result = new ArrayList();
            foreach (string item in list.Split(SEPARATOR))
            {
                if (!long.TryParse(item.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value)
                    || value < min || value > max)
                {
                    return null;
                }
                result.Add(value);
            }
            return result;
        }
    }
}

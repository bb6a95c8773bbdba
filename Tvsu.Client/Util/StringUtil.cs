/*
 * Static string helpers: truncating by a count of non-whitespace characters, ASCII digit and
 * letter tests, comparing digit strings of any length as numbers, and checking a file against a
 * CRC value.
 */
using System;
using System.Collections;
using System.Text;
using Telrevex.Util;

namespace Tvsu.Util {
    public class StringUtil {
        /// <summary>
        /// Copies characters until limits non-whitespace characters have been taken; whitespace is
        /// kept but not counted, e.g. "a b c" with limits 2 gives "a b". With limits 0 or less,
        /// only the first character is returned, because the check comes after the append.
        /// </summary>
        public static string GetSubString(string src, int limits) {
            StringBuilder sb = new StringBuilder();
            int count = 0;

            foreach (char ch in src.ToCharArray()) {
                sb.Append(ch);
                if (!(Char.IsWhiteSpace(ch))) {
                    count++;
                }
                if (count >= limits) {
                    break;
                }

            }
            return sb.ToString();
        }

        public static bool IsNumeric(Char c) {
            return (c >= (char)48 && c <= (char)57);
        }

        /// <summary>
        /// True only if every character is an ASCII digit '0' to '9'; an empty string returns true.
        /// </summary>
        public static bool IsNumeric(string s) {
            for (int i = 0; i < s.Length; i++) {
                if (!IsNumeric(s[i])) {
                    return false;
                }
            }
            return true;
        }

        public static bool IsAlphabetic(Char c) {
            return (c >= (char)97 && c <= (char)122) || (c >= (char)65 && c <= (char)90);
        }

        /// <summary>
        /// True only if every character is an ASCII letter a to z or A to Z; an empty string
        /// returns true.
        /// </summary>
        public static bool IsAlphabetic(string s) {
            for (int i = 0; i < s.Length; i++) {
                if (!IsAlphabetic(s[i])) {
                    return false;
                }
            }
            return true;
        }

        public static bool IsAlphaNumeric(Char c) {
            return IsNumeric(c) || IsAlphabetic(c);
        }

        /// <summary>
        /// Reduces a difference to its sign, 1, 0 or -1, which is the form CompareAsNumeric
        /// returns.
        /// </summary>
        private static int FormatReturnCode(long rc) {
            return rc > 0 ? 1 : (rc == 0 ? 0 : -1);
        }

        /// <summary>
        /// Cuts src into pieces of the given length, with the last piece holding the rest, e.g.
        /// "12345" with 2 gives "12", "34", "5"; an exact multiple leaves no empty piece.
        /// </summary>
        private static String[] SplitString(String src, int length) {
            ArrayList database = new ArrayList();

            int i = 0;
            for (; i + length < src.Length; i += length) {
                database.Add(src.Substring(i, length));
            }

            database.Add(src.Substring(i, src.Length - i));
            return ((String[])database.ToArray(typeof(String)));
        }

        // 1 - a > b
        // -1 - a < b
        // 0 - a = b
        public static int CompareAsNumeric(string a, string b) {
            // Strings of up to nine digits fit in Int64 and are subtracted directly; longer
            // strings are compared in nine-digit pieces from the left.
            int MaxDigit = 9;

           
            // Leading zeros are stripped, and an all-zero string becomes "0", so length alone
            // orders numbers with different digit counts, e.g. "0099" and "100" have lengths 2 and
            // 3 and compare as -1.
            a = a.TrimStart(new char[] { '0' });
            if (a == "") { a = "0"; }
            b = b.TrimStart(new char[] { '0' });
            if (b == "") { b = "0"; }     

           
            if (a.Length != b.Length) {
                return FormatReturnCode(a.Length - b.Length);
            }
            else if (a.Length <= MaxDigit) {
                return FormatReturnCode(Int64.Parse(a) - Int64.Parse(b));
            }
          
            // Equal lengths split into the same number of pieces, so indexing ValuesB by i stays
            // in range; the first unequal piece decides the result.
            String[] ValuesA = SplitString(a, MaxDigit);
            String[] ValuesB = SplitString(b, MaxDigit);
            for (int i = 0; i < ValuesA.Length; i++) {
                int rc = CompareAsNumeric(ValuesA[i], ValuesB[i]);
                if (rc != 0) {
                    return rc;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns false when the file is missing or the CRC call throws; otherwise it returns the
        /// result of CrcGenerator.ValidateCrc.
        /// </summary>
        public static bool CheckFileCRC(string fileName, string crcValue) {
            bool returnValue = false;
            try {
                if (System.IO.File.Exists(fileName)) {
                    return Telrevex.Util.CrcGenerator.ValidateCrc(fileName, crcValue, true);
                }
            }
            catch (System.Exception) {
            }
            return returnValue;
        }
    }
}

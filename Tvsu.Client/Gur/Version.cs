using System;

namespace Tvsu.Gur
{
    /// <summary>
    /// A version as descriptors and detection read it (dot-separated parts, each a number optionally followed
    /// by letters, e.g. 2.01.5b0), matched against a version pattern: "1.2" is that version, "1.2^" that version
    /// or later, "^1.2" that version or earlier, "1.2^2.0" a version between both, inclusive.
    /// </summary>
    public class Version
    {
        private const char RANGE = '^';
        private readonly string value;

        public Version(string value)
        {
            this.value = value == null ? string.Empty : value.Trim();
        }

        /// <summary>
        /// True when this version matches the pattern.
        /// </summary>
        public bool CompareTo(string pattern)
        {
            if (pattern == null || value.Length == 0)
            {
                return false;
            }
            int range = pattern.IndexOf(RANGE);
            if (range < 0)
            {
                return Compare(value, pattern.Trim()) == 0;
            }
            string low = pattern.Substring(0, range).Trim();
            string high = pattern.Substring(range + 1).Trim();
            if (low.Length == 0 && high.Length == 0)
            {
                return false;
            }
            return (low.Length == 0 || Compare(value, low) >= 0) && (high.Length == 0 || Compare(value, high) <= 0);
        }

        /// <summary>
        /// Compares two versions part by part; a missing part counts as 0.
        /// </summary>
        public static int Compare(string a, string b)
        {
            string[] left = a.Split('.');
            string[] right = b.Split('.');
            for (int i = 0; i < Math.Max(left.Length, right.Length); i++)
            {
                int result = ComparePart(i < left.Length ? left[i].Trim() : "0", i < right.Length ? right[i].Trim() : "0");
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        // The leading number of each part compares by value, the rest as text.
        private static int ComparePart(string a, string b)
        {
            int digitsA = LeadingDigits(a);
            int digitsB = LeadingDigits(b);
            if (digitsA > 0 && digitsB > 0)
            {
                string numberA = a.Substring(0, digitsA).TrimStart('0');
                string numberB = b.Substring(0, digitsB).TrimStart('0');
                if (numberA.Length != numberB.Length)
                {
                    return numberA.Length < numberB.Length ? -1 : 1;
                }
                int result = string.CompareOrdinal(numberA, numberB);
                if (result != 0)
                {
                    return Math.Sign(result);
                }
                return Math.Sign(string.Compare(a.Substring(digitsA), b.Substring(digitsB), StringComparison.OrdinalIgnoreCase));
            }
            return Math.Sign(string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
        }

        private static int LeadingDigits(string part)
        {
            int count = 0;
            while (count < part.Length && char.IsDigit(part[count]))
            {
                count++;
            }
            return count;
        }
    }
}

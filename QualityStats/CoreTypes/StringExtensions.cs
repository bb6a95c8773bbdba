using System;

namespace QualityStats.CoreTypes
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Returns true if value occurs within source, using the given comparison rules.
        /// </summary>
        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            return source.IndexOf(value, comparisonType) >= 0;
        }
    }
}

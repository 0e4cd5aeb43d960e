/*
 * Case-insensitive string tests using ordinal comparison, which ignores culture.
 */
using System;

namespace Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// A null string contains nothing.
        /// </summary>
        public static bool ContainsIgnoreCase(this string source, string value)
        {
            // An empty value is found at index 0, so any non-null source contains it.
            return source != null && source.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool EqualsIgnoreCase(this string source, string other)
        {
            // Two nulls count as equal, while null against any string does not.
            return string.Equals(source, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}

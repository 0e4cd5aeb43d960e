/*
 * Membership tests under a caller-given equality, and adding many items one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Extensions
{
    public static class CollectionExtensions
    {
        public static bool Contains<T>(this IEnumerable<T> source, T item, Func<T, T, bool> equals)
        {
            // Stops at the first match; an empty source gives false.
            return source.Any(element => equals(element, item));
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            // Items are added in enumeration order through the collection's own Add.
            foreach (var item in items)
                collection.Add(item);
        }
    }
}

/*
 * Extension that treats a null collection the same as an empty one.
 */
using System.Collections.Generic;

namespace Core.Utils
{
	public static class CollectionsUtils
    {
		public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
		{
			return collection == null || collection.Count <= 0;
		}
    }
}

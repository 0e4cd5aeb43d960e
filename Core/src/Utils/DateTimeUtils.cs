/*
 * DateTime formatting helpers whose day and month names follow the current culture.
 */
using System;

namespace Core.Utils
{
	public static class DateTimeUtils
	{
		public static string TimeToString(this DateTime dt)
		{
			return dt.ToString("HH:mm");
		}

		public static string DateToString(this DateTime dt)
		{
			return dt.ToString("dddd, dd MMMM yyyy");
		}

		public static long GetMillisecondsSince1970(this DateTime dt)
		{
			// Local and unspecified times are converted to UTC first, and fractions are truncated.
			// For example, 2 January 1970 00:00 UTC gives 86400000.
			return (long)dt.ToUniversalTime().Subtract(new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		public static string CompleteDateTime(DateTime dt)
		{
			return dt.ToString("dd MMMM yyyy, HH:mm");
		}
	}
}

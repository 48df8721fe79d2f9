/*
 * Small helpers for DateTime values: picking the earlier or later of two, equality within a
 * millisecond tolerance, testing whether a string parses as a date, and moving a date to its last
 * whole second.
 */
using System;
using System.Runtime.CompilerServices;

namespace Draravo.Helpers
{
	public static class DateTimeHelpers
	{
		public static DateTime Min(DateTime t1, DateTime t2)
		{
			// When the two are equal, t1 is returned.
			if(DateTime.Compare(t1, t2) > 0)
			{
				return t2;
			}

			return t1;
		}

		public static DateTime Max(DateTime t1, DateTime t2)
		{
			if(DateTime.Compare(t1, t2) < 0)
			{
				return t2;
			}

			return t1;
		}

		public static bool DateTimeIsEqualWithin5ms(DateTime d1, DateTime d2)
		{
			return DateTimeIsRoughlyEqual(d1, d2, maxDiff: 5);
		}

		public static bool DateTimeIsEqualWithin1s(DateTime d1, DateTime d2)
		{
			return DateTimeIsRoughlyEqual(d1, d2, maxDiff: 1000);
		}

		public static bool DateTimeIsRoughlyEqual(DateTime d1, DateTime d2, int maxDiff)
		{
			var differensen = checked(d1.Ticks - d2.Ticks);
			// The difference is taken in absolute ticks and the bound is inclusive, so 5 ms apart
			// (50,000 ticks) still counts as equal for maxDiff 5.
			return ((new TimeSpan(Math.Abs(differensen))).TotalMilliseconds <= maxDiff);
		}

		#region Strängvalidering

		public static bool IsDate(this string inputDate)
		{
			if(StringHelpers.IsNullOrWhiteSpace(inputDate))
				return false;
			DateTime dt;
			return DateTime.TryParse(inputDate, out dt);
		}

		#endregion

		#region Datum

		/// <summary>
		/// The time part becomes 23:59:59 with zero milliseconds, so a time later within that last
		/// second compares greater.
		/// </summary>
		public static DateTime SetTimeToLastSecondOfDay(this DateTime date) => date.Date.Add(new TimeSpan(23, 59, 59));

		#endregion
	}
}

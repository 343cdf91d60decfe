/*
 * Turns timestamps stored as yyyyMMddHHmmss digits into DateTime to get differences in seconds and
 * to shift by seconds, returning results in the same digit form.
 */
using System;
using System.Globalization;

namespace TGDate
{
	public static class DateFunc
	{
		const string FORMAT = "yyyyMMddHHmmss";

		static DateTime ToDate(long time)
		{
			DateTime date;
			// If the digits don't parse, date keeps its default value, DateTime.MinValue.
			DateTime.TryParseExact(time.ToString(), FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
			return date;
		}

		public static long getTimeInterval(long from, long to)
		{
			return (long)(ToDate(to) - ToDate(from)).TotalSeconds;
		}

		public static long getTimeSince(long time, int second)
		{
			return long.Parse(ToDate(time).AddSeconds(second).ToString(FORMAT, CultureInfo.InvariantCulture));
		}
	}
}

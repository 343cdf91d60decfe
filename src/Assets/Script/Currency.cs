/*
 * Formats an amount with comma thousands separators, in any locale: 1234567 becomes "1,234,567".
 */
using System.Globalization;

public static class Currency
{
	public static string currency(long value)
	{
		return value.ToString("#,0", CultureInfo.InvariantCulture);
	}
}

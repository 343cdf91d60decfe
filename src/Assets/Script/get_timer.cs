/// <summary>
/// Formats second counts for display, either as zero-padded hours:minutes:seconds, with negatives
/// shown as 00:00:00, or as the largest whole unit, for example 7200 giving "2h", optionally
/// followed by " ago".
/// </summary>
public static class get_timer
{
	public static string getHourTimer(long second)
	{
		if (second < 0)
			second = 0;
		return string.Format("{0:00}:{1:00}:{2:00}", second / 3600, second / 60 % 60, second % 60);
	}

	public static string getMessageTimer(long second, bool ago)
	{
		string time;
		if (second >= 86400)
			time = (second / 86400) + "d";
		else if (second >= 3600)
			time = (second / 3600) + "h";
		else if (second >= 60)
			time = (second / 60) + "m";
		else
			time = System.Math.Max(second, 0) + "s";
		return ago ? time + " ago" : time;
	}
}

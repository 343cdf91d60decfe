// Stand-in for the game's PHP server: HTTP on 127.0.0.1 (GAME_SERVER_PORT, default 8124).
public static class Program
{
	public static void Main()
	{
	}
}

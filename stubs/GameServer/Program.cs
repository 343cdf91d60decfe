// Stand-in for the game's PHP server: HTTP on 127.0.0.1 (GAME_SERVER_PORT, default 8124), until it is stopped.
using System;
using System.Threading;

public static class Program
{
	public static void Main()
	{
		int port = int.Parse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "8124");
		new Server().Start(port);
		Console.WriteLine("game server stand-in on http://127.0.0.1:" + port + "/");
		Thread.Sleep(Timeout.Infinite);
	}
}

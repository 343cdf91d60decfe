using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The base of every test: the game server stand-in runs in this process on a free port (GAME_SERVER_URL points at
// it); each test gets a fresh engine and phone (its own PlayerPrefs folder) with the Title scene loaded.
public abstract class GameTest : IDisposable
{
	protected static readonly Server server = StartServer();
	static int names;
	readonly string phone = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	static Server StartServer()
	{
		// Port 0 lets the system pick a free port; the listener is closed so the server can take
		// that port.
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		var s = new Server();
		s.Start(port);
		// Set when the static field is first read, before any test constructor starts the engine.
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + port + "/");
		return s;
	}

	protected GameTest()
	{
		// All tests share the server; a skew left by one test would shift the next one's clock.
		server.Skew = TimeSpan.Zero;
		EngineHost.Init(persistentDataPath: phone);
		EngineHost.LoadScene("Title");
		EngineHost.Frame();
	}

	public void Dispose() => Directory.Delete(phone, true);

	// the game started again on the same phone
	protected static void Restart()
	{
		EngineHost.Reset();
		EngineHost.LoadScene("Title");
		EngineHost.Frame();
	}

	/// <summary>
	/// A static counter keeps nicknames unique across the tests on the shared server.
	/// </summary>
	protected static string NewName() => "cmdr" + ++names;
	protected static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
	protected static void Until(Func<bool> cond, float seconds = 30) => Assert.True(EngineHost.RunUntil(cond, seconds), "timed out");
	protected static void NoErrors() => Assert.Empty(EngineHost.Errors);
	protected static Player Me => server.players[g.gl.UserID];

	protected static void Press(Button b)
	{
		Assert.True(EngineHost.Press(b), b.name + " cannot be pressed");
		EngineHost.Frame();
	}

	// the open message box, once it shows message idx
	protected static MessageMgr Box(int idx)
	{
		MessageMgr box = null;
		// Waiting for the index too keeps a box still closing from being taken for the awaited
		// one.
		Until(() => (box = Find<MessageMgr>()) != null && g.gl.MessageIndex == idx);
		EngineHost.Frame();
		return box;
	}
	protected static void Ok(int idx) => Press(Box(idx).buttonOk);
	protected static void Close(int idx) => Press(Box(idx).buttonMessage);

	// Title's Play with no account: the register screen
	protected static RegisterVC OpenRegister()
	{
		Find<TitleManager>().OnTouchPlay();
		EngineHost.Frame();
		return Find<RegisterVC>();
	}

	// a new player registers (message 17, then 13) and reaches the base; returns the nickname
	protected static string NewPlayer(string nick = null)
	{
		nick ??= NewName();
		RegisterVC vc = OpenRegister();
		EngineHost.Type(vc.input_name, nick);
		Press(vc.button_register);
		Ok(17);
		Close(13);
		ReachBase();
		return nick;
	}

	// Title's Play with an account: the base
	protected static void LogIn()
	{
		Find<TitleManager>().OnTouchPlay();
		ReachBase();
	}

	protected static void ReachBase()
	{
		// The base is ready once every building the game counts has its object.
		Until(() => Application.loadedLevelName == "GameMain" && g.bdm != null && g.bdm.building_obj_list.Count == g.gl.UserBuildingNum[0]);
		EngineHost.RunSeconds(1);
	}
}

/*
 * Alliance screens are driven against a server-side record kept in server.alliances. Found plants
 * an alliance there directly. OpenHall gives Me a level-1 model-12 building, restarts, logs in and
 * opens that building's Function screen. Each test presses controls or calls view methods, lets
 * pending work finish with Settle, and then checks both the server's Alliance and Player objects
 * and the rows shown. The chat tests start a node chat server on a free port for each test and
 * connect a second member as a Socket.IO client. Wait then steps frames until those loopback
 * events show up in the game.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Alliances: found one, the hall's lists, join, a member's base, a doctor, a ban; the alliance chat between members.
public class AllianceTests : GameTest
{
	/// <summary>
	/// Stranger increments this counter before using it, so ids run 100001, 100002 and so on. It is
	/// never reset, so ids stay unique across every test in the run.
	/// </summary>
	static int strangers;

	// a player that no phone of the test plays
	static Player Stranger() => new Player { idx = 100000 + ++strangers, nick_name = NewName() };

	// an alliance kept by the server, its master first
	static Alliance Found(int min_wings, params Player[] members)
	{
		// The id is Count + 1, so it is unique only while the keys are exactly 1..Count; the
		// indexer below replaces any alliance already stored under that key. members[0] becomes
		// master, so calling with no members throws.
		var a = new Alliance { id = server.alliances.Count + 1, name = NewName() + " Wolves", logo = 4, min_wings = min_wings, master_idx = members[0].idx };
		// Each member's alliance_id is set to the new id, so the member list and the players' own
		// records agree before the game reads either.
		foreach (Player m in members) {
			a.members.Add(m);
			m.alliance_id = a.id;
		}
		server.alliances[a.id] = a;
		return a;
	}

	// the player's alliance hall (the server builds one first), opened with its Function button, the list shown
	static AllianceVC OpenHall()
	{
		// Giving idx = Count makes the new building the next list position. Model 12 is the one
		// OpenHall looks for below.
		Me.buildings.Add(new Player.Bldg { idx = Me.buildings.Count, model = 12, level = 1, cell_x = 3, cell_y = 3, health = 800 });
		// The restart and login make the client load the building just added to Me. Without them
		// the First call below finds no model-12 building and throws.
		Restart();
		LogIn();
		g.gmui.OnClickBuildingFunc(g.bdm.building_list.First(b => b != null && b.model == 12));
		Settle();
		return Find<AllianceVC>();
	}

	/// <summary>
	/// Until polls EngineHost.Idle, then one extra Frame runs, so work finished during the wait is
	/// taken up before the caller asserts.
	/// </summary>
	static void Settle()
	{
		Until(() => EngineHost.Idle);
		EngineHost.Frame();
	}

	/// <summary>
	/// Rows come back in hierarchy order, and the tests use that order as an index. On the CHAT tab
	/// with Found(0, master, Me), rows[0] is the master and rows[1] is Me.
	/// </summary>
	static T[] Rows<T>(AllianceVC vc, AllianceVC.Index_Tab tab) where T : Component => vc.scrolling_layer[(int)tab].GetComponentsInChildren<T>();

	static void PressAndSettle(Button b)
	{
		Press(b);
		Settle();
	}

	[Fact]
	public void FoundAnAllianceAndBecomeItsMaster()
	{
		NewPlayer();
		// 250 wings show as "2" gold wings below, so the minimum is shown in hundreds with the
		// remainder dropped. The plus button is already at that cap; one press of minus leaves 1,
		// which is stored as min_wings 100.
		Me.wings = 250;
		AllianceVC vc = OpenHall();
		Assert.True(vc.rect_tab[(int)AllianceVC.Index_Tab.INFO].gameObject.activeSelf);
		Press(vc.rect_tab[0].Find("button_create").GetComponent<Button>());

		AllianceStartVC start = Find<AllianceStartVC>();
		// Each refused name, first "ab`" and then the single letter "a", raises its own message
		// box. That box must be closed before the next text is typed.
		EngineHost.Type(start.alliance_name, "ab`");
		Close(99);
		EngineHost.Type(start.alliance_name, "a");
		Close(98);
		string name = NewName() + " Eagles";
		EngineHost.Type(start.alliance_name, name);
		Assert.False(start.button_start.interactable);	// no emblem yet
		Press(start.transform.Find("button_symbol").GetComponent<Button>());
		// Choosing the emblem button named "3" closes the selector. The server later records that
		// choice as logo 2.
		Press(Find<AllianceSymbolSelectVC>().rectTrScrollLayer.Find("3").GetComponent<Button>());
		Assert.Null(Find<AllianceSymbolSelectVC>());
		Assert.Equal("2", start.text_minimum_gold_wing.text);	// up to the player's own gold wings
		Assert.False(start.gold_minus_plus_manager.button_plus.interactable);
		Press(start.gold_minus_plus_manager.button_minus);

		// Ok confirms the founding prompt and Close dismisses the next box. Settle then lets the
		// server's reply be applied before anything is checked.
		Press(start.button_start);
		Ok(103);
		Close(126);
		Settle();
		// Single relies on NewName giving a name no other alliance has.
		Alliance a = server.alliances.Values.Single(x => x.name == name);
		Assert.Equal((2, 100, Me.idx), (a.logo, a.min_wings, a.master_idx));
		Assert.Equal(a.id, g.gl.User[0].alliance_id);
		Assert.Null(Find<AllianceStartVC>());
		// Once Me belongs to an alliance, the hall switches from the INFO tab to the CHAT tab. The
		// title shows members over capacity: one of 30.
		Assert.True(vc.rect_tab[(int)AllianceVC.Index_Tab.CHAT].gameObject.activeSelf);
		Assert.Equal(name + " (1/30)", vc.text_alliance_name.text);
		Assert.Equal(Me.nick_name, Rows<AllianceMemberContent>(vc, AllianceVC.Index_Tab.CHAT).Single().text_member_name.text);
		Assert.NotNull(g.gmui.socket_manager);	// the chat opens
		Assert.True(g.moneyVC.btnChat.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void AUsedAllianceNameIsRefused()
	{
		Alliance a = Found(0, Stranger());
		NewPlayer();
		OpenHall().OnTouchCreateAlliance();
		EngineHost.Frame();
		AllianceStartVC start = Find<AllianceStartVC>();
		EngineHost.Type(start.alliance_name, a.name);
		// ChangeLogo is called directly in place of the symbol screen, so that the start button
		// accepts the press.
		start.ChangeLogo(0);
		Press(start.button_start);
		Ok(103);
		// After the refusal, no alliance is set on the player and the name still belongs to a
		// single alliance.
		Close(173);
		Assert.Equal(0, g.gl.User[0].alliance_id);
		Assert.Single(server.alliances.Values, x => x.name == a.name);
		NoErrors();
	}

	[Fact]
	public void JoinAnAllianceWithItsMinimumWings()
	{
		Alliance a = Found(150, Stranger());
		NewPlayer();
		AllianceVC vc = OpenHall();
		int i = Array.FindIndex(Rows<AllianceContent>(vc, AllianceVC.Index_Tab.INFO), r => r.text_alliance_name.text == a.name);
		AllianceContent row = Rows<AllianceContent>(vc, AllianceVC.Index_Tab.INFO)[i];
		// min_wings 150 splits into "1" gold and "50" silver, the hundreds and the rest.
		Assert.Equal((a.members[0].nick_name, "1", "50", "1/30"), (row.text_master_name.text, row.text_gold_wing_count.text, row.text_silver_wing_count.text, row.text_alliance_member_count.text));
		Assert.False(row.button_join.interactable);	// below its minimum wings
		// JoinAlliance is called directly, past the disabled button, so the test can check that
		// the server also refuses a player below the minimum.
		vc.JoinAlliance(i);
		Close(15);	// and the server refuses it too
		Assert.Equal(0, Me.alliance_id);

		// Me and g.gl.User[0] are both raised to 150 before UpdateView. Index i is reused
		// afterwards, so the list order must not change in between.
		Me.wings = g.gl.User[0].wings = 150;
		vc.UpdateView();
		Settle();
		PressAndSettle(Rows<AllianceContent>(vc, AllianceVC.Index_Tab.INFO)[i].button_join);
		Assert.Equal(a.id, g.gl.User[0].alliance_id);
		Assert.Contains(Me, a.members);
		// The new member is listed after the master, in joining order.
		Assert.Equal(new[] { a.members[0].nick_name, Me.nick_name }, Rows<AllianceMemberContent>(vc, AllianceVC.Index_Tab.CHAT).Select(r => r.text_member_name.text));
		Assert.Equal(a.name, g.gl.MyAllianceName);
		Assert.NotNull(g.gmui.socket_manager);
		NoErrors();
	}

	[Fact]
	public void SendAMemberADoctor()
	{
		NewPlayer();
		Player master = Stranger();
		// The master is rows[0] and Me is rows[1]. Me holds the only doctor.
		Alliance a = Found(0, master, Me);
		Me.doctor = 1;
		AllianceVC vc = OpenHall();
		AllianceMemberContent[] rows = Rows<AllianceMemberContent>(vc, AllianceVC.Index_Tab.CHAT);
		Assert.False(rows[1].button_send_doctor.gameObject.activeSelf);	// not to oneself
		Assert.False(rows[0].button_ban_player.gameObject.activeSelf);	// only the master bans
		PressAndSettle(rows[0].button_send_doctor);
		// One doctor moves from Me to the master. The master's row then counts one received, and
		// Me's row counts one sent.
		Assert.Equal((0, 1), (Me.doctor, master.doctor));
		Assert.Equal(0, g.gl.User[0].doctor);
		rows = Rows<AllianceMemberContent>(vc, AllianceVC.Index_Tab.CHAT);
		Assert.Equal(("1", "1"), (rows[0].text_receive_doctor_count.text, rows[1].text_send_doctor_count.text));

		// With no doctor left, the press raises box 44 and the master keeps exactly one.
		Press(rows[0].button_send_doctor);
		Close(44);	// no doctor left
		Assert.Equal(1, master.doctor);
		NoErrors();
	}

	[Fact]
	public void ViewAMembersBase()
	{
		NewPlayer();
		Player master = Me;
		// The first player is raised to level 2 on building 1 so that its base can be told apart
		// from a fresh one.
		master.buildings[1].level = 2;
		Restart();
		// The key is cleared before the second NewPlayer, whose player then joins the first as a
		// plain member.
		PlayerPrefs.DeleteKey("CHECK_USER_ID");
		NewPlayer();
		Found(0, master, Me);
		AllianceVC vc = OpenHall();
		PressAndSettle(Rows<AllianceMemberContent>(vc, AllianceVC.Index_Tab.CHAT)[0].button_view_other);
		// Visiting loads the master's base into the scene. Every building level, including the
		// level 2 set above, must match the master's list.
		Until(() => g.moneyVC != null && g.moneyVC.textNickname.text == master.nick_name);
		Assert.Equal(1, g.gl.BaseIndex);
		Assert.Equal(master.buildings.Select(b => b.level), g.bdm.building_obj_list.Select(o => o.GetComponent<Building>().level));
		NoErrors();
	}

	[Fact]
	public void TheMasterBansAMember()
	{
		NewPlayer();
		Player member = Stranger();
		Alliance a = Found(0, Me, member);
		AllianceVC vc = OpenHall();
		// Me is the master here, so the ban button on row 1, the other member, is shown and
		// pressed.
		PressAndSettle(Rows<AllianceMemberContent>(vc, AllianceVC.Index_Tab.CHAT)[1].button_ban_player);
		Assert.Equal(0, member.alliance_id);
		Assert.Equal(new[] { Me }, a.members);
		Assert.Single(Rows<AllianceMemberContent>(vc, AllianceVC.Index_Tab.CHAT));
		Assert.Equal(a.name + " (1/30)", vc.text_alliance_name.text);
		NoErrors();
	}

	[Fact]
	public void ABannedPlayerFindsTheListAgain()
	{
		NewPlayer();
		Alliance a = Found(0, Stranger(), Me);
		AllianceVC vc = OpenHall();
		Assert.NotNull(g.gmui.socket_manager);
		// The membership is removed on the server side only, as if another player had banned Me.
		// UpdateView and Settle must then bring back the alliance list, close the chat and hide
		// its button.
		a.members.Remove(Me);
		Me.alliance_id = 0;
		vc.UpdateView();
		Settle();
		Assert.True(vc.rect_tab[(int)AllianceVC.Index_Tab.INFO].gameObject.activeSelf);
		Assert.Contains(Rows<AllianceContent>(vc, AllianceVC.Index_Tab.INFO), r => r.text_alliance_name.text == a.name);
		Assert.Equal(0, g.gl.User[0].alliance_id);
		Assert.Null(g.gmui.socket_manager);
		Assert.False(g.moneyVC.btnChat.gameObject.activeSelf);
		NoErrors();
	}

	// the chat server stand-in (node) on a free port, the game pointed at it
	sealed class ChatServer : IDisposable
	{
		readonly Process node;
		public readonly string url;

		public ChatServer()
		{
			// Port 0 lets the operating system choose a free loopback port. The listener is
			// stopped at once so that node can bind that port.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			string port = ((IPEndPoint)l.LocalEndpoint).Port.ToString();
			l.Stop();
			// The script path is relative to the test binaries' folder, five levels up.
			var psi = new ProcessStartInfo("node", Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/ChatServer/server.js")) { RedirectStandardOutput = true };
			psi.Environment["CHAT_SERVER_PORT"] = port;
			node = Process.Start(psi);
			// ReadLine blocks until node prints its first line, so the game never connects before
			// the server listens.
			Assert.StartsWith("chat server on", node.StandardOutput.ReadLine());
			Environment.SetEnvironmentVariable("CHAT_SERVER_URL", url = "http://127.0.0.1:" + port);
		}

		public void Dispose()
		{
			// The URL is cleared before node is stopped, so later tests do not inherit it.
			// WaitForExit blocks until the process has ended.
			Environment.SetEnvironmentVariable("CHAT_SERVER_URL", null);
			node.Kill();
			node.WaitForExit();
		}
	}

	// a member on another phone, talking as SocketManager does
	sealed class Member : IDisposable
	{
		readonly SocketIOClient.SocketIO client;
		readonly BlockingCollection<(string, JsonElement)> heard = new BlockingCollection<(string, JsonElement)>();

		public Member(string url, Player p)
		{
			client = new SocketIOClient.SocketIO(new Uri(url));
			// Every event is queued with its first argument, whatever its name, for Hear to pick
			// from.
			client.OnAny((ev, ctx) => { heard.Add((ev, ctx.GetValue<JsonElement>(0))); return Task.CompletedTask; });
			client.ConnectAsync().Wait();
			// The fields mirror what SocketManager sends on joining. The numbers go as strings
			// because Emit only builds string dictionaries.
			Emit("add_user", "username", p.nick_name, "alliance_id", p.alliance_id.ToString(), "user_idx", p.idx.ToString(), "db_channel", "0");
			// Waiting for get_chat confirms that the server has taken the join before the
			// constructor returns.
			Hear("get_chat");
		}

		/// <summary>
		/// Arguments are read as key/value pairs, so ("message", "hi") becomes {message: hi}. A
		/// lone trailing key is dropped, because Length / 2 rounds down.
		/// </summary>
		void Emit(string ev, params string[] kv) =>
			client.EmitAsync(ev, new object[] { Enumerable.Range(0, kv.Length / 2).ToDictionary(i => kv[2 * i], i => kv[2 * i + 1]) }).Wait();
		public void Say(string line) => Emit("new_message", "message", line);
		public JsonElement Hear(string ev)
		{
			// Events with other names are consumed and discarded. The 10-second timeout restarts
			// with each event taken, so a steady stream of other events keeps this loop going.
			while (heard.TryTake(out var e, 10000))
				if (e.Item1 == ev)
					return e.Item2;
			throw new TimeoutException(ev);
		}
		public void Dispose() => client.Dispose();
	}

	// frames at a third of real time while the chat's events come over loopback
	static void Wait(Func<bool> cond)
	{
		// This gives up after 20 real seconds. Each pass sleeps 10 ms before running one frame, so
		// network replies get time to arrive between frames.
		var clock = Stopwatch.StartNew();
		while (!cond()) {
			Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
			Thread.Sleep(10);
			EngineHost.Frame();
		}
	}
	static void Pass(float seconds)
	{
		// The end is measured in game time, so the wait lasts as many frames as it takes Time.time
		// to advance by the given seconds.
		var end = Time.time + seconds;
		Wait(() => Time.time >= end);
	}

	/// <summary>
	/// The value is the badge's count while the badge shows and "" while it is hidden, so a test
	/// can compare it with "1" or "".
	/// </summary>
	static string Unread => g.moneyVC.newMarkChat.gameObject.activeSelf ? g.moneyVC.newMarkChatCount.text : "";
	// the open window's lines, newest first
	static string[] Lines(SocketManager chat) =>
		chat.rectTrScrollLayer.GetComponentsInChildren<ChatUIUnit>().OrderBy(u => int.Parse(u.name)).Select(u => u.textUserName.text + ": " + u.textMessage.text).ToArray();

	// a member logs in while another is in the chat: the history, then lines both ways and the unread count
	static Member Talk(ChatServer chat, out Player other)
	{
		NewPlayer();
		other = Stranger();
		Found(0, Me, other);
		// The other member joins and speaks before Me logs in. The game therefore first meets "hi
		// all" as history, and that line alone makes the unread count 1.
		var b = new Member(chat.url, other);
		b.Say("hi all");
		Restart();
		LogIn();
		Wait(() => Unread == "1");
		return b;
	}

	[Fact]
	public void MembersTalkInTheAllianceChat()
	{
		using var chat = new ChatServer();
		using Member b = Talk(chat, out Player other);
		SocketManager sm = g.gmui.socket_manager;
		Assert.False(sm.ChatUI.gameObject.activeSelf);

		// Typing ends the edit, and that end sends the line, which b must then hear under the
		// username Me.nick_name.
		EngineHost.Type(sm.inputMessage, "hello");
		JsonElement line = b.Hear("new_message");
		Assert.Equal((Me.nick_name, "hello"), (line.GetProperty("username").GetString(), line.GetProperty("message").GetString()));
		b.Say("welcome");
		Wait(() => Unread == "2");

		Press(g.moneyVC.btnChat);
		Assert.True(sm.ChatUI.gameObject.activeSelf);
		// Opening the window clears the badge. The history line and both new lines are then listed
		// newest first.
		Assert.Equal("", Unread);
		Assert.Equal(new[] { other.nick_name + ": welcome", Me.nick_name + ": hello", other.nick_name + ": hi all" }, Lines(sm));
		Press(sm.ChatUI.Find("button_chat_close").GetComponent<Button>());
		Assert.False(sm.ChatUI.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void AnEmptyHistoryEmptiesTheChat()
	{
		using var chat = new ChatServer();
		using Member b = Talk(chat, out _);
		SocketManager sm = g.gmui.socket_manager;
		// Pausing drops the game's link. While it is down, the socket is pointed at a second
		// server that has no history.
		EngineHost.Pause(true);
		Wait(() => !g.gl.IsChatConnected);
		using var fresh = new ChatServer();	// the chat server started again, with no history
		sm.socket.url = fresh.url;
		EngineHost.Pause(false);
		Wait(() => g.gl.IsChatConnected);
		Pass(1.5f);	// joined again
		Press(g.moneyVC.btnChat);
		// The empty history sent on rejoining clears the old "hi all" from the window.
		Assert.Empty(Lines(sm));
		NoErrors();
	}

	[Fact]
	public void TheChatClosesWhenTheLinkDropsAndRejoinsOnReconnectOrResume()
	{
		using var chat = new ChatServer();
		using Member b = Talk(chat, out Player other);
		SocketManager sm = g.gmui.socket_manager;
		Press(g.moneyVC.btnChat);

		EngineHost.Pause(true);
		Wait(() => !g.gl.IsChatConnected);
		// Losing the link closes an open chat window. A chat click while disconnected only shows
		// CHAT_FAIL.
		Assert.False(sm.ChatUI.gameObject.activeSelf);
		g.gmui.onClickChat();
		Close(MessageMgr.MessageText.CHAT_FAIL);

		// Reconnect is called explicitly here. In the last step below, resuming from a pause
		// rejoins without it.
		sm.Reconnect();
		Wait(() => g.gl.IsChatConnected);
		Pass(1.5f);	// joined again
		b.Say("back");
		Wait(() => Unread == "1");
		Press(g.moneyVC.btnChat);
		// The server is the same one, so the rejoin brings back "hi all" with the new line.
		Assert.Equal(new[] { other.nick_name + ": back", other.nick_name + ": hi all" }, Lines(sm));
		Press(sm.ChatUI.Find("button_chat_close").GetComponent<Button>());

		EngineHost.Pause(true);
		Wait(() => !g.gl.IsChatConnected);
		EngineHost.Pause(false);
		Wait(() => g.gl.IsChatConnected);
		Pass(1.5f);
		b.Say("again");
		Wait(() => Unread == "1");
		NoErrors();
	}
}

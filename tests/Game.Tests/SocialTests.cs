/*
 * Exercises the mailbox, ranking, alliance browsing and achievements through the running game.
 * Each test first builds server records: other players, mails, alliances and wings. It usually
 * restarts and logs in so the client reloads them, then presses the screens' buttons. It asserts
 * both what the rows show and what the server records hold. Other registers a second account and
 * then makes the phone forget it, so the next NewPlayer creates the player under test. Settle
 * waits out any step that talks to the server, and Rows reads the spawned list entries sorted by
 * object name.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Mail, ranking and achievements: the mailbox's tabs, writing, deleting, copying; the ranking, a visit, an alliance's
// members; claiming an achievement; then the rules they rest on.
public class SocialTests : GameTest
{
	/// <summary>
	/// The notice list belongs to the shared server object rather than to a player, so it is
	/// emptied before each test; the mailbox test inserts one and expects the notice tab and the
	/// announce flag from it.
	/// </summary>
	public SocialTests() => server.notices.Clear();

	// another commander on the server (this phone forgets that account)
	static Player Other(string nick = null)
	{
		// NewPlayer registers a fresh account and returns its nickname; restarting and deleting
		// the stored user id sends the phone back to registration, so the caller's next NewPlayer
		// makes another account. First throws if no server record has that nickname.
		nick = NewPlayer(nick);
		Restart();
		PlayerPrefs.DeleteKey("CHECK_USER_ID");
		return server.players.Values.First(p => p.nick_name == nick);
	}

	// the operator's account, on the server from its start
	static Player Admin() => server.players.Values.Single(p => p.nick_name == "admin");

	/// <summary>
	/// Inserting at index 0 keeps the newest mail first, the order checked at 89 and 321; the id is
	/// the list size plus 100, so on an empty list the first mail gets 100 and the next 101.
	/// </summary>
	static void Mail(Player to, Player from, string text) =>
		to.mails.Insert(0, new Player.Mail { id = to.mails.Count + 100, from = from, text = text, time = server.Now });

	// the player heads the ranking (its first page): more wings than anyone, 50 silver ones
	static void OnTop(Player p) => p.wings = (server.players.Values.Max(x => x.wings) / 100 + 1) * 100 + 50;

	/// <summary>
	/// One frame to start the work, a wait until the engine reports itself idle, then two more
	/// frames so lists built from a server reply are on screen before rows are read.
	/// </summary>
	static void Settle()
	{
		EngineHost.Frame();
		Until(() => EngineHost.Idle);
		EngineHost.RunFrames(2);
	}

	// the active button of that name (wired in the prefab), inside an object named `inside` when given
	static Button Button(string name, string inside = null) => EngineHost.AllObjects().Where(o => o.activeInHierarchy && o.name == name && Inside(o.transform, inside))
		.Select(o => o.GetComponent<Button>()).First(b => b != null);
	/// <summary>
	/// Only ancestors are checked, not the object itself, so a button nested at any depth under a
	/// row named rcv_message_0 matches; a null name matches everything.
	/// </summary>
	static bool Inside(Transform t, string name) => name == null || t.parent != null && (t.parent.name == name || Inside(t.parent, name));

	/// <summary>
	/// Sorting by object name keeps indexes stable; names compare as text, so a row named
	/// rcv_message_10 would come before rcv_message_2.
	/// </summary>
	static T[] Rows<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>().OrderBy(r => r.name).ToArray();

	static MessageVC OpenMail()
	{
		g.gmui.onClickMessage();
		Settle();
		return Find<MessageVC>();
	}

	static void Send(string text)
	{
		// A SendMessageVC must already be open with its nickname set, by the write, reply, rank or
		// member buttons; sending ends with message box 55, which Close dismisses.
		EngineHost.Type(Find<SendMessageVC>().input_message, text);
		Press(Button("button_send"));
		Close(55);
	}

	[Fact]
	public void MailboxShowsItsTabsClearsTheNewMarksAndRefreshes()
	{
		Player bob = Other();
		NewPlayer();
		Mail(Me, bob, "hello");
		Me.new_message = true;
		server.notices.Insert(0, new Notice { title = "Update", content = "New bombers", time = server.Now });
		// The sent list lives in a local file: a count, then for each message its nickname, a time
		// and the text, every field separated by a backquote and a space; this file holds one
		// message to bob.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "airraid_send_message.txt"), "1` " + bob.nick_name + "` 202501011200` sent before");
		Restart();
		LogIn();
		// Both flags are already set by the login alone, from bob's mail with new_message and from
		// the inserted notice.
		Assert.True(g.gl.IsNewMessage && g.gl.IsNewAnnounce);
		Assert.True(g.moneyVC.newMarkMessage.gameObject.activeSelf);

		MessageVC vc = OpenMail();
		Assert.Equal("Notices", vc.messageTitle.text);
		Assert.Equal("New bombers", Rows<NoticeItem>().Last().noticeMessage.text);
		// Opening the notice tab stores the first announce's time under ANNOUNCE_TIME.
		Assert.Equal(g.gl.Announce[0].time.ToString(), PlayerPrefs.GetString("ANNOUNCE_TIME"));
		Press(vc.rcv_Tab);
		Assert.Equal(new[] { bob.nick_name, "hello" }, new[] { Rows<ReceiveMessageItem>()[0].userNickName.text, Rows<ReceiveMessageItem>()[0].message.text });
		// Showing the received tab clears new_message in the server record itself, not only on
		// screen.
		Assert.False(Me.new_message);
		Press(vc.snd_Tab);
		Assert.Equal("sent before", Rows<SendMessageItem>().Single().message.text);

		Press(vc.rcv_Tab);
		Mail(Me, bob, "again");
		// A downward drag on the received list's ScrollRect reloads it, so the mail added after
		// the tab opened comes first.
		EngineHost.Scroll(vc.rcv_message_scrollLayer.parent.GetComponent<ScrollRect>(), new Vector2(0, -200));	// pull down to refresh
		Settle();
		Assert.Equal(new[] { "again", "hello" }, Rows<ReceiveMessageItem>().Select(r => r.message.text));
		vc.OnTouchClose();
		Assert.False(g.moneyVC.newMarkMessage.gameObject.activeSelf);
		Assert.False(g.gl.IsNewMessage || g.gl.IsNewAnnounce);
		NoErrors();
	}

	[Fact]
	public void WrittenMessageReachesTheOtherPlayerAndStaysInTheSentList()
	{
		Player bob = Other();
		NewPlayer();
		MessageVC vc = OpenMail();
		Press(Button("button_write"));
		EngineHost.Type(Find<SendMessageVC>().input_nickname, bob.nick_name);
		Send("join us?");
		// The recipient's server record gets the mail at index 0 with this player as sender and
		// new_message set; the sent tab then lists the same text under bob's nickname.
		Assert.Equal("join us?", bob.mails[0].text);
		Assert.Same(Me, bob.mails[0].from);
		Assert.True(bob.new_message);
		Press(vc.snd_Tab);
		Assert.Equal(new[] { bob.nick_name, "join us?" }, new[] { Rows<SendMessageItem>()[0].userNickname.text, Rows<SendMessageItem>()[0].message.text });
		NoErrors();
	}

	[Fact]
	public void ReplyAndReportGoFromAReceivedMessage()
	{
		Player admin = Admin();
		Player bob = Other();
		NewPlayer();
		Mail(Me, bob, "rude words");
		OpenMail();
		// The reply button of the only received row opens the write screen with the sender's
		// nickname filled in and the field locked.
		Press(Button("replyBtn"));
		Assert.Equal(bob.nick_name, Find<SendMessageVC>().input_nickname.text);
		Assert.False(Find<SendMessageVC>().input_nickname.interactable);
		Send("calm down");
		Assert.Equal("calm down", bob.mails[0].text);

		// Reporting is confirmed and then closed; the admin gets a mail joining a [Report] tag,
		// the sender's nickname and the reported text with #, and its data is the reported mail's
		// id, still Me.mails[0] since the reply went to bob.
		Press(Button("reportBtn"));
		Ok(53);
		Close(54);
		Assert.Equal("[Report]# " + bob.nick_name + "# rude words", admin.mails[0].text);
		Assert.Equal(Me.mails[0].id, admin.mails[0].data);

		Press(Button("button_write_admin"));	// a letter to the operator
		Send("a bug in the hangar");
		Assert.Equal(new[] { "a bug in the hangar", Me.nick_name }, new[] { admin.mails[0].text, admin.mails[0].from.nick_name });
		NoErrors();
	}

	[Fact]
	public void MessagesAreDeletedOneOrAllAndTheSentOnesLocally()
	{
		Player bob = Other();
		NewPlayer();
		Mail(Me, bob, "one");
		Mail(Me, bob, "two");
		// Two sent messages, to a and to b, behind a count of 2.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "airraid_send_message.txt"), "2` a` 202501011200` x` b` 202501011200` y");
		MessageVC vc = OpenMail();
		// Row rcv_message_0 is the newest mail, two, so deleting it leaves one both on the server
		// and in the list.
		Press(Button("removeBtn", "rcv_message_0"));
		Ok(51);
		Settle();
		Assert.Equal("one", Me.mails.Single().text);
		Assert.Equal("one", Rows<ReceiveMessageItem>().Single().message.text);
		Press(Button("button_remove_all"));
		Ok(52);
		Settle();
		Assert.Empty(Me.mails);
		Assert.Empty(Rows<ReceiveMessageItem>());

		Press(vc.snd_Tab);
		Press(Button("removeBtn", "snd_message_0"));
		Ok(51);
		// Deleting a sent row is local only: the file is rewritten with the count lowered to 1 and
		// the first message dropped, and removing all leaves just the count 0.
		Assert.Equal("1` b` 202501011200` y", File.ReadAllText(Path.Combine(Application.persistentDataPath, "airraid_send_message.txt")));
		Press(Button("button_remove_all"));
		Ok(52);
		Assert.Empty(Rows<SendMessageItem>());
		Assert.Equal("0", File.ReadAllText(Path.Combine(Application.persistentDataPath, "airraid_send_message.txt")));
		NoErrors();
	}

	[Fact]
	public void LongPressCopiesAMessage()
	{
		Player bob = Other();
		NewPlayer();
		Mail(Me, bob, "meet at dawn");
		MessageVC vc = OpenMail();
		Press(Button("Text_Message"));
		// A one-second hold at a single point on the text, then 1.5 seconds of running, copies the
		// message to the phone clipboard and shows the toast fully opaque.
		EngineHost.Hold(new Vector2(500, 300), new Vector2(500, 300), 1, 0.1f);
		EngineHost.RunSeconds(1.5f);
		Assert.Equal("meet at dawn", Phone.Clipboard);
		Assert.Equal("Message is copied", vc.text_toast.text);
		Assert.Equal(1f, vc.canvas_toast.alpha);
		NoErrors();
	}

	[Fact]
	public void RankingListsPlayersAndAlliancesAndVisitsABase()
	{
		Player bob = Other();
		// The loop counts every server record, the admin's included; this phone's own account is
		// added later by NewPlayer.
		while (server.players.Count < 8)
			Other();	// with this phone's, more players than the 8 rows the list draws
		// Worked: if the most wings anyone has is 1,234, OnTop gives bob (1,234 / 100 + 1) × 100 +
		// 50 = 1,350, shown at 203 as Currency.currency(13) gold and 50 silver; his own old count
		// is part of the maximum, so he stays first.
		OnTop(bob);
		bob.victory = 7;
		NewPlayer();
		// The alliance is written straight into the server table and bob's record, so Restart and
		// LogIn are needed before the client sees it.
		server.alliances[900] = new Alliance { id = 900, name = "Hawks", logo = 5, master_idx = bob.idx, members = { bob } };
		bob.alliance_id = 900;
		Restart();
		LogIn();
		g.gmui.onClickRank();
		EngineHost.Frame();
		RankVC vc = Find<RankVC>();
		RankContent top = Rows<RankContent>()[0];
		Assert.Equal(new[] { bob.nick_name, "Hawks", "7", Currency.currency(bob.wings / 100), "50" }, new[] { top.text_user_name.text, top.text_alliance_name.text,
			top.text_victory_count.text, top.text_gold_wing_count.text, top.text_silver_wing_count.text });
		// The expected rank is one more than the number of players with wings above zero, placing
		// a player without wings after all of them.
		Assert.Equal(new[] { Me.nick_name, (1 + server.players.Values.Count(p => p.wings > 0)).ToString() }, new[] { vc.text_my_name.text, vc.text_my_rank.text });
		EngineHost.Scroll(vc.scrolling_layer[0].parent.parent.GetComponent<ScrollRect>(), new Vector2(0, 300));	// the rows page on
		// After the scroll, the ninth loaded ranking entry, index 8, is drawn in the row whose
		// rank text is 9.
		Assert.Equal(g.gl.Ranking[8].nickname, Rows<RankContent>().Single(r => r.text_rank.text == "9").text_user_name.text);
		Press(vc.button_tab[1]);
		RankContent hawks = Rows<RankContent>().First(r => r.text_alliance_name.text == "Hawks");
		Assert.Equal(new[] { bob.nick_name, "Members : 1/30" }, new[] { hawks.text_master_name.text, hawks.text_alliance_member_count.text });

		Press(vc.button_tab[0]);
		// Object 0 is the top row, bob's, so its send button opens the write screen with his
		// nickname.
		Press(Button("button_send_message", "0"));
		Assert.Equal(bob.nick_name, Find<SendMessageVC>().input_nickname.text);
		Send("good game");
		Assert.Equal("good game", bob.mails[0].text);
		Assert.EndsWith("` good game", File.ReadAllText(Path.Combine(Application.persistentDataPath, "airraid_send_message.txt")));
		Press(Button("button_view_other", "0"));
		Until(() => g.moneyVC != null && g.moneyVC.textNickname.text == bob.nick_name);
		// BaseIndex is 1 while another player's base is shown, and 0 again after the back button,
		// when the HUD name returns to this player.
		Assert.Equal(1, g.gl.BaseIndex);
		Assert.Equal(bob.buildings.Count, g.bdm.building_obj_list.Count);
		Assert.False(GameObject.Find("btnStore"));	// no menu of one's own on another's base
		Press(g.moneyVC.btnBack);
		ReachBase();
		Assert.Equal(0, g.gl.BaseIndex);
		Assert.Equal(Me.nick_name, g.moneyVC.textNickname.text);
		NoErrors();
	}

	[Fact]
	public void AllianceMembersAreMessagedOrVisited()
	{
		Player bob = Other();
		Player ann = Other();
		NewPlayer();
		// bob is both master and member; the member list is expected to show only ann, while bob
		// appears in the master's name field.
		server.alliances[901] = new Alliance { id = 901, name = "Owls", logo = 2, master_idx = bob.idx, members = { ann, bob } };
		OnTop(bob);
		Restart();
		LogIn();
		g.gmui.onClickRank();
		EngineHost.Frame();
		Press(Find<RankVC>().button_tab[1]);
		Press(Button("button_view_member", Rows<RankContent>().First(r => r.text_alliance_name.text == "Owls").name));
		Settle();
		Assert.Equal(bob.nick_name, Find<RankVC>().text_alliance_master_name.text);
		Assert.Equal(ann.nick_name, Rows<MemberContent>().Single().text_member_name.text);
		Press(Button("button_send_message", "alliance_member"));
		Send("hi member");
		Assert.Equal("hi member", ann.mails[0].text);
		Press(Find<RankVC>().button_view_master);
		Until(() => g.moneyVC != null && g.moneyVC.textNickname.text == bob.nick_name);
		NoErrors();
	}

	[Fact]
	public void AchievementRewardIsClaimedForMedals()
	{
		NewPlayer();
		Me.buildings[1].level = 2;	// a gold mine at level 2: the pioneer's first star
		Restart();
		LogIn();
		Assert.True(g.moneyVC.newMarkAchievement.gameObject.activeSelf);
		g.gmui.onClickAchievement();
		EngineHost.Frame();
		AchievementContent row = Rows<AchievementContent>()[8];
		Assert.Equal(new[] { "1/1", "10" }, new[] { row.text_progress.text, row.text_reward.text });
		Assert.False(Rows<AchievementContent>()[0].button_accept.interactable);
		Press(row.button_accept);
		Settle();
		// Starting from 100 medals, the first pioneer reward of 10 gives 110 on client and server,
		// and achievement[8] moves to 1.
		Assert.Equal(110, g.gl.User[0].medal);
		Assert.Equal(110, Me.medal);
		Assert.Equal(1, Me.achievement[8]);
		Assert.Equal(new[] { "star_on", "star_off" }, row.image_star.Take(2).Select(i => i.sprite.name));
		// The row then shows the next step, 1 of 3, for 20 medals, and with nothing left to claim
		// the HUD mark goes.
		Assert.Equal(new[] { "1/3", "20" }, new[] { row.text_progress.text, row.text_reward.text });
		Assert.False(row.button_accept.interactable);
		Assert.False(g.moneyVC.newMarkAchievement.gameObject.activeSelf);
		NoErrors();
	}

	// rules

	[Fact]
	public void ClaimableAchievementsKeepTheNewMarkAndADoneOneIsClosed()
	{
		NewPlayer();
		Me.buildings[0].level = 10;		// the commander's three steps at once
		Me.buildings[1].level = 2;
		Me.achievement[8] = 4;			// the pioneer done
		Restart();
		LogIn();
		g.gmui.onClickAchievement();
		EngineHost.Frame();
		AchievementContent cc = Rows<AchievementContent>()[0], pioneer = Rows<AchievementContent>()[8];
		// At achievement[8] = 4 the pioneer row shows a dash as reward, an empty progress and a
		// disabled button.
		Assert.Equal(new[] { "-", "" }, new[] { pioneer.text_reward.text, pioneer.text_progress.text });
		Assert.False(pioneer.button_accept.interactable);
		Press(cc.button_accept);
		Settle();
		Assert.True(g.gl.IsNewAchievement);		// two more commander rewards wait
		Assert.True(cc.button_accept.interactable);
		Assert.Equal(110, g.gl.User[0].medal);

		Find<AchievementVC>().RequestAccept(8);	// beyond the last step: the server refuses
		Close(15);
		Assert.Equal("reward_achievement_fail", g.gl.MessageAdd);
		Assert.Equal(110, Me.medal);
		NoErrors();
	}

	[Fact]
	public void AdminReadsTheSenderOfEveryReport()
	{
		Player admin = Admin();
		Player bob = Other();
		admin.mails.Clear();
		Mail(admin, bob, "[Report]# x# spam");
		Mail(admin, bob, "second");
		// Putting the admin's credentials into the preferences before LogIn signs this phone in as
		// the admin without registering.
		PlayerPrefs.SetString("CHECK_USER_ID", admin.user_id);
		PlayerPrefs.SetString("CHECK_PASSWD", admin.passwd);
		LogIn();
		OpenMail();
		Assert.Equal(new[] { "second", "[Report]# x# spam" }, Rows<ReceiveMessageItem>().Select(r => r.message.text));
		Assert.Equal(bob.nick_name, Rows<ReceiveMessageItem>()[1].userNickName.text);
		NoErrors();
	}

	[Fact]
	public void FailedRemovalKeepsTheMessageAndUnknownNicknameIsRefused()
	{
		Player bob = Other();
		NewPlayer();
		Mail(Me, bob, "stays");
		OpenMail();
		// The shown row stays while the server list changes under it, so its removal is refused;
		// the row remains and MessageAdd holds the failure text.
		Me.mails.Clear();		// gone from another phone meanwhile
		Me.mails.Add(new Player.Mail { id = 1, from = bob, text = "other", time = server.Now });
		Press(Button("removeBtn", "rcv_message_0"));
		Ok(51);
		Close(15);
		Assert.Equal("[remove_message_fail]", g.gl.MessageAdd);
		Assert.Equal("stays", Rows<ReceiveMessageItem>().Single().message.text);

		Press(Button("button_write"));
		EngineHost.Type(Find<SendMessageVC>().input_nickname, "nobody-here");
		EngineHost.Type(Find<SendMessageVC>().input_message, "hello?");
		Press(Button("button_send"));
		Close(56);
		// An unknown nickname is refused with box 56 and the write screen stays open.
		Assert.NotNull(Find<SendMessageVC>());
		NoErrors();
	}

	[Fact]
	public void BrowsedAllianceLeavesTheOwnAllianceData()
	{
		Player bob = Other();
		NewPlayer();
		server.alliances[902] = new Alliance { id = 902, name = "Mine", logo = 1, master_idx = Me.idx, members = { Me } };
		server.alliances[903] = new Alliance { id = 903, name = "Theirs", logo = 3, master_idx = bob.idx, members = { bob } };
		Me.alliance_id = 902;
		bob.alliance_id = 903;
		OnTop(bob);
		Restart();
		LogIn();
		// Keeps the login's array reference to show that browsing another alliance replaces the
		// global member list only until the view closes, after which the same object, count and
		// name are back.
		Global.alliance_member[] own = g.gl.AllianceMember;
		g.gmui.onClickRank();
		EngineHost.Frame();
		Press(Find<RankVC>().button_tab[1]);
		Press(Button("button_view_member", Rows<RankContent>().First(r => r.text_alliance_name.text == "Theirs").name));
		Settle();
		Assert.Equal(bob.nick_name, g.gl.AllianceMember[0].nickname);
		Press(Button("button_close"));
		EngineHost.Frame();
		Assert.Same(own, g.gl.AllianceMember);
		Assert.Equal(1, g.gl.AllianceMemberNum);
		Assert.Equal("Mine", g.gl.MyAllianceName);
		NoErrors();
	}
}

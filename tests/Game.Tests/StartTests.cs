/*
 * Drives the title, registration and the first GameMain screen. NewPlayer registers through the
 * interface and lands on the base. Tests that change the server record restart and log in so the
 * client reloads it. Assertions compare the client's globals, the HUD texts and the server record,
 * and numbered message boxes are answered with Ok or Close.
 */
using System;
using System.Linq;
using TGDate;
using UnityEngine;
using Xunit;

// Start: a new and a returning player, the base on screen, the message box, time running; the register refusals.
public class StartTests : GameTest
{
	[Fact]
	public void NewPlayerRegistersAndReachesTheBase()
	{
		string nick = NewPlayer();
		Assert.Equal(nick, Me.nick_name);
		Assert.Equal(nick, g.gl.User[0].nick_name);
		// Registration stores the user id and the server's password in the player preferences,
		// which a later LogIn reads.
		Assert.Equal(g.gl.UserID, PlayerPrefs.GetString("CHECK_USER_ID"));
		Assert.Equal(Me.passwd, PlayerPrefs.GetString("CHECK_PASSWD"));
		Assert.Null(Find<RegisterVC>());
		NoErrors();
	}

	[Fact]
	public void ReturningPlayerFindsTheBaseAsTheServerKeptIt()
	{
		NewPlayer();
		Me.gold = 1234;
		Me.buildings[3].build_end = server.Now.AddHours(2);
		// Skew puts the server clock one hour ahead, so the two-hour build has about 3,600 seconds
		// left, the range allowing for seconds passing, and the first mine has filled for an hour.
		server.Skew = TimeSpan.FromHours(1);
		Restart();
		LogIn();
		Assert.Null(Find<RegisterVC>());
		Assert.Equal(1234, g.gl.User[0].gold);
		Assert.Equal(3, g.gl.UserBuilder[0].b_idx);
		Assert.InRange(g.gl.UserBuilder[0].second, 3590, 3600);
		Assert.NotNull(g.bdm.building_list[3].build_guage);
		Assert.InRange(g.gl.UserMine[0].amount, 199f, 201f);	// a level-1 gold mine's hour
		NoErrors();
	}

	[Fact]
	public void WrongPasswordIsRefused()
	{
		NewPlayer();
		Restart();
		PlayerPrefs.SetString("CHECK_PASSWD", "another");
		Find<TitleManager>().OnTouchPlay();
		Close(8);
		Assert.Equal("Title", Application.loadedLevelName);
	}

	[Fact]
	public void TheBaseIsOnScreen()
	{
		NewPlayer();
		Assert.Equal(new[] { 0, 1, 2, 7, 8 }, g.bdm.building_obj_list.Select(o => o.GetComponent<Building>().model));
		Assert.Equal(new Vector3(-1, 0, -1), g.bdm.cc_obj.transform.localPosition);
		// The grid is indexed with an offset of 10, so cell x −1, y 1 is element [9, 11].
		Assert.Equal(1, g.gl.AvailableCell[-1 + 10, 1 + 10]);
		Assert.Equal(5, g.bdm.building_canvas_obj_list.Count);
		Assert.NotNull(g.bdm.building_list[1].collection_balloon);
		MoneyVC hud = g.moneyVC;
		Assert.Equal(new[] { "2,000", "2,000", "0/0", "2/2", "100", "0", "0" }, new[] { hud.textGoldValue.text, hud.textIronValue.text,
			hud.textDoctorValue.text, hud.textBuilderValue.text, hud.textMedalValue.text, hud.textGoldWingValue.text, hud.textSilverWingValue.text });
		// The shield starts just under 24 hours and has run a few seconds by this point.
		Assert.StartsWith("23:59:5", hud.textShieldTime.text);
		Assert.Equal(g.gmm._ground, g.gmm._map.transform.parent);
		Assert.Same(g.gmui, Find<GameMainUI>());
		NoErrors();
	}

	[Fact]
	public void MessageBoxCancelsOrConfirms()
	{
		NewPlayer();
		g.gmui.onClickExit();
		MessageMgr box = Box(MessageMgr.MessageText.GAME_END);
		Assert.Equal("Log out and return to the title screen?", box.textMessage.text);
		Assert.False(box.buttonMessage.gameObject.activeSelf);
		Press(box.buttonCancel);
		EngineHost.RunSeconds(1);
		Assert.Null(Find<MessageMgr>());
		Assert.Equal("GameMain", Application.loadedLevelName);
		g.gmui.onClickExit();
		Ok(MessageMgr.MessageText.GAME_END);
		Until(() => Application.loadedLevelName == "Title");
		NoErrors();
	}

	[Fact]
	public void TimeRunsOnceASecond()
	{
		NewPlayer();
		Me.buildings[3].build_end = server.Now.AddSeconds(66);
		Restart();
		LogIn();
		long start = g.gl.CurrentTime;
		int shield = g.gl.User[0].shield;
		float gold = g.gl.UserMine[0].amount;

		g.gmui.OnClickBuildingUpgrade(g.bdm.building_list[3]);	// finish now: the live medal price
		MessageMgr box = Box(MessageMgr.MessageText.BUILDING_DONE);
		// The finishing price follows the remaining time while the box is open: 2 medals with 66
		// seconds left, 1 after six more seconds.
		Assert.Equal("2", box.textButtonMedal.text);
		EngineHost.RunSeconds(6);
		Assert.Equal("1", box.textButtonMedal.text);
		Press(box.buttonClose[0]);
		EngineHost.RunSeconds(60);

		Assert.Equal(2, g.bdm.building_list[3].level);
		Assert.Equal(-1, g.gl.UserBuilder[0].b_idx);
		Assert.Equal(0, g.gl.User[0].builder);
		Assert.Equal(6000, g.gl.User[0].max_gold);
		// passed is the client's elapsed seconds over the whole wait; the shield drops by exactly
		// that, and the mine gains 200 per hour, so 66 seconds add about 3.67 gold.
		int passed = (int)DateFunc.getTimeInterval(start, g.gl.CurrentTime);
		Assert.InRange(passed, 66, 68);
		Assert.Equal(shield - passed, g.gl.User[0].shield);
		Assert.Equal(get_timer.getHourTimer(shield - passed), g.moneyVC.textShieldTime.text);
		Assert.Equal(gold + passed * 200 / 3600f, g.gl.UserMine[0].amount, 2);
		NoErrors();
	}

	[Fact]
	public void RegisterRefusesABackquoteAndAShortName()
	{
		RegisterVC vc = OpenRegister();
		EngineHost.Type(vc.input_name, "ab`c");
		// A backquote empties the field rather than being stripped; a one-letter name disables the
		// register button and is refused again when the handler is called directly.
		Assert.Equal("", vc.input_name.text);
		Close(99);
		EngineHost.Type(vc.input_name, "a");
		Close(98);
		Assert.False(vc.button_register.interactable);
		vc.OnTouchRegister();
		Close(98);
		Assert.False(PlayerPrefs.HasKey("CHECK_USER_ID"));
		NoErrors();
	}

	[Fact]
	public void RegisterRefusesAUsedNickname()
	{
		string nick = NewPlayer();
		Restart();
		PlayerPrefs.DeleteKey("CHECK_USER_ID");
		RegisterVC vc = OpenRegister();
		EngineHost.Type(vc.input_name, nick);
		Press(vc.button_register);
		// The used nickname is rejected after the confirmation, no user id is stored and the title
		// scene stays loaded.
		Ok(17);
		Close(10);
		Assert.False(PlayerPrefs.HasKey("CHECK_USER_ID"));
		Assert.Equal("Title", Application.loadedLevelName);
		NoErrors();
	}
}

/*
 * Drives the options window through its public buttons and checks what changed in the game and
 * after a restart. Each test creates a player and opens the window on the tab it needs. The static
 * helpers chain together: LinkedPlayer signs a new player in to an account id, OtherPhone starts a
 * second install with its own data folder, and BackToTitleAs confirms that an account moved. The
 * sign-in id lives in a process-wide environment variable, so every helper and test that sets it
 * depends on Dispose clearing it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Options (GameMainUI.onClickOption): settings kept after a restart, nickname, Google Play link, transfer code, others.
public class OptionTests : GameTest, IDisposable
{
	/// <summary>
	/// Clears the sign-in id before the shared teardown, because an environment variable would
	/// otherwise carry into the next test.
	/// </summary>
	void IDisposable.Dispose()
	{
		SignIn(null);
		Dispose();
	}

	static void SignIn(string id) => Environment.SetEnvironmentVariable("GAME_SOCIAL_ID", id);

	/// <summary>
	/// Needs one frame after onClickOption so the window exists before Find looks for it; then
	/// presses the tab button at the given index.
	/// </summary>
	static OptionVC Open(int tab = 0)
	{
		g.gmui.onClickOption();
		EngineHost.Frame();
		OptionVC vc = Find<OptionVC>();
		Press(vc.tab_btn[tab]);
		return vc;
	}

	// an active button by its name
	static Button Btn(string name) => EngineHost.AllObjects().First(o => o.name == name && o.activeInHierarchy).GetComponent<Button>();

	// the game on another phone, with a new player
	static string OtherPhone()
	{
		// A separate persistent data path gives the second install its own saved preferences and
		// files, so NewPlayer creates an account there instead of logging back in.
		EngineHost.Init(persistentDataPath: Path.Combine(Application.persistentDataPath, "other"));
		EngineHost.LoadScene("Title");
		EngineHost.Frame();
		return NewPlayer();
	}

	// a new player linked to Google Play account id
	static string LinkedPlayer(string id)
	{
		string nick = NewPlayer();
		SignIn(id);
		Open(1);
		// The same sign-in button is pressed with whatever id SignIn last stored.
		Press(Btn("btnSignIn"));
		Close(20);
		return nick;
	}

	static void BackToTitleAs(string nick)
	{
		// Waits for the scene switch, then logs in and checks by nickname which account is now
		// loaded.
		Until(() => Application.loadedLevelName == "Title");
		LogIn();
		Assert.Equal(nick, g.gl.User[0].nick_name);
	}

	[Fact]
	public void SettingsAreKeptAndInForceAfterARestart()
	{
		NewPlayer();
		OptionVC vc = Open();
		Press(vc.btnMusic);
		Press(vc.btnSound);
		Press(vc.btnNotification);
		// Two presses reach the lowest quality, and the disabled button proves nothing lower
		// exists; after the restart this is level 0.
		Press(vc.btnGraphicQualityLeft);
		Press(vc.btnGraphicQualityLeft);
		Assert.False(vc.btnGraphicQualityLeft.interactable);
		Press(vc.btnLanguageSelector);
		Press(vc.imageLanguageBtn[1].GetComponent<Button>());
		Assert.Equal("한국어", vc.textLanguageValue.text);
		Press(Btn("btnClose"));
		// The main screen's text switches language as soon as the window closes, before any
		// restart.
		Assert.Equal("채팅", g.moneyVC.textChat.text);

		Restart();
		LogIn();
		Assert.Equal(new[] { 0, 0, 0, 1 }, new[] { g.gl.MusicOn, g.gl.SoundOn, g.gl.NotificationOn, g.gl.Language });
		Assert.Equal(0, QualitySettings.GetQualityLevel());
		Assert.Equal("상점", g.moneyVC.textStore.text);
		vc = Open();
		Assert.Equal(new[] { "OFF", "OFF", "OFF", "Low" }, new[] { vc.textMusicBtn.text, vc.textSoundBtn.text, vc.textNotificationBtn.text, vc.textGraphicQualityValue.text });
		// With notifications off, going to the background schedules nothing.
		EngineHost.Pause(true);
		Assert.Empty(Phone.Notifications);
		NoErrors();
	}

	[Fact]
	public void NicknameChangesForFiftyMedals()
	{
		NewPlayer();
		OptionVC vc = Open(1);
		string nick = NewName();
		EngineHost.Type(vc.input_account_name, nick);
		Press(vc.button_change_nickname);
		Ok(18);
		Close(19);
		Assert.Equal(nick, Me.nick_name);
		// The player starts with 100 medals, so the change costs 100 - 50 = 50.
		Assert.Equal(50, Me.medal);
		Assert.Equal(50, g.gl.User[0].medal);
		Assert.Equal(nick, g.moneyVC.textNickname.text);
		NoErrors();
	}

	[Fact]
	public void NicknameRefusals()
	{
		string used = NewPlayer();
		Restart();
		// Deleting this key makes the next NewPlayer register a second account, so the first one's
		// nickname can be tried as a taken name.
		PlayerPrefs.DeleteKey("CHECK_USER_ID");
		NewPlayer();
		OptionVC vc = Open(1);
		EngineHost.Type(vc.input_account_name, "ab`c");
		// The backtick is refused and the field is left empty.
		Assert.Equal("", vc.input_account_name.text);
		Close(99);
		EngineHost.Type(vc.input_account_name, "a");
		Close(98);
		// Calling the handler directly with the one-letter name gives the same refusal as typing
		// it.
		vc.OnTouchChangeNickName();
		Close(98);
		EngineHost.Type(vc.input_account_name, used);
		Press(vc.button_change_nickname);
		Ok(18);
		Close(10);
		// A refused name costs nothing.
		Assert.Equal(100, Me.medal);

		// One medal short of the 50 the change costs, so confirming leads to the store.
		Me.medal = 49;
		Restart();
		LogIn();
		vc = Open(1);
		EngineHost.Type(vc.input_account_name, NewName());
		Press(vc.button_change_nickname);
		Ok(58);
		Until(() => GameObject.Find("InAppVC") != null);
		NoErrors();
	}

	[Fact]
	public void SignInWithAnAccountLinkedElsewhereLoadsIt()
	{
		string nick = LinkedPlayer("g-load");
		string passwd = Me.passwd;
		OtherPhone();
		Open(1);
		Press(Btn("btnSignIn"));
		Ok(21);
		BackToTitleAs(nick);
		// A new password shows the account was handed to this install.
		Assert.NotEqual(passwd, Me.passwd);	// the account is on this phone now
		NoErrors();
	}

	[Fact]
	public void SignInRefusals()
	{
		LinkedPlayer("g-one");
		Press(Btn("btnSignIn"));
		Close(22);
		OtherPhone();
		SignIn("g-two");
		Open(1);
		Press(Btn("btnSignIn"));
		Close(20);
		SignIn("g-one");
		Press(Btn("btnSignIn"));
		Close(23);
		SignIn(null);
		Press(Btn("btnSignIn"));
		Close(12);
		// Neither the refused id nor a cancelled sign-in replaced the account linked here.
		Assert.Equal("g-two", Me.social_id);
		NoErrors();
	}

	[Fact]
	public void TransferCodeMovesTheAccountToAnotherPhone()
	{
		string nick = LinkedPlayer("g-code");
		OptionVC vc = Find<OptionVC>();
		Press(Btn("btnGetCode"));
		// The code arrives asynchronously and is complete at ten characters.
		Until(() => vc.text_get_code.text.Length == 10);
		string code = vc.text_get_code.text;

		OtherPhone();
		vc = Open(1);
		EngineHost.Type(vc.input_insert_code, code);
		Press(vc.button_insert_code);
		Ok(26);
		BackToTitleAs(nick);
		NoErrors();
	}

	[Fact]
	public void TransferCodeRefusals()
	{
		NewPlayer();
		OptionVC vc = Open(1);
		Press(Btn("btnGetCode"));
		// Without a linked account no code is issued.
		Close(24);
		SignIn("g-own");
		Press(Btn("btnSignIn"));
		Close(20);
		Press(Btn("btnGetCode"));
		Until(() => vc.text_get_code.text.Length == 10);
		EngineHost.Type(vc.input_insert_code, vc.text_get_code.text);
		Press(vc.button_insert_code);
		// A player's own code is refused.
		Close(25);
		// A well-formed code that was never issued is accepted by the first box and rejected by
		// the second.
		EngineHost.Type(vc.input_insert_code, "ABCDEFGH11");
		Press(vc.button_insert_code);
		Ok(26);
		Close(27);
		EngineHost.Type(vc.input_insert_code, "ABC");
		// Three characters are too short for the button to be enabled, and no scene change
		// happened.
		Assert.False(vc.button_insert_code.interactable);
		Assert.Equal("GameMain", Application.loadedLevelName);
		NoErrors();
	}

	[Fact]
	public void TipsCreditsAndLinks()
	{
		NewPlayer();
		Open(2);
		Press(Btn("btnTips"));
		Close(1);
		Press(Btn("btnCredits"));
		Assert.Contains("Taldetro", Find<CreditsVC>().textCredits.text);
		Press(Btn("btnCreditsClose"));
		Assert.Null(Find<CreditsVC>());
		Press(Btn("btnTwitter"));
		Press(Btn("btnFacebook"));
		// The Facebook press records two URLs, the app link before the web page.
		Assert.Equal(new[] { "http://www.twitter.com/taldetro", "fb://profile/000000000000000", "http://facebook.com/taldetro" }, Phone.URLs);
		NoErrors();
	}
}

/*
 * Checks how the game reacts to the phone itself: the Escape key as the back button, pausing and
 * resuming, and URL requests. Pausing schedules notifications and stops music unless a purchase is
 * running, and resuming cancels them and reads the clipboard.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The phone: the back key and the quit dialog, going to the background and back, web and store pages.
public class PhoneTests : GameTest
{
	/// <summary>
	/// True while the second audio source on that object is playing.
	/// </summary>
	static bool Music => g.gl.gameObject.GetComponents<AudioSource>()[1].isPlaying;

	static void Back()
	{
		EngineHost.Key(KeyCode.Escape);
		// Two frames let the key be handled and the dialog appear or go away.
		EngineHost.RunFrames(2);
	}

	[Fact]
	public void BackKeyOpensAndClosesQuitAndQuitEndsTheApp()
	{
		Back();
		Assert.Equal("Quit the game?", Find<QuitVC>().textMessage.text);
		Back();
		Assert.Null(Find<QuitVC>());
		// A third press opens the dialog again, showing it toggles.
		Back();
		Press(Find<QuitVC>().textQuit.GetComponent<Button>());
		Assert.True(EngineHost.QuitRequested);
		NoErrors();
	}

	[Fact]
	public void BackgroundSchedulesTheTimersAndComingBackCancelsThem()
	{
		NewPlayer();
		// The building at index 3 finishes 120 seconds after this is set, so restart and login
		// time leave between 115 and 120 seconds when the notification is scheduled.
		Me.buildings[3].build_end = server.Now.AddSeconds(120);
		Restart();
		LogIn();
		Assert.True(Music);

		EngineHost.Pause(true);
		Assert.Equal(new[] { "Gold Storage Lv.2: Upgrade complete!", "Your shield ends in 15 minutes." }, Phone.Notifications.Select(n => n.message));
		Assert.InRange(Phone.Notifications[0].seconds, 115, 120);
		Assert.False(Music);

		// The clipboard is changed while the game is in the background, and resuming reads it
		// back.
		AndroidManager.curActivity.Call("javaSetClipboard", "copied elsewhere");
		EngineHost.Pause(false);
		EngineHost.Frame();
		Assert.Empty(Phone.Notifications);
		Assert.Equal("copied elsewhere", ClipboardManager._clipboard);
		Assert.True(Music);
		NoErrors();
	}

	[Fact]
	public void NothingHappensDuringAPurchaseAndNoNotificationWhenTheyAreOff()
	{
		NewPlayer();
		// During a purchase, pausing neither schedules notifications nor stops the music.
		g.gl.IsInAppPurchase = true;
		EngineHost.Pause(true);
		Assert.Empty(Phone.Notifications);
		Assert.True(Music);
		EngineHost.Pause(false);

		g.gl.IsInAppPurchase = false;
		g.gl.NotificationOn = 0;
		// With notifications off, pausing still stops the music but schedules nothing.
		EngineHost.Pause(true);
		Assert.Empty(Phone.Notifications);
		Assert.False(Music);
		NoErrors();
	}

	[Fact]
	public void WebAndStorePagesOpenOnThePhone()
	{
		Android_API.AndroidAPIManager api = Find<Android_API.AndroidAPIManager>();
		api.openURL("https://example.com/notice");
		api.linkPlayStore("market://details?id=com.example.game");
		Assert.Equal(new[] { "https://example.com/notice", "market://details?id=com.example.game" }, Phone.URLs);
		NoErrors();
	}
}

/*
 * Drives the options screen, which has three tabs: settings, account and other links. Music, sound
 * and notification toggles write straight to g.gl, while quality and language are held in now_qual
 * and now_lang and applied only when CloseVC runs. CloseVC also saves preferences to PlayerPrefs
 * and destroys the view. Account actions that need confirmation open a message box, and
 * closeMessageYes reads g.gl.MessageIndex to choose the server request. request_idx records which
 * request is pending so ResponseFromServer can read the reply, whose last backtick-space field
 * holds the status keyword.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using System;
using System.Text.RegularExpressions;
using DG.Tweening;

public class OptionVC : NetworkObject {
	/// <summary>
	/// Medals subtracted locally once the server confirms a nickname change; it is also the minimum
	/// balance checked before the confirmation is offered.
	/// </summary>
	private const int CHANGE_NICKNAME_COST = 50;

	/// <summary>
	/// Tags the outstanding server call; each RequestToServer call here sets request_idx first so
	/// ResponseFromServer branches correctly.
	/// </summary>
	private enum REQUEST {
		CHANGE_NAME = 0,
		CHECK_ACCOUNT = 1,
		CHANGE_ACCOUNT = 2,
		DOWNLOAD_CODE = 3,
		INSERT_CODE = 4,
	}

	public RectTransform panelSettings;
	public RectTransform panelAccounts;
	public RectTransform panelOthers;

	public RectTransform _tabStartPoint;
	public RectTransform _tabEndPoint;

	public RectTransform vcBackground;
	public RectTransform frame;
	public Image languageSelectorBackground;
	public RectTransform languageSelector;

	public Button[] tab_btn;
	public Text[] tabText;
	public Outline[] tabOutline;
	public Shadow[] tabShadow;

	public Button btnMusic;
	public Text textMusicBtn;
	public Button btnSound;
	public Text textSoundBtn;
	public Button btnNotification;
	public Text textNotificationBtn;
	public Button btnGraphicQualityLeft;
	public Button btnGraphicQualityRight;
	public Text textGraphicQualityValue;
	public Text textLanguageValue;
	public Button btnLanguageSelector;
	public Image[] imageLanguageBtn;

	public Sprite[] spriteBackgroundImage;
	public Sprite[] spriteEnableButton;
	public Sprite[] spriteDisableButton;
	public Sprite[] spriteLanguageSelect;
	public Sprite[] sprite_account_type;
	public Image image_account_type;

	public InputField input_account_name;
	public InputField input_insert_code;
	public Text text_get_code;
	public Button button_change_nickname;
	public Button button_insert_code;

	public Text[] text_language;

	/// <summary>
	/// A single field, so a second request sent before the first reply arrives replaces the pending
	/// tag.
	/// </summary>
	private REQUEST request_idx;
	/// <summary>
	/// -1 means no tab is selected yet, so the first SelectTab(0) from Start passes the same-index
	/// check.
	/// </summary>
	private int tab_num = -1;
	/// <summary>
	/// Pending quality index, clamped to 0..2 by setGraphicQualityButton and applied only in
	/// CloseVC.
	/// </summary>
	private int now_qual = -1;
	/// <summary>
	/// Pending language index into lang_name and imageLanguageBtn; it is copied to g.gl.Language
	/// only in CloseVC.
	/// </summary>
	private int now_lang = -1;

	/// <summary>
	/// Display names by language index; setLanguage uses the same index for this array and for the
	/// selector buttons.
	/// </summary>
	private string[] lang_name = {
			"English",

			"한국어",

			"Español",

			"Deutsch",

			"中文 - 繁體",

			"日本語",

			"中文 - 简体",
	};

	/// <summary>
	/// Fully transparent, used to hide the outline on unselected tabs.
	/// </summary>
	private Color offColor = new Color(0, 0, 0, 0);
	private Color offTabColor = new Color(.7F, .7F, .7F, 1);
	private Color offTabTextColor = new Color(.2F, .2F, .2F, 1);
	/// <summary>
	/// Pressed-sprite states filled in initVC; toggle buttons get the one matching their ON or OFF
	/// sprite.
	/// </summary>
	private SpriteState st_enable = new SpriteState();
	private SpriteState st_disable = new SpriteState();

	/// <summary>
	/// Runs when editing ends: a backtick clears the field, and fewer than two characters keeps the
	/// change button disabled.
	/// </summary>
	public void AccountNameInputFieldEditingDidEnd() {
		if (CheckValidString (input_account_name.text)) {
			if (input_account_name.text.Length < 2) {
				SetGui.SetButton (button_change_nickname, false);
				showMessageBox (2, 98);
			} else {
				SetGui.SetButton (button_change_nickname, true);
			}
		} else {
			SetGui.SetButton (button_change_nickname, false);
			input_account_name.text = string.Empty;
			showMessageBox(2, 99);
		}
	}

	/// <summary>
	/// Enabled only for exactly 10 characters, so 9 or 11 both leave the button disabled.
	/// </summary>
	public void CodeInputFieldEditingDidEnd() {
		if (input_insert_code.text.Length != 10)
			SetGui.SetButtonDisable (button_insert_code);
		else
			SetGui.SetButtonEnable (button_insert_code);
	}

	/// <summary>
	/// Rejects any string containing a backtick, because requests join their fields with
	/// backtick-space and an extra backtick would shift them; an empty string passes.
	/// </summary>
	private bool CheckValidString(string str) {
		string special = "`";
		foreach (char i in str)
			foreach (char j in special)
				if (i == j)
					return false;
		return true;
	}

	/// <summary>
	/// Checks run as length, then characters, then balance. For example, a valid name with 49
	/// medals opens the purchase prompt instead of confirmation 18, and closeMessageYes acts on
	/// whichever box was shown.
	/// </summary>
	public void OnTouchChangeNickName() {
		if (input_account_name.text.Length < 2) {
			showMessageBox(2, 98);
		} else if (!CheckValidString(input_account_name.text)) {
			showMessageBox(2, 99);
		} else if (g.gl.User[0].medal < CHANGE_NICKNAME_COST) {
			showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
		} else
			showMessageBox(MessageBoxType.OK_CANCEL, 18);
	}

	public void OnTouchSignIn() {
		g.gl.PlaySound_menu_select_ok ();
		// Authentication completes in a callback, which stores the social id and then sends a
		// leading 1, the social id, the user id and the password.
		Social.localUser.Authenticate((bool success) => {
			if (success) {
				g.gl.SocialID = Social.localUser.id;
				string parameter = string.Format("{0}` {1}` {2}` {3}", 1, g.gl.SocialID, g.gl.UserID, g.gl.Passwd);
				request_idx = REQUEST.CHECK_ACCOUNT;
				RequestToServer("initial_set/check_account.php", parameter);
			} else {
				showMessageBox(2, 12);
			}
		});
	}

	public void OnTouchGetCode() {
		if (g.gl != null) {
			g.gl.PlaySound_menu_select_ok();
		}
		// The reply to this request fills text_get_code with the account's transfer code.
		request_idx = REQUEST.DOWNLOAD_CODE;
		string parameter = string.Format("{0}` {1}` {2}` {3}", 1, g.gl.SocialID, g.gl.UserID, g.gl.Passwd);
		RequestToServer("account/download_code.php", parameter);
	}

	public void OnTouchInsertCode() {
		// Refuses a code equal to the one shown in text_get_code before any authentication or
		// network call.
		if (text_get_code.text.Equals(input_insert_code.text)) {
			showMessageBox(2, 25);
			return;
		}

		// Confirmation 26 appears only after authentication succeeds; closeMessageYes then sends
		// the entered code.
		Social.localUser.Authenticate((bool success) => {
			if (success) {
				g.gl.SocialID = Social.localUser.id;
				showMessageBox(MessageBoxType.OK_CANCEL, 26);
			} else {
				showMessageBox(2, 12);
			}
		});
	}

	public void OnTouchTwitter() {
		Application.OpenURL("http://www.twitter.com/taldetro");
	}

	public void OnTouchFaceBook() {
		float scriptStartTime = Time.timeSinceLevelLoad;
		Application.OpenURL("fb://profile/000000000000000");
		if ((Time.timeSinceLevelLoad - scriptStartTime) <= 1f)
			Application.OpenURL("http://facebook.com/taldetro");
	}

	public void OnTouchTips() {
		showMessageBox(2, 1);
	}

	public void OnTouchCredits() {
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Subview/Option/CreditsVC"));
	}

	void Start() {
		// Counts open views; CloseVC decrements it and refreshes the light again.
		g.vc_count++;

		if (g.gmui != null) {
			g.gmui.updateDirectionLight();
		}

		// initVC fills the sprite states before the toggle setters assign them; SelectTab(0) runs
		// last and is not skipped because tab_num starts at -1.
		InitLanguage();
		initVC();
		updateVC();
		SelectTab(0);
	}

	private void InitLanguage() {
		if (g.sub_lang == null)
			return;

		// Label i gets the key option_message_{i+1}, so the first label reads option_message_1.
		for (int i = 0; i < text_language.Length; i++)
			text_language[i].text = g.sub_lang.getString(string.Format("option_message_{0}", i + 1));
	}

	public void initVC() {
		// Element 1 of each button sprite array is the pressed image and element 0 is the normal
		// one.
		st_enable.pressedSprite = spriteEnableButton[1];
		st_disable.pressedSprite = spriteDisableButton[1];
		// Starts from the active quality level so the arrows and label reflect the current
		// setting.
		now_qual = QualitySettings.GetQualityLevel ();
		if (g.gl != null)
			now_lang = g.gl.Language;

		setMusicButton ();
		setSoundButton ();
		setNotificationButton ();
		setGraphicQualityButton ();
		setLanguage ();
	}

	void updateVC() {
		// Refills the field from the stored nickname, discarding unsent edits, then refreshes the
		// insert button state.
		input_account_name.text = g.gl.User [0].nick_name;
		CodeInputFieldEditingDidEnd ();
	}

	public void SelectTab(int idx) {
		// Reselecting the current tab returns early, so its tweens are not restarted.
		if (tab_num == idx)
			return;
		tab_num = idx;

		// Over 0.1 s the selected tab moves to _tabEndPoint's height and turns white with a black
		// outline and a shadow, while the others move back and grey out. The text, outline and
		// shadow arrays are indexed with tab_btn's indices.
		for (int i = 0; i < tab_btn.Length; i++) {
			if (i == tab_num) {
				tab_btn[i].transform.DOLocalMoveY(_tabEndPoint.localPosition.y, 0.1f);
				tab_btn[i].image.DOColor(Color.white, 0.1f);
				tabText[i].DOColor(Color.white, 0.1f);
				tabOutline[i].DOColor(Color.black, 0.1f);
				tabShadow[i].enabled = true;
			} else {
				tab_btn[i].transform.DOLocalMoveY(_tabStartPoint.localPosition.y, 0.1f);
				tab_btn[i].image.DOColor(offTabColor, 0.1f);
				tabText[i].DOColor(offTabTextColor, 0.1f);
				tabOutline[i].DOColor(offColor, 0.1f);
				tabShadow[i].enabled = false;
			}
		}

		// Only indices 0 to 2 switch panels; any other index changes the tab visuals and leaves
		// the panels as they were.
		switch (tab_num) {
		case 0:
			panelSettings.gameObject.SetActive(true);
			panelAccounts.gameObject.SetActive(false);
			panelOthers.gameObject.SetActive(false);
			break;

		case 1:
			// The account tab always shows the first account-type sprite.
			image_account_type.sprite = sprite_account_type [0];
			panelSettings.gameObject.SetActive(false);
			panelAccounts.gameObject.SetActive(true);
			panelOthers.gameObject.SetActive(false);
			break;

		case 2:
			panelSettings.gameObject.SetActive(false);
			panelAccounts.gameObject.SetActive(false);
			panelOthers.gameObject.SetActive(true);
			break;
		}
	}

	public void OnTouchMusic() {
		// Toggles by incrementing modulo 2, so 1 becomes 2 and then 0.
		g.gl.MusicOn++;
		g.gl.MusicOn = g.gl.MusicOn % 2;
		if (g.gl.MusicOn == 0) {
			g.gl.PauseMusic ();
		} else {
			g.gl.PlayMusic ();
		}
		if (g.gl != null) {
			g.gl.PlaySound_item_select();
		}

		setMusicButton();
	}

	private void setMusicButton () {
		if (g.gl == null)
			return;
		// Values other than 0 or 1 leave the button unchanged.
		switch (g.gl.MusicOn) {
		case 0:
			btnMusic.image.sprite = spriteDisableButton[0];
			btnMusic.spriteState = st_disable;
				textMusicBtn.text="OFF";
			break;
		
		case 1:
			btnMusic.image.sprite = spriteEnableButton[0];
			btnMusic.spriteState = st_enable;
				textMusicBtn.text="ON";
			break;
		}
	}

	public void OnTouchSound() {
		g.gl.SoundOn++;
		g.gl.SoundOn = g.gl.SoundOn % 2;
		if (g.gl != null) {
			g.gl.PlaySound_item_select();
		}
		setSoundButton();
	}

	private void setSoundButton () {
		switch (g.gl.SoundOn) {
		case 0:
			btnSound.image.sprite = spriteDisableButton[0];
			btnSound.spriteState = st_disable;
				textSoundBtn.text="OFF";
			break;
			
		case 1:
			btnSound.image.sprite = spriteEnableButton[0];
			btnSound.spriteState = st_enable;
				textSoundBtn.text="ON";
			break;
		}
	}

	public void OnTouchNotification() {
		g.gl.NotificationOn++;
		g.gl.NotificationOn = g.gl.NotificationOn % 2;
		if (g.gl != null) {
			g.gl.PlaySound_item_select();
		}
		setNotificationButton();
	}

	private void setNotificationButton () {
		switch (g.gl.NotificationOn) {
		case 0:
			btnNotification.image.sprite = spriteDisableButton[0];
			btnNotification.spriteState = st_disable;
			textNotificationBtn.text="OFF";
			break;
			
		case 1:
			btnNotification.image.sprite = spriteEnableButton[0];
			btnNotification.spriteState = st_enable;
			textNotificationBtn.text="ON";
			break;
		}
	}

	public void OnTouchGraphicQuality(int value) {
		if (g.gl != null) {
			g.gl.PlaySound_item_select();
		}
		// The step is added unchecked; setGraphicQualityButton clamps the result afterwards.
		now_qual += value;

		setGraphicQualityButton();
	}

	private void setGraphicQualityButton () {
		SetGui.SetButtonEnable(btnGraphicQualityLeft);
		SetGui.SetButtonEnable(btnGraphicQualityRight);
		// Clamps to 0..2 and disables the arrow at the end reached, so 3 becomes 2 with the right
		// arrow disabled; at 1 both arrows stay enabled.
		if (now_qual <= 0) {
			now_qual = 0;
			SetGui.SetButtonDisable(btnGraphicQualityLeft);
		} else if (now_qual >= 2) {
			now_qual = 2;
			SetGui.SetButtonDisable(btnGraphicQualityRight);
		}
		
		switch (now_qual) {
		case 0:
			textGraphicQualityValue.text = g.sub_lang.getString ("low");
			break;
		case 1:
			textGraphicQualityValue.text = g.sub_lang.getString ("normal");
			break;
		case 2:
			textGraphicQualityValue.text = g.sub_lang.getString ("high");
			break;
		}
	}

	public void OnTouchLanguage(int idx) {
		// Choosing the language already selected leaves the selector open.
		if (now_lang == idx)
			return;

		now_lang = idx;
		setLanguage ();
		OnTouchCloseLanguageSelector ();
	}

	public void OnTouchOpenLanguageSelector() {
		languageSelectorBackground.gameObject.SetActive (true);
		// Starts transparent and at zero scale so that, over 0.3 s, the background fades to half
		// opacity and the selector grows to full size.
		languageSelectorBackground.color = new Color(0, 0, 0, 0);
		languageSelectorBackground.DOFade (0.5f, 0.3f);
		languageSelector.gameObject.SetActive (true);
		languageSelector.localScale = Vector3.zero;
		languageSelector.DOScale (Vector3.one, 0.3f);
	}

	private void setLanguage () {
		textLanguageValue.text = lang_name [now_lang];
		for (int i = 0; i < imageLanguageBtn.Length; i++) {
			if (now_lang == i)
				imageLanguageBtn[i].sprite = spriteLanguageSelect[1];
			else
				imageLanguageBtn[i].sprite = spriteLanguageSelect[0];
		}
	}

	public void OnTouchCloseLanguageSelector() {
		// The objects are deactivated only when the scale tween completes, so the closing
		// animation stays visible.
		languageSelector.DOScale (Vector3.zero, 0.3f).OnComplete(langSelectorClosed);
		languageSelectorBackground.DOFade (0, 0.3f);
	}

	private void langSelectorClosed() {
		languageSelectorBackground.gameObject.SetActive (false);
		languageSelector.gameObject.SetActive (false);
	}

	void CloseVC(){
		g.vc_count--;

		if (g.gmui != null) {
			g.gmui.updateDirectionLight();
		}

		// Toggle states are stored under these keys and written to disk by PlayerPrefs.Save below.
		PlayerPrefs.SetInt("SOUND_ON", g.gl.SoundOn);
		PlayerPrefs.SetInt("MUSIC_ON", g.gl.MusicOn);
		PlayerPrefs.SetInt ("NOTIFICATION_ON", g.gl.NotificationOn);

		// Applies the pending language, reloads the language data and refreshes the main screen
		// text before the view closes.
		g.gl.Language = now_lang;
		PlayerPrefs.SetInt ("CHECK_LANGUAGE", g.gl.Language);
		g.gl.LanguageDataReInit (g.gl.Language);
		g.moneyVC.updateGameMainLanguage ();

		// Quality changes only when it differs from the active level.
		if (QualitySettings.GetQualityLevel () != now_qual) {
			QualitySettings.SetQualityLevel (now_qual);
		}

		if (g.gl.Language != now_lang) {
			g.gl.Language = now_lang;
		}
	
		PlayerPrefs.Save ();

		// The view is destroyed last, after every setting has been saved.
		Destroy(gameObject);
	}

	public void OnTouchClose() {
		if (g.gl != null) {
			g.gl.PlaySound_menu_close_cancel();
		}
		CloseVC();
	}

	protected override void closeMessageYes()
	{
		base.closeMessageYes ();
		// MessageIndex identifies the confirmed box: the purchase prompt, 18 for a nickname
		// change, 21 to switch to an existing account, or 26 to insert a code; any other index
		// does nothing further.
		if (g.gl.MessageIndex == MessageMgr.MessageText.FULL_USER_MEDAL) {
			LoadInAppVC ();
		} else if (g.gl.MessageIndex == 18) {
			request_idx = REQUEST.CHANGE_NAME;
			string parameter = string.Format("{0}` {1}` {2}", input_account_name.text, g.gl.UserID, g.gl.Passwd);
			RequestToServer("change_user_info/change_nickname.php", parameter);
		} else if (g.gl.MessageIndex == 21) {
			request_idx = REQUEST.CHANGE_ACCOUNT;
			string parameter = string.Format("{0}` {1}` {2}` {3}", 1, g.gl.SocialID, g.gl.UserID, g.gl.Passwd);
			RequestToServer("account/load_account.php", parameter);
		} else if (g.gl.MessageIndex == 26) {
			request_idx = REQUEST.INSERT_CODE;
			string parameter = string.Format("{0}` {1}` {2}` {3}` {4}", input_insert_code.text, 1, g.gl.SocialID, g.gl.UserID, g.gl.Passwd);
			RequestToServer("account/confirm_code.php", parameter);
		}
	}

	protected override void ResponseFromServer(string content)
	{
		if (request_idx == REQUEST.CHANGE_NAME)
		{
			// The status is the last field after splitting on backtick-space, so "x`
			// change_nickname_ok" yields change_nickname_ok.
			string[] temp = Regex.Split(content, "` ");
			if (temp[temp.Length - 1].Equals("change_nickname_ok")) {
				// On success the cost is subtracted locally, the money and nickname displays
				// refresh, and updateVC resets the field.
				g.gl.User[0].nick_name = input_account_name.text;
				g.gl.User[0].medal = g.gl.User[0].medal - CHANGE_NICKNAME_COST;
				g.moneyVC.updateMoneyVC();
				g.moneyVC.updateNickName();
				updateVC();
				showMessageBox(MessageBoxType.OK, 19);
			} else if (temp[temp.Length - 1].Equals("used_nickname")) {
				showMessageBox(2, 10);
			} else {
				ShowNetworkErrorMsg (content);
			}
		}
		else if (request_idx == REQUEST.CHECK_ACCOUNT)
		{
			string[] temp = Regex.Split(content, "` ");
			if (temp[temp.Length - 1].Equals("check_account_ok")) {
				showMessageBox(MessageBoxType.OK, 20);
			}
			else if (temp[temp.Length - 1].Equals("exist_account_id")) {
				showMessageBox(MessageBoxType.OK_CANCEL, 21);
			}
			else if (temp[temp.Length - 1].Equals("already_registered")) {
				showMessageBox(2, 22);
			}
			else if (temp[temp.Length - 1].Equals("already_exist_social_account")) {
				showMessageBox(2, 23);
			} else {
				ShowNetworkErrorMsg (content);
			}
		}
		else if (request_idx == REQUEST.CHANGE_ACCOUNT)
		{
			string[] temp = Regex.Split(content, "` ");
			if (temp[temp.Length - 1].Equals("load_account_ok")) {
				// The first field is the user id to switch to; it is saved as CHECK_USER_ID and
				// the Title scene is loaded, so the game restarts under that account.
				g.gl.UserID = temp[0];
				PlayerPrefs.SetString("CHECK_USER_ID", g.gl.UserID);
				PlayerPrefs.Save ();
				g.gl.LogoutReason = GameManager.LOGOUT.NOT_LOGOUT;
				g.LoadLevel("Title");
			} else {
				ShowNetworkErrorMsg (content);
			}
		}
		else if (request_idx == REQUEST.DOWNLOAD_CODE)
		{
			string[] temp = Regex.Split(content, "` ");
			if (temp[temp.Length - 1].Equals("download_code_ok")) {
				// The first field holds the code shown to the user.
				text_get_code.text=temp[0];
			} else if (temp[temp.Length - 1].Equals("guest_user")) {
				showMessageBox(2, 24);
			} else
				ShowNetworkErrorMsg (content);
		}
		else if (request_idx == REQUEST.INSERT_CODE)
		{
			string[] temp = Regex.Split(content, "` ");
			if (temp[temp.Length - 1].Equals("load_account_ok")) {
				g.gl.UserID = temp[0];
				PlayerPrefs.SetString("CHECK_USER_ID", g.gl.UserID);
				PlayerPrefs.Save ();
				g.gl.LogoutReason = GameManager.LOGOUT.NOT_LOGOUT;
				g.LoadLevel("Title");
			} else if (temp[temp.Length - 1].Equals("already_registered")) {
				// Sets the extra text that message 28 displays.
				g.gl.MessageAdd = "Google Play";
				showMessageBox (2, 28);
			} else if (temp[temp.Length - 1].Equals("not_match_code") || temp[temp.Length - 1].Equals("invalid_code_length") || temp[temp.Length - 1].Equals("invalid_code")) {
				showMessageBox (2, 27);
			} else {
				ShowNetworkErrorMsg (content);
			}
		}
	}
}

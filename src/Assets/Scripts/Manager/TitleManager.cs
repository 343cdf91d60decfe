/*
 * Logs the player in from the title screen. OnTouchPlay sends the saved ID and this device's
 * password to login_user.php, or opens registration when no ID is saved. ResponseFromServer then
 * loads the user data and the GameMain scene on success.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class TitleManager : NetworkObject
{
	enum REQUEST
	{
		LOGIN
	}
	REQUEST request_idx;

	public void OnTouchPlay()
	{
		// a password made once on this phone
		if (!PlayerPrefs.HasKey("CHECK_PASSWD"))
		{
			// Created only on first play, as 32 hex digits, then reused for every login.
			PlayerPrefs.SetString("CHECK_PASSWD", System.Guid.NewGuid().ToString("N"));
			PlayerPrefs.Save();
		}
		g.gl.Passwd = PlayerPrefs.GetString("CHECK_PASSWD");

		if (!PlayerPrefs.HasKey("CHECK_USER_ID"))
		{
			Instantiate(Resources.Load<GameObject>("Prefabs/Gui/RegisterVC"));
			return;
		}

		g.gl.UserID = PlayerPrefs.GetString("CHECK_USER_ID");
		request_idx = REQUEST.LOGIN;
		RequestToServer("initial_set/login_user.php", string.Format("{0}` {1}", g.gl.UserID, g.gl.Passwd));
	}

	protected override void ResponseFromServer(string content)
	{
		if (request_idx == REQUEST.LOGIN)
		{
			string[] token = Regex.Split(content, "` ");

			// The status is the last token; the whole token array goes to LoadUserData.
			if (token[token.Length - 1].Equals("login_user_ok"))
			{
				g.gl.LoadUserData(token);
				g.LoadLevel("GameMain");
			}
			else if (token[token.Length - 1].Equals("login_fail"))
			{
				// 로그인 실패
				g.gl.MessageAdd = string.Empty;
				showMessageBox(2, 8);
			}
			else
			{
				ShowNetworkErrorMsg(content);
			}
		}
	}
}

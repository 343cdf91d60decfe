/*
 * A nickname registration view. The name field enables the register button only for names of at
 * least two characters with no backtick. Touching register asks for confirmation as message 17,
 * and confirming sends a backtick-separated request to the server. On success the user id is saved
 * and message 13 is shown; closing it starts play and destroys the view.
 */
using UnityEngine;

public class RegisterVC : NetworkObject
{
	enum REQUEST
	{
		REGISTER
	}
	REQUEST request_idx;

	public UnityEngine.UI.InputField input_name;
	public UnityEngine.UI.Button button_register;

	public UnityEngine.UI.Text[] text_language;

	void Start()
	{
		// The button stays disabled until an edited name passes both checks in
		// InputFieldEditingDidEnd.
		SetGui.SetButton(button_register, false);
		//	init lanugage
		InitLanguage();
	}

	void InitLanguage()
	{
		if (g.sub_lang == null)
			return;

		text_language[0].text = g.sub_lang.getString("register_message_0");
		text_language[1].text = g.sub_lang.getString("register_message_1");
	}

	public void InputFieldEditingDidEnd()
	{
		if (CheckValidString(input_name.text))
		{
			if (input_name.text.Length < 2)
			{
				SetGui.SetButton(button_register, false);
				showMessageBox(2, 98);
			}
			else
			{
				SetGui.SetButton(button_register, true);
			}
		}
		else
		{
			//  특수문자 사용 불가
			SetGui.SetButton(button_register, false);
			input_name.text = string.Empty;
			showMessageBox(2, 99);
		}
	}

	bool CheckValidString(string str)
	{
		// Backtick is rejected because the request and reply strings use a backtick followed by a
		// space as their field separator.
		char[] invalidSpecialChars = {'`'};
		for (int i = 0; i < str.Length; ++i)  // i = index of 'str'
		{
			for (int j = 0; j < invalidSpecialChars.Length; ++j)  // j = index of 'invalid'
			{
				if (str[i] == invalidSpecialChars[j])
					return false;
			}
		}
		return true;
	}
	
	public void OnTouchRegister()
	{
		if (input_name.text.Length < 2)
		{
			showMessageBox(2, 98);
		}
		else
		{
			// - 회원가입하시겠습니까?
			showMessageBox(MessageBoxType.OK_CANCEL, 17);
		}
	}

	public void OnTouchClose()
	{
		g.gl.PlaySound_menu_close_cancel();
		
		CloseVC();
	}

	void CloseVC()
	{
		Destroy(this.gameObject);
	}


	protected override void closeMessageYes()
	{
		base.closeMessageYes();

		// 회원가입 처리
		if (g.gl.MessageIndex == 17)
		{
			// 소셜 정보를 가져오는 경우
			int socialType = 0;		// 소셜 타입 없음
			string social_id = string.Empty;

			int countrySeq = 1;

			// A non-empty SocialID switches socialType from 0 to 1 and sends that id; otherwise an
			// empty id is sent.
			if (g.gl.SocialID.Length > 0)
			{
				socialType = 1;
				social_id = g.gl.SocialID;
			}

			request_idx = REQUEST.REGISTER;
			// The seven fields are, in order: social type, social id, language, a fixed 0,
			// country, password and name.
			string content = string.Format("{0}` {1}` {2}` {3}` {4}` {5}` {6}", socialType, social_id, g.gl.Language, 0, countrySeq, g.gl.Passwd, input_name.text);
			RequestToServer("initial_set/register_user_1.php", content);
		}
	}

	protected override void ChangeViewByMessageClose()
	{
		base.ChangeViewByMessageClose();
		// 회원가입 완료
		if (g.gl.MessageIndex == 13)
		{
			GameObject objTitleManager = GameObject.Find("TitleManager");
			// If no TitleManager object exists, the view still closes, but play is not started.
			if (objTitleManager != null)
			{
				objTitleManager.GetComponent<TitleManager>().OnTouchPlay();
			}
			//	this VC 닫기
			CloseVC();
		}
	}

	protected override void ResponseFromServer (string content)
	{
		if (request_idx == REQUEST.REGISTER)
		{
		    // The status is the last token. On success, token[0] holds the new user id.
		    string[] token = System.Text.RegularExpressions.Regex.Split(content, "` ");

            if (token[token.Length - 1].Equals("register_user_ok"))
            {
				g.gl.UserID = token[0];
				
				// The id is stored in PlayerPrefs so it survives restarts.
				PlayerPrefs.SetString ("CHECK_USER_ID", g.gl.UserID);
				PlayerPrefs.Save ();

				//  등록 완료
				showDelayMessageBox(MessageBoxType.OK, 13, 1);
			}
			else if (token[token.Length - 1].Equals("used_nickname"))
			{
				//	닉네임이 사용중입니다.
				showMessageBox(2, 10);
			}
			else
			{
				ShowNetworkErrorMsg(content);
			}
		}
	}
}

/*
 * Runs the alliance screen. With no alliance it lists alliances to join; inside one it shows the
 * alliance's name and symbol and a row per member with view, send-doctor and ban buttons. Each
 * action calls one server script and records its kind in request_idx, and ResponseFromServer acts
 * only when the reply's last token is that kind's ok word. Joining, sending a doctor or banning
 * reloads the list through UpdateView, while viewing a member fills user slot 1 and loads
 * GameMain.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class AllianceVC : NetworkObject
{
	public enum Index_Tab { INFO, CHAT }

	[HideInInspector]
	public Building bldg;

	public GameObject[] prefab_scroll_list;	// [INFO] AllianceContent, [CHAT] AllianceMemberContent
	public RectTransform[] rect_tab;
	public RectTransform[] scrolling_layer;
	public Image image_symbol;
	public Text text_alliance_name;

	/// <summary>
	/// Alliance ids in row order, so JoinAlliance can turn a row index into an id; the list is
	/// refilled only when the reply says the player has no alliance.
	/// </summary>
	private int[] alliance_id_list = new int[0];

	/// <summary>
	/// Only the latest request's kind is kept, so it is set right before each RequestToServer and
	/// every reply is judged against it.
	/// </summary>
	private REQUEST request_idx;
	private enum REQUEST
	{
		GET_ALLIANCE_LIST,
		JOIN_ALLIANCE,
		SEND_DOCTOR,
		BAN_PLAYER,
		GET_OTHER_USER_DATA
	}

	public void OpenVC(int tab)
	{
		this.gameObject.SetActive(true);

		g.vc_count++;
		g.gmui.updateDirectionLight();

		// This tab shows only until the reply comes; LoadAllianceList then picks CHAT or INFO by
		// membership, whatever tab was asked for.
		SelectTab(tab);
		UpdateView();
	}

	void SelectTab(int tab)
	{
		for (int i = 0; i < rect_tab.Length; i++)
			rect_tab[i].gameObject.SetActive(i == tab);
	}

	public void UpdateView()
	{
		request_idx = REQUEST.GET_ALLIANCE_LIST;
		RequestToServer("alliance/get_alliance_list.php", string.Format("{0}` {1}", g.gl.UserID, g.gl.Passwd));
	}

	public void OnTouchCreateAlliance()
	{
		g.gl.PlaySound_menu_select_ok();
		GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/SubView/Alliance/AllianceStartVC"));
		obj.GetComponent<AllianceStartVC>().allianceListVC = this;
	}

	public void OnTouchClose()
	{
		g.gl.PlaySound_menu_close_cancel();

		g.vc_count--;
		g.gmui.updateDirectionLight();

		bldg = null;
		this.gameObject.SetActive(false);
	}

	public void JoinAlliance(int idx)
	{
		request_idx = REQUEST.JOIN_ALLIANCE;
		RequestToServer("alliance/join_alliance.php", string.Format("{0}` {1}` {2}", alliance_id_list[idx], g.gl.UserID, g.gl.Passwd));
	}

	public void ViewOtherUser(int idx)
	{
		// Slot 0 is the player and slot 1 the viewed one; LoadOtherUser fills the other slot-1
		// tables from this request's reply.
		g.gl.UserIdx[1] = g.gl.AllianceMember[idx].user_idx;

		request_idx = REQUEST.GET_OTHER_USER_DATA;
		RequestToServer("info/get_other_user_data.php", string.Format("{0}` {1}` {2}", g.gl.UserIdx[1], g.gl.UserID, g.gl.Passwd));
	}

	public void SendDoctor(int idx)
	{
		// The third argument is the doctors missing for the one sent: with 0 held it is 1, with 3
		// held it is -2; a true result stops the request.
		if (IfLackOfResources(0, 0, 1 - g.gl.User[0].doctor))
			return;

		request_idx = REQUEST.SEND_DOCTOR;
		RequestToServer("alliance/send_doctor.php", string.Format("{0}` {1}` {2}", g.gl.AllianceMember[idx].user_idx, g.gl.UserID, g.gl.Passwd));
	}

	public void BanPlayer(int idx)
	{
		request_idx = REQUEST.BAN_PLAYER;
		RequestToServer("alliance/ban_player.php", string.Format("{0}` {1}` {2}", g.gl.AllianceMember[idx].user_idx, g.gl.UserID, g.gl.Passwd));
	}

	GameObject AddRow(int tab, int idx)
	{
		GameObject temp = Instantiate(prefab_scroll_list[tab]);
		temp.transform.name = idx.ToString();
		temp.transform.SetParent(scrolling_layer[tab]);
		temp.transform.localScale = Vector3.one;
		// Rows stack 100 units apart downward, so row 3 sits at y = -300; the row's name is its
		// index.
		temp.transform.localPosition = new Vector3(0, -idx * 100, 0);
		return temp;
	}

	// my alliance and its members, or the alliances to join
	void LoadAllianceList(string[] res)
	{
		// n walks the tokens in the order the server writes them, and every read advances it, so
		// one field read out of order shifts all that follow.
		int n = 0;
		foreach (RectTransform layer in scrolling_layer)
			foreach (Transform row in layer)
				Destroy(row.gameObject);

		// The first token decides the layout: an id above 0 means the alliance's fields and
		// members follow; otherwise a count of joinable alliances follows.
		g.gl.User[0].alliance_id = int.Parse(res[n++]);
		if (g.gl.User[0].alliance_id > 0)
		{
			g.gl.MyAllianceName = res[n++];
			g.gl.MyAllianceLogo = int.Parse(res[n++]);
			g.gl.MyAllianceMasterIdx = int.Parse(res[n++]);
			g.gl.AllianceMemberNum = int.Parse(res[n++]);
			image_symbol.sprite = Resources.Load<Sprite>(string.Format("Sprite/Symbol/cf_sym_{0}", g.gl.MyAllianceLogo));
			text_alliance_name.text = string.Format("{0} ({1}/{2})", g.gl.MyAllianceName, g.gl.AllianceMemberNum, 30);

			for (int i = 0; i < g.gl.AllianceMemberNum; i++)
			{
				AllianceMemberContent row = AddRow((int)Index_Tab.CHAT, i).GetComponent<AllianceMemberContent>();
				// Each member takes seven tokens: idx, nickname, wins, defeats, wings, doctors
				// received and doctors sent.
				g.gl.AllianceMember[i].user_idx = int.Parse(res[n++]);
				g.gl.AllianceMember[i].nickname = res[n++];
				row.text_member_name.text = g.gl.AllianceMember[i].nickname;
				row.text_win_count.text = Currency.currency(int.Parse(res[n++]));
				row.text_defeat_count.text = Currency.currency(int.Parse(res[n++]));
				int wings = int.Parse(res[n++]);
				// Wings are split into gold and silver: 1234 shows 12 gold and 34 silver.
				row.text_gold_wing_count.text = Currency.currency(wings / 100);
				row.text_silver_wing_count.text = (wings % 100).ToString();
				row.text_receive_doctor_count.text = res[n++];
				row.text_send_doctor_count.text = res[n++];

				bool me = g.gl.AllianceMember[i].user_idx == g.gl.UserIdx[0];
				row.button_view_other.gameObject.SetActive(!me);
				row.button_send_doctor.gameObject.SetActive(!me);
				// The player's own row gets no buttons, and ban shows only when the player is the
				// alliance's master.
				row.button_ban_player.gameObject.SetActive(!me && g.gl.MyAllianceMasterIdx == g.gl.UserIdx[0]);
			}

			if (g.gl.IsChatConnected)
				g.gmui.loadChatVC();
		}
		else
		{
			g.gl.MyAllianceLogo = -1;
			g.gl.MyAllianceName = "";
			g.gmui.closeChatVC();

			alliance_id_list = new int[int.Parse(res[n++])];
			for (int i = 0; i < alliance_id_list.Length; i++)
			{
				AllianceContent row = AddRow((int)Index_Tab.INFO, i).GetComponent<AllianceContent>();
				// Each alliance takes six tokens: id, name, logo number, master's name, wings and
				// member count, shown out of 30.
				alliance_id_list[i] = int.Parse(res[n++]);
				row.text_alliance_name.text = res[n++];
				row.image_symbol.sprite = Resources.Load<Sprite>(string.Format("Sprite/Symbol/cf_sym_{0}", res[n++]));
				row.text_master_name.text = res[n++];
				int wings = int.Parse(res[n++]);
				row.text_gold_wing_count.text = Currency.currency(wings / 100);
				row.text_silver_wing_count.text = (wings % 100).ToString();
				row.text_alliance_member_count.text = string.Format("{0}/{1}", res[n++], 30);
				// Join is enabled only when the player's wings reach the alliance's wings value.
				SetGui.SetButton(row.button_join, g.gl.User[0].wings >= wings);
			}
		}

		SelectTab(g.gl.User[0].alliance_id > 0 ? (int)Index_Tab.CHAT : (int)Index_Tab.INFO);
		g.moneyVC.updateChatButton();
	}

	// the member's base into user slot 1, as RankVC reads it, then GameMain shows it
	void LoadOtherUser(string[] res)
	{
		int n = 0;
		System.Func<int> next_int = () => int.Parse(res[n++]);
		Global.user_info u = g.gl.User[1];
		u.wings = next_int(); u.alliance_id = next_int(); u.nick_name = res[n++]; u.gold = next_int(); u.iron = next_int(); u.max_gold = next_int(); u.max_iron = next_int();
		u.lot_size = next_int(); u.doctor = next_int(); u.max_doctor = next_int(); g.gl.UserUnitLevel[1, 0] = next_int(); u.map_style = next_int();

		g.gl.UserBuildingNum[1] = next_int();
		for (int i = 0; i < g.gl.UserBuildingNum[1]; i++)
		{
			Global.user_building b = g.gl.UserBuilding[1, i];
			b.idx = next_int(); b.model = next_int(); b.level = next_int(); b.cell_x = next_int(); b.cell_y = next_int();
			long t = long.Parse(res[n++]);
			// t is when construction ends: in the future the building is still being built
			// (build_time 1); in the past but above 0 it finished meanwhile and gains a level; 0
			// leaves the level as sent.
			b.build_time = t >= g.gl.CurrentTime ? 1 : 0;
			if (t > 0 && t < g.gl.CurrentTime)
				b.level++;
			// Health is read at level 1 or more, so a level-0 building gets level-1 health.
			b.health = g.gl.Building[b.model, Mathf.Max(b.level, 1)].health;
		}

		g.gl.UserUnitNum[1] = next_int();
		for (int i = 0; i < g.gl.UserUnitNum[1]; i++)
		{
			Global.user_unit unit = g.gl.UserUnit[1, i];
			unit.idx = next_int(); unit.model = next_int(); unit.cell_x = next_int(); unit.cell_y = next_int();
			unit.health = g.gl.Unit[unit.model, g.gl.UserUnitLevel[1, 0]].health;
		}
		u.silo_num = 0;
		u.thaad_num = 0;

		g.gl.BaseIndex = 1;
		g.LoadLevel("GameMain");
	}

	protected override void ResponseFromServer(string content)
	{
		string[] res = Regex.Split(content, "` ");
		string ok = res[res.Length - 1];

		// Both the kind and the ok word must match; any other reply, including an ok word of
		// another kind, shows the network error.
		if (request_idx == REQUEST.GET_ALLIANCE_LIST && ok.Equals("get_alliance_list_ok"))
			LoadAllianceList(res);
		else if (request_idx == REQUEST.JOIN_ALLIANCE && ok.Equals("join_alliance_ok"))
			UpdateView();
		else if (request_idx == REQUEST.SEND_DOCTOR && ok.Equals("send_doctor_ok"))
		{
			g.gl.User[0].doctor--;
			g.moneyVC.updateMoneyVC();
			UpdateView();
		}
		else if (request_idx == REQUEST.BAN_PLAYER && ok.Equals("ban_player_ok"))
			UpdateView();
		else if (request_idx == REQUEST.GET_OTHER_USER_DATA && ok.Equals("get_other_user_data_ok"))
			LoadOtherUser(res);
		else
			ShowNetworkErrorMsg(content);
	}
}

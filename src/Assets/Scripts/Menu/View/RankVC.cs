/*
 * Builds the ranking screen with two tabs, for players and alliances, and a second panel listing
 * the members of a chosen alliance. Each list uses a small fixed pool of row objects. Every row's
 * GameObject name holds the data index it shows, and rows are moved and renamed as the content
 * scrolls. Row buttons in MemberContent and RankContent walk up the transform tree to reach
 * RankVC. The view-profile and view-members buttons send a server request, and ResponseFromServer
 * parses the reply into g.gl. Array slot 0 of each per-list field belongs to the ranking list and
 * slot 1 to the member list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Row in the alliance member list. Its buttons identify the member by the displayed nickname text,
/// not by an index.
/// </summary>
public class MemberContent : MonoBehaviour
{
	public RectTransform rt;
	public Button button_view_other, button_send_message;
	public Text text_member_name;

	public void OnTouchMessageToUser()
	{
		if (g.gl != null)
			g.gl.PlaySound_menu_select_ok ();

		// The RankVC is found exactly six parents above this row, so the call only works while the
		// prefab keeps that nesting depth.
		rt.parent.parent.parent.parent.parent.parent.GetComponent<RankVC> ().SendMessageToAllianceMember (text_member_name.text);
	}

	public void OnTouchViewOtherUser ()
	{
		if (g.gl != null)
			g.gl.PlaySound_menu_select_ok ();

		rt.parent.parent.parent.parent.parent.parent.GetComponent<RankVC> ().ViewAllianceMemberBase (text_member_name.text);
	}
}

/// <summary>
/// Row in the ranking list, shared by both tabs. Its GameObject name is the index into g.gl.Ranking
/// or g.gl.AllianceRanking, which the button handlers parse back with int.Parse.
/// </summary>
public class RankContent : MonoBehaviour
{
	public RectTransform rt, image_master_name;
	public RectTransform rect_record_group, rect_wing_group;
	public RectTransform rect_player_button_group, rect_alliance_button_group;
	public Image image_alliance_name;
	public Button button_view_other, button_send_message;
	public Text text_rank, text_user_name, text_alliance_name, text_master_name;
    public Text text_victory_count, text_defeat_count;
    public Text text_gold_wing_count, text_silver_wing_count;
	public Text text_alliance_member_count;
	public Text[] text_language;

	public void OnTouchMessageToUser()
	{
		if (g.gl != null)
			g.gl.PlaySound_menu_select_ok ();
		
		// Member rows sit six levels below RankVC, but ranking rows sit five levels below it. The
		// parsed name is the row's current data index.
		rt.parent.parent.parent.parent.parent.GetComponent<RankVC> ().SendMessageToUser (int.Parse (name));
	}

	public void OnTouchViewOtherUser ()
	{
		rt.parent.parent.parent.parent.parent.GetComponent<RankVC> ().ViewOtherUser (int.Parse (name));
	}

	public void OnTouchViewAllianceMember()
	{
		if (g.gl != null)
			g.gl.PlaySound_menu_select_ok ();
		
		rt.parent.parent.parent.parent.parent.GetComponent<RankVC> ().ViewAllianceMember (int.Parse (name));
	}
}

public partial class RankVC : NetworkObject, IBeginDragHandler
{
	public GameObject[] prefab_scroll_list;
	public RectTransform[] scrolling_layer;
	public RectTransform alliance_member;
	public Button[] button_tab;
	public Button button_view_master, button_send_message_master;
	public Text text_alliance_master_name;
	public Text[] text_language;
	public Text text_my_name, text_my_rank, text_my_alliance;
    public Text[] text_my_record;
    public Text[] text_my_wings;

	/// <summary>
	/// Row pools for the ranking list and the member list, in on-screen order from top to bottom.
	/// Recycling keeps this order by moving the reused row to the matching end of the list.
	/// </summary>
	List<RankContent> content_list;
	List<MemberContent> member_content_list;
	/// <summary>
	/// Local positions of both scrolling layers as captured in Start. Scroll offsets are measured
	/// from them, and tab or panel resets snap back to them.
	/// </summary>
	Vector3[] begin_drag_position;
	/// <summary>
	/// Per-list settings, index 0 for rankings and 1 for members. The fields hold the pool size,
	/// the row spacing in pixels, the item count and the data index of the top pooled row.
	/// </summary>
	int[] max_display_scroll_num, scroll_item_distance, total_item_num, start_main_idx;
	int selected_tab, alliance_array_index;
	/// <summary>
	/// Records which request is in flight, so ResponseFromServer knows how to parse the reply. The
	/// most recent request decides the parser.
	/// </summary>
	REQUEST request_idx;
	enum REQUEST
	{
		GET_ALLIANCE_MEMBER = 0,
		GET_OTHER_USER_DATA
	}
	void Start()
	{
		// Paired with the decrement in OnTouchClose.
		g.vc_count++;

		if (g.gmui != null)
			g.gmui.updateDirectionLight ();

		content_list = new List<RankContent> ();
		member_content_list = new List<MemberContent> ();

		// Must be captured before InitScrollList moves the layers, because scrollViewDidScroll
		// measures offsets against these original positions.
		begin_drag_position = new Vector3[2];
		for (int i = 0; i < begin_drag_position.Length; i++)
			begin_drag_position [i] = scrolling_layer [i].localPosition;
		
		// The ranking list pools 8 rows spaced 100 apart, and the member list pools 13 rows spaced
		// 50 apart.
		max_display_scroll_num = new int[]{ 8, 13 };
		scroll_item_distance = new int[]{ 100, 50 };
		total_item_num = new int[2];
		start_main_idx = new int[2];

		InitLanguage ();
		InitMyRank ();
		InitScrollList (0);
	}

	void InitLanguage()
	{
		if (g.sub_lang == null)
			return;
		
		text_language [0].text = g.sub_lang.getString ("rank_title");
		text_language [1].text = g.sub_lang.getString ("rank_message_0");
		text_language [2].text = g.sub_lang.getString ("rank_message_1");
		text_language [3].text = g.sub_lang.getString ("victory");
		text_language [4].text = g.sub_lang.getString ("defeat");
	}

    void InitMyRank()
    {
        if (g.gl == null)
            return;
        text_my_name.text = g.gl.User[0].nick_name;
        text_my_rank.text = g.gl.User[0].rank.ToString();
        text_my_alliance.text = g.gl.MyAllianceName;
        text_my_record[0].text = Currency.currency(g.gl.User[0].victory);
        text_my_record[1].text = Currency.currency(g.gl.User[0].defeat);
        // Wings are split into hundreds and remainder for the two counters. For example, 1234
        // shows 12 gold and 34 silver.
        text_my_wings[0].text = Currency.currency(g.gl.User[0].wings / 100);
        text_my_wings[1].text = (g.gl.User[0].wings % 100).ToString();
    }

	/// <summary>
	/// Rebuilds one list. It sets the item count, sizes the layer to count × spacing, spawns up to
	/// the pool size of rows at the top, then fills them.
	/// </summary>
	void InitScrollList(int scroll_num)
	{
		// With no g.gl, a fixed count of 12 is used.
		if (g.gl == null)
			total_item_num [scroll_num] = 12;
		else
		{
			if (scroll_num == 0)
			{
				if (selected_tab == 0)
					total_item_num [0] = g.gl.RankingNum;
				else if (selected_tab == 1)
					total_item_num [0] = g.gl.AllianceRankingNum;
			}
			else if (scroll_num == 1)
				total_item_num [1] = g.gl.AllianceMemberNum-1;
		}

		if (prefab_scroll_list [scroll_num] == null)
			return;

		scrolling_layer [scroll_num].sizeDelta = new Vector2 (scrolling_layer [scroll_num].rect.width, total_item_num [scroll_num] * scroll_item_distance [scroll_num]);
		scrolling_layer [scroll_num].localPosition = Vector3.zero;
		start_main_idx [scroll_num] = 0;

		// Spawns min(pool size, item count) rows. For example, 5 ranked players give 5 rows, and
		// 40 give 8.
		for (int i = 0; i < max_display_scroll_num[scroll_num]; i++)
		{
			if (i >= total_item_num [scroll_num])
				break;

			GameObject temp = Instantiate (prefab_scroll_list [scroll_num]);
			// The name starts as the row's data index and is later rewritten by the recycle
			// methods.
			temp.transform.name = i.ToString ();
			temp.transform.SetParent (scrolling_layer [scroll_num]);
			RectTransform temp_rt = temp.GetComponent<RectTransform> ();
			temp_rt.localScale = Vector3.one;
			temp_rt.localPosition = Vector3.zero;
			// Each row is placed i × spacing below the top. The third ranking row (i = 2) lands at
			// y = -200.
			temp_rt.localPosition = new Vector3 (temp_rt.localPosition.x, temp_rt.localPosition.y - i * scroll_item_distance [scroll_num], 0);

			if (scroll_num == 0)
			{
				content_list.Add (temp.GetComponent<RankContent> ());
				content_list [content_list.Count - 1].text_language [0].text = g.sub_lang.getString ("victory");
				content_list [content_list.Count - 1].text_language [1].text = g.sub_lang.getString ("defeat");
			}
			else if (scroll_num == 1)
			{
				member_content_list.Add (temp.GetComponent<MemberContent> ());
			}
		}

		if (scroll_num == 0)
			UpdateScrollView ();
		else if (scroll_num == 1)
			UpdateMemberScrollView ();
	}

	/// <summary>
	/// Refreshes every pooled row from the data index in its name. The row layout switches between
	/// player and alliance rankings by selected_tab.
	/// </summary>
	void UpdateScrollView()
	{
		if (g.gl == null)
			return;
		
		for (int i = 0; i < content_list.Count; i++)
		{
			int arr_idx = int.Parse (content_list[i].name);

			if (selected_tab == 0)
			{
				// Rank numbers are one-based, while indexes in the name are zero-based.
				content_list [i].text_rank.text = Currency.currency (arr_idx+1);

				content_list [i].image_alliance_name.enabled = false;
				content_list [i].image_alliance_name.rectTransform.anchoredPosition = new Vector2 (75f, -18f);
				content_list [i].text_alliance_name.text = g.gl.Ranking [arr_idx].alliance_name;

				// The row for the local player has its view and message buttons disabled.
				if (g.gl.Ranking [arr_idx].user_idx == g.gl.UserIdx [0])
				{
					SetGui.SetButtonDisable (content_list [i].button_view_other);
					SetGui.SetButtonDisable (content_list [i].button_send_message);
				}
				else
				{
					SetGui.SetButtonEnable (content_list [i].button_view_other);
					SetGui.SetButtonEnable (content_list [i].button_send_message);
				}
				content_list [i].text_user_name.text = g.gl.Ranking [arr_idx].nickname;
				content_list [i].image_master_name.gameObject.SetActive (false);

				content_list[i].rect_record_group.gameObject.SetActive (true);
                content_list[i].text_victory_count.text = Currency.currency(g.gl.Ranking[arr_idx].victory);
                content_list[i].text_defeat_count.text = Currency.currency(g.gl.Ranking[arr_idx].defeat);

				content_list [i].rect_wing_group.anchoredPosition = new Vector2 (-282, 0f);
                content_list[i].text_gold_wing_count.text = Currency.currency(g.gl.Ranking[arr_idx].wings / 100);
                content_list[i].text_silver_wing_count.text = Currency.currency(g.gl.Ranking[arr_idx].wings % 100);

				content_list [i].rect_player_button_group.gameObject.SetActive (true);
				content_list [i].rect_alliance_button_group.gameObject.SetActive (false);
			}
			else if (selected_tab == 1)
			{
				content_list [i].text_rank.text = Currency.currency(arr_idx + 1);

				content_list [i].image_alliance_name.gameObject.SetActive (true);
				content_list [i].image_alliance_name.sprite = Resources.Load<Sprite> (string.Format("Sprite/Symbol/cf_sym_{0}", g.gl.AllianceRanking [arr_idx].logo));
				content_list [i].image_alliance_name.rectTransform.anchoredPosition = new Vector2(110f, 18f);
				content_list [i].text_alliance_name.text = g.gl.AllianceRanking [arr_idx].name;

				content_list [i].text_user_name.text = string.Empty;
				content_list [i].image_master_name.gameObject.SetActive (true);
				content_list [i].text_master_name.text = g.gl.AllianceRanking [arr_idx].master_name;

				content_list [i].rect_record_group.gameObject.SetActive (false);

				// Alliance rows hide the win/loss group, so the wing group shifts further left
				// than in player rows.
				content_list [i].rect_wing_group.anchoredPosition = new Vector2 (-420, 0f);
                content_list[i].text_gold_wing_count.text = Currency.currency(g.gl.AllianceRanking[arr_idx].wing / 100);
                content_list[i].text_silver_wing_count.text = Currency.currency(g.gl.AllianceRanking[arr_idx].wing % 100);

				content_list [i].rect_player_button_group.gameObject.SetActive (false);
				content_list [i].rect_alliance_button_group.gameObject.SetActive (true);

				// Shown as the localized "member" label, the alliance's member count and a fixed
				// total of 30.
				content_list [i].text_alliance_member_count.text = string.Format("{0} : {1}/{2}", g.sub_lang.getString("member"), g.gl.AllianceRanking[arr_idx].member, 30);
			}
		}
	}

	/// <summary>
	/// Fills member rows from AllianceMember, shifted by one because slot 0 holds the master. The
	/// row named "0" shows AllianceMember[1].
	/// </summary>
	void UpdateMemberScrollView()
	{
		if (g.gl == null)
			return;

		text_alliance_master_name.text = g.gl.AllianceMember [0].nickname;

		for (int i = 0; i < member_content_list.Count; i++)
		{
			int arr_idx = int.Parse (member_content_list [i].name) + 1;

			member_content_list[i].text_member_name.text = g.gl.AllianceMember [arr_idx].nickname;

			if (g.gl.AllianceMember [arr_idx].user_idx == g.gl.UserIdx [0])
			{
				SetGui.SetButtonDisable (member_content_list [i].button_view_other);
				SetGui.SetButtonDisable (member_content_list [i].button_send_message);
			}
			else
			{
				SetGui.SetButtonEnable (member_content_list [i].button_view_other);
				SetGui.SetButtonEnable (member_content_list [i].button_send_message);
			}
		}
	}

	/// <summary>
	/// Recycles one pooled row. The row at first_idx is moved one spacing beyond the row at
	/// last_idx, renamed by ±pool size and moved to that end of the list, and then every row is
	/// refreshed. Calling it with (0, 7) sends the top row, named "0", under the bottom one and
	/// renames it "8". Calling it with (7, 0) does the reverse, and equal indexes do nothing.
	/// </summary>
	void UpdateScrollList(int first_idx, int last_idx)
	{
		int dir;
		if (first_idx < last_idx) dir = 1;
		else if (first_idx > last_idx) dir = -1;
		else return;

		// The position is read before the list is reordered, so it is the neighbour the recycled
		// row will follow.
		Vector3 last = content_list [last_idx].rt.localPosition;
		content_list [first_idx].rt.localPosition = new Vector3 (last.x, last.y - dir * scroll_item_distance[0], 0f);

		int num = int.Parse (content_list [first_idx].name);
		int new_num = num + dir * max_display_scroll_num [0];
		content_list [first_idx].name = new_num.ToString ();

		GameObject obj = content_list [first_idx].gameObject;
		content_list.RemoveAt (first_idx);
		if (first_idx < last_idx)
			content_list.Add (obj.GetComponent<RankContent>());
		else
			content_list.Insert (0, obj.GetComponent<RankContent>());

		UpdateScrollView ();
	}

	/// <summary>
	/// Works the same way as UpdateScrollList, but uses the member pool and the member spacing and
	/// pool size.
	/// </summary>
	void UpdateMemberScrollList(int first_idx, int last_idx)
	{
		int dir;
		if (first_idx < last_idx) dir = 1;
		else if (first_idx > last_idx) dir = -1;
		else return;

		Vector3 last = member_content_list [last_idx].rt.localPosition;
		member_content_list [first_idx].rt.localPosition = new Vector3 (last.x, last.y - dir * scroll_item_distance[1], 0f);

		int num = int.Parse (member_content_list [first_idx].name);
		int new_num = num + dir * max_display_scroll_num [1];
		member_content_list [first_idx].name = new_num.ToString ();

		GameObject obj = member_content_list [first_idx].gameObject;
		member_content_list.RemoveAt (first_idx);
		if (first_idx < last_idx)
			member_content_list.Add (obj.GetComponent<MemberContent>());
		else
			member_content_list.Insert (0, obj.GetComponent<MemberContent>());

		UpdateMemberScrollView ();
	}

	/// <summary>
	/// At drag start, records the data index of each list's top row so scrollViewDidScroll can
	/// measure how many rows the drag has covered. Nothing is recorded when the ranking list fits
	/// on screen.
	/// </summary>
	public void OnBeginDrag(PointerEventData ev)
	{
		if (total_item_num [0] <= max_display_scroll_num[0])
			return;

		start_main_idx [0] = int.Parse(content_list [0].name);

		// The member list is sampled only while its panel is open and it has rows.
		if (alliance_member.gameObject.activeSelf && member_content_list.Count > 0)
			start_main_idx [1] = int.Parse (member_content_list [0].name);
	}

	/// <summary>
	/// Converts the layer's offset from its start position into a row index. Rows are recycled
	/// until the pool covers that index, stopping at either end of the data.
	/// </summary>
	public void scrollViewDidScroll(int scroll_num)
	{
		if (scroll_item_distance [scroll_num] == 0)
			return;

		Vector3 pos = scrolling_layer [scroll_num].localPosition;
		// For example, an offset of 340 with spacing 100 gives 3.4.
		float cur_main_idx = (pos.y - begin_drag_position[scroll_num].y) / scroll_item_distance [scroll_num];

		// Scrolling forward requires unseen items below the pool and an offset more than one row
		// past the top row. With 20 items, start 0 and offset 3.4, move_up is 3, and after three
		// recycles the top row is index 3.
		if (start_main_idx [scroll_num] + max_display_scroll_num [scroll_num] < total_item_num [scroll_num] && cur_main_idx > start_main_idx [scroll_num] + 1)
		{
			int move_up = (int)cur_main_idx - start_main_idx[scroll_num];
			for (int i = 0; i < move_up; i++)
			{
				if (scroll_num == 0 )
				{
					UpdateScrollList (0, max_display_scroll_num [0] - 1);
					start_main_idx [0] = int.Parse(content_list [0].name);
				}
				else if (scroll_num == 1)
				{
					UpdateMemberScrollList (0, max_display_scroll_num [1] - 1);
					start_main_idx [1] = int.Parse(member_content_list [0].name);
				}

				// Stops once the pool's last row is the last item, so names never go past the
				// data.
				if (start_main_idx [scroll_num] + max_display_scroll_num[scroll_num] >= total_item_num [scroll_num])
					break;
			}
		}
		else if (start_main_idx [scroll_num] > 0 && cur_main_idx < start_main_idx [scroll_num])
		{
			int move_down = start_main_idx[scroll_num] - (int)cur_main_idx;
			for (int i = 0; i < move_down; i++)
			{
				if (scroll_num == 0)
				{
					UpdateScrollList (max_display_scroll_num [0] - 1, 0);
					start_main_idx [0] = int.Parse(content_list [0].name);
				}
				else if (scroll_num == 1)
				{
					UpdateMemberScrollList (max_display_scroll_num [1] - 1, 0);
					start_main_idx [1] = int.Parse(member_content_list [0].name);
				}

				if (start_main_idx [scroll_num] <= 0)
					break;
			}
		}
	}

	/// <summary>
	/// Opens the message dialog addressed to the nickname at this ranking index.
	/// </summary>
	public void SendMessageToUser(int user_arr_idx)
	{
		GameObject obj = (GameObject)Instantiate (Resources.Load ("Prefabs/SubView/Message/SendMessageVC"));
		SendMessageVC vc = obj.GetComponent<SendMessageVC> ();
		vc.SetMessageInfo (g.gl.Ranking [user_arr_idx].nickname);
		vc.OpenVC ();
	}

	public void SendMessageToAllianceMember(string user_name)
	{
		GameObject obj = (GameObject)Instantiate (Resources.Load ("Prefabs/SubView/Message/SendMessageVC"));
		SendMessageVC vc = obj.GetComponent<SendMessageVC> ();
		vc.SetMessageInfo (user_name);
		vc.OpenVC ();
	}

	public void SendMessageToAllianceMaster()
	{
		GameObject obj = (GameObject)Instantiate (Resources.Load ("Prefabs/SubView/Message/SendMessageVC"));
		SendMessageVC vc = obj.GetComponent<SendMessageVC> ();
		vc.SetMessageInfo (text_alliance_master_name.text);
		vc.OpenVC ();
	}

	/// <summary>
	/// Stores the master's user index in UserIdx[1], which is the slot for the viewed base, and
	/// requests that user's data. The reply is handled in ResponseFromServer.
	/// </summary>
	public void ViewAllianceMasterBase()
	{
		g.gl.UserIdx [1] = g.gl.AllianceMember [0].user_idx;

		request_idx = REQUEST.GET_OTHER_USER_DATA;
		// Request fields are joined with a backtick and a space, the same separator the reply is
		// split on.
		string send_data = string.Format ("{0}` {1}` {2}", g.gl.UserIdx[1], g.gl.UserID, g.gl.Passwd);
		RequestToServer ("info/get_other_user_data.php", send_data);
	}

	/// <summary>
	/// Finds the first member whose nickname equals the row text and searches from slot 0, so the
	/// master is included. If nothing matches, it returns without sending a request.
	/// </summary>
	public void ViewAllianceMemberBase(string user_name)
	{
		int alliance_member_arr_idx = -1;
		for (int i = 0; i < g.gl.AllianceMemberNum; i++)
		{
			if (g.gl.AllianceMember [i].nickname.Equals (user_name))
			{
				alliance_member_arr_idx = i;
				break;
			}
		}
		if (alliance_member_arr_idx < 0)
			return;

		g.gl.UserIdx [1] = g.gl.AllianceMember [alliance_member_arr_idx].user_idx;

		request_idx = REQUEST.GET_OTHER_USER_DATA;
		string send_data = string.Format ("{0}` {1}` {2}", g.gl.UserIdx[1], g.gl.UserID, g.gl.Passwd);
		RequestToServer ("info/get_other_user_data.php", send_data);
	}

	public void ViewOtherUser(int arr_idx)
	{
		g.gl.UserIdx [1] = g.gl.Ranking [arr_idx].user_idx;

		request_idx = REQUEST.GET_OTHER_USER_DATA;
		string send_data = string.Format ("{0}` {1}` {2}", g.gl.UserIdx[1], g.gl.UserID, g.gl.Passwd);
		RequestToServer ("info/get_other_user_data.php", send_data);
	}

	/// <summary>
	/// Remembers which alliance was opened, because the reply handler needs its master_name to put
	/// the master in slot 0.
	/// </summary>
	public void ViewAllianceMember(int alliance_arr_idx)
	{
		alliance_array_index = alliance_arr_idx;

		request_idx = REQUEST.GET_ALLIANCE_MEMBER;
		string send_data = string.Format ("{0}` {1}` {2}", g.gl.AllianceRanking [alliance_array_index].alliance_id, g.gl.UserID, g.gl.Passwd);
		RequestToServer ("alliance/get_alliance_member.php", send_data);
	}

	/// <summary>
	/// Switches between the two tabs, which are assumed to be 0 and 1 through 1 - selected_tab. It
	/// closes the member panel, destroys the pooled rows and rebuilds the list from the top. The
	/// active tab button is opaque and 92 high, and the other is half transparent and 80 high.
	/// </summary>
	public void OnTouchTab(int tab)
	{
		if (tab == selected_tab)
			return;

		alliance_member.gameObject.SetActive (false);
		scrolling_layer [0].localPosition = begin_drag_position [0];

		for (int i = 0; i < content_list.Count; i++)
			Destroy (content_list [i].gameObject);

		content_list.Clear ();

		selected_tab = tab;
		button_tab[selected_tab].image.color = new Color (1f, 1f, 1f, 1f);
		button_tab [selected_tab].image.rectTransform.sizeDelta = new Vector2(164, 92);

		button_tab[1 - selected_tab].image.color = new Color (1f, 1f, 1f, 0.5f);
		button_tab [1 - selected_tab].image.rectTransform.sizeDelta = new Vector2(164, 80);

		InitScrollList (0);
	}

	/// <summary>
	/// Reverses the counter and light update from Start, then destroys the whole screen.
	/// </summary>
	public void OnTouchClose()
	{
		if (g.gl != null)
			g.gl.PlaySound_menu_close_cancel ();
		
		g.vc_count--;

		if (g.gmui != null)
		    g.gmui.updateDirectionLight ();
		
		Destroy (gameObject);
	}

	/// <summary>
	/// Splits the reply on backtick-space. The last token is a status word, and the fields before
	/// it are read in order through ret_num.
	/// </summary>
	protected override void ResponseFromServer (string content)
	{
		switch (request_idx)
		{
			case REQUEST.GET_ALLIANCE_MEMBER:
				{
					int ret_num = 0;
					string[] temp = Regex.Split (content, "` ");

					if (temp [temp.Length - 1].Equals ("get_alliance_member_ok"))
					{
						KeepOwnAlliance ();
						// The member reply starts with a count followed by user index and nickname
						// pairs.
						g.gl.AllianceMemberNum = int.Parse(temp [ret_num++]);

						if (g.gl.AllianceMemberNum > 0)
						{
							// The member whose nickname equals the alliance's master_name goes to
							// slot 0. Everyone else fills slots 1, 2 and onward in reply order,
							// which is the layout UpdateMemberScrollView and the view/message
							// methods rely on.
							int index = 1;
							for (int i = 0; i < g.gl.AllianceMemberNum; i++)
							{
								int member_idx = 0;
								int user_idx = int.Parse (temp [ret_num++]);
								string user_nickname = temp [ret_num++];

								if (user_nickname.Equals (g.gl.AllianceRanking [alliance_array_index].master_name))
									member_idx = 0;
								else
								{
									member_idx = index;
									index++;
								}

								g.gl.AllianceMember [member_idx].user_idx = user_idx;
								g.gl.AllianceMember [member_idx].nickname = user_nickname;
							}

							// The member panel is reset the same way as a tab switch: its position
							// is snapped back, its old rows are destroyed and the list is rebuilt.
							alliance_member.gameObject.SetActive (true);
							scrolling_layer [1].localPosition = begin_drag_position[1];

							for (int i = 0; i < member_content_list.Count; i++)
								Destroy (member_content_list [i].gameObject);

							member_content_list.Clear ();

							// Master buttons are disabled when the master is the local player.
							if (g.gl.AllianceMember[0].user_idx == g.gl.UserIdx[0])
							{
								SetGui.SetButtonDisable (button_view_master);
								SetGui.SetButtonDisable (button_send_message_master);
							}
							else
							{
								SetGui.SetButtonEnable (button_view_master);
								SetGui.SetButtonEnable (button_send_message_master);
							}

							InitScrollList (1);
						}
						else
						{
							// Shown when the alliance has no members.
							showMessageBox (2, 102);
						}
					}
					else
					{
						ShowNetworkErrorMsg (content);
					}
				}
				break;

			case REQUEST.GET_OTHER_USER_DATA:
				{
					int ret_num = 0;
					string[] temp = Regex.Split (content, "` ");
					if (temp [temp.Length - 1].Equals ("get_other_user_data_ok"))
					{
						// The other user's data fills slot 1 of the g.gl arrays. The fixed header
						// of 13 fields ends with the building count.
						g.gl.User [1].wings = int.Parse (temp [ret_num++]);
						g.gl.User [1].alliance_id = int.Parse (temp [ret_num++]);
						g.gl.User [1].nick_name = temp [ret_num++];
						g.gl.User [1].gold = int.Parse (temp [ret_num++]);
						g.gl.User [1].iron = int.Parse (temp [ret_num++]);
						g.gl.User [1].max_gold = int.Parse (temp [ret_num++]);
						g.gl.User [1].max_iron = int.Parse (temp [ret_num++]);
						g.gl.User [1].lot_size = int.Parse (temp [ret_num++]);
						g.gl.User [1].doctor = int.Parse (temp [ret_num++]);
						g.gl.User [1].max_doctor = int.Parse (temp [ret_num++]);
						g.gl.UserUnitLevel [1, 0] = int.Parse (temp [ret_num++]);
						g.gl.User [1].map_style = int.Parse (temp [ret_num++]);
						g.gl.UserBuildingNum [1] = int.Parse (temp [ret_num++]);

						// Each building takes six fields: index, model, level, cell x and y, and a
						// timestamp.
						for (int i = 0; i < g.gl.UserBuildingNum[1]; i++)
						{
							g.gl.UserBuilding [1, i].idx = int.Parse (temp [ret_num++]);
							g.gl.UserBuilding [1, i].model = int.Parse (temp [ret_num++]);
							g.gl.UserBuilding [1, i].level = int.Parse (temp [ret_num++]);
							g.gl.UserBuilding [1, i].cell_x = int.Parse (temp [ret_num++]);
							g.gl.UserBuilding [1, i].cell_y = int.Parse (temp [ret_num++]);

							// A timestamp earlier than CurrentTime counts as finished, so the
							// level is raised by one. A later timestamp marks the building as
							// still in progress, and zero or less marks it as idle.
							long t = long.Parse (temp [ret_num++]);
							if (t > 0)
							{
								if (t < g.gl.CurrentTime) // 건설 / 업그레이드 완료
								{
                                    g.gl.UserBuilding[1, i].build_time = 0;
									g.gl.UserBuilding [1, i].level++;
								}
								else // 건설 / 업그레이드 중
								{
									g.gl.UserBuilding [1, i].build_time = 1;
								}
							}
							else
							{
                                g.gl.UserBuilding[1, i].build_time = 0;
							}

							// Health comes from the Building table for the model and level. Level
							// 0 uses the level 1 row.
							if (g.gl.UserBuilding [1, i].level == 0) // 건물 파괴 되어 있는 상태면 기본 레벨 체력
								g.gl.UserBuilding [1, i].health = g.gl.Building [g.gl.UserBuilding [1, i].model, 1].health;
							else
								g.gl.UserBuilding [1, i].health = g.gl.Building [g.gl.UserBuilding [1, i].model, g.gl.UserBuilding [1, i].level].health;
							}

						// Each unit takes four fields. Unit health is read at the single unit
						// level parsed earlier into UserUnitLevel[1, 0].
						g.gl.UserUnitNum [1] = int.Parse (temp [ret_num++]);
						for (int i = 0; i < g.gl.UserUnitNum[1]; i++)
						{
							g.gl.UserUnit [1, i].idx = int.Parse (temp [ret_num++]);
							g.gl.UserUnit [1, i].model = int.Parse (temp [ret_num++]);
							g.gl.UserUnit [1, i].cell_x = int.Parse (temp [ret_num++]);
							g.gl.UserUnit [1, i].cell_y = int.Parse (temp [ret_num++]);

							g.gl.UserUnit [1, i].health = g.gl.Unit [g.gl.UserUnit [1, i].model, g.gl.UserUnitLevel[1, 0]].health;
						}

						g.gl.User [1].silo_num = 0;
						g.gl.User [1].thaad_num = 0;

						// Base index 1 selects the other user's loaded data when the GameMain
						// scene opens.
						g.gl.BaseIndex = 1;
						g.LoadLevel ("GameMain");
					}
					else
						ShowNetworkErrorMsg (content);
				}
				break;
		}
	}
}

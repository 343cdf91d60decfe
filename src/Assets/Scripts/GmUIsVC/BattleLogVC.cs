/*
 * Shows the player's battle history in two tabs, attack and defence, from
 * `g.gl.BattleLog[selected_tab]`, and starts revenge attacks from it. Rows come from a pool of at
 * most five objects: each row's name holds the index of the log entry it shows. As the list
 * scrolls, a row from one end is moved to the other end, renamed and redrawn. Revenge goes through
 * a confirmation box that sets `selected_battle_log_idx`, then `closeMessageYes`, then a server
 * request. `request_idx` is set before each request, and `ResponseFromServer` parses the reply
 * according to it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;	// regular expression
using TGNetwork;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TGDate;

public class BattleLogVC : NetworkObject, IBeginDragHandler
{
	private enum REQUEST
	{
		GET_OTHER_DETAIL,
		REQUEST_REVENGE,
		CHECK_BATTLE_LOG,
	}
	
	/// <summary>
	/// Size of the row pool: rows are only created up to this count, and longer logs reuse these
	/// rows while scrolling.
	/// </summary>
	private const int max_display_scroll_num = 5;
	/// <summary>
	/// Vertical gap between rows, also used for the content height and for converting scroll
	/// distance into a row count.
	/// </summary>
	private const int scroll_item_distance = 140;
	
	public GameObject		prefab_scroll_list;
	public RectTransform	scrolling_layer;
	public Sprite[]			sprite_result_background;	// 0 : victory, 1 : defeat
	public Button[]			button_tab;
	public Text[]			text_language;
	
	/// <summary>
	/// Pooled rows in on-screen order, top first; `content_list[0].name` is the data index of the
	/// topmost pooled row.
	/// </summary>
	private List<BattleLogContent> content_list;
	/// <summary>
	/// Data index of the first pooled row, refreshed at drag start and after each recycle in
	/// `scrollViewDidScroll`.
	/// </summary>
	private int				start_main_idx;
	private int				total_item_num;
	private Vector3			begin_drag_position;
	private int				selected_tab = (int)Global.battle_log_type.DEFENCE;
	public int				SelectedTab			{ get { return selected_tab; } }
	private long			selected_battle_log_idx;
	/// <summary>
	/// Tells `ResponseFromServer` which reply it is getting; a `CHECK_BATTLE_LOG` reply matches
	/// neither of its branches and is not parsed.
	/// </summary>
	private REQUEST			request_idx;
		
	void Start ()
	{
		g.vc_count++;

		if (g.gmui != null) {
			g.gmui.updateDirectionLight();
		}

		content_list = new List<BattleLogContent>();
		
		// Captured before `InitScrollList` zeroes the layer position, so it stays the reference
		// for the scroll offset and for the reset on tab change.
		begin_drag_position = scrolling_layer.localPosition;

		if (g.gl == null) {
			return;
		}
		// Tutorial, or an empty defence log, opens on attack; otherwise defence opens only when a
		// new log is flagged, else attack.
		if (g.gl.TutorialOn || g.gl.BattleLog[(int)Global.battle_log_type.DEFENCE].Count <= 0) {
			selected_tab = (int)Global.battle_log_type.ATTACK;
		} else if (g.gl.IsNewBattleLog) {
			selected_tab = (int)Global.battle_log_type.DEFENCE;
		} else {
			selected_tab = (int)Global.battle_log_type.ATTACK;
		}
		this.ChangeTabColor(selected_tab);

		this.InitLanguage();
		this.InitScrollList();

		// Check time is recorded and the new flag cleared only after the rows are built, and
		// `updateNewMark` then refreshes the badge from these values.
		g.gl.BattleLogCheckTime = g.gl.CurrentTime;
		g.gl.IsNewBattleLog = false;
			
		g.moneyVC.updateNewMark();

		// Fields are joined with "` ", the same separator `ResponseFromServer` splits on.
		string text = string.Format("{0}` {1}` {2}", g.gl.DeveloperLogin, g.gl.UserID, g.gl.Passwd);
		this.request_idx = REQUEST.CHECK_BATTLE_LOG;
			
		this.RequestToServer ("battle/check_battle_log.php", text, false);
	}

	void InitLanguage ()
	{
		if (g.sub_lang == null) {
			return;
		}
		this.text_language[0].text = g.sub_lang.getString("battle_log_message_0");
		this.text_language[1].text = g.sub_lang.getString("battle_log_message_1");
	}

	void InitScrollList ()
	{
		if (g.gl == null) {
			// Fallback count used when no game data is loaded.
			this.total_item_num = 24;
		} else {
			this.total_item_num = g.gl.BattleLog[selected_tab].Count;
		}
		if (this.prefab_scroll_list == null) {
			return;
		}
		// Content height covers every entry, not just the pooled rows; for example 12 entries give
		// 12*140 = 1680.
		this.scrolling_layer.sizeDelta = new Vector2(this.scrolling_layer.rect.width, this.total_item_num*scroll_item_distance);
		this.scrolling_layer.localPosition = Vector3.zero;
			
		start_main_idx = 0;
		// Creates min(5, entry count) rows; row i is named i and placed i*140 below the top, so an
		// empty log creates no rows.
		for (int i = 0; i < max_display_scroll_num; i++) {
			if (i >= this.total_item_num) {
				break;
			}

			GameObject obj = Instantiate(this.prefab_scroll_list);
			obj.name = i.ToString();
			obj.transform.SetParent(this.scrolling_layer);
			RectTransform rt = obj.GetComponent<RectTransform>();
			rt.localScale = Vector3.one;
			rt.localPosition = Vector3.zero;		// 초기 scale 이 (1,1,1)이 아닌 것 대비
			rt.localPosition = new Vector3(rt.localPosition.x, rt.localPosition.y - (i*scroll_item_distance), 0);
			content_list.Add(obj.GetComponent<BattleLogContent>());

			if (g.sub_lang == null) {
				continue;
			}
			// Row labels depend on the tab and are set only here, which holds because a tab change
			// destroys and recreates every row.
			if (selected_tab == (int)Global.battle_log_type.ATTACK) {
				content_list[content_list.Count-1].text_language[0].text = g.sub_lang.getString("battle_log_message_2");
			} else {
				content_list[content_list.Count-1].text_language[0].text = g.sub_lang.getString("battle_log_message_3");
			}
			content_list[content_list.Count-1].text_language[1].text = g.sub_lang.getString("battle_log_message_4");
		}

		this.UpdateScrollView();
	}
		
	/// <summary>
	/// Redraws every pooled row from the log entry whose index is stored in the row's name; called
	/// after building the pool, after each recycle and after an alliance revenge request.
	/// </summary>
	void UpdateScrollView ()
	{
		for (int i = 0; i < this.content_list.Count; i++) {
			// update current idx
			int current_idx = int.Parse(content_list[i].name);
			content_list[i].BattleLogIdx = g.gl.BattleLog[selected_tab][current_idx].idx;
			
			content_list[i].group[selected_tab].gameObject.SetActive(true);
			// `1-selected_tab` picks the other tab's group, which only works while the two tab
			// values are 0 and 1.
			content_list[i].group[1-selected_tab].gameObject.SetActive(false);

			// name, gold, time
			content_list[i].text_enemy_name.text = g.gl.BattleLog[selected_tab][current_idx].nickname;
			// `opponent_wing` is split into hundreds and remainder; for example 345 shows 3 gold
			// and 45 silver.
			content_list[i].text_enemy_gold_wing.text = (g.gl.BattleLog[selected_tab][current_idx].opponent_wing/100).ToString();
			content_list[i].text_enemy_silver_wing.text = (g.gl.BattleLog[selected_tab][current_idx].opponent_wing%100).ToString();
			content_list[i].text_time.text = get_timer.getMessageTimer(DateFunc.getTimeInterval(g.gl.BattleLog[selected_tab][current_idx].battle_time, g.gl.CurrentTime), true);
				
			// lost bomber
			content_list[i].LostBomberPage = 0;
			// `count_shown_bomber` fills the visible slots in `lcp`, and `count_exist_bomber`
			// counts every bomber type with losses, including ones beyond the visible slots.
			int count_shown_bomber = 0;
			int count_exist_bomber = 0;
			for (int j = 0; j < g.gl.BattleLog[selected_tab][current_idx].lost_bomber_num.Length; j++) {
				if (g.gl.BattleLog[selected_tab][current_idx].lost_bomber_num[j] > 0) {
					// display lost bomber ≤ self limit bomber display-able length
					if (count_shown_bomber < content_list[i].lcp.Length) {
						content_list[i].lcp[count_shown_bomber].gameObject.SetActive(true);
						// The sprite is chosen by bomber type index j and that type's level from
						// the same entry.
						content_list[i].lcp[count_shown_bomber].img.sprite = Resources.Load<Sprite>(string.Format("Sprite/Airplane/airplane_{0}_{1}", j, g.gl.BattleLog[selected_tab][current_idx].bomber_level[j]));
						content_list[i].lcp[count_shown_bomber].count.text = string.Format("X{0}", g.gl.BattleLog[selected_tab][current_idx].lost_bomber_num[j]);
						count_shown_bomber++;
					}
					// count the number of exist bombers
					count_exist_bomber++;
				} else {
					// hide remaining bombers
					// lost bomber info list is an array with the length of MAX_BOMBER_NUM. so the point of disconnection of the lost bomber list is not certain.
					// arrows of both sides should be disabled when there is no more information
					if (j >= g.gl.BattleLog[selected_tab][current_idx].lost_bomber_num.Length-1) {
						// The arrow states set here are set again below from `LostBomberPage` and
						// `count_exist_bomber`.
						SetGui.SetButtonDisable(content_list[i].button_arrow[(int)Global.bdl_left_right.LEFT]);
						SetGui.SetButtonDisable(content_list[i].button_arrow[(int)Global.bdl_left_right.RIGHT]);
						for (int k = count_shown_bomber; k < content_list[i].lcp.Length; k++) {
							content_list[i].lcp[k].gameObject.SetActive(false);
						}
					}
				}
			}
			// Hides slots left over from a previous entry, since pooled rows are reused.
			for (int k = count_shown_bomber; k < content_list[i].lcp.Length; k++) {
				content_list[i].lcp[k].gameObject.SetActive(false);
			}
			// `LostBomberPage` was just reset to 0, so this path always disables the left arrow on
			// redraw.
			if (content_list[i].LostBomberPage <= 0) {
				SetGui.SetButtonDisable(content_list[i].button_arrow[(int)Global.bdl_left_right.LEFT]);
			} else {
				SetGui.SetButtonEnable(content_list[i].button_arrow[(int)Global.bdl_left_right.LEFT]);
			}
			// Right arrow is enabled only if losses overflow the current page; for example with 4
			// slots and 6 types, 6 > 4 enables it.
			if (count_exist_bomber > (content_list[i].LostBomberPage+1) * content_list[i].lcp.Length) {
				SetGui.SetButtonEnable(content_list[i].button_arrow[(int)Global.bdl_left_right.RIGHT]);
			} else {
				SetGui.SetButtonDisable(content_list[i].button_arrow[(int)Global.bdl_left_right.RIGHT]);
			}

			// battle result page by tab
			if (selected_tab == (int)Global.battle_log_type.ATTACK) {
				// Attack rows use a different layout from defence rows, and every position is set
				// on each redraw because rows are reused across entries.
				content_list[i].text_enemy_name.rectTransform.anchoredPosition = new Vector2(318, 40);
				content_list[i].lost_bomber_group.anchoredPosition = new Vector2(102, -23);
				content_list[i].wing_and_time_group[0].anchoredPosition = new Vector2(-339, 6);
				content_list[i].wing_and_time_group[1].anchoredPosition = new Vector2(-195, 6);
				content_list[i].wing_and_time_group[2].anchoredPosition = new Vector2(-339, -40);
				content_list[i].plunder_gold.text = Currency.currency(g.gl.BattleLog[selected_tab][current_idx].gold);
				content_list[i].plunder_iron.text = Currency.currency(g.gl.BattleLog[selected_tab][current_idx].iron);
				content_list[i].plunder_doctor.text = g.gl.BattleLog[selected_tab][current_idx].doctor_num.ToString();
				content_list[i].plunder_wing.text = g.gl.BattleLog[selected_tab][current_idx].gain_wing.ToString();
				// A positive star count means the player's attack won; the first `star` icons are
				// lit and the rest are dimmed.
				if (g.gl.BattleLog[selected_tab][current_idx].star > 0) {
					// victory
					content_list[i].result_background.sprite = sprite_result_background[(int)Global.VICTORY_OR_DEFEAT.VICTORY];
					content_list[i].result.sprite = Resources.Load<Sprite>("Sprite/Battle/result_1");
					content_list[i].result.rectTransform.anchoredPosition = new Vector2(0, -35);
					content_list[i].text_destruction_ratio.gameObject.SetActive(true);
					content_list[i].text_destruction_ratio.text = string.Format("{0}%", g.gl.BattleLog[selected_tab][current_idx].destruction_ratio);
					for (int j = 0; j < content_list[i].result_star.Length; j++) {
						if (j < g.gl.BattleLog[selected_tab][current_idx].star) {
							content_list[i].result_star[j].sprite = Resources.Load<Sprite>("Sprite/Battle/star_on");
						} else {
							content_list[i].result_star[j].sprite = Resources.Load<Sprite>("Sprite/Battle/star_off");
						}
					}
				} else {
					// defeat
					content_list[i].result_background.sprite = sprite_result_background[(int)Global.VICTORY_OR_DEFEAT.DEFEAT];
					content_list[i].result.sprite = Resources.Load<Sprite>("Sprite/Battle/result_2");
					content_list[i].result.rectTransform.anchoredPosition = Vector2.zero;
					content_list[i].text_destruction_ratio.gameObject.SetActive(false);
				}
			} else if (selected_tab == (int)Global.battle_log_type.DEFENCE) {
				content_list[i].text_enemy_name.rectTransform.anchoredPosition = new Vector2(100, 40);
				content_list[i].lost_bomber_group.anchoredPosition = new Vector2(-378, -23);
				content_list[i].wing_and_time_group[0].anchoredPosition = new Vector2(-109, 30);
				content_list[i].wing_and_time_group[1].anchoredPosition = new Vector2(-6, 30);
				content_list[i].wing_and_time_group[2].anchoredPosition = new Vector2(-109, -30);
				// In the defence tab the stars are the attacker's, so zero stars means the player
				// defended successfully.
				if (g.gl.BattleLog[selected_tab][current_idx].star <= 0) {
					// I won
					content_list[i].defence_result_background.sprite = sprite_result_background[(int)Global.VICTORY_OR_DEFEAT.VICTORY];
					content_list[i].defence_result.sprite = Resources.Load<Sprite>("Sprite/Battle/result_1");
					content_list[i].defence_reward_background.sprite = sprite_result_background[(int)Global.VICTORY_OR_DEFEAT.VICTORY];
					content_list[i].text_defence_got_or_lost.text = g.sub_lang.getString("log_gotten");
					content_list[i].defence_reward_wing.gameObject.SetActive(true);
					content_list[i].text_defence_reward_wing.text = g.gl.BattleLog[selected_tab][current_idx].gain_wing.ToString();
					for (int j = 0; j < content_list[i].image_defence_penalty.Length; j++) {
						content_list[i].image_defence_penalty[j].gameObject.SetActive(false);
					}
					content_list[i].button_revenge.gameObject.SetActive(false);
				} else {
					// I lost
					content_list[i].defence_result_background.sprite = sprite_result_background[(int)Global.VICTORY_OR_DEFEAT.DEFEAT];
					content_list[i].defence_result.sprite = Resources.Load<Sprite>("Sprite/Battle/result_2");
					content_list[i].defence_reward_background.sprite = sprite_result_background[(int)Global.VICTORY_OR_DEFEAT.DEFEAT];
					content_list[i].text_defence_got_or_lost.text = g.sub_lang.getString("log_lost");
					content_list[i].defence_reward_wing.gameObject.SetActive(false);
					for (int j = 0; j < content_list[i].image_defence_penalty.Length; j++) {
						content_list[i].image_defence_penalty[j].gameObject.SetActive(true);
					}
					content_list[i].text_defence_penalty[(int)PLUNDER_TYPE.GOLD].text = Currency.currency(g.gl.BattleLog[selected_tab][current_idx].gold);
					content_list[i].text_defence_penalty[(int)PLUNDER_TYPE.IRON].text = Currency.currency(g.gl.BattleLog[selected_tab][current_idx].iron);
					// Unlike the attack tab, the doctor count here is formatted with
					// `Currency.currency`.
					content_list[i].text_defence_penalty[(int)PLUNDER_TYPE.DOCTOR].text = Currency.currency(g.gl.BattleLog[selected_tab][current_idx].doctor_num);
					// State 0 allows revenge; a successful revenge start in `ResponseFromServer`
					// sets the entry's state to 1, which hides this button.
					if (g.gl.BattleLog[selected_tab][current_idx].state == 0) {
						// give revenge button
						content_list[i].button_revenge.gameObject.SetActive(true);
					} else {
						// cannot give revenge button
						content_list[i].button_revenge.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Moves the row at `first_idx` to just past the row at `last_idx` and gives it the data index
	/// five further in that direction. Example: for rows named 3..7, (0, 4) places row 3 140 below
	/// row 7, renames it 8 and appends it. (4, 0) does the reverse: it puts the last row above the
	/// first with index minus 5 and inserts it at the front.
	/// </summary>
	void UpdateScrollList (int first_idx, int last_idx)
	{
		int direction;
		if (first_idx < last_idx) {
			direction = 1;
		} else if (first_idx > last_idx) {
			direction = -1;
		} else {
			// first idx and last idx are same
			return;
		}

		Vector3 position = content_list[last_idx].rt.localPosition;
		// With direction 1 the row goes 140 below the last row; with -1, 140 above it.
		content_list[first_idx].rt.localPosition = new Vector3(position.x, position.y - (direction*scroll_item_distance), 0);
			
		int scroll_idx = int.Parse(content_list[first_idx].name);
		int next_idx = scroll_idx + (direction * max_display_scroll_num);
		content_list[first_idx].name = next_idx.ToString();

		GameObject obj = content_list[first_idx].gameObject;
		content_list.RemoveAt(first_idx);
		if (first_idx < last_idx) {
			content_list.Add(obj.GetComponent<BattleLogContent>());
		} else {
			content_list.Insert(0, obj.GetComponent<BattleLogContent>());
		}
			
		this.UpdateScrollView();
	}
	
	public void OnBeginDrag (PointerEventData ev)
	{
		// When every entry fits in the pool, no recycling happens, so the start index is left
		// alone.
		if (this.total_item_num <= max_display_scroll_num) {
			return;
		}
		start_main_idx = int.Parse(this.content_list[0].name);
	}

	/// <summary>
	/// Converts the scroll distance from the initial position into rows and recycles rows until the
	/// pool covers the visible range. Example: start 0, 20 entries, y moved 300: offset 2.14 &gt; 1
	/// gives 2 recycles, leaving rows 2..6 and start 2.
	/// </summary>
	public void scrollViewDidScroll ()
	{
		Vector3 position = scrolling_layer.localPosition;
		float offset_y = (position.y - begin_drag_position.y) / scroll_item_distance;
		if ((start_main_idx+max_display_scroll_num) < total_item_num && offset_y > start_main_idx+1) {
			int offset = (int)offset_y - start_main_idx;
			for (int i = 0 ; i < offset; i++) {
				UpdateScrollList(0, max_display_scroll_num-1);
				// get first idx in start offset
				start_main_idx = int.Parse(this.content_list[0].name);
				// Stops once the bottom pooled row reaches the last entry, so no row is renamed
				// past the end of the log.
				if (start_main_idx + max_display_scroll_num >= total_item_num) {
					// all idx have been updated
					break;
				}
			}
		} else if (start_main_idx > 0 && offset_y < start_main_idx) {
			// Scrolling back up: for example start 5 and offset 3.5 give 2 recycles from the
			// bottom, leaving start 3.
			int offset = start_main_idx - (int)offset_y;
			for (int i = 0; i < offset; i++) {
				UpdateScrollList(max_display_scroll_num-1, 0);
				// get first idx in start offset
				start_main_idx = int.Parse(this.content_list[0].name);
				// Stops at the top of the log, so no row gets a negative index.
				if (start_main_idx <= 0) {
					// all idx have been updated
					break;
				}
			}
		}
	}

	/// <summary>
	/// Counts bombers that are not under repair (`repair_time` not positive). With none available
	/// it shows box 92, whose confirmation leads to the bomber factory; otherwise it stores the
	/// entry and shows box 90.
	/// </summary>
	public void Revenge (long battle_log_idx)
	{
		int num_possible_bomber = g.gl.UserBomberNum;
		for (int i = 0; i < g.gl.UserBomberNum; i++) {
			if (g.gl.UserBomber[i].repair_time > 0) {
				num_possible_bomber--;
			}
		}
		
		if (num_possible_bomber <= 0) {
			showMessageBox(MessageViewVC.TYPE_OKCANCEL, 92);
		} else {
			this.selected_battle_log_idx = battle_log_idx;
			showMessageBox(MessageViewVC.TYPE_OKCANCEL, 90);
		}
	}

	/// <summary>
	/// Only stores the entry and asks for confirmation; the request itself is sent from
	/// `closeMessageYes` on box 91.
	/// </summary>
	public void RequestAllianceRevenge (long battle_log_idx)
	{
		this.selected_battle_log_idx = battle_log_idx;
		showMessageBox(MessageViewVC.TYPE_OKCANCEL, 91);
	}

	public void OnTouchTab (int tab)
	{
		if (selected_tab == tab) {
			return;
		}

		if (g.gl != null) {
			g.gl.PlaySound_menu_select_ok();
			// During the tutorial, switching to defence inserts a sample entry at the front so the
			// defence tab has something to show, then advances the tutorial to step 45.
			if (g.gl.TutorialOn) {
				if (tab == (int)Global.battle_log_type.DEFENCE) {
					Global.battle_log battle_log = new Global.battle_log();
					battle_log.idx = 0;
					battle_log.star = 0;
					battle_log.gain_wing = 2;
					battle_log.gold = 2;
					battle_log.iron = 2;
					battle_log.doctor_num = 2;
					battle_log.destruction_ratio = 2;
					battle_log.state = 1;
					battle_log.battle_time = g.gl.CurrentTime;
					battle_log.nickname = "Airforce Strike";
					battle_log.user_idx = 0;
					battle_log.opponent_wing = 2;
					battle_log.lost_bomber_num = g.gl.UserBomberLevel;
					battle_log.bomber_level = g.gl.UserBomberLevel;
					g.gl.BattleLog[(int)Global.battle_log_type.DEFENCE].Insert(0, battle_log);
					g.gl.TutorialIdx = 45;
					g.tutorial.updateView();
				}
			}
		}
		
		// The layer is restored before the rows are rebuilt so that `InitScrollList` and later
		// scroll offsets start from the same reference.
		scrolling_layer.localPosition = this.begin_drag_position;
			
		for (int i = 0; i < content_list.Count; i++) {
			Destroy(content_list[i].gameObject);
		}
		content_list.Clear();

		this.ChangeTabColor(tab);
		this.InitScrollList();
	}

	void ChangeTabColor (int tab_num)
	{
		this.selected_tab = tab_num;
		this.button_tab[this.selected_tab].image.color = new Color(1f, 1f, 1f, 1f);
		// The other tab index is the sum of both values minus the selected one; with values 0 and
		// 1, selecting 1 dims tab 0 to 40% alpha.
		this.button_tab[(int)Global.battle_log_type.ATTACK + (int)Global.battle_log_type.DEFENCE - selected_tab].image.color = new Color(1f, 1f, 1f, 0.4f);
	}
		
	public void OnTouchClose ()
	{
		if (g.gl != null) {
			g.gl.PlaySound_menu_close_cancel();

			if (g.gl.TutorialOn) {
				// During the tutorial the panel closes only at step 46, which advances to 47; at
				// any other step the close is ignored.
				if (g.gl.TutorialIdx == 46) {
					g.gl.TutorialIdx = 47;
					g.tutorial.updateView();
				} else {
					return;
				}
			}
		}

		// Undoes the `vc_count` increment made in `Start`.
		g.vc_count--;

		if (g.gmui != null) {
			g.gmui.updateDirectionLight();
		}

		Destroy(this.gameObject);
	}

	void RequestRevenge ()
	{
		request_idx = REQUEST.GET_OTHER_DETAIL;
		// Sends the log entry index with the credentials; the reply is handled in the
		// `GET_OTHER_DETAIL` branch.
		string text = string.Format("{0}` {1}` {2}", this.selected_battle_log_idx, g.gl.UserID, g.gl.Passwd);
		
		this.RequestToServer("battle/get_battle_user_detail_1.php", text);
	}

	protected override void ResponseFromServer(string content)
	{
		if (request_idx == REQUEST.GET_OTHER_DETAIL) {
			int index = 0;
			// The status word is the last token, and data tokens are read in a fixed order from
			// index 0.
			string[] tokens = Regex.Split (content, "` ");

			if (tokens[tokens.Length-1].Equals("get_battle_user_detail_ok")) {
				// The match cost, taken from the table by the player's headquarters level, is
				// charged only when the server accepts.
				g.gl.User[0].gold -= g.gl.MatchCost[g.gl.UserBuilding[0, (int)Global.BUILD_TYPE.HEADQUARTERS].level];
				g.moneyVC.updateMoneyVC();

				// Opponent data goes into slot 1 of the shared arrays, in this order: base fields,
				// then a building count followed by six tokens per building, a unit count followed
				// by four tokens per unit, and a tech count followed by the tech values.
				g.gl.UserIdx[1] = int.Parse(tokens[index++]);
				g.gl.User[1].gold = int.Parse(tokens[index++]);
				g.gl.User[1].iron = int.Parse(tokens[index++]);
				g.gl.User[1].doctor = int.Parse(tokens[index++]);
				g.gl.User[1].wings = int.Parse(tokens[index++]);
				g.gl.User[1].nick_name = tokens[index++];
				g.gl.User[1].lot_size = int.Parse(tokens[index++]);
				g.gl.UserUnitLevel[1, (int)Global.UNIT_TYPE.HQ_SMALL] = int.Parse(tokens[index++]);
				g.gl.User[1].map_style = int.Parse(tokens[index++]);
				g.gl.User[1].thaad_num = int.Parse(tokens[index++]);
				g.gl.UserBuildingNum[1] = int.Parse(tokens[index++]);
				for (int i = 0; i < g.gl.UserBuildingNum[1]; i++) {
					g.gl.UserBuilding[1, i].idx = int.Parse(tokens[index++]);
					g.gl.UserBuilding[1, i].model = int.Parse(tokens[index++]);
					g.gl.UserBuilding[1, i].level = int.Parse (tokens[index++]);
					g.gl.UserBuilding[1, i].cell_x = int.Parse(tokens[index++]);
					g.gl.UserBuilding[1, i].cell_y = int.Parse(tokens[index++]);
					long build_occur_time = long.Parse (tokens[index++]);
					// Only whether a build time exists is kept: any positive time becomes 1,
					// otherwise 0.
					if (build_occur_time > 0) {
						g.gl.UserBuilding[1, i].build_time = 1;
					} else {
						g.gl.UserBuilding[1, i].build_time = 0;
					}
				}
				g.gl.UserUnitNum[1] = int.Parse(tokens[index++]);
				for (int i = 0; i < g.gl.UserUnitNum[1]; i++) {
					g.gl.UserUnit[1, i].idx = int.Parse(tokens[index++]);
					g.gl.UserUnit[1, i].model = int.Parse(tokens[index++]);
					g.gl.UserUnit[1, i].cell_x = int.Parse(tokens[index++]);
					g.gl.UserUnit[1, i].cell_y = int.Parse(tokens[index++]);
				}
				g.gl.OtherUserTech = new int[3];
				int tech_count = int.Parse(tokens[index++]);
				for (int i = 0; i < tech_count; i++) {
					g.gl.OtherUserTech[i] = int.Parse(tokens[index++]);
				}

				// Starting a revenge attack clears the player's own shield, and the loop below
				// clears any active laboratory technology of type 5.
				g.gl.User[0].shield = 0;

				for (int i = 0; i < g.gl.UserLaboratoryNum; i++) {
					if (g.gl.UserLaboratory[i].technology > -1 && g.gl.Technology[g.gl.UserLaboratory[i].technology].type == 5) {
						if (g.gl.UserLaboratory[i].active_time > 0) {
							g.gl.UserLaboratory[i].technology = -1;
							g.gl.UserLaboratory[i].active_time = 0;
						}
					}
				}

				// Marks the entry as used so the revenge button stays hidden on later redraws.
				for (int i = 0; i < g.gl.BattleLog[selected_tab].Count; i++) {
					if (g.gl.BattleLog[selected_tab][i].idx == this.selected_battle_log_idx) {
						g.gl.BattleLog[selected_tab][i].state = 1;
						break;
					}
				}

				g.is_revenge = true;
				g.is_campaign = false;
				// `BaseIndex` 1 points the battle scene at the opponent data just loaded into slot
				// 1.
				g.gl.BaseIndex = 1;
				g.LoadLevel("Battle");
			} else if (tokens[tokens.Length-1].Equals("opponent_online")) {
				showMessageBox(MessageViewVC.TYPE_OK, 38);
			} else if (tokens[tokens.Length-1].Equals("opponent_shield")) {
				showMessageBox(MessageViewVC.TYPE_OK, 39);
			} else {
				ShowNetworkErrorMsg(content);
			}
		} else if (request_idx == REQUEST.REQUEST_REVENGE) {
			string[] tokens = Regex.Split (content, "` ");
			if (tokens[tokens.Length-1].Equals("request_revenge_ok")) {
				// Success only redraws the rows; no log entry is changed here.
				UpdateScrollView();
			} else {
				ShowNetworkErrorMsg(content);
			}
		}
	}

	protected override void closeMessageYes ()
	{
		base.closeMessageYes ();

		if (g.gl.MessageIndex == 90) {
			// With an active shield the player gets one more confirmation, box 41, because the
			// success path sets the shield to 0.
			if (g.gl.User[0].shield > 0) {
				showMessageBox(MessageViewVC.TYPE_OKCANCEL, 41);
			} else {
				this.RequestRevenge();
			}
		} else if (g.gl.MessageIndex == 41) {
			this.RequestRevenge();
		} else if (g.gl.MessageIndex == 91) {
			this.request_idx = REQUEST.REQUEST_REVENGE;
			string text = string.Format("{0}` {1}` {2}", this.selected_battle_log_idx, g.gl.UserID, g.gl.Passwd);
			this.RequestToServer("alliance/request_revenge.php", text);
		} else if (g.gl.MessageIndex == 92) {
			// Box 92 means no bomber is available: the panel closes and the first finished bomber
			// factory opens. The second factory is used if the first is still being built, and box
			// 67 appears if neither is usable.
			this.OnTouchClose();
			if (g.bdm == null || g.gmui == null) {
				return;
			}
			if (g.gl.UserBomberFactoryNum >= 1) {
				if (g.bdm.building_list[g.gl.UserBomberFactory[0].building_idx].build_time <= 0) {
					BomberFactoryFuncVC func_vc = g.gmui._BomberFactoryFuncVC.GetComponent<BomberFactoryFuncVC>();
					func_vc.bldg = g.bdm.building_list[g.gl.UserBomberFactory[0].building_idx];
					func_vc.OpenVC();
				} else {
					if (g.gl.UserBomberFactoryNum < 2) {
						showMessageBox(MessageViewVC.TYPE_OK, 67);
					} else {
						if (g.bdm.building_list[g.gl.UserBomberFactory[1].building_idx].build_time <= 0) {
							BomberFactoryFuncVC func_vc = g.gmui._BomberFactoryFuncVC.GetComponent<BomberFactoryFuncVC>();
							func_vc.bldg = g.bdm.building_list[g.gl.UserBomberFactory[1].building_idx];
							func_vc.OpenVC();
						} else {
							showMessageBox(MessageViewVC.TYPE_OK, 67);
						}
					}
				}
			}
		}
	}
}

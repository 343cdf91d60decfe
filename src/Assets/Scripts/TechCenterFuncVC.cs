/*
 * Drives a tech-center upgrade window with two tabs, bombers (tab 0) and units (tab 1). It shows a
 * grid of upgradeable items and a detail panel for the selected item with its current and
 * next-level stats, costs, a 3D preview model and the upgrade and instant-upgrade buttons. OpenVC
 * builds the grid once, then SetUpgradeList refreshes lock, level and timer state per item, and
 * SelectUnit fills the detail panel. The one upgrade in progress lives in g.gl.UserTechCenter
 * (unit_type, model, upgrade_time), which every method reads and ResponseFromServer writes after
 * the server confirms a request. Requests go out through RequestUpgrade, and message-box
 * confirmations arrive in closeMessageYes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Etc.Classes.Lang;
using DG.Tweening;

/// <summary>
/// The window is a NetworkObject so that it can send a request with RequestToServer and receive the
/// reply through the overridden ResponseFromServer.
/// </summary>
public class TechCenterFuncVC : NetworkObject {
	/// <summary>
	/// Tags the pending request so that ResponseFromServer knows how to parse the reply; upgrade is
	/// the only kind.
	/// </summary>
	private enum REQUEST {UPGRADE};

	/// <summary>
	/// -1 means no tab has been chosen yet; OpenVC then selects tab 0, and later openings keep the
	/// last tab.
	/// </summary>
	private int now_tab = -1;

	/// <summary>
	/// Index into content_list of the item shown in the detail panel, or -1 for none; SelectUnit
	/// treats a negative value as "show dashes".
	/// </summary>
	private int selected_content = -1;

	[HideInInspector]
	public Building bldg = null;

	public Text text_bldgLevel, text_bldgName;

	public Text[] text_language;

	public Button[] tab_btn;
	public Sprite[] tab_sprite;

	public ScrollRect scroll_view;
	public RectTransform scrolling_layer;
	public Transform model_parent;

	public Sprite[] content_list_sprite;

	public Sprite[] sprite_model_bomb;
	public Text text_model_detail, text_model_level;
	public Text[] text_model_attack, text_model_defence, text_model_bombs;
	public Image image_arrow_model_attack, image_arrow_model_defence, image_arrow_model_bombs;
	public Image image_bombs;
	public Image[] image_cost;
	public Text[] text_cost;
	public Text text_model_name, text_model_upgrade_time;

	public Button button_upgrade, button_instant;
	public Image image_instant;
	public Text text_instant;
	public Image image_instant_doctor;
	public Text text_instant_doctor;

	/// <summary>
	/// Loaded in OpenVC before InitVC needs it and set back to null in OnTouchClose.
	/// </summary>
	private GameObject scroll_prefab;
	/// <summary>
	/// The preview model currently under model_parent; SelectUnit destroys it before spawning the
	/// next one, so only one preview exists at a time.
	/// </summary>
	private Transform model_fbx;

	/// <summary>
	/// Index 0 holds the bomber description table and index 1 the unit description table, matching
	/// the tab numbers.
	/// </summary>
	private Lang[] lang_mgr;

	/// <summary>
	/// Item i is the grid cell for bomber or unit index i; its GameObject name is set to i so
	/// SetUpgradeList can recover the index.
	/// </summary>
	private List<TechCenterContent> content_list;

	/// <summary>
	/// display_instant_medal is the instant cost shown on screen; calculated_instant_medal is the
	/// value sent with a request (0 for a regular upgrade) and later deducted on success.
	/// </summary>
	private int display_instant_medal, calculated_instant_medal;
	private bool is_instant;

	/// <summary>
	/// Guards InitVC so the grid cells are instantiated only on the first OpenVC.
	/// </summary>
	private bool is_init = false;

	private REQUEST request_idx;

	/// <summary>
	/// Builds 14 cells in two columns of 120 units, with cell centres at x = -60 (even i) or +60
	/// (odd i).
	/// </summary>
	private void InitVC() {
		content_list = new List<TechCenterContent>();

		int prefab_num = 0;
		prefab_num = 14;	// MAX BOMBER LIST

		// The layer is made tall enough for ceil(14 * 0.5) = 7 rows, so 7 * 120 = 840.
		scrolling_layer.sizeDelta = new Vector3(scrolling_layer.rect.width, 120.0f * Mathf.CeilToInt(prefab_num * 0.5f));
		for(int i = 0; i < prefab_num; i++) {
			RectTransform content = Instantiate(scroll_prefab).GetComponent<RectTransform>();
			content.SetParent(scrolling_layer);
			content.localScale = Vector3.one;
			content.name = i.ToString();

			content.anchoredPosition = Vector2.zero;

			float content_x_pos = 0.0f;
			if(i % 2 == 0) {
				content_x_pos = -60.0f;
			}
			else {
				content_x_pos = 60.0f;
			}
			// Each row is offset by 120 and starts 60 down to centre the cell; for i = 5, the
			// integer i / 2 = 2 gives y = -300 and the odd index gives x = 60.
			content.anchoredPosition = new Vector2(content_x_pos, content.anchoredPosition.y - 120.0f * (i / 2) - 60.0f);

			content_list.Add(content.GetComponent<TechCenterContent>());
		}
	}

	/// <summary>
	/// Opening increments g.vc_count and OnTouchClose decrements it, so each open must be paired
	/// with one close.
	/// </summary>
	public void OpenVC() {
		++g.vc_count;
		g.gmui.updateDirectionLight ();
		gameObject.SetActive(true);

		// The language tables are rebuilt on every opening, so a language change takes effect the
		// next time the window opens.
		lang_mgr = new Lang[2];
		lang_mgr[0] = new Lang("Data/bomber_name", string.Format("description_{0}", g.gl.Language));
		lang_mgr[1] = new Lang("Data/unit_name", string.Format("unit_{0}", g.gl.Language));
		
		// Must be loaded before InitVC, which instantiates this prefab for every cell.
		scroll_prefab = Resources.Load<GameObject>("Prefabs/ScrollViewContent/TechCenterContent");
		if(!is_init) {
			InitVC();
			is_init = true;
		}

		// Publishes this window so that other code can reach it while it is open; OnTouchClose
		// clears it.
		g.tech_center_vc = this;

		// On a reopen the tab is already set and SelectTab(now_tab) would return early, so the
		// cost colours are refreshed directly here.
		if(now_tab >= 0) {
			UpdateButtonFontColor(now_tab);
		}

		SetBuildingInfo();
		SetUpgradeList();

		UpdateView();

		// First opening only: this selects tab 0, which also rebuilds the list and picks a cell.
		if(now_tab < 0) {
			SelectTab(0);
		}	
	}

	/// <summary>
	/// Refreshes only the countdown parts of the view for the upgrade in progress, and does nothing
	/// unless the visible tab matches its type and a model is set.
	/// </summary>
	public void UpdateView() {
		if(now_tab == g.gl.UserTechCenter.unit_type && g.gl.UserTechCenter.model >= 0) {
			// Writes the remaining time into the grid cell of the upgrading item.
			content_list[g.gl.UserTechCenter.model].text_remain_time.text = get_timer.getHourTimer(g.gl.UserTechCenter.upgrade_time);

			// While an upgrade runs, the instant price depends only on the remaining seconds, not
			// on gold, so it shrinks as time passes.
			if(selected_content == g.gl.UserTechCenter.model) {
				display_instant_medal = g.SecondToMedal(g.gl.UserTechCenter.upgrade_time);
				this.text_instant.text = Currency.currency(display_instant_medal);
				// Places the medal icon to the left of the centred price text: the text x, minus
				// half its width, minus 20.
				this.image_instant.rectTransform.anchoredPosition = new Vector2(this.text_instant.rectTransform.anchoredPosition.x - this.text_instant.preferredWidth * 0.5f - 20.0f, this.image_instant.rectTransform.anchoredPosition.y);
			}
		}
	}

	/// <summary>
	/// Rebuilds the list and forces the detail panel to redraw, falling back to cell 0 when nothing
	/// is selected.
	/// </summary>
	public void ResetView() {
		SetUpgradeList();

		if(selected_content >= 0) {
			SelectUnit (selected_content, true);
		}
		else {
			SelectUnit (0, true);
		}
	}

	/// <summary>
	/// Fills the header with the building's level and name and the two button captions; skipped
	/// when no building is assigned.
	/// </summary>
	private void SetBuildingInfo() {
		if(bldg == null)
			return;
		
		text_bldgLevel.text = bldg.level.ToString();
		text_bldgName.text = g.gl.BuildingName[bldg.model];

		text_language [0].text = g.sub_lang.getString ("instant");
		text_language [1].text = g.sub_lang.getString ("upgrade");
		
	}

	/// <summary>
	/// Switching to the tab already shown does nothing; otherwise it swaps the tab sprites,
	/// rebuilds the list and selects a cell.
	/// </summary>
	public void SelectTab(int tab_num) {
		if(now_tab == tab_num) {
			return;
		}

		now_tab = tab_num;

		// SET ScrollView POSITION
		if(tab_num == 1) {
			// The unit tab shows a single cell with scrolling disabled, so its layer sits at the
			// origin; the bomber grid is shifted down by 100.
			scrolling_layer.localPosition = Vector3.zero;
		}
		else {
			scrolling_layer.localPosition = new Vector3(0.0f, -100.0f, 0.0f);
		}

		// Exactly two tabs are assumed: 1 - tab_num is the other tab, which gets the unselected
		// sprite.
		tab_btn[tab_num].image.sprite = tab_sprite[1];
		tab_btn[1 - tab_num].image.sprite = tab_sprite[0];

		SetUpgradeList();

		// Picks the first cell that is visible and not locked; if every cell is locked, cell 0 is
		// selected.
		int select_content_idx = 0;
		for(int i = 0; i < content_list.Count; ++i) {
			if(!content_list[i].image_unit_lock.gameObject.activeSelf && content_list[i].gameObject.activeSelf) {
				select_content_idx = i;
				break;
			}
		}
		SelectUnit(select_content_idx, true);
	}

	/// <summary>
	/// Recomputes each cell's visibility, icon, lock state and level label for the current tab,
	/// then updates the timer and button state.
	/// </summary>
	private void SetUpgradeList() {
		if(g.gl == null)
			return;
		// Bomber unlocking uses the highest level among the user's bomber factories, with 1 as the
		// floor when there are none.
		int factory_level = 1;
		for(int i = 0; i < g.gl.UserBomberFactoryNum; ++i) {
			if(factory_level < g.bdm.building_list[g.gl.UserBomberFactory[i].building_idx].level) {
				factory_level = g.bdm.building_list[g.gl.UserBomberFactory[i].building_idx].level;
			}
		}
		// INIT
		for(int i = 0; i < content_list.Count; ++i) {
			// The index comes from the cell's name, which InitVC set to its position.
			int content_num = int.Parse(content_list[i].name);

			if(now_tab == 0) {
				// The bomber tab shows all 14 cells and allows scrolling.
				scroll_view.enabled = true;
				if(i < 14) {
					content_list[i].gameObject.SetActive(true);
					content_list[i].image_unit.sprite = Resources.Load<Sprite>(string.Format("Sprite/Airplane/airplane_{0}_{1}", content_num, g.gl.UserBomberLevel[content_num]));

					// A bomber cell is open at max level, or when the tech center meets the next
					// level's requirement and the best factory meets the level-1 factory
					// requirement; IsBomberMaxLevel is checked first, so the next-level row is not
					// read at max level.
					if (IsBomberMaxLevel(content_num) || (bldg.level >= g.gl.Bomber[content_num, g.gl.UserBomberLevel[content_num] + 1].techcenter_level && factory_level >= g.gl.Bomber[content_num, 1].factory_level)) {
						content_list[i].image_unit_lock.gameObject.SetActive(false);
						content_list[i].image_level.gameObject.SetActive(true);
						content_list[i].text_level.text = g.gl.UserBomberLevel[content_num].ToString();
					}
					else {
						content_list[i].image_unit_lock.gameObject.SetActive(true);
						content_list[i].image_level.gameObject.SetActive(false);

						// When both requirements fail, the tech-center requirement is the one
						// shown.
						if(bldg.level < g.gl.Bomber[content_num, g.gl.UserBomberLevel[content_num] + 1].techcenter_level) {
							content_list[i].unit_required_level.text = string.Format(g.sub_lang.getString("techcenter_required"), g.gl.Bomber[content_num, g.gl.UserBomberLevel[content_num] + 1].techcenter_level);
						}
						else {
							content_list[i].unit_required_level.text = string.Format(g.sub_lang.getString("factory_required"), g.gl.Bomber[content_num, 1].factory_level);
						}
						content_list[i].text_level.text = string.Empty;
					}
				}
				else {
					content_list[i].gameObject.SetActive(false);
				}
			}
			else if(now_tab == 1) {
				// The unit tab has only one cell, so scrolling is turned off.
				scroll_view.enabled = false;


				if(i < 1) {
					content_list[i].gameObject.SetActive(true);
					content_list[i].image_unit.sprite = Resources.Load<Sprite>(string.Format("Sprite/Unit/unit_{0}", content_num));
					
					// Units cap at level 5; below that the cell unlocks once the tech center
					// reaches the next level's techcenter_level.
					if(g.gl.UserUnitLevel[0, content_num] >= 5 || bldg.level >= g.gl.Unit[content_num, g.gl.UserUnitLevel[0, content_num] + 1].techcenter_level) {
						content_list[i].image_unit_lock.gameObject.SetActive(false);
						content_list[i].image_level.gameObject.SetActive(true);
						content_list[i].text_level.text = g.gl.UserUnitLevel[0, content_num].ToString();
					}
					else {
						content_list[i].image_unit_lock.gameObject.SetActive(true);
						content_list[i].image_level.gameObject.SetActive(false);
						content_list[i].unit_required_level.text = string.Format(g.sub_lang.getString("techcenter_required"), g.gl.Unit[content_num, g.gl.UserUnitLevel[0, content_num] + 1].techcenter_level);
						content_list[i].text_level.text = string.Empty;
					}
				}
				else {
					content_list[i].gameObject.SetActive(false);
				}
			}
		}
		// With an upgrade running, its cell gets the countdown and the buttons are set for that
		// state.
		if(g.gl.UserTechCenter.upgrade_time > 0) {
			int model = g.gl.UserTechCenter.model;
			
			ChangePrefabProduceMode(model, true);
			
		}
		else {
			// With no upgrade running, the first cell that still shows a timer bar is cleared
			// (cell 0 if none), and the buttons are re-enabled or disabled for the selection.
			int content_idx = 0;
			for(int i = 0; i < content_list.Count; ++i) {
				if(content_list[i].image_time_bar_background.gameObject.activeSelf == true) {
					content_idx = i;
					break;
				}
			}
			ChangePrefabProduceMode(content_idx, false);
		}
	}

	/// <summary>
	/// Fills the detail panel for cell content_idx on the current tab; is_tab_changed forces a
	/// redraw even when the index has not changed.
	/// </summary>
	public void SelectUnit(int content_idx, bool is_tab_changed = false) {
		if(content_idx == selected_content && is_tab_changed == false) {
			return;
		}

		selected_content = content_idx;

		// A negative index clears every field to "-", removes the preview model and disables both
		// buttons.
		if(selected_content < 0) {
			text_model_name.text = "-";
			text_model_upgrade_time.text = "-";
			text_cost[0].text = "-";
			text_cost[1].text = "-";
			text_instant_doctor.text = "-";
			text_cost[0].color = Color.white;
			text_cost[1].color = Color.white;
			text_instant_doctor.color = Color.white;
			text_instant.color = Color.white;
			text_model_level.text = "-";

			for(int i = 0; i < 2; ++i) {
				text_model_attack[i].text = "-";
				text_model_defence[i].text = "-";
				text_model_bombs[i].text = "-";
				if(model_fbx != null) {
					GameObject.Destroy(model_fbx.gameObject);
				}
				SetGui.SetButton(button_upgrade, false);
				SetGui.SetButton(button_instant, false);
			}
			text_model_detail.text = string.Empty;
			return;
		}

		// Any previously highlighted cell is returned to the plain sprite and scaled back to 1
		// over 0.2 s.
		for(int i = 0; i < content_list.Count; ++i) {
			if(content_list[i].img.sprite == content_list_sprite[1]) {
				content_list[i].transform.DOKill(false);
				content_list[i].transform.DOScale (Vector3.one, 0.2f);
				content_list[i].img.sprite = content_list_sprite[0];
			}
		}
		// DOKill(false) stops running scale tweens without completing them, so the new 1.1x pop
		// does not fight a tween still in progress.
		content_list[selected_content].img.sprite = content_list_sprite[1];
		content_list[selected_content].transform.DOKill(false);
		content_list[selected_content].transform.localScale = Vector3.one;
		content_list[selected_content].transform.DOScale (Vector3.one * 1.1f, 0.2f);

		// CHANGE PAGE
		if(now_tab == 0) {
			// SET IMAGE
			image_bombs.gameObject.SetActive(true);
			// The bomb icon comes from the level-1 row's type, so it does not change with level.
			image_bombs.sprite = sprite_model_bomb[g.gl.Bomber[selected_content, 1].type];

			text_model_name.text = g.gl.BomberName[selected_content];
			text_model_attack[0].text = g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content]].attack.ToString();
			text_model_defence[0].text = g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content]].health.ToString();

			// Bomber index 6 shows "-" for bomb count instead of a number.
			if(selected_content == 6) {
				text_model_bombs[0].text = "-";
			}
			else {
				text_model_bombs[0].text = g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content]].bomb_num.ToString();
			}
			text_model_detail.text = lang_mgr[0].getString(string.Format("bomber_description_{0}", selected_content));


			for(int i = 0; i < image_cost.Length; ++i) {
				image_cost[i].gameObject.SetActive(true);
			}
			image_instant_doctor.gameObject.SetActive(true);

			// The bomber tab shows two cost icons, gold and doctor, at fixed positions.
			image_cost[0].rectTransform.anchoredPosition = new Vector2(-101.0f, -23.0f);
			image_cost[1].rectTransform.anchoredPosition = new Vector2(55.0f, -23.0f);

			// Below max level the panel shows next-level stats, costs and time; the max-level
			// branch hides the arrows and second values.
			if(!IsBomberMaxLevel(selected_content)) {
				image_arrow_model_attack.enabled = true;
				image_arrow_model_defence.enabled = true;
				image_arrow_model_bombs.enabled = true;
				text_model_attack[1].enabled = true;
				text_model_defence[1].enabled = true;
				text_model_bombs[1].enabled = true;
				text_model_level.text = (g.gl.UserBomberLevel[selected_content] + 1).ToString();
				text_model_attack[1].text = g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].attack.ToString();
				text_model_defence[1].text = g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].health.ToString();
				if(selected_content == 6) {
					text_model_bombs[1].text = "-";
				}
				else {
					text_model_bombs[1].text = g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].bomb_num.ToString();
				}

				text_model_upgrade_time.text = get_timer.getHourTimer(g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_time);

				// Each arrow sits 10 units right of the current value's text width, and the next
				// value sits 10 units right of the arrow, so the row lays out for any number
				// length.
				image_arrow_model_attack.rectTransform.anchoredPosition = new Vector2(text_model_attack[0].rectTransform.anchoredPosition.x + text_model_attack[0].preferredWidth + 10.0f, text_model_attack[0].rectTransform.anchoredPosition.y);
				text_model_attack[1].rectTransform.anchoredPosition = new Vector2(image_arrow_model_attack.rectTransform.anchoredPosition.x + image_arrow_model_attack.preferredWidth + 10.0f, image_arrow_model_attack.rectTransform.anchoredPosition.y);
				image_arrow_model_defence.rectTransform.anchoredPosition = new Vector2(text_model_defence[0].rectTransform.anchoredPosition.x + text_model_defence[0].preferredWidth + 10.0f, text_model_defence[0].rectTransform.anchoredPosition.y);
				text_model_defence[1].rectTransform.anchoredPosition = new Vector2(image_arrow_model_defence.rectTransform.anchoredPosition.x + image_arrow_model_defence.preferredWidth + 10.0f, image_arrow_model_defence.rectTransform.anchoredPosition.y);
				image_arrow_model_bombs.rectTransform.anchoredPosition = new Vector2(text_model_bombs[0].rectTransform.anchoredPosition.x + text_model_bombs[0].preferredWidth + 10.0f, text_model_bombs[0].rectTransform.anchoredPosition.y);
				text_model_bombs[1].rectTransform.anchoredPosition = new Vector2(image_arrow_model_bombs.rectTransform.anchoredPosition.x + image_arrow_model_bombs.preferredWidth + 10.0f, image_arrow_model_bombs.rectTransform.anchoredPosition.y);

				text_cost[0].text = Currency.currency(g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_gold);
				text_cost[1].text = Currency.currency(g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_doctor);
				text_instant_doctor.text = text_cost[1].text;


				UpdateButtonFontColor(now_tab);

				// If this item is the one upgrading, the doctor icon is hidden, the price is
				// recentred and UpdateView fills it from the remaining time; instant stays enabled
				// so the running upgrade can be finished.
				if(g.gl.UserTechCenter.unit_type == now_tab && g.gl.UserTechCenter.model == selected_content) {
					image_instant_doctor.gameObject.SetActive(false);
					text_instant.rectTransform.anchoredPosition = new Vector2(10.0f, -23.0f);
					UpdateView();
					SetGui.SetButton(button_instant, true);
				}
				else {
					image_instant_doctor.gameObject.SetActive(true);
					text_instant.rectTransform.anchoredPosition = new Vector2(-41.0f, -23.0f);
					// The instant price for an item that is not upgrading is the medal value of
					// its gold cost plus the medal value of its full upgrade time.
					display_instant_medal = g.GoldToMedal(g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_gold) + g.SecondToMedal(g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_time);
					text_instant.text = Currency.currency(display_instant_medal);

					// Instant is blocked while another upgrade runs or while the cell is locked.
					if(g.gl.UserTechCenter.upgrade_time > 0 || content_list[selected_content].image_unit_lock.gameObject.activeSelf) {
						SetGui.SetButton(button_instant, false);
					}
					else {
						SetGui.SetButton(button_instant, true);
					}

				}
				// Repositions the medal icon after the price text has changed width.
				image_instant.rectTransform.anchoredPosition = new Vector2(text_instant.rectTransform.anchoredPosition.x - text_instant.preferredWidth * 0.5f - 20.0f, this.image_instant.rectTransform.anchoredPosition.y);

				// SET PREFAB
				{
					if(model_fbx != null) {
						GameObject.Destroy(model_fbx.gameObject);
					}
					// The preview shows the next-level model, that is, what the upgrade produces.
					model_fbx = (Instantiate(Resources.Load<GameObject>(string.Format("Models/Airplane/airplane_{0}_{1}", selected_content, g.gl.UserBomberLevel[selected_content] + 1)))).transform;
					model_fbx.SetParent(model_parent);
					model_fbx.position = model_parent.position;
					model_fbx.localPosition = Vector3.zero;
					// The fixed rotation and 45x scale frame the airplane model in the UI view;
					// the "UI" layer lets the UI camera render it.
					model_fbx.localEulerAngles = new Vector3(270.0f, 150.0f, 0.0f);
					model_fbx.localScale = Vector3.one * 45.0f;
					
					g.gl.SetLayer(model_fbx.gameObject, "UI");
				}


				// Regular upgrade uses the same rule as instant: disabled while any upgrade runs
				// or the cell is locked.
				if(g.gl.UserTechCenter.upgrade_time > 0 || content_list[selected_content].image_unit_lock.gameObject.activeSelf) {
					SetGui.SetButton(button_upgrade, false);
				}
				else {
					SetGui.SetButton(button_upgrade, true);
				}
				
			}
			else {
				// At max level the preview shows the current model and both buttons are disabled.
				text_model_upgrade_time.text = g.sub_lang.getString("maxlevel");

				image_arrow_model_attack.enabled = false;
				image_arrow_model_defence.enabled = false;
				image_arrow_model_bombs.enabled = false;
				text_model_attack[1].enabled = false;
				text_model_defence[1].enabled = false;
				text_model_bombs[1].enabled = false;
				text_model_level.text = g.gl.UserBomberLevel[selected_content].ToString();
				text_cost[0].text = "-";
				text_cost[1].text = "-";
				text_instant_doctor.text = "-";
				text_instant.text = "-";
				text_cost[0].color = Color.white;
				text_cost[1].color = Color.white;
				text_instant_doctor.color = Color.white;
				text_instant.color = Color.white;

				text_instant.rectTransform.anchoredPosition = new Vector2(-41.0f, -23.0f);
				image_instant.rectTransform.anchoredPosition = new Vector2(text_instant.rectTransform.anchoredPosition.x - text_instant.preferredWidth * 0.5f - 20.0f, this.image_instant.rectTransform.anchoredPosition.y);

				// SET PREFAB
				{
					if(model_fbx != null) {
						GameObject.Destroy(model_fbx.gameObject);
					}
					// Uses the current level instead of level + 1, because no higher level exists.
					model_fbx = (Instantiate(Resources.Load<GameObject>(string.Format("Models/Airplane/airplane_{0}_{1}", selected_content, g.gl.UserBomberLevel[selected_content])))).transform;
					model_fbx.SetParent(model_parent);
					model_fbx.position = model_parent.position;
					model_fbx.localPosition = Vector3.zero;
					model_fbx.localEulerAngles = new Vector3(270.0f, 150.0f, 0.0f);
					model_fbx.localScale = Vector3.one * 45.0f;
					
					g.gl.SetLayer(model_fbx.gameObject, "UI");
				}
				SetGui.SetButton(button_upgrade, false);
				SetGui.SetButton(button_instant, false);
			}
		}
		// UNIT PAGE
		else if(now_tab == 1) {
			// SET IMAGE
			image_bombs.gameObject.SetActive(false);

			text_model_name.text = g.gl.UnitName[selected_content];
			text_model_attack[0].text = g.gl.Unit[selected_content, g.gl.UserUnitLevel[0, selected_content]].attack.ToString();
			text_model_defence[0].text = g.gl.Unit[selected_content, g.gl.UserUnitLevel[0, selected_content]].health.ToString();
			text_model_bombs[0].text = string.Empty;
			text_model_bombs[1].text = string.Empty;
			text_model_detail.text = lang_mgr[1].getString(string.Format("unit_description_{0}", selected_content));

			image_cost[0].gameObject.SetActive(true);
			image_cost[1].gameObject.SetActive(false);
			image_instant_doctor.gameObject.SetActive(false);

			image_cost[0].rectTransform.anchoredPosition = new Vector2(-47.0f, -23.0f);

			// Units use level 5 as the cap in place of IsBomberMaxLevel, and have no bomb stat or
			// doctor cost.
			if(g.gl.UserUnitLevel[0, selected_content] < 5) {
				image_arrow_model_attack.enabled = true;
				image_arrow_model_defence.enabled = true;
				image_arrow_model_bombs.enabled = false;
				text_model_attack[1].enabled = true;
				text_model_defence[1].enabled = true;
				text_model_bombs[1].enabled = false;
				text_model_level.text = (g.gl.UserUnitLevel[0, selected_content] + 1).ToString();
				text_model_attack[1].text = g.gl.Unit[selected_content, g.gl.UserUnitLevel[0, selected_content] + 1].attack.ToString();
				text_model_defence[1].text = g.gl.Unit[selected_content, g.gl.UserUnitLevel[0, selected_content] + 1].health.ToString();
				text_model_upgrade_time.text = get_timer.getHourTimer(g.gl.Unit[selected_content, g.gl.UserUnitLevel[0, selected_content] + 1].upgrade_time);

				image_arrow_model_attack.rectTransform.anchoredPosition = new Vector2(text_model_attack[0].rectTransform.anchoredPosition.x + text_model_attack[0].preferredWidth + 10.0f, text_model_attack[0].rectTransform.anchoredPosition.y);
				text_model_attack[1].rectTransform.anchoredPosition = new Vector2(image_arrow_model_attack.rectTransform.anchoredPosition.x + image_arrow_model_attack.preferredWidth + 10.0f, image_arrow_model_attack.rectTransform.anchoredPosition.y);
				image_arrow_model_defence.rectTransform.anchoredPosition = new Vector2(text_model_defence[0].rectTransform.anchoredPosition.x + text_model_defence[0].preferredWidth + 10.0f, text_model_defence[0].rectTransform.anchoredPosition.y);
				text_model_defence[1].rectTransform.anchoredPosition = new Vector2(image_arrow_model_defence.rectTransform.anchoredPosition.x + image_arrow_model_defence.preferredWidth + 10.0f, image_arrow_model_defence.rectTransform.anchoredPosition.y);

				text_cost[0].text = Currency.currency(g.gl.Unit[selected_content, g.gl.UserUnitLevel[0, selected_content] + 1].upgrade_gold);
				text_cost[1].text = string.Empty;
				text_instant_doctor.text = string.Empty;

				UpdateButtonFontColor(now_tab);
				
				// Unlike the bomber tab, the unit price stays at x = 10 in both branches, since
				// there is no doctor icon beside it.
				if(g.gl.UserTechCenter.unit_type == now_tab && g.gl.UserTechCenter.model == selected_content) {
					text_instant.rectTransform.anchoredPosition = new Vector2(10.0f, -23.0f);
					UpdateView();
					SetGui.SetButton(button_instant, true);
				}
				else {
					text_instant.rectTransform.anchoredPosition = new Vector2(10.0f, -23.0f);
					// The same gold-plus-time medal formula as for bombers, using the unit table.
					display_instant_medal = g.GoldToMedal(g.gl.Unit[selected_content, g.gl.UserUnitLevel[0, selected_content] + 1].upgrade_gold) + g.SecondToMedal(g.gl.Unit[selected_content, g.gl.UserUnitLevel[0, selected_content] + 1].upgrade_time);
					text_instant.text = Currency.currency(display_instant_medal);

					if(g.gl.UserTechCenter.upgrade_time > 0 || content_list[selected_content].image_unit_lock.gameObject.activeSelf) {
						SetGui.SetButton(button_instant, false);
					}
					else {
						SetGui.SetButton(button_instant, true);
					}
				}
				image_instant.rectTransform.anchoredPosition = new Vector2(text_instant.rectTransform.anchoredPosition.x - text_instant.preferredWidth * 0.5f - 20.0f, this.image_instant.rectTransform.anchoredPosition.y);

				// SET PREFAB
				{
					if(model_fbx != null) {
						GameObject.Destroy(model_fbx.gameObject);
					}
					// Unit previews load one prefab per unit index.
					model_fbx = (Instantiate(Resources.Load<GameObject>(string.Format("Prefabs/Unit/Unit_{0}", selected_content, g.gl.UserUnitLevel[0, selected_content] + 1)))).transform;
					model_fbx.SetParent(model_parent);
					model_fbx.position = model_parent.position;
					model_fbx.localPosition = Vector3.zero;
					model_fbx.localEulerAngles = new Vector3(0.0f, 205.0f, 0.0f);
					model_fbx.localScale = Vector3.one * 45.0f;
					
					g.gl.SetLayer(model_fbx.gameObject, "UI");
				}

				if(g.gl.UserTechCenter.upgrade_time > 0 || content_list[selected_content].image_unit_lock.gameObject.activeSelf) {
					SetGui.SetButton(button_upgrade, false);
				}
				else {
					SetGui.SetButton(button_upgrade, true);
				}
			}
			else {
				text_model_upgrade_time.text = g.sub_lang.getString("maxlevel");

				image_arrow_model_attack.enabled = false;
				image_arrow_model_defence.enabled = false;
				image_arrow_model_bombs.enabled = false;
				text_model_attack[1].enabled = false;
				text_model_defence[1].enabled = false;
				text_model_bombs[1].enabled = false;
				// The displayed level is fixed at 5 because this branch is only reached at the
				// unit cap.
				text_model_level.text = "5";
				text_cost[0].text = "-";
				text_cost[1].text = "-";
				text_instant_doctor.text = "-";
				text_instant.text = "-";
				text_cost[0].color = Color.white;
				text_cost[1].color = Color.white;
				text_instant_doctor.color = Color.white;
				text_instant.color = Color.white;

				text_instant.rectTransform.anchoredPosition = new Vector2(10.0f, -23.0f);
				image_instant.rectTransform.anchoredPosition = new Vector2(text_instant.rectTransform.anchoredPosition.x - text_instant.preferredWidth * 0.5f - 20.0f, this.image_instant.rectTransform.anchoredPosition.y);

				// SET PREFAB
				{
					if(model_fbx != null) {
						GameObject.Destroy(model_fbx.gameObject);
					}
					model_fbx = (Instantiate(Resources.Load<GameObject>(string.Format("Prefabs/Unit/Unit_{0}", selected_content, g.gl.UserUnitLevel[0, selected_content])))).transform;
					model_fbx.SetParent(model_parent);
					model_fbx.position = model_parent.position;
					model_fbx.localPosition = Vector3.zero;
					model_fbx.localEulerAngles = new Vector3(0.0f, 205.0f, 0.0f);
					model_fbx.localScale = Vector3.one * 45.0f;
					
					g.gl.SetLayer(model_fbx.gameObject, "UI");
				}
				SetGui.SetButton(button_upgrade, false);
				SetGui.SetButton(button_instant, false);
			}
		}
	}

	/// <summary>
	/// Turns a cost red when the user has less than the next level requires; at max level the
	/// colours reset to white.
	/// </summary>
	private void UpdateButtonFontColor(int tab_num) {
		if(selected_content < 0) {
			return;
		}
		if(tab_num == 0) {
			if(!IsBomberMaxLevel(selected_content)) {
				// Compares the user's gold against the next level's upgrade_gold; doctor is
				// checked the same way and also colours the instant-button doctor label.
				if(g.gl.User[0].gold < g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_gold) {
					text_cost[0].color = Color.red;
				}
				else {
					text_cost[0].color = Color.white;
				}
				
				if(g.gl.User[0].doctor < g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_doctor) {
					text_cost[1].color = Color.red;
					text_instant_doctor.color = Color.red;
				}
				else {
					text_cost[1].color = Color.white;
					text_instant_doctor.color = Color.white;
				}
			}
			else {
				text_cost[0].color = Color.white;
				text_cost[1].color = Color.white;
				text_instant_doctor.color = Color.white;
			}
		}
		else if(tab_num == 1) {
			if(g.gl.UserUnitLevel[0, selected_content] < 5) {
				if(g.gl.User[0].gold < g.gl.Unit[selected_content, g.gl.UserUnitLevel[0, selected_content] + 1].upgrade_gold) {
					text_cost[0].color = Color.red;
				}
				else {
					text_cost[0].color = Color.white;
				}
			}
			else {
				text_cost[0].color = Color.white;
			}
		}
	}

	/// <summary>
	/// Updates one cell's countdown and bar along with the two buttons; is_produce tells whether
	/// idx is the upgrade in progress.
	/// </summary>
	private void ChangePrefabProduceMode(int idx, bool is_produce) {
		// Just remain remain time
		if(idx < 0)
			return;

		// While producing, regular upgrade is always disabled, and instant stays enabled only when
		// the selected cell is the upgrading one on its own tab.
		if(is_produce) {
			SetGui.SetButton(button_upgrade, false);
			if(idx == selected_content && g.gl.UserTechCenter.unit_type == now_tab) {
				SetGui.SetButton(button_instant, true);
			}
			else {
				SetGui.SetButton(button_instant, false);
			}

			// The timer is drawn only when the visible tab matches the upgrade's type; on the
			// other tab the same index belongs to a different item, so the timer is hidden.
			if(now_tab == g.gl.UserTechCenter.unit_type) {
				content_list[idx].text_remain_time.gameObject.SetActive(true);
				content_list[idx].image_time_bar_background.gameObject.SetActive(true);
				content_list[idx].text_remain_time.text = get_timer.getHourTimer(g.gl.UserTechCenter.upgrade_time);
				content_list[idx].image_time_bar_background.gameObject.SetActive(true);

				if(now_tab == 0) {
					// Fill ratio is elapsed over total: with 900 of 3600 s remaining, 1 - 0.25 =
					// 0.75, so the bar is 75% of the background width.
					float ratio = 1.0f - (float)g.gl.UserTechCenter.upgrade_time / (float)g.gl.Bomber[idx, g.gl.UserBomberLevel[idx] + 1].upgrade_time;
					content_list[idx].image_time_bar.rectTransform.sizeDelta = new Vector2(content_list[idx].image_time_bar_background.rectTransform.rect.width * ratio, content_list[idx].image_time_bar_background.rectTransform.rect.height);
				}
				else if(now_tab == 1) {
					float ratio = 1.0f - (float)g.gl.UserTechCenter.upgrade_time / (float)g.gl.Unit[idx, g.gl.UserUnitLevel[0, idx] + 1].upgrade_time;
					content_list[idx].image_time_bar.rectTransform.sizeDelta = new Vector2(content_list[idx].image_time_bar_background.rectTransform.rect.width * ratio, content_list[idx].image_time_bar_background.rectTransform.rect.height);
				}
			}
			else {
				content_list[idx].text_remain_time.gameObject.SetActive(false);
				content_list[idx].image_time_bar_background.gameObject.SetActive(false);
			}
		}
		else {
			// With nothing running, the buttons are disabled if there is no selection, the item is
			// at max level or the cell is locked, and enabled otherwise.
			if(selected_content < 0 || (now_tab == 0 && IsBomberMaxLevel(selected_content)) || (now_tab == 1 && g.gl.UserUnitLevel[0, 0] == 5) || content_list[selected_content].image_unit_lock.gameObject.activeSelf) {
				SetGui.SetButtonDisable(button_upgrade);
				SetGui.SetButtonDisable(button_instant);
			}
			else {
				SetGui.SetButtonEnable(button_upgrade);
				SetGui.SetButtonEnable(button_instant);
			}

			// Nothing is in progress, so this cell's timer UI is hidden.
			content_list[idx].text_remain_time.gameObject.SetActive(false);
			content_list[idx].image_time_bar_background.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// A bomber counts as maxed at level 10, or when the next level needs a tech center above 10.
	/// </summary>
	private bool IsBomberMaxLevel(int bomber_idx) {
		// The || short-circuits, so the level + 1 row is only read when the level is below 10.
		if(g.gl.UserBomberLevel[bomber_idx] >= 10 || g.gl.Bomber[bomber_idx, g.gl.UserBomberLevel[bomber_idx] + 1].techcenter_level > 10) {
			return true;
		}
		return false;
	}

	///////////////////////////////////////////////////////////////
	// EVENT

	public void OnTouchUpgradeUnit() {
		// Shortfalls are passed as cost minus amount owned, so a positive value means missing;
		// when IfLackOfResources returns true, no request is sent.
		if(now_tab == 0) {
			if(IfLackOfResources(g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_gold - g.gl.User[0].gold, 0, g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_doctor - g.gl.User[0].doctor)) {
				return;
			}
		}
		else if(now_tab == 1) {
			// Units only cost gold, so the doctor shortfall is passed as 0.
			if(IfLackOfResources(g.gl.Unit[selected_content, g.gl.UserUnitLevel[0, selected_content] + 1].upgrade_gold - g.gl.User[0].gold , 0, 0)) {
				return;
			}
		}
		RequestUpgrade(false);
	}

	public void OnTouchInstantUpgradeUnit() {
		if(now_tab == 0) {
			// For a bomber with no upgrade running, instant still costs doctor, so a shortage
			// opens a different message box instead of the confirmation.
			if(g.gl.UserTechCenter.unit_type == -1 && g.gl.User[0].doctor < g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_doctor) {
				showMessageBox(2, 44);
			}
			else {
				// Stores the price for the confirmation box; a yes on message 57 is handled in
				// closeMessageYes.
				g.DisplayMedal = display_instant_medal;
				showMessageBox(4, 57);
			}
		}
		else if(now_tab == 1) {
			g.DisplayMedal = display_instant_medal;
			showMessageBox(4, 57);
		}
	}

	/// <summary>
	/// Sends the upgrade request; instant decides whether the shown medal price is sent and later
	/// charged.
	/// </summary>
	private void RequestUpgrade(bool instant) {
		// 0 : UPGRADE, 1 : INSTANT UPGRADE
		is_instant = instant;

		// Snapshots the displayed price so the amount charged in ResponseFromServer matches the
		// amount sent, even if UpdateView changes the display meanwhile.
		calculated_instant_medal = display_instant_medal;
		if(is_instant == false) {
			calculated_instant_medal = 0;
		}

		request_idx = REQUEST.UPGRADE;
		// Fields are joined with "` " in a fixed order: tab, item index, instant medals, required
		// medals, lacking gold, then credentials.
		string post = string.Format("{0}` {1}` {2}` {3}` {4}` {5}` {6}", now_tab, selected_content, calculated_instant_medal, g.RequiredMedal, g.LackGold, g.gl.UserID, g.gl.Passwd);
		this.RequestToServer("building/upgrade_unit.php", post);
	}

	/// <summary>
	/// Updates local state only after the server's reply ends with "upgrade_unit_ok"; any other
	/// reply goes to the network error message.
	/// </summary>
	protected override void ResponseFromServer(string content) {
		if(request_idx == REQUEST.UPGRADE) {
			// The reply uses the same "` " separator as the request; only its last field is
			// checked.
			string[] result = Regex.Split(content, "` ");

			if(result[result.Length - 1].Equals("upgrade_unit_ok")) {
				g.gl.PlaySound_reward_collect();
				if(is_instant == true) {
					// REFRESH UNIT LEVEL
					if(g.gl.UserTechCenter.unit_type == 0) {
						// When an upgrade was already running, instant finishes that stored item,
						// which may differ from the selected one.
						++g.gl.UserBomberLevel[g.gl.UserTechCenter.model];
					}
					else if(g.gl.UserTechCenter.unit_type == 1) {
						++g.gl.UserUnitLevel[0, g.gl.UserTechCenter.model];
						if(g.unm != null)
							g.unm.completeUpgradeUnit(g.gl.UserTechCenter.model);
					}
					else if(g.gl.UserTechCenter.unit_type == -1) {
						// With nothing running, instant upgrades the item currently selected on
						// the visible tab.
						if(now_tab == 0) {
							++g.gl.UserBomberLevel[selected_content];
						}
						else if(now_tab == 1) {
							++g.gl.UserUnitLevel[0, selected_content];
							if(g.unm != null)
								g.unm.completeUpgradeUnit(selected_content);
						}
					}
				
					// INIT VAR
					g.gl.User[0].medal -= calculated_instant_medal;
					// The level was already incremented above, so the current level index now
					// refers to the level just bought, whose doctor cost is charged.
					if(g.gl.UserTechCenter.unit_type == -1 && now_tab == 0) {
						g.gl.User[0].doctor -= g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content]].upgrade_doctor;
					}
					g.moneyVC.updateMoneyVC();

					// SET ID IDLE
					g.gl.UserTechCenter.model = -1;
					// Returns the tech center to idle (-1 type and model, zero time) before
					// ResetView, so the list and buttons redraw as idle.
					g.gl.UserTechCenter.unit_type = -1;
					g.gl.UserTechCenter.upgrade_time = 0;

					// The bar above the building is removed only after the view has been rebuilt.
					ResetView();

					bldg.destroyProduceGuage();
				}
				else {
					// A regular upgrade records itself as the single running upgrade; all later
					// views read this state.
					g.gl.UserTechCenter.unit_type = now_tab;
					g.gl.UserTechCenter.model = selected_content;

					if(g.gl.UserTechCenter.unit_type == 0) {
						g.gl.UserTechCenter.upgrade_time = g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_time;

						// Gold is clamped between 0 and its previous value, so it never goes
						// negative here; doctor is subtracted without a clamp.
						g.gl.User[0].gold = Mathf.Clamp(g.gl.User[0].gold - g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_gold, 0 , g.gl.User[0].gold);
						g.gl.User[0].doctor -= g.gl.Bomber[selected_content, g.gl.UserBomberLevel[selected_content] + 1].upgrade_doctor;
					}
					else if(g.gl.UserTechCenter.unit_type == 1) {
						g.gl.UserTechCenter.upgrade_time = g.gl.Unit[selected_content, g.gl.UserUnitLevel[0, selected_content] + 1].upgrade_time;

						g.gl.User[0].gold = Mathf.Clamp(g.gl.User[0].gold - g.gl.Unit[selected_content, g.gl.UserUnitLevel[0, selected_content] + 1].upgrade_gold, 0 , g.gl.User[0].gold);
					}
					// Medals are reduced by the amount sent in the request as g.RequiredMedal.
					g.gl.User[0].medal -= g.RequiredMedal;

					image_instant_doctor.gameObject.SetActive(false);
					text_instant.rectTransform.anchoredPosition = new Vector2(10.0f, -23.0f);

					// Shows the countdown on the new item, then updates the instant price from the
					// full duration.
					ChangePrefabProduceMode(g.gl.UserTechCenter.model, true);
					UpdateView();

					bldg.addProduceGuage();
					
					g.moneyVC.updateMoneyVC();
					// A successful regular upgrade closes the window.
					OnTouchClose();
				}
			}
			else {
				ShowNetworkErrorMsg(content);
			}
		}
	}

	/// <summary>
	/// Routes the yes answer of a message box by its index: 43 retries a regular upgrade, 57
	/// confirms an instant one, and the medal-shortage message opens the in-app store.
	/// </summary>
	protected override void closeMessageYes() {
		base.closeMessageYes();

		// A regular upgrade is sent only if the user holds at least g.RequiredMedal; otherwise the
		// medal-shortage box is shown.
		if (g.gl.MessageIndex == 43) {
			if (g.gl.User [0].medal >= g.RequiredMedal) {
				RequestUpgrade (false);
			} else {
				showMessageBox (MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
			}
		} else if (g.gl.MessageIndex == MessageMgr.MessageText.FULL_USER_MEDAL) {
			LoadInAppVC ();
		} else if (g.gl.MessageIndex == 57) {
			// An instant upgrade needs at least the displayed price in medals.
			if (g.gl.User [0].medal >= display_instant_medal) {
				RequestUpgrade (true);
			} else {
				showMessageBox (MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
			}
		}
	}

	/// <summary>
	/// Closing undoes OpenVC: it plays the close sound when possible, decrements g.vc_count and
	/// clears the shared reference.
	/// </summary>
	public void OnTouchClose() {
		if(g.gl != null) {
			g.gl.PlaySound_menu_close_cancel();
		}
		--g.vc_count;
		g.gmui.updateDirectionLight ();

		// Drops the prefab reference; OpenVC loads it again on the next opening.
		scroll_prefab = null;
		g.tech_center_vc = null;

		gameObject.SetActive(false);
	}
}

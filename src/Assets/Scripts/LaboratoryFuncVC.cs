/*
 * Drives the laboratory screen, where technologies are researched in a small number of lab slots
 * and then used. Awake builds the tech grid and slot list once; OpenVC shows the screen, redraws
 * it from g.gl.UserLaboratory with updateVC and selects a technology, and updateTechInfoPanel
 * fills the detail panel and shows the buttons the selected technology allows. The touch handlers
 * pick slot_idx, a medal price and is_instant, often asking for confirmation first;
 * closeMessageYes then calls DevelopTech, UseTech or ExpandLabSlot. Each request records
 * request_idx, so ResponseFromServer knows which reply it is parsing, applies the change to g.gl
 * and redraws. The fields shared between a touch and its reply must not change while a request is
 * pending.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using DG.Tweening;

/// <summary>
/// Derives from NetworkObject, which supplies RequestToServer, the ResponseFromServer and
/// closeMessageYes overrides, showMessageBox and ShowNetworkErrorMsg used below.
/// </summary>
public class LaboratoryFuncVC : NetworkObject
{
	public Transform items_parent;
	public Building bldg;
	/// <summary>
	/// slot_items is indexed by laboratory slot and tech_items by technology index; both are filled
	/// in initItem, and tech_items[i] must line up with g.gl.Technology[i].
	/// </summary>
	public LaboratoryTechSlotItem[] slot_items;
	public LaboratoryTechItem[] tech_items;
	
	public RectTransform techScrollLayer;
	/// <summary>
	/// Index 0 is the background for a locked slot and index 1 the background for an unlocked one;
	/// see updateVC.
	/// </summary>
	public Sprite[] spriteSlotActive;
	/// <summary>
	/// These four arrays run parallel to slot_items, so each needs at least as many entries as
	/// there are slot items.
	/// </summary>
	public Button[] btnAddSlot;
	public Image[] imageSlotBackground;
	public Text[] textSlotNum;
	public Text[] textSlotClose;

	public Text text_bldgLevel;
	public Text text_bldgName;

	public Image image_selectTechBackground;
	public Image image_selectTechIcon;
	public Text text_developTime;
    public Text text_developGold;
    public Image image_developGold;
    public Text text_developDoctor;

    public Text text_instantMedal;
	public Text text_instantDoctor;
	public Text text_techMessage;

	public RectTransform panel_labInfo;
	public RectTransform panel_remainTime;
	public Slider slider_remainTime;
	public Text text_remainTimeMsg;
	public Text text_remainTime;
	public Text text_usableCount;
	public Text text_ownedCount;
	public Button btn_develop;
	public Button btn_use;
	public Button btn_owned;
	public Button btn_instant;
	public Text text_develop;
	public Text text_use;
	public Text text_owned;
	public Text text_instant;

	public CanvasGroup canvasDoctorDeficitMsg;
	public Text textDoctorDeficitMsg;

	/// <summary>
	/// Remembers whether panel_labInfo is shown, so infoActiveCheck only switches the panel when
	/// the selection state changes.
	/// </summary>
	bool infoIsActive = false;

    /// <summary>
    /// Index of the selected technology in tech_items and g.gl.Technology, or -1 when nothing is
    /// selected.
    /// </summary>
    public int select_tech = -1;
	/// <summary>
	/// Slot chosen by a touch handler and read again when the server reply arrives.
	/// </summary>
	public int slot_idx = -1;
	/// <summary>
	/// Scratch flag reused by updateVC and updateTechInfoPanel.
	/// </summary>
	bool find_slot = false;
	int expand_slot_cost = 0;
	/// <summary>
	/// Medal cost of a slot, keyed by the slot count after the purchase: growing to 2 slots costs
	/// 100 and growing to 3 costs 200.
	/// </summary>
	int SECOND_LAB_SLOT_COST = 100;
	int THIRD_LAB_SLOT_COST = 200;
	/// <summary>
	/// Last medal price worked out. OnTouchDevelop relies on the value that updateTechInfoPanel
	/// left here for type 5 technologies.
	/// </summary>
	int instant_medal = 0;
	/// <summary>
	/// Chooses the instant branch in DevelopTech and in the DEVELOP_TECH_1 reply.
	/// </summary>
	bool is_instant = false;
	/// <summary>
	/// True when an instant purchase finishes a development already under way; the reply then skips
	/// charging doctors a second time.
	/// </summary>
	bool is_developing = false;
	public Sprite spriteGold;
	public Sprite spriteMedal;

	/// <summary>
	/// The touch handlers parse the index back out of GameObject names built from these prefixes,
	/// so the names and prefixes must stay in step.
	/// </summary>
	string slot_pref_name = "LaboratoryTechSlotItem";
	string tech_pref_name = "LaboratoryTechItem";

	enum REQUEST
	{
		DEVELOP_TECH = 0,
		DEVELOP_TECH_1,
		USE_TECH,
		EXPAND_LAB_SLOT
	}
	
	/// <summary>
	/// Tells ResponseFromServer which request the next reply belongs to.
	/// </summary>
	REQUEST request_idx;
    /// <summary>
    /// Scratch values shared by updateTechItem and updateTechItemInfo.
    /// </summary>
    int update_tech_idx = 0;
    int update_tech_max_time = 0;

    private void Awake()
    {
        // Builds the item lists before OpenVC can run; g.gl.Technology must already be loaded.
        initItem();
    }
	
	private void Start()
	{
	}
	
	/// <summary>
	/// Does nothing while bldg is unassigned, so the caller sets bldg before opening. CloseVC
	/// clears it again.
	/// </summary>
	public void OpenVC()
	{
		if (bldg == null) {
			return;
		}
		gameObject.SetActive (true);
		setBuildingInfo ();
		updateVC ();
		// Selects the technology of the first slot that holds one, otherwise technology 0.
		// Example: slots holding -1, 4, 2 select 4.
		select_tech = -1;
		for (int i = 0; i < g.gl.UserLaboratoryNum; i++) {
			if (select_tech == -1) {
				if (g.gl.UserLaboratory [i].technology > -1) {
					select_tech = g.gl.UserLaboratory [i].technology;
				}
			}
		}
		if (select_tech == -1) {
			select_tech = 0;
		}
		selectTech (select_tech);
		// Paired with the decrement in CloseVC.
		g.vc_count++;
		g.gmui.updateDirectionLight();
	}

	public void initItem()
	{
		// Stacks slot items downward with a 5-unit gap: y = (h+5)·(1−i). With h = 100, slots 0, 1
		// and 2 sit at 105, 0 and -105.
		slot_items = transform.GetComponentsInChildren<LaboratoryTechSlotItem> ();
		for (int i = 0; i < slot_items.Length; i++) {
			slot_items [i].gameObject.name = string.Format ("{0}{1}", slot_pref_name, i);
			slot_items [i].rt.anchoredPosition = new Vector2 (0.0f, slot_items [i].rt.sizeDelta.y + 5.0f - (slot_items[i].rt.sizeDelta.y + 5.0f) * i);
			slot_items [i].slot_idx = i;
			slot_items [i].btnItem.onClick.AddListener (OnTouchTechSlotItem);
		}
		
		// Ranks each technology by laboratory_level, with ties ranked by index. For every pair,
		// the higher-level item gets +1; on a tie the later index gets +1, since j is always
		// larger than i. Example: levels [2,1,1] give sort_idx 2, 0, 1. The ranks are only added
		// to, so this must run once per item.
		tech_items = transform.GetComponentsInChildren<LaboratoryTechItem> ();
		for (int i = 0; i < tech_items.Length-1; i++) {
			for (int j = i+1; j < tech_items.Length; j++) {
				if (g.gl.Technology[i].laboratory_level > g.gl.Technology[j].laboratory_level) {
					tech_items[i].sort_idx += 1;
				} else if (g.gl.Technology[i].laboratory_level < g.gl.Technology[j].laboratory_level) {
					tech_items[j].sort_idx += 1;
				} else if (g.gl.Technology[i].laboratory_level == g.gl.Technology[j].laboratory_level) {
					if(i>j){
						tech_items[i].sort_idx += 1;
					}
					else{
						tech_items[j].sort_idx += 1;
					}
				}
			}
		}
		
		for (int i = 0; i < tech_items.Length; i++) {
			tech_items [i].gameObject.name = string.Format ("{0}{1}", tech_pref_name, i);
			// Lays items out in 5 columns by rank. sort_idx 7 goes to column 2, row 1, which is x
			// = 2w and y = -h. Items at higher levels sort last, so hidden items never leave gaps
			// before visible ones.
			tech_items [i].rt.anchoredPosition = new Vector2 (tech_items [i].rt.sizeDelta.x * (tech_items [i].sort_idx % 5), tech_items [i].rt.sizeDelta.y * (tech_items [i].sort_idx / 5) * -1.0f);
			tech_items [i].idx = i;
			tech_items [i].lab_lv = g.gl.Technology [i].laboratory_level;
			tech_items [i].dev_doctor = g.gl.Technology [i].doctor;
			tech_items [i].dev_gold = g.gl.Technology [i].develop_gold;
			tech_items [i].dev_time = g.gl.Technology [i].develop_time;
			tech_items [i].duration = g.gl.Technology [i].duration;
			tech_items [i].count = g.gl.Technology [i].count;
			tech_items [i].type = g.gl.Technology [i].type;
			// Icons are loaded by technology index, so each index needs an _on and an _off sprite
			// under Sprite/Laboratory.
			tech_items [i].imageAvailable.sprite = Resources.Load<Sprite> (string.Format ("Sprite/Laboratory/lab_icon{0}_on", i));
			tech_items [i].imageUnAvailable.sprite = Resources.Load<Sprite> (string.Format ("Sprite/Laboratory/lab_icon{0}_off", i));
			tech_items [i].btnItem.onClick.AddListener (OnTouchTechItem);
			// A timed technology shows whole hours, so 5400 seconds shows as 1. A counted one
			// shows "x3" for a count of 3. If both values are 0, the label keeps its existing
			// text.
			if (g.gl.Technology [i].duration > 0) {
				tech_items[i].textBottomValue.text = string.Format ("{0} {1}", g.gl.Technology [i].duration / 3600, g.sub_lang.getString("h"));
			} else if (g.gl.Technology [i].count > 0) {
				tech_items[i].textBottomValue.text = string.Format ("x{0}", g.gl.Technology [i].count);
			}
		}
	}

	void setBuildingInfo()
	{
		// Fills texts that depend on the building and the language. It runs on every open, after
		// initItem has made tech_items.
		text_bldgName.text = g.gl.BuildingName [bldg.model];
		text_bldgLevel.text = bldg.level.ToString();
		text_develop.text = g.sub_lang.getString("develop");
		text_instant.text = g.sub_lang.getString("instant");
		text_use.text = g.sub_lang.getString("use");
		text_owned.text = g.sub_lang.getString("owned");

		for (int i = 0; i < tech_items.Length; i++) {
			tech_items[i].msg = g.sub_lang.getString(string.Format("laboratory_message_{0}", i));
		}

		// Hides the doctor-shortage message that fadeInDoctorDeficitMessage may have left visible.
		canvasDoctorDeficitMsg.alpha = 0.0f;
		textDoctorDeficitMsg.text = g.sub_lang.getString("doctor_deficit");
	
	}
	
	/// <summary>
	/// Redraws slots and tech items from g.gl.UserLaboratory and the building level. A slot is in
	/// one of three states, checked in order: developing (develope_time &gt; 0), active by time
	/// (active_time &gt; 0) and active by count (active_count &gt; 0).
	/// </summary>
	void updateVC()
	{
		for (int i = 0; i < slot_items.Length; i++) {
			// Each slot is first reset to the open look, so reused objects don't keep the look
			// from an earlier pass.
			slot_items [i].gameObject.SetActive (true);
			slot_items [i].enabled = true;
			imageSlotBackground[i].sprite = spriteSlotActive[1];
			textSlotNum [i].enabled = true;
			textSlotClose [i].enabled = false;
            btnAddSlot[i].gameObject.SetActive(false);
            // Slots past UserLaboratoryNum are locked, and only the first locked slot offers the
            // add button. With UserLaboratoryNum 1 and three slots, slot 1 shows the button and
            // slot 2 is locked with no button.
            if (i >= g.gl.UserLaboratoryNum) {
				slot_items [i].gameObject.SetActive (false);
				slot_items [i].enabled = false;
				imageSlotBackground[i].sprite = spriteSlotActive[0];
				textSlotNum [i].enabled = false;
				textSlotClose [i].enabled = true;
				if(i == g.gl.UserLaboratoryNum){
					btnAddSlot[i].gameObject.SetActive(true);
				}
				else{
					btnAddSlot[i].gameObject.SetActive(false);
				}
				continue;
			}
			// An empty slot is hidden entirely, which is why OnTouchTechSlotItem only ever sees
			// filled slots.
			if (g.gl.UserLaboratory [i].technology == -1) {
				slot_items [i].gameObject.SetActive (false);
				slot_items [i].enabled = false;
				continue;
			}
			int tech_idx = g.gl.UserLaboratory [i].technology;
			slot_items[i].imageAvailableIcon.sprite = Resources.Load<Sprite> (string.Format ("Sprite/Laboratory/lab_icon{0}_on", g.gl.UserLaboratory [i].technology));
			// Developing slots use white text and show the developing overlay; updateTechItem then
			// writes the countdown and the fill.
			if (g.gl.UserLaboratory [i].develope_time > 0) {
				slot_items [i].textTopValue.color = Color.white;
				slot_items [i].textBottomValue.color = Color.white;
				slot_items [i].textTopValue.gameObject.SetActive (true);
				slot_items [i].textBottomValue.gameObject.SetActive (true);
				slot_items [i].imageDevelopingBackground.enabled = true;
				slot_items [i].imageDevelopingFrame.enabled = true;
				slot_items [i].imageUsingFrame.enabled = false;
				if (g.gl.Technology [tech_idx].duration > 0) {					
                    slot_items [i].textBottomValue.text = string.Format ("{0} {1}", g.gl.Technology [tech_idx].duration / 3600, g.sub_lang.getString("h"));
				} else if (g.gl.Technology [tech_idx].count > 0) {
					slot_items[i].textBottomValue.text = string.Format("x{0}", g.gl.Technology[tech_idx].count);
				}
				updateTechItem();
			}
			else if (g.gl.UserLaboratory [i].active_time > 0) {
				slot_items [i].textTopValue.color = new Color(0.9f, 1.0f, 0.0f, 1.0f);
				slot_items [i].textBottomValue.color = new Color(0.9f, 1.0f, 0.0f, 1.0f);
				slot_items [i].textTopValue.gameObject.SetActive (true);
				slot_items [i].textBottomValue.gameObject.SetActive (true);
				slot_items [i].imageDevelopingBackground.enabled = false;
				slot_items [i].imageDevelopingFrame.enabled = false;
				slot_items [i].imageUsingFrame.enabled = true;
				if (g.gl.Technology [tech_idx].duration > 0) {					
                    slot_items [i].textBottomValue.text = string.Format ("{0} {1}", g.gl.Technology [tech_idx].duration / 3600, g.sub_lang.getString("h"));
				} else if (g.gl.Technology [tech_idx].count > 0) {
					slot_items[i].textBottomValue.text = string.Format("x{0}", g.gl.Technology[tech_idx].count);
				}
				updateTechItem();
			}
			else if (g.gl.UserLaboratory [i].active_count > 0) {
				slot_items [i].textTopValue.color = Color.cyan;
				slot_items [i].textBottomValue.color = Color.cyan;
				slot_items [i].textTopValue.gameObject.SetActive (false);
				slot_items [i].textBottomValue.gameObject.SetActive (true);
				slot_items [i].imageDevelopingBackground.enabled = false;
				slot_items [i].imageDevelopingFrame.enabled = true;
				slot_items [i].imageUsingFrame.enabled = false;
				if (g.gl.Technology [tech_idx].duration > 0) {					
                    slot_items [i].textBottomValue.text = string.Format ("{0} {1}", g.gl.Technology [tech_idx].duration / 3600, g.sub_lang.getString("h"));
				} else if (g.gl.Technology [tech_idx].count > 0) {
					slot_items[i].textBottomValue.text = string.Format("{0} / {1}", g.gl.UserLaboratory [i].active_count, g.gl.Technology [tech_idx].count);
				}
				tech_items[tech_idx].imageAvailableMask.fillAmount = 1.0f;
			}
		}

		// A technology held in a slot copies that slot's state. Otherwise it is shown greyed with
		// a level requirement when it unlocks at the next building level, hidden when it unlocks
		// later, and shown as available when it is already unlocked.
		for (int i = 0; i < tech_items.Length; i++)
		{
			find_slot = false;
			for (int j = 0; j < g.gl.UserLaboratoryNum; j++) {
				if(i==g.gl.UserLaboratory[j].technology){
					find_slot = true;

					tech_items [i].gameObject.SetActive (true);
					tech_items[i].textRequiredLevelMsg.gameObject.SetActive(false);

					if (g.gl.UserLaboratory [j].develope_time > 0) {			
						tech_items[i].group.alpha = 1.0f;
						tech_items[i].textTopValue.color = Color.white;
						tech_items[i].textBottomValue.color = Color.white;
						tech_items [i].textTopValue.gameObject.SetActive (true);
						tech_items [i].textBottomValue.gameObject.SetActive (true);
						tech_items [i].imageDevelopingBackground.enabled = true;
						tech_items [i].imageDevelopingFrame.enabled = true;
						tech_items [i].imageUsingFrame.enabled = false;
						if (g.gl.Technology [i].duration > 0) {					
                            tech_items [i].textBottomValue.text = string.Format ("{0} {1}", g.gl.Technology [i].duration / 3600, g.sub_lang.getString("h"));
						} else if (g.gl.Technology [i].count > 0) {
							tech_items[i].textBottomValue.text = string.Format("x{0}", g.gl.Technology[i].count);
						}
						updateTechItem();
						// Refreshes the remaining-time panel for this slot; this only has an
						// effect while that panel is visible.
						updateTechItemInfo(j);
					}
					else if (g.gl.UserLaboratory [j].active_time > 0) {
						tech_items[i].group.alpha = 1.0f;
						tech_items[i].textTopValue.color = new Color(0.9f, 1.0f, 0.0f, 1.0f);
						tech_items[i].textBottomValue.color = new Color(0.9f, 1.0f, 0.0f, 1.0f);

						tech_items [i].textTopValue.gameObject.SetActive (true);
						tech_items [i].textBottomValue.gameObject.SetActive (true);
						tech_items [i].imageDevelopingBackground.enabled = false;
						tech_items [i].imageDevelopingFrame.enabled = false;
						tech_items [i].imageUsingFrame.enabled = true;
						if (g.gl.Technology [i].duration > 0) {					
                            tech_items [i].textBottomValue.text = string.Format ("{0} {1}", g.gl.Technology [i].duration / 3600, g.sub_lang.getString("h"));
						} else if (g.gl.Technology [i].count > 0) {
							tech_items [i].textBottomValue.text = string.Format ("x{0}", g.gl.Technology [i].count);
						}
						updateTechItem ();
						updateTechItemInfo(j);
					}
					else if (g.gl.UserLaboratory [j].active_count > 0) {
 						tech_items[i].group.alpha = 1.0f;
						tech_items[i].textTopValue.color = Color.cyan;
						tech_items[i].textBottomValue.color = Color.cyan;
						
						tech_items [i].textTopValue.gameObject.SetActive (false);
						tech_items [i].textBottomValue.gameObject.SetActive (true);
						tech_items [i].imageDevelopingBackground.enabled = false;
						tech_items [i].imageDevelopingFrame.enabled = true;
						tech_items [i].imageUsingFrame.enabled = false;
						if (g.gl.Technology [i].duration > 0) {					
                            tech_items [i].textBottomValue.text = string.Format ("{0} {1}", g.gl.Technology [i].duration / 3600, g.sub_lang.getString("h"));
						} else if (g.gl.Technology [i].count > 0) {
							tech_items [i].textBottomValue.text = string.Format ("{0} / {1}", g.gl.UserLaboratory [j].active_count, g.gl.Technology [i].count);
						}
						tech_items[i].imageAvailableMask.fillAmount = 1.0f;
					}
				}
			}
			
			if (find_slot) {
				continue;
			}
			// Unlocks at the next building level: visible but with an empty mask, grey text and a
			// "required level" message.
			if(tech_items[i].lab_lv == bldg.level + 1)
			{
				tech_items[i].group.alpha = 1.0f;
				
				tech_items [i].gameObject.SetActive (true);	
				tech_items[i].imageAvailableMask.fillAmount = 0.0f;
				tech_items[i].textTopValue.color = Color.gray;
				tech_items[i].textBottomValue.color = Color.gray;
				
				tech_items [i].textTopValue.gameObject.SetActive (false);
				tech_items [i].textBottomValue.gameObject.SetActive (true);
				tech_items [i].imageDevelopingBackground.enabled = false;
				tech_items [i].imageDevelopingFrame.enabled = false;
				tech_items [i].imageUsingFrame.enabled = false;
				if (g.gl.Technology [i].duration > 0) {					
                    tech_items [i].textBottomValue.text = string.Format ("{0} {1}", g.gl.Technology [i].duration / 3600, g.sub_lang.getString("h"));
				} else if (g.gl.Technology [i].count > 0) {
					tech_items [i].textBottomValue.text = string.Format ("x{0}", g.gl.Technology [i].count);
				}

				tech_items[i].textRequiredLevelMsg.gameObject.SetActive(true);
				tech_items[i].textRequiredLevelMsg.text = string.Format(g.sub_lang.getString("laboratory_required"), bldg.level+1);
				continue;
			}
			else if(tech_items[i].lab_lv > bldg.level)
			{		
				tech_items [i].gameObject.SetActive (false);
				continue;
			}
			
			tech_items[i].group.alpha = 1.0f;
			
			tech_items [i].gameObject.SetActive (true);
			tech_items[i].imageAvailableMask.fillAmount = 1.0f;
			tech_items[i].textTopValue.color = Color.white;
			tech_items[i].textBottomValue.color = Color.white;
			
			tech_items [i].textTopValue.gameObject.SetActive (false);
			tech_items [i].textBottomValue.gameObject.SetActive (true);
			tech_items [i].imageDevelopingBackground.enabled = false;
			tech_items [i].imageDevelopingFrame.enabled = false;
			tech_items [i].imageUsingFrame.enabled = false;
			if (g.gl.Technology [i].duration > 0) {					
                tech_items [i].textBottomValue.text = string.Format ("{0} {1}", g.gl.Technology [i].duration / 3600, g.sub_lang.getString("h"));
			} else if (g.gl.Technology [i].count > 0) {
				tech_items [i].textBottomValue.text = string.Format ("x{0}", g.gl.Technology [i].count);
			}

			tech_items[i].textRequiredLevelMsg.gameObject.SetActive(false);
			for(int j=0;j<g.gl.UserLaboratoryNum;j++){
				// Dims an available technology when a different technology of the same type
				// already sits in a slot. updateTechInfoPanel blocks developing it for the same
				// reason.
				if(g.gl.UserLaboratory[j].technology!=-1 && g.gl.UserLaboratory[j].technology != i && g.gl.Technology[g.gl.UserLaboratory[j].technology].type == g.gl.Technology[i].type){
					tech_items[i].group.alpha = 0.6f;
				}
			}
		}

		// Sizes the scroll area to the visible rows plus one: 12 visible items give 12/5+1 = 3
		// rows, and 10 also give 3. Row height comes from tech_items[0], so at least one item must
		// exist.
		int visible_tech_cnt = 0;
		for(int i = 0 ; i<tech_items.Length ; i++)
		{
			if (tech_items [i].gameObject.activeSelf) {
				visible_tech_cnt++;
			}
		}

		techScrollLayer.sizeDelta = new Vector2 (techScrollLayer.sizeDelta.x, tech_items [0].rt.sizeDelta.y * (visible_tech_cnt / 5 + 1));
	}
	
	/// <summary>
	/// For each developing slot, writes the remaining time and sets the developing mask to
	/// remaining/develop_time on both the tech item and the slot item. For example, 1800 of 3600
	/// seconds left fills 0.5. Slots active by time only get their countdown text.
	/// </summary>
	public void updateTechItem()
	{
		for (int i = 0; i < g.gl.UserLaboratoryNum; i++) {
			if (g.gl.UserLaboratory [i].develope_time > 0) {
                update_tech_idx = g.gl.UserLaboratory[i].technology;
				update_tech_max_time = g.gl.Technology [update_tech_idx].develop_time;
				tech_items [update_tech_idx].textTopValue.text = get_timer.getHourTimer(g.gl.UserLaboratory [i].develope_time);
				tech_items [update_tech_idx].imageDevelopingMask.fillAmount = (float)g.gl.UserLaboratory [i].develope_time / (float)update_tech_max_time;
				slot_items[i].textTopValue.text = get_timer.getHourTimer(g.gl.UserLaboratory [i].develope_time);
				slot_items[i].imageDevelopingMask.fillAmount = (float)g.gl.UserLaboratory [i].develope_time / (float)update_tech_max_time;
			}
			else if (g.gl.UserLaboratory [i].active_time > 0) {
                update_tech_idx = g.gl.UserLaboratory[i].technology;
				update_tech_max_time = g.gl.Technology [update_tech_idx].duration;
				tech_items [update_tech_idx].textTopValue.text = get_timer.getHourTimer(g.gl.UserLaboratory [i].active_time);
				slot_items[i].textTopValue.text = get_timer.getHourTimer(g.gl.UserLaboratory [i].active_time);
			}
		}
	}

	/// <summary>
	/// Updates the remaining-time panel for one slot, and returns at once while the panel is
	/// hidden. While developing, the slider shows elapsed progress: develop_time 3600 with 900 left
	/// gives 0.75. While active, it shows the remaining share of duration.
	/// </summary>
	public void updateTechItemInfo(int slot)
	{
		if (panel_remainTime.gameObject.activeSelf == false) {
			return;
		}
		if (g.gl.UserLaboratory [slot].develope_time > 0) {
            update_tech_idx = g.gl.UserLaboratory[slot].technology;
			update_tech_max_time = g.gl.Technology [update_tech_idx].develop_time;
			slider_remainTime.value = (float)(update_tech_max_time - g.gl.UserLaboratory [slot].develope_time) / (float)update_tech_max_time;
			text_remainTime.text = get_timer.getHourTimer(g.gl.UserLaboratory [slot].develope_time);
			// The instant price comes from the remaining seconds, so it falls as development goes
			// on. The text is only turned red here; updateTechInfoPanel resets it to white.
			instant_medal = g.SecondToMedal(g.gl.UserLaboratory [slot].develope_time);
			text_instantMedal.text = Currency.currency(instant_medal);
			text_instantMedal.rectTransform.sizeDelta = new Vector2(text_instantMedal.preferredWidth, text_instantMedal.rectTransform.sizeDelta.y);
			if (g.gl.User [0].medal < instant_medal) {
				text_instantMedal.color = Color.red;
			}
		}
		else if (g.gl.UserLaboratory [slot].active_time > 0) {
            update_tech_idx = g.gl.UserLaboratory[slot].technology;
			update_tech_max_time = g.gl.Technology [update_tech_idx].duration;
			slider_remainTime.value = (float)g.gl.UserLaboratory [slot].active_time / (float)update_tech_max_time;
			text_remainTime.text = get_timer.getHourTimer(g.gl.UserLaboratory [slot].active_time);
		}
	}

	public void OnTouchTechItem()
	{	
		if(g.gl != null)
		{
			g.gl.PlaySound_item_select();
		}

		// The index is parsed from the clicked object's name, so "LaboratoryTechItem7" yields 7.
		// Selecting the same item again does nothing.
		string tech_obj_name = EventSystem.current.currentSelectedGameObject.name;
		int tech_idx = int.Parse (tech_obj_name.Replace (tech_pref_name, string.Empty));
		
		if (select_tech == tech_idx) {
			return;
		}
		
		select_tech = tech_idx;

		for (int i = 0; i < tech_items.Length; i++) {
			if (i == select_tech) {
				tech_items [i].imageSelectedFrame.enabled = true;
			} else {
				tech_items [i].imageSelectedFrame.enabled = false;
			}
		}

		// Stores the selection in g.gmui.laboratoryTechInfoIndex; CloseVC resets that to -1.
		g.gmui.laboratoryTechInfoIndex = select_tech;
		updateTechInfoPanel ();
	}

	private void updateTechInfoPanel()
	{
		// infoActiveCheck hides all action buttons first, and the branches below turn back on only
		// the ones the current state allows.
		infoActiveCheck ();
		if (infoIsActive == false) {
			return;
		}
		// A develop_time of zero or less is shown as the localised "instant" label instead of a
		// timer.
		if (tech_items [select_tech].dev_time <= 0) {	
            text_developTime.text = g.sub_lang.getString("instant");
		}
		else {
			text_developTime.text = get_timer.getHourTimer(tech_items [select_tech].dev_time);
		}
		text_developGold.text = Currency.currency(tech_items [select_tech].dev_gold);
		text_developGold.rectTransform.sizeDelta = new Vector2(130.0f, text_developGold.rectTransform.sizeDelta.y);
		image_developGold.sprite = spriteGold;
		text_developDoctor.gameObject.SetActive (true);
		text_developDoctor.text = tech_items [select_tech].dev_doctor.ToString();
		text_instantDoctor.gameObject.SetActive (true);
		text_instantDoctor.text = tech_items [select_tech].dev_doctor.ToString();
		text_techMessage.text = tech_items [select_tech].msg;

		text_developGold.color = Color.white;
		text_developDoctor.color = Color.white;
		text_instantMedal.color = Color.white;
		text_instantDoctor.color = Color.white;
		// Red marks each resource the user is short of, checked against g.gl.User[0] for the
		// selected technology.
		if (g.gl.User [0].gold < g.gl.Technology [select_tech].develop_gold
			|| g.gl.User [0].doctor < g.gl.Technology [select_tech].doctor
			) {
			if (g.gl.User [0].gold < g.gl.Technology [select_tech].develop_gold) {
				text_developGold.color = Color.red;			
			}
			if (g.gl.User [0].doctor < g.gl.Technology [select_tech].doctor) {
				text_developDoctor.color = Color.red;
				text_instantDoctor.color = Color.red;
			}
		}
		// Stops any running fade so the doctor-shortage message doesn't stay visible after the
		// selection changes.
		canvasDoctorDeficitMsg.DOKill();
		canvasDoctorDeficitMsg.alpha = 0.0f;
		// find_tech state check
		find_slot = false;
		for (int i = 0; i < g.gl.UserLaboratoryNum; i++) {
			if (select_tech == g.gl.UserLaboratory [i].technology) {
				find_slot = true;
				image_selectTechIcon.sprite = Resources.Load<Sprite> (string.Format ("Sprite/Laboratory/lab_icon{0}_on", select_tech));
				// Developing: offers finishing now at a medal price. The doctor cost is hidden
				// because doctors were paid when development started.
				if (g.gl.UserLaboratory [i].develope_time > 0) {
					Debug.Log ("[ " + select_tech + " ] Info Developing...");
					panel_remainTime.gameObject.SetActive (true);
					text_remainTimeMsg.text = g.sub_lang.getString("developing");
					btn_instant.gameObject.SetActive (true);					
					instant_medal = g.SecondToMedal(g.gl.UserLaboratory [i].develope_time);
					text_instantMedal.text = Currency.currency(instant_medal);
					text_instantMedal.rectTransform.sizeDelta = new Vector2(text_instantMedal.preferredWidth, text_instantMedal.rectTransform.sizeDelta.y);
					if (g.gl.User [0].medal < instant_medal) {
						text_instantMedal.color = Color.red;
					}
					text_instantDoctor.gameObject.SetActive (false);
					SetGui.SetButtonEnable (btn_instant);
					updateTechItemInfo (i);
				}
				else if (g.gl.UserLaboratory [i].active_time > 0) {
					panel_remainTime.gameObject.SetActive (true);
					text_remainTimeMsg.text = g.sub_lang.getString("using");
					updateTechItemInfo (i);
					Debug.Log ("[ " + select_tech + " ] Info active time is " + g.gl.UserLaboratory [i].active_time);
				}
				else if (g.gl.UserLaboratory [i].active_count > 0) {
 					Debug.Log ("[ " + select_tech + " ] Info active count is " + g.gl.UserLaboratory [i].active_count);
					if (g.gl.Technology [select_tech].duration > 0) {
						btn_owned.gameObject.SetActive (false);
						btn_use.gameObject.SetActive (true);
						text_use.rectTransform.localPosition = Vector3.zero;
						text_usableCount.gameObject.SetActive (false);
					} else if (g.gl.Technology [select_tech].type == 1) {
						btn_owned.gameObject.SetActive (false);
						btn_use.gameObject.SetActive (true);
						text_use.rectTransform.localPosition = new Vector3 (0.0f, 20.0f);
						text_usableCount.gameObject.SetActive (true);
						text_usableCount.text = string.Format("{0} / {1}", g.gl.UserLaboratory [i].active_count, g.gl.Technology [select_tech].count);
					} else if (g.gl.Technology [select_tech].duration == 0) {
						btn_use.gameObject.SetActive (false);
						btn_owned.gameObject.SetActive (true);
						text_ownedCount.text = string.Format("{0} / {1}", g.gl.UserLaboratory [i].active_count, g.gl.Technology [select_tech].count);
					}
				}
			}
		}
		// Technologies already in a slot get no develop option, so the checks below only cover
		// technologies not yet held.
		if (find_slot) {
			return;
		}

		// Unlocks at the next level: shows the off icon and no develop or instant button.
		if (tech_items[select_tech].lab_lv == bldg.level + 1) {
				Debug.Log ("다음레벨에 언락됨");
				image_selectTechIcon.sprite = Resources.Load<Sprite> (string.Format ("Sprite/Laboratory/lab_icon{0}_off", select_tech));
				btn_develop.gameObject.SetActive (false);
				btn_instant.gameObject.SetActive (false);
		} else {
			image_selectTechIcon.sprite = Resources.Load<Sprite> (string.Format ("Sprite/Laboratory/lab_icon{0}_on", select_tech));

			find_slot = false;
			for (int i = 0; i < g.gl.UserLaboratoryNum; i++) {
				if(g.gl.UserLaboratory[i].technology==-1)
				{
					find_slot = true;
				}
			}
			// With no free slot and all three slots owned, no buttons appear. With fewer slots the
			// buttons stay, and OnTouchDevelop or OnTouchInstant then reports the missing slot.
			if (!find_slot) {
				Debug.Log("사용할수 있는 슬롯이 없음");
				if(g.gl.UserLaboratoryNum == 3)
				{
					Debug.Log("근데 꽉차서 구매할수도 음슴");
					return;
				}
			}

			// Any slot holding a technology of the same type blocks development, so no buttons are
			// shown.
			for(int i=0;i<g.gl.UserLaboratoryNum;i++)
			{
				if(g.gl.UserLaboratory[i].technology!=-1 && g.gl.Technology[g.gl.UserLaboratory[i].technology].type == g.gl.Technology[select_tech].type)
				{
					Debug.Log("다른연구소 슬롯에 똑같은 기술있음");
					return;
				}
			}

			// A type 5 technology costs medals (develop_medal) instead of gold. The medal sprite
			// replaces the gold icon, and no instant button appears. The price is kept in
			// instant_medal for OnTouchDevelop.
			if (g.gl.Technology [tech_items [select_tech].idx].type == 5) {
				Debug.Log ("Shield 개발가능");
				btn_develop.gameObject.SetActive (true);
				instant_medal = g.gl.Technology [tech_items [select_tech].idx].develop_medal;
				text_developGold.text = Currency.currency(instant_medal);
				image_developGold.sprite = spriteMedal;
				text_developGold.rectTransform.sizeDelta = new Vector2(text_developGold.preferredWidth, text_developGold.rectTransform.sizeDelta.y);
				if (g.gl.User [0].medal < instant_medal) {
					text_developGold.color = Color.red;
				}
				text_developDoctor.gameObject.SetActive (false);
			} else {
				// 개발 가능한 상태로 열림
				Debug.Log ("개발가능한 상태");
				btn_develop.gameObject.SetActive (true);
                btn_instant.gameObject.SetActive(true);
                // Instant price = GoldToMedal(develop gold) + SecondToMedal(develop time).
                instant_medal = g.GoldToMedal(g.gl.Technology[select_tech].develop_gold) + g.SecondToMedal(g.gl.Technology[select_tech].develop_time);
                text_instantMedal.text = Currency.currency(instant_medal);
                text_instantMedal.rectTransform.sizeDelta = new Vector2(120.0f, text_instantMedal.rectTransform.sizeDelta.y);
                if (g.gl.User[0].medal < instant_medal)
                {
                    text_instantMedal.color = Color.red;
                }
            }
        }
	}

	void infoActiveCheck()
	{
		// Shows the info panel only when something is selected, and always hides every action
		// button so updateTechInfoPanel can choose them again.
		if (select_tech == -1) {
			panel_labInfo.gameObject.SetActive(false);
			infoIsActive = false;
		} else if (infoIsActive == false && select_tech > -1) {
			panel_labInfo.gameObject.SetActive(true);
			infoIsActive = true;
		}
		btn_develop.gameObject.SetActive(false);
		btn_use.gameObject.SetActive(false);
		btn_owned.gameObject.SetActive(false);
		panel_remainTime.gameObject.SetActive(false);
		text_usableCount.gameObject.SetActive (false);
		btn_instant.gameObject.SetActive(false);
	}

	public void OnTouchTechSlotItem()
	{
		// Turns the slot index parsed from the name into the technology that slot holds, then
		// selects it like a grid item.
		string tech_slot_name = EventSystem.current.currentSelectedGameObject.name;
		int tech_slot_idx = int.Parse (tech_slot_name.Replace (slot_pref_name, string.Empty));
		tech_slot_idx = g.gl.UserLaboratory [tech_slot_idx].technology;
		if (select_tech == tech_slot_idx) {
			return;
		}

		selectTech (tech_slot_idx);
	}

	public void selectTech(int idx)
	{
		Debug.Log ("OnClick " + idx);
		select_tech = idx;
		
		for (int i = 0; i < tech_items.Length; i++) {
			if (i == select_tech) {
				tech_items [i].imageSelectedFrame.enabled = true;
			} else {
				tech_items [i].imageSelectedFrame.enabled = false;
			}
		}
		
		g.gmui.laboratoryTechInfoIndex = select_tech;
		updateTechInfoPanel ();
	}

	public void CloseVC()
	{
		// Undoes what OpenVC set up. Because bldg is cleared, the next OpenVC needs bldg assigned
		// again.
		g.vc_count--;
		g.gmui.updateDirectionLight();
		bldg = null;
		select_tech = -1;
		g.gmui.laboratoryFuncVCIndex = -1;
		g.gmui.laboratoryTechInfoIndex = -1;
		gameObject.SetActive (false);
	}

	public void OnTouchClose()
	{
		if(g.gl != null)
		{
			g.gl.PlaySound_menu_close_cancel();
		}
		CloseVC ();
	}

	public void OnTouchAddSlot()
	{
		// Price of the next slot by the slot number it would become: with 1 slot the cost is 100,
		// with 2 it is 200, and in any other case it is 0. The confirmation is answered in
		// closeMessageYes, which checks medals against g.DisplayMedal.
		expand_slot_cost = 0;
		switch (g.gl.UserLaboratoryNum + 1) {
		case 2:
			expand_slot_cost = SECOND_LAB_SLOT_COST;
			break;
		case 3:
			expand_slot_cost = THIRD_LAB_SLOT_COST;
			break;
		}
		g.DisplayMedal = expand_slot_cost;
		showMessageBox(4, 64);
	}

	//기술 개발하기
	public void OnTouchDevelop()
	{
		// Checks, in order, doctors (with a fading message and no request), then the first free
		// slot (technology < 0). A type 5 technology then needs enough medals for the price left
		// by updateTechInfoPanel, and a confirmation leads to DevelopTech through closeMessageYes.
		// Any other technology gets the shortfalls passed to IfLackOfResources, where positive
		// values mean a shortfall, and develops at once when it returns false.
		Debug.Log ("OnTouchDevelop " + select_tech);
		is_developing = false;
		if (g.gl.User [0].doctor < g.gl.Technology [select_tech].doctor) {
			Debug.Log("박사부족");
			fadeInDoctorDeficitMessage();
			return;
		}

		// 사용 가능한 슬롯 체크
        // 슬롯을 꽉 채워 사용할수 없는 상태면 "슬롯이 부족합니다." 메시지 
		slot_idx = -1;
		for (int i = 0; i < g.gl.UserLaboratoryNum; i++) {
			if (slot_idx == -1) {
				if (g.gl.UserLaboratory [i].technology < 0) {
					slot_idx = i;
				}
			}
		}
		if (slot_idx == -1) {
			Debug.Log("슬롯부족");
			showMessageBox (2, 65);
			return;
		}
		
		if (g.gl.Technology [select_tech].type == 5) {
			if (g.gl.User [0].medal < instant_medal) {
				showMessageBox (MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
				return;
			} else {
				g.DisplayMedal = instant_medal;
				showMessageBox (4, 117);
			}
		} else if (!IfLackOfResources (g.gl.Technology [select_tech].develop_gold - g.gl.User [0].gold, 0, g.gl.Technology [select_tech].doctor - g.gl.User [0].doctor)) {
			is_instant = false;
			DevelopTech();
		}
	}
	
	public void OnTouchInstant()
	{
		// Two cases. If select_tech is developing in a slot, the price is the medal value of the
		// seconds left, and no doctor or slot check is needed. Otherwise it is a fresh instant
		// development that needs doctors, the full instant price and a free slot. Both cases ask
		// for confirmation and finish in DevelopTech with is_instant set.
		is_developing = false;		
		slot_idx = -1;
		for (int i = 0; i < g.gl.UserLaboratoryNum; i++) {
			if(g.gl.UserLaboratory[i].technology == select_tech && g.gl.UserLaboratory[i].develope_time > 0)	{
				is_developing = true;
				slot_idx = i;
			}
		}

		if (is_developing) {
			instant_medal = g.SecondToMedal (g.gl.UserLaboratory [slot_idx].develope_time);			
			if (g.gl.User [0].medal < instant_medal) {
				showMessageBox (MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
				return;
			} else {
                is_instant = true;
                // The remaining seconds are handed over with the price, for the confirmation
                // message.
                g.DisplayMedalTimer = g.gl.UserLaboratory[slot_idx].develope_time;
                g.DisplayMedal = instant_medal;
                showMessageBox (4, 57);
			}
		} else {
			if (g.gl.User [0].doctor < g.gl.Technology [select_tech].doctor) {
				fadeInDoctorDeficitMessage();	
				return;
			}
			instant_medal = g.GoldToMedal (g.gl.Technology [select_tech].develop_gold) + g.SecondToMedal (g.gl.Technology [select_tech].develop_time);			
			if (g.gl.User [0].medal < instant_medal) {
				showMessageBox (MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
				return;
			}

			//사용가능한 슬롯이 있는지 체크
			slot_idx = -1;
			for (int i = 0; i < g.gl.UserLaboratoryNum; i++) {
				if (slot_idx == -1) {
					if (g.gl.UserLaboratory [i].technology < 0) {
						slot_idx = i;
					}
				}
			}
			if (slot_idx == -1) {
				Debug.Log("슬롯부족");
				showMessageBox (2, 65);
				return;
			}
			is_instant = true;
            g.DisplayMedal = instant_medal;
            showMessageBox (4, 57);
		}
	}

	public void ExpandLabSlot() 
	{
		// Sends only the account fields, joined with the "` " separator that the replies also use.
		string message = string.Format ("{0}` {1}", g.gl.UserID, g.gl.Passwd);
		request_idx = REQUEST.EXPAND_LAB_SLOT;
		RequestToServer("building/expand_lab_slot.php", message);
	}

	/// <summary>
	/// All three branches call develop_tech_2.php with seven fields: slot, technology, instant
	/// medals, required medals, gold to cover, user ID and password. Only the instant branch sends
	/// a medal price in the third field. Type 5 sends zeros but sets is_instant, so its reply is
	/// handled as instant: it charges g.DisplayMedal and fills the slot at once. The normal branch
	/// passes g.RequiredMedal and g.LackGold.
	/// </summary>
	public void DevelopTech()
	{
		if (is_instant) {
			string message = string.Format ("{0}` {1}` {2}` {3}` {4}` {5}` {6}", slot_idx, select_tech, instant_medal, 0, 0, g.gl.UserID, g.gl.Passwd);
			request_idx = REQUEST.DEVELOP_TECH_1;
			RequestToServer("building/develop_tech_2.php", message);
		}
		else if (g.gl.Technology [select_tech].type == 5) {
			is_instant = true;
			string message = string.Format ("{0}` {1}` {2}` {3}` {4}` {5}` {6}", slot_idx, select_tech, 0, 0, 0, g.gl.UserID, g.gl.Passwd);
			request_idx = REQUEST.DEVELOP_TECH_1;
			RequestToServer("building/develop_tech_2.php", message);
		}
		else {
			string message = string.Format ("{0}` {1}` {2}` {3}` {4}` {5}` {6}", slot_idx, select_tech, 0, g.RequiredMedal, g.LackGold, g.gl.UserID, g.gl.Passwd);
			request_idx = REQUEST.DEVELOP_TECH_1;
			RequestToServer("building/develop_tech_2.php", message);
		}
	}
	
	public void UseTech()
	{
		// Uses the technology in slot_idx; the second field is always "0".
		string message = string.Format ("{0}` {1}` {2}` {3}", slot_idx, "0", g.gl.UserID, g.gl.Passwd);
		request_idx = REQUEST.USE_TECH;
		RequestToServer("building/use_tech.php", message);
	}
	
	public void OnTouchUse()
	{
		// Works on the first slot holding select_tech and returns quietly if there is none.
		Debug.Log ("OnTouchUse");
		slot_idx = -1;
		for (int i = 0; i < g.gl.UserLaboratoryNum; i++) {
			if (slot_idx == -1) {
				if (g.gl.UserLaboratory [i].technology == select_tech) {
					slot_idx = i;
				}
			}
		}
		
		if (slot_idx == -1) {
			return;
		}
		
		// Type 1 is used through g.moneyVC after this screen closes. It is blocked while
		// g.bdm.fake_cc_idx is set.
		if (g.gl.Technology [g.gl.UserLaboratory [slot_idx].technology].type == 1) {
			if (g.bdm.fake_cc_idx > -1) {
				//공사중엔 인포로 무브 안됨.
				showMessageBox (2, 115);
				return;
			}
			
			CloseVC ();
			g.moneyVC.select_slot = slot_idx;
			g.moneyVC.useTechSlotItem ();
			return;
		}
		
		// Returns without a request if any type 3 slot, this one included, still has time left.
		if (g.gl.Technology [g.gl.UserLaboratory [slot_idx].technology].type == 3) {
			for (int i = 0; i < g.gl.UserLaboratoryNum; i++) {
				if (g.gl.UserLaboratory [i].technology > -1) {
					if (g.gl.Technology [g.gl.UserLaboratory [i].technology].type == 3) {
						if (g.gl.UserLaboratory [i].active_time > 0) {
							Debug.Log ("아이언,스텔스 사용할때 연구소에서 아이언 사용중이면 덮을꺼냐고 물어보고 아니면 리턴");
							return;
						}
					}
				}
			}
		}

		// For type 5, an active shield is confirmed first (message 116, then UseTech in
		// closeMessageYes). With no shield left, UseTech runs at once.
		if (g.gl.Technology [select_tech].type == 5) {
			if (g.gl.User [0].shield > 0) {
				showMessageBox (MessageBoxType.OK_CANCEL, 116);
				Debug.Log ("사용중인 쉴드가 있으니 없앨건지 한번 물어봄");
				return;
			} else {
				UseTech ();
			}
		} else {
			UseTech ();
		}
	}
	/// <summary>
	/// Fades in over half of ui_tween_time, then fades out over the same time after a one-second
	/// pause.
	/// </summary>
	private void fadeInDoctorDeficitMessage()
	{
		canvasDoctorDeficitMsg.DOKill ();
		canvasDoctorDeficitMsg.DOFade (1.0f, g.gmm.ui_tween_time / 2.0f).OnComplete(fadeOutDoctorDeficitMessage);
	}
	private void fadeOutDoctorDeficitMessage()
	{
		canvasDoctorDeficitMsg.DOFade (0.0f, g.gmm.ui_tween_time / 2.0f).SetDelay(1.0f);
	}

	protected override void closeMessageYes()
	{
		base.closeMessageYes ();
		// Index 43 develops normally once g.RequiredMedal is affordable, using the values that
		// DevelopTech sends.
		if (g.gl.MessageIndex == 43) {
			if (g.gl.User [0].medal < g.RequiredMedal) {
				showMessageBox (MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
			} else {
				is_instant = false;
				DevelopTech ();
			}
		} 

		else if (g.gl.MessageIndex == 64) {
			if (g.gl.User [0].medal < g.DisplayMedal) {
				showMessageBox (MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
			} else {
				ExpandLabSlot ();
			}
		}

		else if (g.gl.MessageIndex == 57) {
				is_instant = true;
				DevelopTech ();
		} 
		else if (g.gl.MessageIndex == MessageMgr.MessageText.FULL_USER_MEDAL) {
			CloseVC ();
			LoadInAppVC ();
		} else if (g.gl.MessageIndex == 116) {
			UseTech ();
		} else if (g.gl.MessageIndex == 117) {
			is_instant = false;
			DevelopTech ();
		}
	}
	
	protected override void ResponseFromServer(string content)
	{
		// Each reply is split on "` ", and success is read only from the last token.
		if (request_idx == REQUEST.DEVELOP_TECH_1)
		{
			string[] splitContent = System.Text.RegularExpressions.Regex.Split(content, "` ");
			if (splitContent[splitContent.Length - 1].Equals("develop_tech_ok"))
			{
			
				if (is_instant) {
					g.gl.PlaySound_item_select();
					// An instant purchase charges g.DisplayMedal, and charges doctors only for a
					// fresh development. The slot is filled at once with the technology's full use
					// count.
					g.gl.User [0].medal -= g.DisplayMedal;
					if (!is_developing) {
						g.gl.User [0].doctor -= g.gl.Technology [select_tech].doctor;
					}
					g.gl.UserLaboratory [slot_idx].technology = select_tech;
					g.gl.UserLaboratory [slot_idx].develope_time = 0;
					g.gl.UserLaboratory [slot_idx].active_count = g.gl.Technology [g.gl.UserLaboratory [slot_idx].technology].count;

					// Achievement 5 advances one step per purchase, and only in order: type 2 from
					// 0 to 1, type 3 from 1 to 2, type 5 from 2 to 3, and type 7 from 3 to 4.
					if (g.gl.UserLaboratory [slot_idx].technology >= 0) {
						if (g.gl.Achievement [5].value == 0 && g.gl.Technology [g.gl.UserLaboratory [slot_idx].technology].type == 2) {
							g.gl.Achievement [5].value = 1;
			                } else if (g.gl.Achievement [5].value == 1 && g.gl.Technology [g.gl.UserLaboratory [slot_idx].technology].type == 3) {
							g.gl.Achievement [5].value = 2;
			                } else if (g.gl.Achievement [5].value == 2 && g.gl.Technology [g.gl.UserLaboratory [slot_idx].technology].type == 5) {
							g.gl.Achievement [5].value = 3;							
						} else if (g.gl.Achievement [5].value == 3 && g.gl.Technology [g.gl.UserLaboratory [slot_idx].technology].type == 7) {
							g.gl.Achievement [5].value = 4;
						}
						// Flags a new achievement when the computed progress passes the stored
						// progress.
						if (g.AchievementProgressCheck (5) > g.gl.Achievement [5].progress) {
							g.gl.IsNewAchievement = true;
							if (g.moneyVC != null) {
								g.moneyVC.updateNewMark ();
							}
						}
					}
					
				} else {
                    g.gl.PlaySound_doctor_collect();
					// Gold first rises by g.LackGold, then falls by develop_gold. With 300 gold, a
					// cost of 500 and LackGold 200, the result is 300 + 200 − 500 = 0.
					g.gl.User [0].gold += g.LackGold;
					g.gl.User [0].medal -= g.RequiredMedal;
					g.gl.UserLaboratory [slot_idx].technology = select_tech;
					// Development starts from the full develop_time, and the mask starts full.
					g.gl.UserLaboratory [slot_idx].develope_time = g.gl.Technology [select_tech].develop_time;
					tech_items[select_tech].imageDevelopingMask.fillAmount = 1.0f;
					g.gl.User [0].gold -= g.gl.Technology [select_tech].develop_gold;
					g.gl.User [0].doctor -= g.gl.Technology [select_tech].doctor;			
				}

				// Redraws this screen and the money screen, since both show the slots.
				updateVC ();
				updateTechInfoPanel ();
				g.moneyVC.updateMoneyVC ();
				g.moneyVC.updateTechSlot();
			}
			else
			{
				ShowNetworkErrorMsg(content);
			}
		}	
		else if (request_idx == REQUEST.USE_TECH)
		{			
			string[] splitContent = System.Text.RegularExpressions.Regex.Split(content, "` ");
			if (splitContent[splitContent.Length - 1].Equals("use_tech_ok"))
			{
				// One use is consumed. A timed technology starts its full duration; type 3
				// refreshes the model of the building at g.bdm.cc_idx, and type 5 copies the time
				// into the user's shield.
				g.gl.UserLaboratory[slot_idx].active_count--;
				if (g.gl.Technology [select_tech].duration > 0) {
					g.gl.UserLaboratory[slot_idx].active_time = g.gl.Technology [select_tech].duration;
					if(g.gl.Technology [select_tech].type == 3)
					{
						g.bdm.building_list[g.bdm.cc_idx].setBuildingModel();
					}
					else if(g.gl.Technology [select_tech].type == 5)
					{
						g.gl.User[0].shield = g.gl.UserLaboratory[slot_idx].active_time;
						g.moneyVC.initShieldTime();
					}
				}
				else if (g.gl.Technology [select_tech].duration == 0) {
					g.gl.UserLaboratory[slot_idx].active_time = 0;			
				} 
				// The slot empties once no uses and no time remain. For example, a counted
				// technology with 1 use left frees its slot after this reply.
				if (g.gl.UserLaboratory [slot_idx].active_count == 0 && g.gl.UserLaboratory [slot_idx].active_time == 0) {
					g.gl.UserLaboratory [slot_idx].technology = -1;
				}
				updateVC();
				updateTechInfoPanel();
				g.moneyVC.updateTechSlot();
			}
			else
			{
				ShowNetworkErrorMsg(content);
			}
		}
		else if (request_idx == REQUEST.EXPAND_LAB_SLOT)
		{
			string[] splitContent = System.Text.RegularExpressions.Regex.Split(content, "` ");
			if (splitContent[splitContent.Length - 1].Equals("expand_lab_slot_ok"))
			{
				g.gl.PlaySound_reward_collect();
				// The new slot goes at index UserLaboratoryNum, so UserLaboratory must already
				// have room for it. It starts empty, and then the count grows.
				g.gl.UserLaboratory[g.gl.UserLaboratoryNum].idx = g.gl.UserLaboratoryNum;
				g.gl.UserLaboratory[g.gl.UserLaboratoryNum].technology = -1;
				g.gl.UserLaboratory[g.gl.UserLaboratoryNum].develope_time = 0;
				g.gl.UserLaboratory[g.gl.UserLaboratoryNum].active_count = 0;
				g.gl.UserLaboratory[g.gl.UserLaboratoryNum].active_time = 0;
				g.gl.UserLaboratoryNum++;

				// This local copy works out the price from the new count, which matches
				// OnTouchAddSlot's count+1. The medals are then deducted here.
				int expand_slot_cost = 0;
				switch (g.gl.UserLaboratoryNum) {
				case 2:
					expand_slot_cost = SECOND_LAB_SLOT_COST;
					break;
				case 3:
					expand_slot_cost = THIRD_LAB_SLOT_COST;
					break;
				}

				g.gl.User [0].medal -= expand_slot_cost;
				g.moneyVC.updateMoneyVC ();
				updateVC();
				updateTechInfoPanel();
				g.moneyVC.updateTechSlot();
			}
			else
			{
				ShowNetworkErrorMsg(content);
			}
		}
	}
}

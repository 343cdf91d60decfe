/*
 * Drives a hangar panel that lists the user's bombers in a horizontal strip, shows the stats of
 * the selected one, and sends repair, stealth, removal and instant-repair requests to the server.
 * The strip holds at most max_display_scroll_num item views. Each view's GameObject name holds the
 * index into g.gl.UserBomber that it shows, and scrollViewDidScroll with UpdateScrollList recycles
 * views from one end to the other and renames them. Each action stores its kind in request_idx
 * before RequestToServer, and ResponseFromServer reads that field to decide how to parse the reply
 * and update local state. Confirmation dialogs come back through closeMessageYes, which routes on
 * g.gl.MessageIndex. bldg and bldgInside must be set before OpenVC, which calls InitVC once on
 * first use.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine.UI;

using Etc.Classes.Lang;

public class HangarFuncVC : NetworkObject, UnityEngine.EventSystems.IBeginDragHandler {
	/// <summary>
	/// Horizontal spacing between neighbouring item views, in layout units. It is also the divisor
	/// that turns scrolled distance into an item position in scrollViewDidScroll.
	/// </summary>
	private const float scroll_item_distance = 120f;
	/// <summary>
	/// Upper bound on instantiated item views. UpdateScrollList adds or subtracts this count from a
	/// recycled view's name, because the view jumps past every other view.
	/// </summary>
	private const int max_display_scroll_num = 12;
	/// <summary>
	/// Duration in seconds of each shutter tween in the open and close sequences.
	/// </summary>
	private const float ani_time = 0.25f;

	/// <summary>
	/// Kind of the request last sent. ResponseFromServer branches on it to choose the expected
	/// success token and the local state update.
	/// </summary>
	private enum REQUEST {
		REPAIR,
		STEALTH,
        REPAIR_ALL,
        REMOVE_BOMBER,
        INSTANT_REPAIR_BOMBER,
	}
	
    /// <summary>
    /// Set by the caller before OpenVC. SetBuildingInfo reads its level and model, the tutorial
    /// path unselects it, and completeOpenAnimation passes its model to bldgInside.
    /// </summary>
    [HideInInspector]
	public Building bldg;                // Private Hangar instance that is Being Selected.
    /// <summary>
    /// Receives the bomber model through SetBomberFBX, and is enabled or disabled by the open and
    /// close animation callbacks.
    /// </summary>
    [HideInInspector]
	public BuildingInside bldgInside;    // BuildingInside instance for this SubVC.

	/// <summary>
	/// Index 0 is the normal item background and index 1 the highlighted one. SelectBomber finds
	/// the previous highlight by comparing against index 1.
	/// </summary>
	public Sprite[] sprite_hangar_content;
	/// <summary>
	/// Gauge sprites chosen by SetHpGauge: 0 at 100 percent or more, 1 from 60 to below 100, 2
	/// below 60.
	/// </summary>
	public Sprite[] sprite_graph;
	/// <summary>
	/// Indexed by the type value read from g.gl.Bomber[model, 1] in SelectBomber.
	/// </summary>
	public Sprite[] sprite_model_bomb;
	public GameObject hangar_content_prefab;
	public RectTransform scrolling_layer;
	public RectTransform vc_canvas;
	public RectTransform panel_top;
	public RectTransform panel_shutter;
	public RectTransform panel_center;
	public RectTransform panel_bottom;
	/// <summary>
	/// Top panel tween targets: InitVC places the panel at the start point, and the open animation
	/// moves it to the end point.
	/// </summary>
	public RectTransform _topStartPoint, _topEndPoint;
	/// <summary>
	/// Shutter tween targets. InitVC recomputes the start point from the shutter's own size.
	/// </summary>
	public RectTransform _shutterStartPoint, _shutterEndPoint;
	public Text text_bldgLevel;
	public Text text_bldgName;
	public Text text_capacity;
	public Image image_model_bomb;
	public Text text_model_name;
	public Text text_model_level;
	public Text text_model_attack;
	public Text text_model_defence;
	public Text text_model_population;
	public Text text_model_bombs;
	public Text text_model_detail;
	public Button button_model_repair;
	public Button button_all_repair;
	public Button button_instant_repair;
    public Image image_repair_cost;
    public Text text_repair_cost;
    public Text text_repair;
    public Text text_all_repair;
    public Text text_all_repair_cost;
    public Text text_instant_repair;
    public Text text_instant_repair_cost;
	public Text text_repair_time;
	public Button button_model_stealth;
	public Text text_remain_stealth;
	public Text text_remove;

    /// <summary>
    /// Loaded in InitVC and used by SelectBomber to look up bomber descriptions by model.
    /// </summary>
    Lang lang_mgr;

    /// <summary>
    /// Item views in left-to-right screen order. UpdateScrollList keeps this order by moving a
    /// recycled entry to the matching end of the list, so index 0 is always the leftmost view.
    /// </summary>
    List<HangarContent> hangar_contents;
    
    /// <summary>
    /// Local position of the scrolling layer right after the list is rebuilt. scrollViewDidScroll
    /// measures the scrolled distance from here.
    /// </summary>
    Vector3 begin_drag_position;
    /// <summary>
    /// Number of bombers the strip represents. It can exceed the number of item views, and the
    /// layer's width is sized from it.
    /// </summary>
    int total_item_num;
    /// <summary>
    /// Bomber index shown by the leftmost view (hangar_contents[0]), used to decide when to recycle
    /// views.
    /// </summary>
    int start_main_idx;
    /// <summary>
    /// Index into g.gl.UserBomber of the selected bomber, or -1 for none. OnTouchClose resets it,
    /// so OpenVC then selects index 0.
    /// </summary>
    int selected_bomber = -1;

    /// <summary>
    /// Gold price for repairing the selected bomber, computed in ChangeRepairButton. OnTouchRepair
    /// checks it against gold, and the REPAIR reply subtracts it.
    /// </summary>
    int repair_cost;
    /// <summary>
    /// Recomputed when the index 42 confirmation is accepted, then subtracted from gold on the
    /// REPAIR_ALL reply.
    /// </summary>
    int repair_all_cost;
    /// <summary>
    /// Medal price shown on the instant-repair button. It is refreshed by UpdateView and
    /// ChangeRepairButton, and becomes the amount the instant request sends.
    /// </summary>
    int display_instant_medal;
    /// <summary>
    /// Copy of display_instant_medal taken when the instant request is sent. The reply subtracts
    /// this copy, so a later price refresh cannot change the amount charged locally.
    /// </summary>
    int calculated_instant_medal;

    /// <summary>
    /// Makes OpenVC run InitVC only on its first call.
    /// </summary>
    bool is_init = false;
    /// <summary>
    /// Tells the index 43 branch of closeMessageYes whether to resend the single repair or the
    /// repair-all request.
    /// </summary>
    bool is_all_repair_order = false;

    REQUEST request_idx;
    /// <summary>
    /// Laboratory slot picked by OnTouchStealth. The STEALTH reply writes the bomber into this
    /// slot's entries.
    /// </summary>
    int stealth_laboratory_slot_index = -1;
	
	/// <summary>
	/// The object is activated briefly so panel layout can be set, then deactivated again. The top
	/// panel goes to its start point, the center and bottom panels are hidden, and the shutter is
	/// parked above its current place.
	/// </summary>
	public void InitVC(){
		hangar_contents = new List<HangarContent>();
		//Show VC In Order To Set Initial SetUp
		gameObject.SetActive(true);
		
	    panel_top.anchoredPosition = _topStartPoint.anchoredPosition;
		
		panel_center.gameObject.SetActive(false);
		panel_bottom.gameObject.SetActive(false);
		
		panel_shutter.gameObject.SetActive(true);
		
		panel_shutter.anchorMin = new Vector2(0.5f, 1f);
		panel_shutter.anchorMax = new Vector2(0.5f, 1f);
		panel_shutter.sizeDelta = new Vector2(1280f, 960f);
		// The start point lies one full shutter height above the shutter's current anchored
		// position. For example, at y = 0 the start point is y = 960, so tweening to it lifts the
		// shutter by its whole height.
		_shutterStartPoint.anchoredPosition = new Vector2(panel_shutter.anchoredPosition.x, panel_shutter.anchoredPosition.y + panel_shutter.sizeDelta.y);
        panel_shutter.anchoredPosition = _shutterStartPoint.anchoredPosition;

		gameObject.SetActive(false);

		// Bomber descriptions come from the file named for the current g.gl.Language.
		lang_mgr = new Lang("Data/bomber_name", string.Format("description_{0}", g.gl.Language));
	}

	/// <summary>
	/// Order matters: InitVC, activation, building info, then SetBomberList, which creates the item
	/// views. The open animation starts after that, and the selection step below reads
	/// hangar_contents[0].
	/// </summary>
	public void OpenVC(){
		g.hangar_vc = this;

		//Initialize SubVC
		if(this.is_init == false){
			this.InitVC();
			this.is_init = true;
		}

		//Show SubVC
		gameObject.SetActive(true);
		SetBuildingInfo();
		SetBomberList();
		StartCoroutine(startOpenAnimation());

		if (g.gl.TutorialOn) {
			g.bdm.unSelectBuilding(bldg.gameObject);
			bldg.destroyTutorialBuildingFocus();
            // The tutorial step is chosen by comparing the first bomber's health with its model's
            // full health at the user's level: full health gives 42, otherwise 41.
            if (g.gl.UserBomber[0].health >= g.gl.Bomber[g.gl.UserBomber[0].model, g.gl.UserBomberLevel[g.gl.UserBomber[0].model]].health)
            {
                g.gl.TutorialIdx = 42;
            }
            else
            {
                g.gl.TutorialIdx = 41;
            }
			g.tutorial.updateView();
		}

        // With at least one bomber, the previous selection is restored, or index 0 is selected
        // when none exists. The first view's background is the one passed for highlighting in both
        // cases.
        if (g.gl.UserBomberNum > 0)
        {
            if (selected_bomber < 0)
            {
                SelectBomber(hangar_contents[0].background, 0);
            }
            else
            {
                SelectBomber(hangar_contents[0].background, selected_bomber);
            }
        }
	}

	/// <summary>
	/// Refreshes the selected bomber's countdown and the repair progress of every view whose bomber
	/// is repairing. When is_complete_repair is true, it also rebuilds the buttons and all views.
	/// The instant price is recomputed on every call, since remaining repair times shrink.
	/// </summary>
	public void UpdateView(bool is_complete_repair){
		//This Function Call In update() In GameManager
		if (selected_bomber >= 0) {
            text_repair_time.text = get_timer.getHourTimer(g.gl.UserBomber[selected_bomber].repair_time);
		}
		for(int i=0; i < hangar_contents.Count; ++i){
            // The view's name is the bomber index it shows, not its position in hangar_contents.
            int list_idx = int.Parse(hangar_contents[i].name);

            if (g.gl.UserBomber[list_idx].repair_time > 0)
            {
                // Progress percent is ceil((1 - remaining / producing_time) * 100). For example,
                // 300 remaining of 1200 gives 75, which SetHpGauge draws like a health value.
                float ratio = (float)(Mathf.CeilToInt(((float)1 - (float)g.gl.UserBomber[list_idx].repair_time / (float)g.gl.Bomber[g.gl.UserBomber[list_idx].model, g.gl.UserBomberLevel[g.gl.UserBomber[list_idx].model]].producing_time) * 100));
				hangar_contents[i].bomber_repair_time.text = get_timer.getHourTimer(g.gl.UserBomber[int.Parse(hangar_contents[i].name)].repair_time);
				SetHpGauge(ratio, i);
			}
		}

		if(is_complete_repair){
			ChangeRepairButton(selected_bomber);
			UpdateScrollView();
		}
        display_instant_medal = ChangeInstantRepairCost();
        text_instant_repair_cost.text = Currency.currency(display_instant_medal);
    }

	/// <summary>
	/// Called when a bomber is added, this widens the layer by one slot. A new view is created only
	/// while total_item_num is below the view limit; it is named with the next view index and grows
	/// from one tenth to full scale over 0.5 seconds. Past the limit, only the width grows, and
	/// recycling reaches the new bomber.
	/// </summary>
	public void AddPrefabItem(){
		scrolling_layer.sizeDelta = new Vector2((total_item_num + 1) * scroll_item_distance, scrolling_layer.rect.height);
		if(total_item_num < max_display_scroll_num){
			RectTransform new_prefab = Instantiate(hangar_content_prefab).GetComponent<RectTransform>();
			new_prefab.SetParent(scrolling_layer);
			new_prefab.localScale = Vector3.one / 10;
			new_prefab.name = hangar_contents.Count.ToString();
			new_prefab.anchoredPosition = Vector2.zero;
			// The view's x is scroll_item_distance times its position; the fourth view (index 3)
			// sits at 360.
			new_prefab.anchoredPosition = new Vector2(new_prefab.anchoredPosition.x + scroll_item_distance * hangar_contents.Count, new_prefab.anchoredPosition.y);
			new_prefab.transform.DOScale(Vector3.one, 0.5f);
			hangar_contents.Add(new_prefab.GetComponent<HangarContent>());
		}
		total_item_num++;
		SetBuildingInfo();
        UpdateScrollView();
    }

	/// <summary>
	/// Fills the building header and the capacity text. The capacity text is the summed population
	/// of every bomber at its model's user level over the hangar capacity; bombers with population
	/// 3 and 5 and a capacity of 20 show "8/20".
	/// </summary>
	void SetBuildingInfo(){
		text_bldgLevel.text = bldg.level.ToString();
		text_bldgName.text = g.gl.BuildingName[bldg.model];

		//Set Bomber List
		if(g.gl == null){
			return;
		}

		//남은 capacity 설정
		int used_capacity = 0;
		for(int i=0; i < g.gl.UserBomberNum; ++i){
			int model = g.gl.UserBomber[i].model;
			used_capacity += g.gl.Bomber[model, g.gl.UserBomberLevel[model]].population;
		}
		text_capacity.text = string.Format("{0}/{1}", used_capacity, g.gl.User[0].hangar_capacity);

		text_remove.text = g.sub_lang.getString("remove");
	}
	/// <summary>
	/// Builds the strip from scratch: the layer width becomes total_item_num * 120, the scroll
	/// position resets to zero, and min(total_item_num, 12) views are created, named 0 upward. With
	/// g.gl null the count is 15. Callers must destroy any previous views first, since new ones are
	/// appended to hangar_contents.
	/// </summary>
	void SetBomberList(){
		//Create 12 Item Clone(s) Or Less Than 12
		//Set Each Clone Icon Data
		if(g.gl == null){
			total_item_num = 15;
		}else{
            total_item_num = g.gl.UserBomberNum;
		}
		scrolling_layer.sizeDelta = new Vector2(total_item_num * scroll_item_distance, scrolling_layer.rect.height);
		scrolling_layer.anchoredPosition = Vector2.zero;
		// Captured after the reset, so scrolled distance starts at zero for the new list.
		begin_drag_position = scrolling_layer.localPosition;
		for(int i=0; i < max_display_scroll_num; ++i){
			if(i >= total_item_num){
				break;
			}
	        RectTransform new_prefab = Instantiate(hangar_content_prefab).GetComponent<RectTransform>();
			new_prefab.SetParent(scrolling_layer);
			new_prefab.localScale = Vector3.one;
			new_prefab.name = i.ToString();
			new_prefab.anchoredPosition = Vector2.zero;
			new_prefab.anchoredPosition = new Vector2(new_prefab.anchoredPosition.x + scroll_item_distance * i, new_prefab.anchoredPosition.y);
	        hangar_contents.Add(new_prefab.GetComponent<HangarContent>());
	    }
		start_main_idx = 0;

		UpdateScrollView();
    }

    /// <summary>
    /// Rebinds every view to the bomber named by its GameObject name. It sets the sprite and level,
    /// the highlight, a gauge showing either repair progress or health percent, and the stealth
    /// icon.
    /// </summary>
    void UpdateScrollView()
    {
        for (int i = 0; i < hangar_contents.Count; ++i)
        {
            int list_idx = int.Parse(hangar_contents[i].name);
            int model = g.gl.UserBomber[list_idx].model;
			// The sprite path includes both model and user level, so each model and level pair
			// loads its own asset.
			hangar_contents[i].image_bomber.sprite = Resources.Load<Sprite>(string.Format("Sprite/Airplane/airplane_{0}_{1}", model, g.gl.UserBomberLevel[model]));
            hangar_contents[i].bomber_level.text = g.gl.UserBomberLevel[model].ToString();
            if (list_idx == selected_bomber) {
				hangar_contents[i].background.sprite = sprite_hangar_content[1];
            } else {
				hangar_contents[i].background.sprite = sprite_hangar_content[0];
            }

            // A repairing bomber shows its countdown and repair icon instead of the percent text,
            // and its gauge shows repair progress.
            if (g.gl.UserBomber[list_idx].repair_time > 0)
            {
				hangar_contents[i].bomber_repair_time.text = get_timer.getHourTimer(g.gl.UserBomber[int.Parse(hangar_contents[i].name)].repair_time);
				hangar_contents[i].bomber_repair_time.gameObject.SetActive(true);
				hangar_contents[i].bomber_defence_ratio.gameObject.SetActive(false);
				hangar_contents[i].image_repair.gameObject.SetActive(true);
                float ratio = (float)(Mathf.CeilToInt(((float)1 - (float)g.gl.UserBomber[list_idx].repair_time / (float)g.gl.Bomber[g.gl.UserBomber[list_idx].model, g.gl.UserBomberLevel[g.gl.UserBomber[list_idx].model]].producing_time) * 100));
                SetHpGauge(ratio, i);
            }else{
				hangar_contents[i].bomber_repair_time.gameObject.SetActive(false);
				hangar_contents[i].bomber_defence_ratio.gameObject.SetActive(true);
				hangar_contents[i].image_repair.gameObject.SetActive(false);
                // Health percent is ceil(health / full health * 100); for example, 45 of 60 gives
                // 75.
                float ratio = (float)(Mathf.CeilToInt(((float)g.gl.UserBomber[list_idx].health / (float)g.gl.Bomber[model, g.gl.UserBomberLevel[model]].health)*100));
                SetHpGauge(ratio, i);
            }
            bool is_using_stealth_tech = g.IsThisBomberUseStealth(list_idx);
            if (is_using_stealth_tech) {
				hangar_contents[i].image_tech.gameObject.SetActive(true);
            } else {
				hangar_contents[i].image_tech.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Recycles one view. When first_idx &lt; last_idx, the view at first_idx moves one slot right
    /// of the view at last_idx, its name grows by 12, and it goes to the end of the list; the
    /// reverse case mirrors this. Equal indices do nothing. For example, views 0..11 moving forward
    /// turn view "0" into "12", and the list becomes 1..12.
    /// </summary>
    void UpdateScrollList(int first_idx, int last_idx)
    {
        int dir;
        if (first_idx < last_idx) {
            dir = 1;
        } else if (first_idx > last_idx) {
            dir = -1;
        } else {
            return;
        }
		Vector3 target_position = hangar_contents[last_idx].rt.localPosition;
		// The new position is taken from the current end view rather than computed from the index,
		// so the recycled view always lands next to its neighbour.
		hangar_contents[first_idx].rt.localPosition = new Vector3(target_position.x + (dir * scroll_item_distance), target_position.y, 0);
		int idx = int.Parse(hangar_contents[first_idx].transform.name);
		int new_idx = idx + (dir * max_display_scroll_num);
		hangar_contents[first_idx].transform.name = new_idx.ToString();
		GameObject clone = hangar_contents[first_idx].gameObject;
        hangar_contents.RemoveAt(first_idx);
		if(first_idx < last_idx){
			hangar_contents.Add(clone.GetComponent<HangarContent>());
		}else{
			hangar_contents.Insert(0, clone.GetComponent<HangarContent>());
		}
        // Every view is rebound because the renamed view must now show a different bomber.
        UpdateScrollView();
    }

    public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData ev)
    {
        // With all bombers already having a view nothing is recycled, so start_main_idx is left as
        // is.
        if (total_item_num <= max_display_scroll_num) {
            return;
        }
        start_main_idx = int.Parse(hangar_contents[0].transform.name);
    }

    /// <summary>
    /// Converts the layer's offset from begin_drag_position into a fractional item position; moving
    /// the layer left makes it grow. Views are recycled forward while bombers remain beyond the
    /// last view, and backward while the position is below start_main_idx. For example, with 20
    /// bombers, start 0 and 300 units scrolled, the position is 2.5, two views are recycled, and
    /// start becomes 2.
    /// </summary>
    public void scrollViewDidScroll()
    {
        Vector3 current_position = scrolling_layer.localPosition;
        float current_distance = begin_drag_position.x - current_position.x;
        float idx_on_scroll = current_distance / scroll_item_distance;

        // Forward recycling starts only once the position is more than one slot past
        // start_main_idx, so one slot of slack stays on the left.
        if (start_main_idx + max_display_scroll_num < total_item_num && idx_on_scroll > start_main_idx+1){
			int count_to_scroll = (int)idx_on_scroll - start_main_idx;
			for(int i = 0; i < count_to_scroll; ++i){
                UpdateScrollList(0, max_display_scroll_num - 1);
				start_main_idx = int.Parse(hangar_contents[0].transform.name);
				// Stops once the rightmost view reaches the last bomber; start + 12 >= total means
				// no bomber lies beyond it.
				if((start_main_idx + max_display_scroll_num) >= total_item_num){
					break;
				}
			}
		} else if(start_main_idx > 0){
            if (idx_on_scroll < start_main_idx){
				// For example, start 5 and position 3.2 give 5 - 3 = 2 backward recycles, leaving
				// start at 3.
				int count_to_scroll = start_main_idx - (int)idx_on_scroll;
				for(int i = 0; i < count_to_scroll; ++i){
                    UpdateScrollList(max_display_scroll_num - 1, 0);
					start_main_idx = int.Parse(hangar_contents[0].transform.name);
					if(start_main_idx <= 0){
						break;
					}
				}
            }
        }
    }

    /// <summary>
    /// ratio is a percent. At 100 or more, the text is blank. The bar width is the background width
    /// scaled by ratio / 100, so a 200-wide background at 75 gives a 150-wide bar.
    /// </summary>
    void SetHpGauge(float ratio, int idx)
    {
        if (ratio >= 100)
        {
			hangar_contents[idx].bomber_defence_ratio.text = string.Empty;
			hangar_contents[idx].graph_bar.GetComponent<Image> ().sprite = sprite_graph[0];
		} else if (ratio >= 60 && ratio < 100)
        {
			hangar_contents[idx].bomber_defence_ratio.text = string.Format("{0}%", ratio);
			hangar_contents[idx].graph_bar.GetComponent<Image> ().sprite = sprite_graph[1];
		}else{
			hangar_contents[idx].bomber_defence_ratio.text = string.Format("{0}%", ratio);
			hangar_contents[idx].graph_bar.GetComponent<Image> ().sprite = sprite_graph[2];
		}
		hangar_contents[idx].graph_bar.sizeDelta = new Vector2(hangar_contents[idx].graph_background.rect.width * (ratio / 100), hangar_contents[idx].graph_background.rect.height);
    }

    /// <summary>
    /// Clears the first highlighted view it finds, highlights content_background, and fills the
    /// detail panel from the model's stats at the user's level. It then swaps the 3D model and
    /// rebuilds the repair and stealth buttons. content_background and bomber_idx are independent,
    /// so the caller supplies the matching pair.
    /// </summary>
    public void SelectBomber(Image content_background, int bomber_idx)
    {
		//Update Non-Selected Content
        selected_bomber = bomber_idx;
		for(int i=0; i < hangar_contents.Count; ++i){
			if(hangar_contents[i].background.sprite == sprite_hangar_content[1]){
				hangar_contents[i].background.sprite = sprite_hangar_content[0];
				break;
			}
		}
        content_background.sprite = sprite_hangar_content[1];

		//Update Selected Content
        int model = g.gl.UserBomber[bomber_idx].model;
        //Update Bomber Objects
		image_model_bomb.sprite = sprite_model_bomb[g.gl.Bomber[model, 1].type];
        text_model_level.text = g.gl.UserBomberLevel[model].ToString();
        text_model_name.text = g.gl.BomberName[model];
        text_model_attack.text = g.gl.Bomber[model, g.gl.UserBomberLevel[model]].attack.ToString();
        text_model_defence.text = g.gl.Bomber[model, g.gl.UserBomberLevel[model]].health.ToString();
        // For model 6 the bomb count shows a dash instead of a number.
        if (model == 6)
        {
            text_model_bombs.text = "-";
        }
        else
        {
            text_model_bombs.text = g.gl.Bomber[model, g.gl.UserBomberLevel[model]].bomb_num.ToString();
        }
        text_model_population.text = g.gl.Bomber[model, g.gl.UserBomberLevel[model]].population.ToString();
		text_model_detail.text = lang_mgr.getString(string.Format("bomber_description_{0}", model));

        // The previous model instance is destroyed before SetBomberFBX is called for the new
        // model.
        if (bldgInside.inside_model != null) {
            Destroy(bldgInside.inside_model);
        }

        bldgInside.SetBomberFBX(model);

		ChangeRepairButton(bomber_idx);
        ChangeStealthButton(bomber_idx); 
    }

	void ChangeRepairButton(int bomber_idx){
        // The repair-all price and instant price are updated before the bomber_idx check, so they
        // refresh even when nothing is selected.
        int all_repair_cost = ChangeAllRepairCost();
        text_all_repair.text = g.sub_lang.getString("hangar_message_2");
        text_all_repair_cost.text = Currency.currency(all_repair_cost);

        display_instant_medal = ChangeInstantRepairCost(all_repair_cost);
        text_instant_repair_cost.text = Currency.currency(display_instant_medal);

		text_instant_repair.text = g.sub_lang.getString("instant");
		//if there are no bombers to repair, the repair-button is hidden
        if(all_repair_cost <= 0){
			button_all_repair.gameObject.SetActive(false);
            // also, if there are no bombers to repair, instant-repair-button is hidden
            bool is_some_bomber_repairing = false;
            for (int i = 0; i < g.gl.UserBomberNum; i++)
            {
                if (g.gl.UserBomber[i].repair_time > 0)
                {
                    is_some_bomber_repairing = true;
                    break;
                }
            }
            if (is_some_bomber_repairing)
            {
                button_instant_repair.gameObject.SetActive(true);
            }
            else
            {
                button_instant_repair.gameObject.SetActive(false);
            }
            
        }else{
			button_all_repair.gameObject.SetActive(true);
            button_instant_repair.gameObject.SetActive(true);
        }

		if(bomber_idx == -1){
			return;
		}

		int model = g.gl.UserBomber[bomber_idx].model;
		// Fraction of health lost; for example, 30 of 120 health gives 0.75. A value of zero or
		// less hides the single repair button.
		float decreased_ratio = (1 - ((float)g.gl.UserBomber[bomber_idx].health / (float)g.gl.Bomber[model, g.gl.UserBomberLevel[model]].health));
        //if selected bomber is full health, teh repair-button is hidden
		if(decreased_ratio <= 0){
			button_model_repair.gameObject.SetActive(false);
		}else{
			button_model_repair.gameObject.SetActive(true);

            // While this bomber is repairing, the button is disabled and half transparent, and
            // shows the countdown instead of a price.
            if (g.gl.UserBomber[bomber_idx].repair_time > 0)
            {
                button_model_repair.interactable = false;
				button_model_repair.image.color = new Color(button_model_repair.image.color.r, button_model_repair.image.color.g, button_model_repair.image.color.b, 0.5f);
				text_repair.text = g.sub_lang.getString("hangar_message_0");
				text_repair_time.gameObject.SetActive(true);
				text_repair_cost.gameObject.SetActive(false);
				image_repair_cost.gameObject.SetActive(false);
				text_repair_time.text = get_timer.getHourTimer(g.gl.UserBomber[bomber_idx].repair_time);
			} else {
                button_model_repair.interactable = true;
				button_model_repair.image.color = new Color(button_model_repair.image.color.r, button_model_repair.image.color.g, button_model_repair.image.color.b, 1);
				text_repair.text = g.sub_lang.getString("hangar_message_1");
				text_repair_time.gameObject.SetActive(false);
				text_repair_cost.gameObject.SetActive(true);
				image_repair_cost.gameObject.SetActive(true);
                // Price is ceil(producing_gold * lost fraction); for example, 1000 gold at 0.75
                // gives 750.
                repair_cost = Mathf.CeilToInt(((float)g.gl.Bomber[model, g.gl.UserBomberLevel[model]].producing_gold * decreased_ratio));
                text_repair_cost.text = Currency.currency(repair_cost);
            }
        }
	}

	/// <summary>
	/// Looks for the first laboratory slot with a type 2 technology whose entry at active_count - 1
	/// is zero or less. It then counts that slot's filled entries and shows their difference from
	/// active_count over the technology's count. For example, active_count 2 with one filled entry
	/// and count 2 shows "1/2". The button is hidden if no slot qualifies, if the selected bomber
	/// is already listed, or if g.IsAutoStealthBomber is true.
	/// </summary>
	void ChangeStealthButton(int bomber_idx){
        int enable_stealth_lab_idx = -1;
        bool is_possible = false;
        for (int i = 0; i < g.gl.UserLaboratoryNum; i++)
        {
            if (g.gl.UserLaboratory[i].technology < 0)
            {
                continue;
            }
            if (g.gl.Technology[g.gl.UserLaboratory[i].technology].type == 2)
            {
                // A slot with active_count 0 never qualifies, since there is no entry to test.
                if (g.gl.UserLaboratory[i].active_count > 0 && g.gl.UserLaboratory[i].bomber_idx[g.gl.UserLaboratory[i].active_count - 1] <= 0)
                {
                    enable_stealth_lab_idx = i;
                    is_possible = true;
                    break;
                }
            }
        }

        int active_technology_count = 0;
        if (enable_stealth_lab_idx >= 0)
        {
            for (int i = 0; i < g.gl.UserLaboratory[enable_stealth_lab_idx].bomber_idx.Length; i++)
            {
                if (g.gl.UserLaboratory[enable_stealth_lab_idx].bomber_idx[i] > 0)
                {
                    active_technology_count++;
                    if (g.gl.UserLaboratory[enable_stealth_lab_idx].bomber_idx[i] == g.gl.UserBomber[bomber_idx].idx)
                    {
                        is_possible = false;
                    }
                }
            }
        }

        if (g.IsAutoStealthBomber(bomber_idx))
        {
            is_possible = false;
        }

        if(is_possible == false){
			button_model_stealth.gameObject.SetActive(false);
		}else{
			button_model_stealth.gameObject.SetActive(true);
            text_remain_stealth.text = string.Format("{0}/{1}", g.gl.UserLaboratory[enable_stealth_lab_idx].active_count - active_technology_count, g.gl.Technology[g.gl.UserLaboratory[enable_stealth_lab_idx].technology].count);
        }
    }

    /// <summary>
    /// Sums the repair price of every damaged bomber that is not already repairing; repairing
    /// bombers were paid for when their timer started. For example, idle bombers priced 750 and 100
    /// plus one repairing bomber give 850.
    /// </summary>
    int ChangeAllRepairCost()
    {
        int all_repair_cost = 0;
        for (int i = 0; i < g.gl.UserBomberNum; i++)
        {
            int model = g.gl.UserBomber[i].model;
            float decreased_ratio = (float)1 - ((float)g.gl.UserBomber[i].health / (float)g.gl.Bomber[model, g.gl.UserBomberLevel[model]].health);
            if (decreased_ratio > 0 && g.gl.UserBomber[i].repair_time <= 0)
            {
                all_repair_cost += Mathf.CeilToInt(((float)g.gl.Bomber[model, g.gl.UserBomberLevel[model]].producing_gold * decreased_ratio));
            }
        }
        return all_repair_cost;
    }

    int ChangeInstantRepairCost()
    {
        return ChangeInstantRepairCost(ChangeAllRepairCost());
    }

    /// <summary>
    /// Instant price is the medal value of the pending gold price plus the medal value of the
    /// longest repair time. The conversions belong to g.
    /// </summary>
    int ChangeInstantRepairCost(int all_repair_cost)
    {
        int longest_repair_time = GetLongestRepairTimeFromAllBombers();
        return g.GoldToMedal(all_repair_cost) + g.SecondToMedal(longest_repair_time);
    }

    /// <summary>
    /// For repairing bombers it uses their remaining time, and for others their full repair time
    /// from current health, then returns the largest. Full-health idle bombers add 0, and an empty
    /// hangar gives 0.
    /// </summary>
    int GetLongestRepairTimeFromAllBombers()
    {
        int result = 0;
        for (int i = 0; i < g.gl.UserBomberNum; i++)
        {
            if (g.gl.UserBomber[i].repair_time > 0)
            {
                if (g.gl.UserBomber[i].repair_time > result)
                {
                    result = g.gl.UserBomber[i].repair_time;
                }
            }
            else
            {
                int repair_time = GetRepairTimeOneBomber(i);
                if (repair_time > result)
                {
                    result = repair_time;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Repair time is ceil(producing_time * lost fraction); for example, 1200 at 0.75 gives 900.
    /// The REPAIR and REPAIR_ALL replies use it to start the local countdown.
    /// </summary>
    int GetRepairTimeOneBomber(int arr_idx)
    {
        int model = g.gl.UserBomber[arr_idx].model;
        float decreased_ratio = (float)1 - ((float)g.gl.UserBomber[arr_idx].health / (float)g.gl.Bomber[model, g.gl.UserBomberLevel[model]].health);
        return Mathf.CeilToInt(g.gl.Bomber[model, g.gl.UserBomberLevel[model]].producing_time * decreased_ratio);
    }

    /// <summary>
    /// The gold shortfall goes to IfLackOfResources, and the request is sent right away only when
    /// it returns false. Otherwise the index 43 branch of closeMessageYes can resend it later,
    /// guided by is_all_repair_order.
    /// </summary>
    public void OnTouchRepair()
    {
		// Cleared first so that a later index 43 confirmation resends a single repair, not
		// repair-all.
		is_all_repair_order = false;
		if (selected_bomber == -1)
        {
			return;
		}
        if (!IfLackOfResources(repair_cost - g.gl.User[0].gold, 0, 0))
        {
            RequestRepair();
        }
	}

    /// <summary>
    /// Blocked during the tutorial. The flag is set, then confirmation box 42 opens; accepting it
    /// reaches the index 42 branch of closeMessageYes.
    /// </summary>
    public void OnTouchRepairAll()
    {

        if (g.gl.TutorialOn)
        {
            return;
        }
        is_all_repair_order = true;
        showMessageBox(MessageBoxType.OK_CANCEL, 42);
    }

	/// <summary>
	/// Uses the first laboratory slot whose technology type is 2, or sends nothing when there is
	/// none. The request carries the slot, the bomber's idx field, the user id and the password.
	/// </summary>
	public void OnTouchStealth(){
		if(selected_bomber == -1){
			return;
		}

        stealth_laboratory_slot_index = -1;
        for (int i = 0; i < g.gl.UserLaboratoryNum; i++)
        {
            if (g.gl.UserLaboratory[i].technology < 0)
            {
                continue;
            }
            if (g.gl.Technology[g.gl.UserLaboratory[i].technology].type == 2)
            {
                stealth_laboratory_slot_index = i;
                break;
            }
        }
        if (stealth_laboratory_slot_index == -1)
        {
            return;
        }

		request_idx = REQUEST.STEALTH;
		// Fields are joined with a backtick and a space, the same separator the reply is split on.
		string arg = string.Format("{0}` {1}` {2}` {3}", 
                                   stealth_laboratory_slot_index,
								   g.gl.UserBomber[selected_bomber].idx,
								   g.gl.UserID,
								   g.gl.Passwd);
		RequestToServer("building/use_tech.php", arg);
	}

    /// <summary>
    /// Ignored without a selection, without g.gl or during the tutorial. A repairing bomber gets
    /// message 47, which closeMessageYes here does not act on. Otherwise confirmation 46 leads to
    /// RequestRemoveBomber.
    /// </summary>
    public void OnTouchRemoveBomber()
    {
        if (selected_bomber == -1)
        {
            return;
        }

        if (g.gl == null)
        {
            return;
        }

        if (g.gl.TutorialOn)
        {
            return;
        }

        if (g.gl.UserBomber[selected_bomber].repair_time > 0)
        {
            showMessageBox(2, 47);
        }
        else
        {
            showMessageBox(MessageBoxType.OK_CANCEL, 46);
            
        }
    }

    public void OnTouchInstantRepairBomber()
    {
        if (g.gl == null)
        {
            return;
        }

        if (g.gl.TutorialOn)
        {
            return;
        }

        // The current instant price is handed to g for box type 4, message 57. Accepting it
        // reaches the index 57 branch of closeMessageYes.
        g.DisplayMedal = display_instant_medal;
        g.DisplayMedalTimer = 0;
        showMessageBox(4, 57);
    }

    void RequestRepair()
    {
        request_idx = REQUEST.REPAIR;
        // Sends the bomber's idx field rather than its array position, plus g.RequiredMedal and
        // g.LackGold.
        string arg = string.Format("{0}` {1}` {2}` {3}` {4}", g.gl.UserBomber[selected_bomber].idx,
                                                 g.RequiredMedal,
												 g.LackGold,
												 g.gl.UserID,
                                                 g.gl.Passwd);
        RequestToServer("bomber/repair_bomber.php", arg);
    }

    void RequestRepairAll()
    {
        request_idx = REQUEST.REPAIR_ALL;
        string arg = string.Format("{0}` {1}` {2}` {3}", g.RequiredMedal,
                                                 g.LackGold,
                                                 g.gl.UserID,
                                                 g.gl.Passwd);
        RequestToServer("bomber/repair_bomber_all.php", arg);
    }

    void RequestRemoveBomber()
    {
        request_idx = REQUEST.REMOVE_BOMBER;
        string arg = string.Format("{0}` {1}` {2}", g.gl.UserBomber[selected_bomber].idx,
                                                                g.gl.UserID,
                                                                g.gl.Passwd);
        RequestToServer("bomber/remove_bomber.php", arg);
    }

    void RequestInstantRepairBombers()
    {
        // The price is frozen here so the reply subtracts exactly what was sent.
        calculated_instant_medal = display_instant_medal;
        request_idx = REQUEST.INSTANT_REPAIR_BOMBER;
        string arg = string.Format("{0}` {1}` {2}", calculated_instant_medal,
                                   g.gl.UserID,
                                   g.gl.Passwd);
        RequestToServer("bomber/repair_bomber_instant.php", arg);
    }

    /// <summary>
    /// Each branch accepts the reply only if its last "` "-separated field equals that request's
    /// success token. Otherwise it shows the network error and leaves local state unchanged. On
    /// success, it mirrors the change locally and refreshes the views and buttons.
    /// </summary>
    protected override void ResponseFromServer(string content){

        if (request_idx == REQUEST.REPAIR)
        {
			string[] buf = Regex.Split(content, "` ");
			if(buf[buf.Length-1].Equals("repair_bomber_ok")){
                g.gl.PlaySound_build_upgrade();
                // The countdown starts from the repair time for current health, and the gold and
                // medals are charged locally.
                g.gl.UserBomber[selected_bomber].repair_time = GetRepairTimeOneBomber(selected_bomber);

				// Gold is clamped to zero or more; gold 500 minus a price of 750 leaves 0.
				g.gl.User[0].gold = Mathf.Clamp(g.gl.User[0].gold - repair_cost, 0, g.gl.User[0].gold);
				g.gl.User[0].medal -= g.RequiredMedal;
				g.moneyVC.updateMoneyVC();
                UpdateScrollView();
                ChangeRepairButton(selected_bomber);
                ChangeStealthButton(selected_bomber);

                // After the longest repair time is recomputed, hangar particles are enabled on
                // every hangar if g.gl.UserHangarRepairBomberIdx is above -1.
                g.SetLongestRepairTimeFromRepairingBombers();
                if (g.gl.UserHangarRepairBomberIdx > -1)
                {
                    for (int i = 0; i < g.gl.UserHangarNum; i++)
                    {
                        g.bdm.building_list[g.gl.UserHangar[i].b_idx].building_model.GetComponent<BuildingParticleController>().EnableParticle();
                    }
                }

                
                if (g.gl.TutorialOn) {
                    g.gl.TutorialIdx = 42;
                    g.tutorial.updateView();
                }
			} else{
				ShowNetworkErrorMsg(content);
				return;
			}
        } else if (request_idx == REQUEST.STEALTH) {
			string[] buf = Regex.Split(content, "` ");
            if (buf[buf.Length - 1].Equals("use_tech_ok")){
                g.gl.PlaySound_reward_collect();
                // The slot holds two entries: the bomber goes into entry 1 if entry 0 is taken,
                // otherwise into entry 0.
                if (g.gl.UserLaboratory[stealth_laboratory_slot_index].bomber_idx[0] > 0)
                {
                    g.gl.UserLaboratory[stealth_laboratory_slot_index].bomber_idx[1] = g.gl.UserBomber[selected_bomber].idx;
                }
                else
                {
                    g.gl.UserLaboratory[stealth_laboratory_slot_index].bomber_idx[0] = g.gl.UserBomber[selected_bomber].idx;
                }

                UpdateScrollView();
                ChangeRepairButton(selected_bomber);
                ChangeStealthButton(selected_bomber);
            }
            else {
				ShowNetworkErrorMsg(content);
				return;
			}
        } else if (request_idx == REQUEST.REPAIR_ALL) {
			string[] buf = Regex.Split(content, "` ");
            if (buf[buf.Length - 1].Equals("repair_bomber_all_ok")){
                g.gl.PlaySound_build_upgrade();
                // Starts a countdown for each idle bomber below full health, the same set
                // ChangeAllRepairCost priced.
                for (int i = 0; i < g.gl.UserBomberNum; i++)
                {
                    if (g.gl.UserBomber[i].repair_time > 0)
                    {
                        continue;
                    }
                    int model = g.gl.UserBomber[i].model;
                    int _repair_time = GetRepairTimeOneBomber(i);
                    if (g.gl.UserBomber[i].health < g.gl.Bomber[model, g.gl.UserBomberLevel[model]].health)
                    {
                        g.gl.UserBomber[i].repair_time = _repair_time;
                    }
                }
                g.gl.User[0].gold = Mathf.Clamp(g.gl.User[0].gold - repair_all_cost, 0, g.gl.User[0].gold);
                g.gl.User[0].medal -= g.RequiredMedal;
                g.moneyVC.updateMoneyVC();
                UpdateScrollView();
                ChangeRepairButton(selected_bomber);
                ChangeStealthButton(selected_bomber);

                g.SetLongestRepairTimeFromRepairingBombers();
                if (g.gl.UserHangarRepairBomberIdx > -1)
                {
                    for (int i = 0; i < g.gl.UserHangarNum; i++)
                    {
                        g.bdm.building_list[g.gl.UserHangar[i].b_idx].building_model.GetComponent<BuildingParticleController>().EnableParticle();
                    }
                }

                g.game_mgr.RepairBomberDoneList.Clear();
            }
            else {
                ShowNetworkErrorMsg(content);
                return;
            }
        } else if (request_idx == REQUEST.REMOVE_BOMBER) {
			string[] buf = Regex.Split(content, "` ");
            if (buf[buf.Length - 1].Equals("remove_bomber_ok")){
                // The removed bomber is cleared from the stealth slot, and active_count drops once
                // per match. Entry 1 is then moved into an empty entry 0, and the slot's
                // technology becomes -1 once active_count reaches zero.
                int stealth_lab_idx = g.FindStealthLaboratorySlot();
                if (stealth_lab_idx >= 0)
                {
                    for (int i = 0; i < g.gl.UserLaboratory[stealth_lab_idx].bomber_idx.Length; i++)
                    {
                        if (g.gl.UserBomber[selected_bomber].idx == g.gl.UserLaboratory[stealth_lab_idx].bomber_idx[i])
                        {
                            g.gl.UserLaboratory[stealth_lab_idx].bomber_idx[i] = 0;
                            g.gl.UserLaboratory[stealth_lab_idx].active_count--;
                        }
                    }
                    if (g.gl.UserLaboratory[stealth_lab_idx].bomber_idx[0] == 0 && g.gl.UserLaboratory[stealth_lab_idx].bomber_idx[1] > 0)
                    {
                        g.gl.UserLaboratory[stealth_lab_idx].bomber_idx[0] = g.gl.UserLaboratory[stealth_lab_idx].bomber_idx[1];
                        g.gl.UserLaboratory[stealth_lab_idx].bomber_idx[1] = 0;
                    }
                    if (g.gl.UserLaboratory[stealth_lab_idx].active_count <= 0)
                    {
                        g.gl.UserLaboratory[stealth_lab_idx].technology = -1;
                    }
                    g.moneyVC.updateTechSlot();
                }

                
                // Later bombers shift down one place through CopyUserBomberData(i, i + 1), and the
                // last slot is reset. For example, removing index 1 of 4 copies (1,2) and (2,3),
                // then resets 3, and the count becomes 3.
                if (selected_bomber < g.gl.UserBomberNum - 1) {
                    for (int i = selected_bomber; i < g.gl.UserBomberNum; i++) {
                        if (i < g.gl.UserBomberNum - 1) {
                            g.CopyUserBomberData(i, i + 1);
                        }else{
                            g.ResetUserBomberData(i);
                        }
                    }
                } else {
                    g.ResetUserBomberData(selected_bomber);
                }
				g.gl.UserBomberNum--;
                // With no bombers left, the panel closes. Otherwise the views are destroyed and
                // rebuilt, and index 0 is selected, since indexes above the removed one have
                // moved.
                if (g.gl.UserBomberNum <= 0) {
                    OnTouchClose();
				} else {
                    for (int i = 0; i < hangar_contents.Count; ++i) {
                        Destroy(hangar_contents[i].gameObject);
                    }
                    hangar_contents.Clear();
					SetBomberList();
					SelectBomber(hangar_contents[0].background, 0);
                }

				SetBuildingInfo();
            } else {
				ShowNetworkErrorMsg(content);
				return;
			}
        } else if (request_idx == REQUEST.INSTANT_REPAIR_BOMBER) {
			string[] buf = Regex.Split(content, "` ");
            if (buf[buf.Length - 1].Equals("repair_bomber_instant_ok")){
                g.gl.PlaySound_build_upgrade();
                // Every bomber is set to full health with no countdown, the frozen price is
                // charged, particles are turned off on every hangar, and the hangar repair index
                // is reset to -1.
                for (int i = 0; i < g.gl.UserBomberNum; i++) {
                    int model = g.gl.UserBomber[i].model;
                    g.gl.UserBomber[i].repair_time = 0;
                    g.gl.UserBomber[i].health = g.gl.Bomber[model, g.gl.UserBomberLevel[model]].health;
                }
                g.gl.User[0].medal -= calculated_instant_medal;
                g.moneyVC.updateMoneyVC();
                UpdateScrollView();
                ChangeRepairButton(selected_bomber);
                ChangeStealthButton(selected_bomber);

                for (int i = 0; i < g.gl.UserHangarNum; i++) {
                    g.bdm.building_list[g.gl.UserHangar[i].b_idx].building_model.GetComponent<BuildingParticleController>().DisableParticle();
                }

                g.gl.UserHangarRepairBomberIdx = -1;
            } else {
                ShowNetworkErrorMsg(content);
                return;
            }
        }
    }

    /// <summary>
    /// The base handler runs first, then g.gl.MessageIndex decides which follow-up, if any, is
    /// sent.
    /// </summary>
    protected override void closeMessageYes()
    {
        base.closeMessageYes();

        if (g.gl.MessageIndex == 43)
        {
            // Index 43 resends a repair only if medals cover g.RequiredMedal. Otherwise the
            // FULL_USER_MEDAL box opens, and accepting that box calls LoadInAppVC.
            if (g.gl.User[0].medal >= g.RequiredMedal) {
                if (is_all_repair_order)
                {
                    RequestRepairAll();
                }
                else
                {
                    RequestRepair();
                }
            }
            else
            {
                showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
            }
        }
        else if (g.gl.MessageIndex == MessageMgr.MessageText.FULL_USER_MEDAL) {
			LoadInAppVC();
        } 
        else if (g.gl.MessageIndex == 42) {
            // The repair-all price is recomputed at confirmation time, so bombers that changed
            // since the box opened are priced correctly.
            repair_all_cost = ChangeAllRepairCost();
            if (!IfLackOfResources(repair_all_cost - g.gl.User[0].gold, 0, 0))
            {
                RequestRepairAll();
            }
        } else if (g.gl.MessageIndex == 46) {
            RequestRemoveBomber();
        } else if (g.gl.MessageIndex == 57) {
            // Medals are checked against the displayed instant price before the request is sent.
            if (g.gl.User[0].medal >= display_instant_medal) {
                RequestInstantRepairBombers();
            } else {
                showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
            }
        }
    }
	
	/// <summary>
	/// After a 0.01 second wait, it plays the shutter sound and turns off the money panel's plus
	/// button and sub view. The top panel eases in over 0.5 seconds, and the shutter slides to its
	/// end point and then calls completeOpenAnimation.
	/// </summary>
	IEnumerator startOpenAnimation(){
		yield return new WaitForSeconds(0.01f);
        if (g.gl != null) { g.gl.PlaySound_building_shutter(); }
		g.moneyVC.plusButtonEnable(false);
		g.moneyVC.offSubVC();
		panel_top.DOLocalMoveY(_topEndPoint.localPosition.y, 0.5f).SetEase(Ease.OutBack);
		panel_shutter.DOAnchorPos(_shutterEndPoint.anchoredPosition, ani_time).SetEase(Ease.OutCirc).OnComplete(completeOpenAnimation);
	} 
	/// <summary>
	/// The building interior and the center and bottom panels are switched on while the shutter
	/// sits at its end point, then the shutter slides back to its start point.
	/// </summary>
	void completeOpenAnimation(){
		bldgInside.enableBuildingInside(bldg.model);
		panel_center.gameObject.SetActive(true);
		panel_bottom.gameObject.SetActive(true);
		panel_shutter.DOAnchorPos(_shutterStartPoint.anchoredPosition, ani_time).SetEase(Ease.InCirc);
	}
    
    /// <summary>
    /// During the tutorial, the tutorial step is set to 43. The item views are destroyed and the
    /// selection is reset, so the next OpenVC rebuilds the strip and selects index 0.
    /// </summary>
    public void OnTouchClose(){
        if(g.gl != null) { 
            if (g.gl.TutorialOn)
            {
                g.gl.TutorialIdx = 43;
                g.tutorial.updateView();
            }
        }
        for (int i = 0; i < hangar_contents.Count; ++i) {
            Destroy(hangar_contents[i].gameObject);
        }
        hangar_contents.Clear();
        selected_bomber = -1;
		startCloseAnimation();
    }

	/// <summary>
	/// Mirrors the opening: the top panel returns over 0.5 seconds, and the shutter slides to its
	/// end point before completeCloseAnimation runs.
	/// </summary>
	void startCloseAnimation(){
        if (g.gl != null) { g.gl.PlaySound_building_shutter(); }
        panel_top.DOLocalMoveY(_topStartPoint.localPosition.y, 0.5f).SetEase(Ease.InBack);
		panel_shutter.DOAnchorPos(_shutterEndPoint.anchoredPosition, ani_time).SetEase(Ease.OutCirc).OnComplete(completeCloseAnimation);
	} 
	/// <summary>
	/// Restores the money panel and hides the interior and panels, then raises the shutter.
	/// completeVC runs last.
	/// </summary>
	void completeCloseAnimation(){
		g.moneyVC.onSubVC();
		g.moneyVC.plusButtonEnable(true);
		bldgInside.disableBuildingInside();
		panel_center.gameObject.SetActive(false);
		panel_bottom.gameObject.SetActive(false);
		panel_shutter.DOAnchorPos(_shutterStartPoint.anchoredPosition, ani_time).SetEase(Ease.InCirc).OnComplete(completeVC);
	}
	/// <summary>
	/// Clears g.hangar_vc, which OpenVC set, and deactivates the panel.
	/// </summary>
	void completeVC(){
		g.hangar_vc = null;
		gameObject.SetActive(false);
	}   
}

/*
 * Drives the armory screen, where the player picks a defender model to produce and follows the
 * production that is running. InitVC builds a three-column grid of defender tiles once, and OpenVC
 * then refreshes the building info, the tile states, the selection and the progress view.
 * UpdateView reads the shared g.gl.UserArmory state each time it is called. OnTouchOrder either
 * sends a normal order or asks the player to confirm an instant one, and closeMessageYes answers
 * that box by calling RequestProduce. ResponseFromServer then applies a successful reply to the
 * local armory state, the currencies and the building gauges. selected_prefab indexes produce_list
 * and must be valid before UpdateView or the order handlers run.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TGModel;
using Etc.Classes.Lang;
using System.Text.RegularExpressions;

public class ArmoryFuncVC : NetworkObject {
	/// <summary>
	/// Tags the pending request so ResponseFromServer knows how to parse the reply; ORDER is the
	/// only value.
	/// </summary>
	private enum REQUEST {
		ORDER,
	};
	[HideInInspector]
	public Building		bldg;

	public Text			text_bldgLevel;
	public Text			text_bldgName;

	public Text[]		text_language;

	/// <summary>
	/// cur_fill's width is scaled against max_fill to show production progress.
	/// </summary>
	public RectTransform	cur_fill;
	public RectTransform	max_fill;
	public Image			image_Effect;
	public Text				text_totalTime;

	public GameObject			produce_list_prefab;
	public RectTransform		produce_list_scrolling_layer;
	public Sprite[]				produce_list_sprite;
	/// <summary>
	/// Filled by InitVC with one tile per DEFENDER_LIST entry, in the same order; each tile's
	/// GameObject name holds its model id as a string, which is read back with int.Parse
	/// throughout.
	/// </summary>
	private	List<ArmoryProduceContentPointer> produce_list;


	public Transform	model_parent;
	private	Transform	model_fbx;

	public Text		text_model_name;
	public Text		text_model_owned_count;
	public Text		text_model_produce_time;
	public Text		text_model_attack;
	public Text		text_model_defence;
	public Text		text_model_reload;
	public Text		text_model_range;
	public Text		text_model_detail;

	public Text		text_current_produce_time;
	public Text		text_current_reload;
	public Text		text_current_attack;
	public Text		text_current_defence;
	public Text		text_current_range;

	public Button	button_order;
	public Button	button_instant;
	public Image	image_instant;
	public Text		text_instant;
	public Image	image_cost;
	public Text		text_cost;
	public Image	image_current_produce;

	private Lang	lang_mgr;

	/// <summary>
	/// Model ids shown as tiles; the same array is exposed read-only through DefenderList.
	/// </summary>
	private int[]	DEFENDER_LIST;
	public int[] DefenderList
	{
		get{ return DEFENDER_LIST; }
	}

	/// <summary>
	/// Index into produce_list, -1 until the first SelectDefender; it survives closing, so a reopen
	/// restores the last selection.
	/// </summary>
	private int		selected_prefab = -1;
	private int		past_selected_prefab = -1;

	/// <summary>
	/// display_instant_medal is the instant price on screen; calculated_instant_medal is the amount
	/// sent to the server and deducted, zero for normal orders.
	/// </summary>
	private int		display_instant_medal;
	private int		calculated_instant_medal;

	private bool	is_instant;
	/// <summary>
	/// Keeps InitVC to a single run so reopening does not create duplicate tiles.
	/// </summary>
	private bool	is_init = false;

	private REQUEST	request_idx;
	//---------------------------------------------------------------------------

	public void InitVC() {
		produce_list = new List<ArmoryProduceContentPointer>();
		DEFENDER_LIST = new int[] {
			17,18,19,20,21,22,23,24,25
		};

		// Height is 150 per row with ceil(count/3) rows; the nine ids give 3 rows, so 450.
		produce_list_scrolling_layer.sizeDelta = new Vector3(produce_list_scrolling_layer.rect.width, 150 * Mathf.CeilToInt((float)DEFENDER_LIST.Length/3));
		produce_list_scrolling_layer.localPosition = new Vector3(0, -30, 0);
		for(int i=0; i<DEFENDER_LIST.Length; i++) {
			RectTransform temp_prefab = Instantiate( produce_list_prefab ).GetComponent<RectTransform>();
			temp_prefab.SetParent( produce_list_scrolling_layer );
			temp_prefab.localScale = Vector3.one;
			temp_prefab.name = DEFENDER_LIST[i].ToString();
			temp_prefab.anchoredPosition = Vector2.zero;

			float	pos_x = 0;
			// Column comes from i%3 and row from integer i/3; for example i=4 gives x 0 and y
			// -150.
			if( i%3==0 )		pos_x = -150;
			else if( i%3==1 )	pos_x = 0;
			else				pos_x = 150;

			temp_prefab.anchoredPosition = new Vector2(temp_prefab.anchoredPosition.x + pos_x, temp_prefab.anchoredPosition.y - 150*(i/3));
			produce_list.Add( temp_prefab.GetComponent<ArmoryProduceContentPointer>() );
		}
	}
	public void OpenVC() {
		// Incremented here and decremented in OnTouchClose, so opens and closes must pair.
		g.vc_count++;
		if( g.gmui != null ) g.gmui.updateDirectionLight();

		gameObject.SetActive(true);

		// Recreated on every open so the current g.gl.Language is used; SelectDefender reads
		// descriptions from it.
		lang_mgr = new Lang( "Data/building_name", string.Format("building_{0}", g.gl.Language) );

		// InitVC needs produce_list_prefab and the scrolling layer to be assigned.
		if( is_init==false ) {
			InitVC();
			is_init = true;
		}
		g.armory_vc = this;

		// SelectDefender runs after SetProduceList, so when the selection changes its
		// instant-button state overrides the one set by ChangePrefabProduceMode.
		SetBuildingInfo();
		SetProduceList();
		// On reopen the stored index equals selected_prefab, so SelectDefender refreshes only the
		// texts and returns early.
		if( selected_prefab<0 )
			SelectDefender(0);
		else
			SelectDefender(selected_prefab);

		// Needed because SelectDefender's early return skips its own UpdateView call.
		UpdateView();
	}

	void FixedUpdate() {
		// model rotation
		if( model_fbx!=null ) {
			// Scaling by deltaTime/0.015 gives 0.5 degrees per 0.015 s, about 33 degrees per
			// second whatever the step length.
			model_fbx.Rotate(0, 0.5f * (Time.deltaTime/0.015f), 0, Space.Self);
		}
	}
	public void UpdateView() {
		// When production_model is 0 or less, nothing is being produced: the view shows the
		// selected defender's level-1 stats with an empty bar, and the instant price is the iron
		// cost plus the full build time, both converted to medals.
		int bldg_model;

		// 생산 중인 건물이 없는 경우
		if( g.gl.UserArmory.production_model<=0 ) {
			// 생산 건물 정보 업데이트
			bldg_model = int.Parse( produce_list[selected_prefab].name );

			text_totalTime.text = get_timer.getHourTimer(0);
			cur_fill.sizeDelta = new Vector2(0, max_fill.rect.height);
			image_Effect.enabled = false;

			image_current_produce.enabled = true;
			image_current_produce.sprite = Resources.Load<Sprite>( string.Format("Sprite/Building/building_{0}_{1}", bldg_model, 1) );
			text_current_produce_time.text = get_timer.getHourTimer(g.gl.Building[bldg_model,1].build_time);
			text_current_attack.text = g.gl.Building[bldg_model,1].attack.ToString();
			text_current_defence.text = g.gl.Building[bldg_model,1].health.ToString();
			text_current_reload.text = g.gl.Building[bldg_model,1].reload.ToString();
			text_current_range.text = g.gl.Building[bldg_model,1].range.ToString();

			display_instant_medal = g.IronToMedal(g.gl.Building[bldg_model, 1].build_iron) + g.SecondToMedal(g.gl.Building[bldg_model, 1].build_time);
			text_instant.text = Currency.currency(display_instant_medal);
			// Places the icon left of the centred text: half the text's preferred width plus 20
			// px.
			image_instant.rectTransform.anchoredPosition = new Vector2(text_instant.rectTransform.anchoredPosition.x - text_instant.preferredWidth*0.5f - 20, image_instant.rectTransform.anchoredPosition.y);
			return;
		}

		bldg_model = g.gl.UserArmory.production_model;

		// Fraction done is 1 - remaining/total; with 300 s left of 1200 the bar fills 0.75 of
		// max_fill.
		float build_percentage = 1 - ((float)g.gl.UserArmory.production_time/(float)g.gl.Building[g.gl.UserArmory.production_model, 1].build_time);

		text_totalTime.text = get_timer.getHourTimer(g.gl.UserArmory.production_time);
		cur_fill.sizeDelta = new Vector2(max_fill.sizeDelta.x * build_percentage, max_fill.sizeDelta.y);
		image_Effect.enabled = true;

		image_current_produce.enabled = true;
		image_current_produce.sprite = Resources.Load<Sprite>( string.Format("Sprite/Building/building_{0}_{1}", bldg_model, 1) );
		text_current_produce_time.text = get_timer.getHourTimer(g.gl.Building[g.gl.UserArmory.production_model,1].build_time);
		text_current_attack.text = g.gl.Building[g.gl.UserArmory.production_model,1].attack.ToString();
		text_current_defence.text = g.gl.Building[g.gl.UserArmory.production_model,1].health.ToString();
		text_current_reload.text = g.gl.Building[g.gl.UserArmory.production_model,1].reload.ToString();
		text_current_range.text = g.gl.Building[g.gl.UserArmory.production_model,1].range.ToString();

		// The instant price is refreshed only when the selected tile is the model in production,
		// and it then covers only the remaining time, with no iron part.
		if( bldg_model == int.Parse(produce_list[selected_prefab].name) ) {
			display_instant_medal = g.SecondToMedal(g.gl.UserArmory.production_time);
			text_instant.text = Currency.currency(display_instant_medal);
			image_instant.rectTransform.anchoredPosition = new Vector2(text_instant.rectTransform.anchoredPosition.x - text_instant.preferredWidth*0.5f - 20, image_instant.rectTransform.anchoredPosition.y);
		}

		// 만약 생산이 끝난 상태라면
		if( 0==g.gl.UserArmory.production_time && gameObject.activeSelf ) {
			ChangePrefabProduceMode(false);
			OnTouchClose();
		}
	}
	private void SetBuildingInfo() {
		text_bldgLevel.text = bldg.level.ToString();
		text_bldgName.text = g.gl.BuildingName[bldg.model];

		// text_language needs at least two entries.
		text_language[0].text = g.sub_lang.getString("order");
		text_language[1].text = g.sub_lang.getString("instant");
	}
	private void SetProduceList() {
		for(int i=0; i<produce_list.Count; i++) {
			if( g.gl==null )	continue;

			int		prefab_model = int.Parse(produce_list[i].name);
			// BuildingUnlock[level, model] is the number of that model allowed at this armory
			// level; 0 means locked.
			int		unlock_level = g.gl.BuildingUnlock[ bldg.level, prefab_model ];
			produce_list[i].defender_image.sprite = Resources.Load<Sprite>( string.Format("Sprite/Building/building_{0}_{1}", prefab_model, 1) );

			if( unlock_level>0 ) {
				int	model_count = GetModelCount(prefab_model);

				produce_list[i].image_defender_count.enabled = true;
				produce_list[i].defender_count.text = string.Format("{0}/{1}", model_count, unlock_level);
				// Red marks a tile whose cap has been reached.
				if( model_count >= unlock_level )
					produce_list[i].defender_count.color = Color.red;
				else
					produce_list[i].defender_count.color = Color.white;

				produce_list[i].defender_lock.gameObject.SetActive(false);
				produce_list[i].defender_cost_icon.gameObject.SetActive(true);
				produce_list[i].defender_cost.text = Currency.currency(g.gl.Building[prefab_model, 1].build_iron);
				produce_list[i].GetComponent<Button>().interactable = true;
			} else {
				produce_list[i].image_defender_count.enabled = false;
				produce_list[i].defender_count.text = string.Empty;

				produce_list[i].defender_lock.gameObject.SetActive(true);
				int		level = -1;
				// Searches upward from the current level through level 10 for the first level that
				// unlocks the model; level stays -1 if there is none.
				for(int l=bldg.level; l<11; l++) {
					if( g.gl.BuildingUnlock[l,prefab_model] > 0 ) {
						level = l;
						break;
					}
				}
				produce_list[i].defender_required_level.text = string.Format(g.sub_lang.getString("armory_required"), level);
				produce_list[i].defender_cost_icon.gameObject.SetActive(false);
				produce_list[i].defender_cost.text = string.Empty;

				produce_list[i].GetComponent<Button>().interactable = false;
			}
		}

		// A production_time above zero means a unit is still being built.
		if( g.gl.UserArmory.production_time>0 )
			ChangePrefabProduceMode(true);
		else
			ChangePrefabProduceMode(false);
	}
	public void SelectDefender(int prefab_idx) {
		int		prefab_model = int.Parse(produce_list[prefab_idx].name);

		text_model_name.text = g.gl.BuildingName[prefab_model];
		int		model_count = GetModelCount(prefab_model);
		text_model_owned_count.text = string.Format("{0} : {1}/{2}", g.sub_lang.getString("owned"), model_count, g.gl.BuildingUnlock[bldg.level, prefab_model]);
		text_model_produce_time.text = get_timer.getHourTimer(g.gl.Building[prefab_model,1].build_time);
		text_model_attack.text = g.gl.Building[prefab_model,1].attack.ToString();
		text_model_defence.text = g.gl.Building[prefab_model,1].health.ToString();
		text_model_reload.text = g.gl.Building[prefab_model,1].reload.ToString();
		text_model_range.text = g.gl.Building[prefab_model,1].range.ToString();
		text_model_detail.text = lang_mgr.getString( string.Format("building_description_{0}", prefab_model) );

		// Reselecting the same tile keeps its highlight, cost, buttons and 3D model unchanged.
		if( prefab_idx == selected_prefab ) {
			return;
		}
		past_selected_prefab = selected_prefab;
		selected_prefab = prefab_idx;
		// set selected image
		produce_list[selected_prefab].GetComponent<Image>().sprite = produce_list_sprite[1];

		if( past_selected_prefab >= 0 )
			produce_list[past_selected_prefab].GetComponent<Image>().sprite = produce_list_sprite[0];

		// 건설비
		text_cost.text = Currency.currency( g.gl.Building[prefab_model, 1].build_iron );
		image_cost.rectTransform.anchoredPosition = new Vector2(text_cost.rectTransform.anchoredPosition.x - text_cost.preferredWidth*0.5f - 20, image_cost.rectTransform.anchoredPosition.y);

		// The instant button is enabled for the producing model while it runs, and for any model
		// when the armory is idle with production_end_time 0. It is disabled when production is
		// finished but production_end_time is still set, or when another model is in production.
		if( g.gl.UserArmory.production_model == int.Parse(produce_list[selected_prefab].name) ) {
			// 생산 중인 건물이랑 선택한 아이템이 같으면 인스턴트 구매 활성화
			UpdateView();
			if( g.gl.UserArmory.production_time>0 )
				SetGui.SetButton( button_instant, true );
			else if( g.gl.UserArmory.production_end_time>0 )
				SetGui.SetButton( button_instant, false );
			else
				SetGui.SetButton( button_instant, true );
		} else {
			// 생산중 건물이랑 선택한 아이템이 다르면 생성만 가능
			UpdateView();
			if( g.gl.UserArmory.production_time>0 )
				SetGui.SetButton( button_instant, false );
			else if( g.gl.UserArmory.production_end_time>0 )
				SetGui.SetButton( button_instant, false );
			else
				SetGui.SetButton( button_instant, true );
		}

		image_instant.rectTransform.anchoredPosition = new Vector2(text_instant.rectTransform.anchoredPosition.x - text_instant.preferredWidth*0.5f - 20, image_instant.rectTransform.anchoredPosition.y);

		// The old preview is destroyed first, so model_parent holds one model at a time.
		if( model_fbx!=null ) {
			Destroy( model_fbx.gameObject );
		}
		
		model_fbx = Instantiate(Resources.Load<GameObject>( string.Format("Prefabs/Building/building_{0}_{1}", prefab_model, 1) )).transform;
		model_fbx.SetParent( model_parent );
		model_fbx.position = model_parent.position;;
		model_fbx.localPosition = Vector3.zero;
		// Fixed starting yaw and a 200x scale, then moved to the "UI" layer.
		model_fbx.localEulerAngles = new Vector3(0, 150, 0);
		model_fbx.localScale = Vector3.one * 200;
		g.gl.SetLayer( model_fbx.gameObject, "UI" );
	}
	/// <summary>
	/// Counts row 0 of g.gl.UserBuilding, up to UserBuildingNum[0] entries, whose model matches.
	/// </summary>
	private int	GetModelCount(int model) {
		int count = 0;
		for(int i=0; i<g.gl.UserBuildingNum[0]; i++) {
			if( g.gl.UserBuilding[0,i].model==model ) {
				count++;
			}
		}
		return count;
	}
	/// <summary>
	/// While producing, ordering is off and instant is on only for the producing model. When idle,
	/// both buttons are on only if production_end_time is 0.
	/// </summary>
	private void ChangePrefabProduceMode(bool is_produce) {
		if( is_produce ) {
			SetGui.SetButton( button_order, false );

			if( selected_prefab>=0 &&
				(int.Parse(produce_list[selected_prefab].name) == g.gl.UserArmory.production_model) ) {
				SetGui.SetButton( button_instant, true );
			} else {
				SetGui.SetButton( button_instant, false );
			}
		} else {
			if( g.gl.UserArmory.production_end_time==0 ) {
				SetGui.SetButton( button_order, true );
				SetGui.SetButton( button_instant, true );
			} else {
				SetGui.SetButton( button_order, false );
				SetGui.SetButton( button_instant, false );
			}
		}
	}

	public void OnTouchOrder(bool instant_order) {
		int		model_num = int.Parse(produce_list[selected_prefab].name);

		// The cap check runs before either order path, so a capped model shows message 45 instead.
		if( GetModelCount(model_num) >= g.gl.BuildingUnlock[ bldg.level, model_num ] ) {
			showMessageBox(2, 45);
			return;
		}

		if( instant_order ) {
			// Stores the price for the confirmation box; the request itself is sent from
			// closeMessageYes when the player accepts message 57.
			g.DisplayMedal = display_instant_medal;
			showMessageBox(4, 57);
			return;
		}

		// Passes the iron shortfall, cost minus owned iron, which is negative when iron suffices;
		// a true result stops the order here.
		if( IfLackOfResources(0, g.gl.Building[model_num, 1].build_iron-g.gl.User[0].iron, 0) ) {
			return;
		} else {
			RequestProduce(model_num, false);
		}
	}
	private void RequestProduce(int model_num, bool instant_order) {
		is_instant = instant_order;
		// Captures the displayed price at request time, so later view refreshes cannot change what
		// is deducted.
		calculated_instant_medal = display_instant_medal;
		if( !is_instant )
			calculated_instant_medal = 0;

		request_idx = REQUEST.ORDER;
		// Fields are joined by "` " in this order: model, instant medals, g.RequiredMedal,
		// g.LackIron, user id and password.
		string bodyString = string.Format ("{0}` {1}` {2}` {3}` {4}` {5}", 
			model_num,
			calculated_instant_medal,
			g.RequiredMedal,
			g.LackIron,
			g.gl.UserID,
			g.gl.Passwd
		);
		RequestToServer ("building/produce_armory_unit.php", bodyString);
	}
	protected override void ResponseFromServer(string content) {
		switch ((int)request_idx) {
			case (int)REQUEST.ORDER: {
				// Splits the reply on the same separator; only its last token decides success.
				string[] parser = Regex.Split (content, "` ");

				if (parser [parser.Length - 1].Equals ("produce_armory_unit_ok")) {
					g.gl.PlaySound_build_upgrade();
					// An instant order sets production_time to 0 and the end time to now, so the
					// following UpdateView sees a finished production and closes the screen; the
					// produce gauge is swapped for a collect balloon.
					if( is_instant ) {
						g.gl.UserArmory.production_model = int.Parse(produce_list[selected_prefab].name);
						g.gl.UserArmory.production_time = 0;
						g.gl.UserArmory.production_end_time = g.gl.CurrentTime;

						g.gl.User[0].medal -= calculated_instant_medal;
						g.moneyVC. updateMoneyVC();

						UpdateView();

						g.bdm.building_list[g.gl.UserArmoryIdx].destroyProduceGuage();
						g.bdm.building_list[g.gl.UserArmoryIdx].addCollectBalloon();

						g.bdm.unSelectBuilding(bldg.gameObject);
					} else {
						g.gl.UserArmory.production_model = int.Parse(produce_list[selected_prefab].name);
						g.gl.UserArmory.production_time = g.gl.Building[g.gl.UserArmory.production_model,1].build_time;
						// The end time is derived from CurrentTime and the full build time through
						// TGDate.DateFunc.getTimeSince.
						g.gl.UserArmory.production_end_time = TGDate.DateFunc.getTimeSince(g.gl.CurrentTime, g.gl.UserArmory.production_time);

						// Iron is clamped so it does not drop below zero, and g.RequiredMedal
						// medals are deducted as well.
						g.gl.User[0].iron = Mathf.Clamp(g.gl.User[0].iron - g.gl.Building[g.gl.UserArmory.production_model, 1].build_iron, 0, g.gl.User[0].iron);
						g.gl.User[0].medal -= g.RequiredMedal;
						g.moneyVC. updateMoneyVC();

						UpdateView();
						ChangePrefabProduceMode(true);

						bldg.addProduceGuage();
					}
				} else {
					ShowNetworkErrorMsg (content);
				}
			} break;
		}
	}
	protected override void closeMessageYes() {
		base.closeMessageYes();
		// Message 43 is accepted by sending a normal order if the player holds g.RequiredMedal
		// medals; otherwise the FULL_USER_MEDAL box appears, and accepting it opens the in-app
		// store.
		if( g.gl.MessageIndex == 43 ) {			// 건설비(철)
			if( g.gl.User[0].medal >= g.RequiredMedal ) {
				RequestProduce(int.Parse(produce_list[selected_prefab].name), false);
			} else {
				showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
			}
		} else if( g.gl.MessageIndex == MessageMgr.MessageText.FULL_USER_MEDAL ) {	// 충전소로
			LoadInAppVC();
		} else if( g.gl.MessageIndex == 57 ) {
			// Accepting message 57 sends the instant order only if the player holds the displayed
			// instant price in medals.
			if( g.gl.User[0].medal >= display_instant_medal ) {
				RequestProduce(int.Parse(produce_list[selected_prefab].name), true);
			} else {
				showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
			}
		}
	}

	/// <summary>
	/// Undoes OpenVC's counter and registration; selected_prefab and the preview model are kept for
	/// the next open.
	/// </summary>
	public void OnTouchClose() {
		if( g.gl!=null )
			g.gl.PlaySound_menu_close_cancel();
		g.vc_count--;
		if( g.gmui != null ) g.gmui.updateDirectionLight();

		g.armory_vc = null;
		gameObject.SetActive(false);
	}
}

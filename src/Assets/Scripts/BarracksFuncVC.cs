/*
 * Runs a barracks dialog that produces unit model 0. The player picks a count with +/- buttons,
 * where holding a button repeats the step, and sees the gold cost and a medal price for finishing
 * instantly. OpenVC fills the view from g.gl.UserBarrack and registers the dialog as g.barrack_vc,
 * and OnTouchClose undoes both. RequestProduce sends the order, and ResponseFromServer applies a
 * successful reply to gold, medals, units and the barrack queue. ButtonEnabler either locks the
 * buttons during production or sets them from the count and the remaining unit capacity.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using System;
using System.Text.RegularExpressions;

public class BarracksFuncVC : NetworkObject {
	[HideInInspector]
	public Building bldg;

	public Text text_bldgLevel;
	public Text text_bldgName;
	public Text[] text_language;
	
	public Image image_model;
	public Text text_modelLevel;
	public Text text_modelName;
	public Text text_modelProduceTime;
	public Text text_modelAttack;
	public Text text_modelDefence;
	public Text text_modelReload;
	public Text text_modelRange;
	public Text text_modelCost;

	public Text text_totalCost;
	public RectTransform cur_fill;
	public RectTransform max_fill;
	public Image image_Effect;
	public Text text_totalTime;
	public Text text_count;
	
	public Text text_total_time_value;
	public Text text_total_cost_value;
	public Button button_training;
	public Button button_instant;
	public Button[] button_minus_plus;
	public Image image_cost;
	public Image image_instant;
	public Text text_instant;

	/// <summary>
	/// request_idx is set before each send and checked when the reply arrives.
	/// </summary>
	enum REQUEST { ORDER = 0 }
	int count;
	int total_cost;
	/// <summary>
	/// display_instant_medal is the price shown now. calculated_instant_medal holds the amount sent
	/// with the last order (0 for normal orders), and it is what a successful instant reply
	/// deducts.
	/// </summary>
	int display_instant_medal;
	int calculated_instant_medal;
	bool is_instant;
	bool is_pressed_button;
	REQUEST request_idx;

	/* VC관리 */
	/// <summary>
	/// VC가 열릴 때 설정
	/// </summary>
	public void OpenVC() {
		// Each OpenVC raises g.vc_count and each OnTouchClose lowers it, so the two calls must
		// stay paired. Without g.gl the panel is shown but not filled.
		g.vc_count++;
		if(g.gmui != null)
			g.gmui.updateDirectionLight();

		g.barrack_vc = this;
		gameObject.SetActive(true);

		if(g.gl == null)
			return;
		
		SetBuildingInfo();
		SetModelInfo();

		count = g.gl.UserBarrack.production_num;

		// A negative production_model means nothing is queued.
		if(g.gl.UserBarrack.production_model >= 0) {
			total_cost = g.gl.Unit[g.gl.UserBarrack.production_model, (g.gl.UserUnitLevel[0, g.gl.UserBarrack.production_model])].produce_gold * g.gl.UserBarrack.production_num;
			text_total_time_value.text = string.Format("{0} ({1})", get_timer.getHourTimer(g.gl.UserBarrack.production_time), g.gl.UserBarrack.production_num);
		}
		else {
			total_cost = 0;
			text_total_time_value.text = get_timer.getHourTimer(0);
		}

		text_count.text = count.ToString();
		cur_fill.sizeDelta = new Vector2(0.0f, max_fill.rect.height);
		text_total_cost_value.text = Currency.currency(total_cost);
		// Moves the cost icon left of the number by half the text's preferred width plus 30, so
		// the icon follows the number's length.
		image_cost.rectTransform.anchoredPosition = new Vector2(text_total_cost_value.rectTransform.anchoredPosition.x - (text_total_cost_value.preferredWidth * 0.5f) - 30.0f, image_cost.rectTransform.anchoredPosition.y);

		if(g.gl.UserBarrack.production_time > 0) {
			image_Effect.enabled = true;
			ButtonEnabler(true);
			UpdateView();
		}
		else {
			image_Effect.enabled = false;
			ButtonEnabler(false);
		}
	}

	/// <summary>
	/// Needs a valid production_model, because it is used as an index. With produce_time 60 and 15
	/// s remaining, ratio is 0.75. With count 3 the whole queue is 15 + 2 × 60 = 135 s, and
	/// SecondToMedal turns that into the instant price.
	/// </summary>
	public void UpdateView() {
		float ratio = 1.0f - ((float)g.gl.UserBarrack.production_time / (float)g.gl.Unit[g.gl.UserBarrack.production_model, (g.gl.UserUnitLevel[0, g.gl.UserBarrack.production_model])].produce_time);
		int time = g.gl.Unit[g.gl.UserBarrack.production_model, (g.gl.UserUnitLevel[0, g.gl.UserBarrack.production_model])].produce_time * (count - 1);
		int total_time = g.gl.UserBarrack.production_time + time;

		text_total_time_value.text = string.Format("{0} ({1})", get_timer.getHourTimer(g.gl.UserBarrack.production_time), g.gl.UserBarrack.production_num);
		cur_fill.sizeDelta = new Vector2(max_fill.sizeDelta.x * ratio, max_fill.sizeDelta.y);
		image_Effect.enabled = true;

		display_instant_medal = g.SecondToMedal(total_time);
		text_instant.text = Currency.currency(display_instant_medal);
		image_instant.rectTransform.anchoredPosition = new Vector2(text_instant.rectTransform.anchoredPosition.x - (text_instant.preferredWidth * 0.5f) - 30.0f, image_instant.rectTransform.anchoredPosition.y);
	}

	/// <summary>
	/// After an instant success, production_model is already -1, so the else branch zeroes count
	/// and cost. ButtonEnabler(false) then recomputes the buttons, and the label shows the new
	/// owned count.
	/// </summary>
	public void ResetView() {
		count--;

		if(g.gl.UserBarrack.production_model >= 0) {
			total_cost = g.gl.Unit[g.gl.UserBarrack.production_model, (g.gl.UserUnitLevel[0, g.gl.UserBarrack.production_model])].produce_gold * count;
			text_total_time_value.text = string.Format("{0} ({1})", get_timer.getHourTimer(g.gl.UserBarrack.production_time), g.gl.UserBarrack.production_num);
			cur_fill.sizeDelta = new Vector2(max_fill.rect.width, max_fill.rect.height);
		}
		else {
			count = 0;
			total_cost = 0;
			text_total_time_value.text = get_timer.getHourTimer(0);
			cur_fill.sizeDelta = new Vector2(0.0f, max_fill.rect.height);
		}

		text_count.text = count.ToString();
		text_total_cost_value.text = Currency.currency(total_cost);
		image_cost.rectTransform.anchoredPosition = new Vector2(text_total_cost_value.rectTransform.anchoredPosition.x - (text_total_cost_value.preferredWidth * 0.5f) - 30.0f, image_cost.rectTransform.anchoredPosition.y);

		int max = GetMaxCount();
		int cur = GetModelCount(0);
		
		text_modelName.text = string.Format("{0}({1}/{2})", g.gl.UnitName[0], cur, max);

		if(count <= 0) {
			count = 0;
			image_Effect.enabled = false;
			ButtonEnabler(false);
		}
	}

	void SetBuildingInfo() {
		if(bldg == null)
			return;

		text_bldgName.text = g.gl.BuildingName[bldg.model];
		text_bldgLevel.text = bldg.level.ToString();
		text_language[0].text = g.sub_lang.getString("instant");
		text_language[1].text = g.sub_lang.getString("training");
	}

	/// <summary>
	/// Only model 0 is shown, and the defence text shows its health.
	/// </summary>
	void SetModelInfo() {
		int model = 0;											// 탱크

		text_modelLevel.text = g.gl.UserUnitLevel[0, model].ToString();
		int max = GetMaxCount();
		int cur = GetModelCount(model);

		text_modelName.text = string.Format("{0}({1}/{2})", g.gl.UnitName[model], cur, max);
		text_modelAttack.text = g.gl.Unit[model, (g.gl.UserUnitLevel[0, model])].attack.ToString();
		text_modelDefence.text = g.gl.Unit[model, (g.gl.UserUnitLevel[0, model])].health.ToString();
		text_modelReload.text = g.gl.Unit[model, (g.gl.UserUnitLevel[0, model])].reload.ToString();
		text_modelRange.text = g.gl.Unit[model, (g.gl.UserUnitLevel[0, model])].attack_range.ToString();
		text_modelProduceTime.text = g.gl.Unit[model, (g.gl.UserUnitLevel[0, model])].produce_time.ToString();
		text_modelCost.text = g.gl.Unit[model, (g.gl.UserUnitLevel[0, model])].produce_gold.ToString();
	}

	/// <summary>
	/// Counts owned units of the model among the first UserUnitNum[0] entries.
	/// </summary>
	int GetModelCount(int model) {
		int cur = 0;

		for(int i = 0; i < g.gl.UserUnitNum[0]; ++i) {
			if(g.gl.UserUnit[0, i].model == model)
				cur++;
		}

		return cur;
	}

	/* 함수 관리 */
	/// <summary>
	/// +- 버튼 터치시 처리
	/// </summary>
	public void OnTouchPlus(int add_value) {
		if(g.gl == null)
			return;
		// A direction whose button is not interactable is ignored. Repeats from TouchRepeat pass
		// the same checks.
		if(add_value < 0 && !button_minus_plus[0].interactable)
			return;
		if(add_value > 0 && !button_minus_plus[1].interactable)
			return;

		g.gl.PlaySound_button_plus_minus();

		int max = GetMaxCount();
		// Here count is capped by GetMaxCount() alone. The owned units are subtracted only in
		// ButtonEnabler.
		count = Mathf.Clamp(count + add_value, 0, max);

		text_count.text = count.ToString();
		total_cost = g.gl.Unit[0, g.gl.UserUnitLevel[0, 0]].produce_gold * count;
		cur_fill.sizeDelta = new Vector2(0.0f, max_fill.rect.height);

		text_total_cost_value.text = Currency.currency(total_cost);
		image_cost.rectTransform.anchoredPosition = new Vector2(text_total_cost_value.rectTransform.anchoredPosition.x - (text_total_cost_value.preferredWidth * 0.5f) - 30.0f, image_cost.rectTransform.anchoredPosition.y);

		// Only the first press starts the repeat.
		if(!is_pressed_button) {
			is_pressed_button = true;
			StartCoroutine("TouchRepeat", add_value);
		}

		ButtonEnabler(false);
	}

	public void TouchUpPlus() {
		is_pressed_button = false;
		// Stopping by name works because the coroutine was started by name.
		StopCoroutine("TouchRepeat");
	}

	IEnumerator TouchRepeat(int add_value) {
		// Waits 0.5 s, then steps the count every 0.1 s until release.
		yield return new WaitForSeconds(0.5f);

		while(true) {
			OnTouchPlus(add_value);
			yield return new WaitForSeconds(0.1f);
		}	
	}

	void ButtonEnabler(bool is_produce) {
		// During production only the instant button is on. Otherwise the instant price is
		// GoldToMedal of the total gold plus SecondToMedal of the total time.
		if(is_produce) {
			SetGui.SetButton(button_training, false);
			SetGui.SetButton(button_instant, true);
			SetGui.SetButton(button_minus_plus[0], false);
			SetGui.SetButton(button_minus_plus[1], false);
		}
		else {
			// 인스턴트 버튼
			if(count == 0) {
				SetGui.SetButton(button_training, false);
				SetGui.SetButton(button_instant, false);
				display_instant_medal = 0;
			}
			else {
				SetGui.SetButton(button_training, true);
				SetGui.SetButton(button_instant, true);
				display_instant_medal = g.GoldToMedal(g.gl.Unit[0, g.gl.UserUnitLevel[0, 0]].produce_gold * count) + g.SecondToMedal(g.gl.Unit[0, g.gl.UserUnitLevel[0, 0]].produce_time * count);
			}

			text_instant.text = Currency.currency(display_instant_medal);
			image_instant.rectTransform.anchoredPosition = new Vector2(text_instant.rectTransform.anchoredPosition.x - (text_instant.preferredWidth * 0.5f) - 30.0f, image_instant.rectTransform.anchoredPosition.y);
			
			// 플러스마이너스 버튼
			int max = GetMaxCount();
			int model = 0;
			int cur = GetModelCount(model);

			// With max 6 and 4 owned, 2 remain. Count 0 allows only plus, count 2 only minus,
			// count 1 both, and 0 remaining turns both off.
			max -= cur;

			if(max == 0) {
				SetGui.SetButton(button_minus_plus[0], false);
				SetGui.SetButton(button_minus_plus[1], false);
			}
			else if(count <= 0) {
				SetGui.SetButton(button_minus_plus[0], false);
				SetGui.SetButton(button_minus_plus[1], true);
			}
			else if(count >= max) {
				SetGui.SetButton(button_minus_plus[0], true);
				SetGui.SetButton(button_minus_plus[1], false);
			}
			else {
				SetGui.SetButton(button_minus_plus[0], true);
				SetGui.SetButton(button_minus_plus[1], true);
			}
		}

	}

	public void OnTouchTraining() {
		// The first argument is the gold shortfall. If a shortage is reported, nothing is sent.
		if(IfLackOfResources(total_cost - g.gl.User[0].gold, 0, 0) == true)
			return;

		RequestProduce(false);
	}

	public void OnTouchInstant() {
		// The remaining queue time is used as the timer only during production with a valid model.
		// The confirmation arrives as message 57.
		g.DisplayMedal = display_instant_medal;

		//생산중일 때
		if(g.gl.UserBarrack.production_time > 0) {
			if(g.gl.UserBarrack.production_model >= 0) {
				int temp_time = g.gl.Unit[g.gl.UserBarrack.production_model, (g.gl.UserUnitLevel[0, g.gl.UserBarrack.production_model])].produce_time * (count - 1);
				int remain_time = g.gl.UserBarrack.production_time + temp_time;

				g.DisplayMedalTimer = remain_time;
			}
			else
				g.DisplayMedalTimer = 0;
		}
		else
			g.DisplayMedalTimer = 0;

		showMessageBox(4, 57);
	}

	public void OnTouchClose() {
		// 사운드 - 창닫기
		if(g.gl != null)
			g.gl.PlaySound_menu_close_cancel();

		g.vc_count--;

		if(g.gmui != null)
			g.gmui.updateDirectionLight();

		bldg = null;
		g.barrack_vc = null;
		gameObject.SetActive(false);
	}

	int GetMaxCount() {											// 최대 생산 가능한 수
		// bldg must be set. The limit by barracks level is raised by the level of the first owned
		// model 13 building, capped at 4: level 7 adds 4.
		int max = g.gl.UnitUnlock[bldg.level, 0];						// 막사 레벨에 따른 유닛 생산 수 제한

		// 시가전센터 있으면 수정
		for(int i = 0; i < g.gl.UserBuildingNum[0]; ++i) {
			if(g.gl.UserBuilding[0, i].model == 13) {
				max += Mathf.Clamp(g.gl.UserBuilding[0, i].level, 0, 4);
				break;
			}
		}

		return max;
	}
	
	void RequestProduce(bool instant) {
		is_instant = instant;
		calculated_instant_medal = display_instant_medal;

		if(!is_instant)
			calculated_instant_medal = 0;

		request_idx = REQUEST.ORDER;

		// Fields are joined with the "` " separator that the reply is split on.
		string parameter = string.Format("{0}` {1}` {2}` {3}` {4}` {5}` {6}", 0, count, calculated_instant_medal, g.RequiredMedal, g.LackGold, g.gl.UserID, g.gl.Passwd);
		RequestToServer("building/produce_barrack_unit.php", parameter);
	}

	protected override void ResponseFromServer(string content) {
		if(request_idx == REQUEST.ORDER) {
			string[] param = Regex.Split(content, "` ");

			// Success is marked only by the reply's last field.
			if(param[param.Length - 1].Equals("produce_barrack_unit_ok")) {
				g.gl.PlaySound_reward_collect();				// 사운드 - 보상
				if(is_instant) {
					// Each unit fills the slot at UserUnitNum[0] with model 0 and an idx one past
					// the previous entry's, or 1 when no unit is owned.
					for(int i = 0; i < count; ++i) {
						if(g.gl.UserUnitNum[0] > 0)
							g.gl.UserUnit[0, g.gl.UserUnitNum[0]].idx = g.gl.UserUnit[0, (g.gl.UserUnitNum[0] - 1)].idx + 1;
						else
							g.gl.UserUnit[0, g.gl.UserUnitNum[0]].idx = 1;

						g.gl.UserUnit[0, g.gl.UserUnitNum[0]].model = 0;
						g.InstantiateProducedUnitPrefab();
					}

					g.gl.UserBarrack.production_model = -1;
					g.gl.UserBarrack.production_num = 0;
					g.gl.UserBarrack.production_time = 0;

					g.gl.User[0].medal -= calculated_instant_medal;

					g.moneyVC.updateMoneyVC();
					ResetView();
					g.bdm.building_list[g.gl.UserBarrackIdx].destroyProduceGuage();
				}
				else {
					// Gold does not go below zero: gold 100 with cost 150 leaves 0.
					g.gl.User[0].gold = Mathf.Clamp(g.gl.User[0].gold - total_cost, 0, g.gl.User[0].gold);
					g.gl.User[0].medal -= g.RequiredMedal;

					g.moneyVC.updateMoneyVC();
					g.gl.UserBarrack.production_model = 0;
					g.gl.UserBarrack.production_num = count;
					// UpdateView reads this remaining time for one unit.
					g.gl.UserBarrack.production_time = g.gl.Unit[g.gl.UserBarrack.production_model, (g.gl.UserUnitLevel[0, g.gl.UserBarrack.production_model])].produce_time;

					ButtonEnabler(true);
					UpdateView();
					bldg.addProduceGuage();
				}
			}
			else
				ShowNetworkErrorMsg(content);
		}
	}

	protected override void closeMessageYes() {
		base.closeMessageYes();

		// Message 43 confirms normal production against g.RequiredMedal, and message 57 confirms
		// instant production against display_instant_medal. Either shortage shows the medal box,
		// whose yes calls LoadInAppVC.
		if(g.gl.MessageIndex == 43) {									// 생산하기 버튼
			if(g.gl.User[0].medal >= g.RequiredMedal)
				RequestProduce(false);
			else
				showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
		}
		else if(g.gl.MessageIndex == MessageMgr.MessageText.FULL_USER_MEDAL) {								// 메달 부족
			LoadInAppVC();
		}
		else if(g.gl.MessageIndex == 57) {
			if(g.gl.User[0].medal >= display_instant_medal)
				RequestProduce(true);
			else
				showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
		}
	}
}

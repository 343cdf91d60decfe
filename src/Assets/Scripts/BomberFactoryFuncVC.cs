/*
 * Runs the bomber factory window. OpenVC fills a 14-row list of models, locking those the
 * factory's level cannot build, and ResetView redraws the queue held in
 * UserBomberFactory[FactoryArrIdx]. Taps on the list (SelectBomber) and on the head row
 * (CancelFirstBomber) edit only the on-screen rows, while total_capacity, total_time and
 * total_cost track those edits. An order sends every row; ResponseFromServer then copies the rows
 * into the factory data, or completes every bomber when paid with medals. UpdateView redraws the
 * head's progress, and the static CompleteBomber moves a finished head into the hangar using the
 * factory data alone.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class BomberFactoryFuncVC : NetworkObject
{
	enum REQUEST { ORDER }

	/// <summary>
	/// Set by the opener before OpenVC; OnTouchClose clears it.
	/// </summary>
	[HideInInspector]
	public Building bldg;

	public Text text_bldgLevel;
	public Text text_bldgName;
	public Text[] text_language;

	public GameObject produce_list_prefab;
	public RectTransform produce_list_scrolling_layer;
	public GameObject current_produce_prefab;
	/// <summary>
	/// Index 0 is the bomber in production. The count text, "X n", holds each row's count and is
	/// parsed back by Count.
	/// </summary>
	public List<CurrentProduceContentPointer> current_produce;
	public RectTransform current_produce_scroll_layer;
	/// <summary>
	/// Row backgrounds: sprite 0 marks edited rows, and sprite 2 marks rows as the server holds
	/// them, drawn at 80% alpha.
	/// </summary>
	public Sprite[] produce_list_sprite;

	public Text text_total_time;
	public Text text_total_capacity;
	public Text text_total_cost;
	public Text text_instant;
	public Button button_order;
	public Button button_instant;

	public int FactoryArrIdx;
	public int SelectedBomber = -1;

	List<ProduceListContentPointer> produce_list;
	int total_time;								// the queue's edits not yet ordered
	/// <summary>
	/// Population of every hangar bomber and every queued bomber in all factories, plus the pending
	/// edits; it is checked against hangar capacity.
	/// </summary>
	int total_capacity;
	/// <summary>
	/// Gold for the bombers added since the last order. It goes negative after a cancel, which
	/// refunds gold when the order succeeds.
	/// </summary>
	int total_cost;
	/// <summary>
	/// Medals charged for an instant order; they are subtracted only on success.
	/// </summary>
	int calculated_instant_medal;
	bool is_instant;
	REQUEST request_idx;

	/* VC관리 */
	void InitVC()
	{
		produce_list = new List<ProduceListContentPointer>();
		// Fourteen rows, 120 units high each.
		produce_list_scrolling_layer.sizeDelta = new Vector2(produce_list_scrolling_layer.rect.width, 120f * 14);
		for (int i = 0; i < 14; i++) {
			RectTransform item = Instantiate(produce_list_prefab).GetComponent<RectTransform>();
			item.SetParent(produce_list_scrolling_layer);
			item.localScale = Vector3.one;
			item.name = i.ToString();
			item.anchoredPosition = new Vector2(0f, -120f * i);
			produce_list.Add(item.GetComponent<ProduceListContentPointer>());
		}
	}

	public void OpenVC()
	{
		g.vc_count++;
		if (g.gmui != null)
			g.gmui.updateDirectionLight();

		g.bomber_factory_vc = this;
		gameObject.SetActive(true);
		// The list is built once, on the first open.
		if (produce_list == null)
			InitVC();

		// The factory entry whose building_idx matches this building; the last match wins.
		for (int i = 0; i < g.gl.UserBomberFactoryNum; i++)
			if (g.gl.UserBomberFactory[i].building_idx == bldg.idx)
				FactoryArrIdx = i;

		text_bldgName.text = g.gl.BuildingName[bldg.model];
		text_bldgLevel.text = bldg.level.ToString();
		text_language[0].text = g.sub_lang.getString("order");
		text_language[1].text = g.sub_lang.getString("instant");

		// 공장 레벨에 따라 잠긴 폭격기
		for (int i = 0; i < produce_list.Count; i++) {
			ProduceListContentPointer item = produce_list[i];
			int level = g.gl.UserBomberLevel[i];
			// Locked while the building's level is below the model's level 1 factory_level. With
			// factory_level 3 and building level 2, the cost is blank, the lock shows and the
			// button is off.
			bool locked = bldg.level < g.gl.Bomber[i, 1].factory_level;

			item.bomber_name.text = g.gl.BomberName[i];
			item.bomber_level.text = level.ToString();
			item.bomber_image.sprite = Resources.Load<Sprite>(string.Format("Sprite/Airplane/airplane_{0}_{1}", i, level));
			// The cost comes from the data for the player's current level of that model.
			item.bomber_cost.text = locked ? string.Empty : Currency.currency(g.gl.Bomber[i, level].producing_gold);
			item.bomber_cost_icon.gameObject.SetActive(!locked);
			item.bomber_lock.gameObject.SetActive(locked);
			item.bomber_required_level.text = locked ? string.Format(g.sub_lang.getString("factory_required"), g.gl.Bomber[i, 1].factory_level) : string.Empty;
			item.GetComponent<Button>().interactable = !locked;
		}

		SelectedBomber = -1;
		ResetView();

		if (g.gl.TutorialOn && g.gl.TutorialIdx == 19) {
			g.gl.TutorialIdx = 20;
			g.tutorial.updateView();
		}
	}

	// the queue as the server keeps it
	public void ResetView()
	{
		Global.user_bomber_factory factory = g.gl.UserBomberFactory[FactoryArrIdx];

		// Rows are rebuilt from the factory data with sprite 2, which discards unsent edits.
		foreach (CurrentProduceContentPointer row in current_produce)
			Destroy(row.gameObject);
		current_produce.Clear();
		for (int i = 0; i < factory.production_model.Count; i++)
			AddRow(factory.production_model[i], factory.production_count[i], 2);

		// Recomputed from scratch, using each model's current level population.
		total_capacity = 0;
		for (int i = 0; i < g.gl.UserBomberNum; i++)
			total_capacity += g.gl.Bomber[g.gl.UserBomber[i].model, g.gl.UserBomberLevel[g.gl.UserBomber[i].model]].population;
		for (int i = 0; i < g.gl.UserBomberFactoryNum; i++)
			for (int j = 0; j < g.gl.UserBomberFactory[i].production_model.Count; j++)
				total_capacity += BomberData(g.gl.UserBomberFactory[i].production_model[j]).population * g.gl.UserBomberFactory[i].production_count[j];

		total_time = 0;
		total_cost = 0;
		UpdateTotalCapacity(0);
		UpdateTotalTime(0);
		UpdateTotalCost(0);

		// Order stays off until an edit. Instant is on only while something is producing.
		SetGui.SetButton(button_order, false);
		SetGui.SetButton(button_instant, factory.produce_time > 0);
		if (current_produce.Count > 0 && factory.produce_time > 0) {
			current_produce[0].image_time_bar_background.gameObject.SetActive(true);
			UpdateView();
		}
		else {
			text_instant.text = Currency.currency(0);
		}
	}

	// one second of the head bomber
	public void UpdateView()
	{
		Global.user_bomber_factory factory = g.gl.UserBomberFactory[FactoryArrIdx];
		if (current_produce.Count == 0 || factory.production_model.Count == 0)
			return;

		CurrentProduceContentPointer head = current_produce[0];
		// The bar fills as time passes: 150 of 600 seconds left gives 0.75.
		float ratio = 1f - (float)factory.produce_time / BomberData(factory.production_model[0]).producing_time;
		head.text_remain_time.text = get_timer.getHourTimer(factory.produce_time);
		head.image_time_bar.rectTransform.sizeDelta = new Vector2(head.image_time_bar_background.rectTransform.rect.width * ratio, head.image_time_bar_background.rectTransform.rect.height);

		// A change of 0 just redraws the total time text.
		UpdateTotalTime(0);
		// Medals are per minute begun: 3601 seconds gives 61.
		text_instant.text = Currency.currency(g.SecondToMedal(RemainTime(factory)));
	}

	void AddRow(int model, int count, int sprite)
	{
		CurrentProduceContentPointer row = Instantiate(current_produce_prefab).GetComponent<CurrentProduceContentPointer>();
		RectTransform rect = row.GetComponent<RectTransform>();
		rect.SetParent(current_produce_scroll_layer);
		rect.localScale = Vector3.one;
		// Rows run left to right, 120 units apart.
		rect.anchoredPosition = new Vector2(120f * current_produce.Count, 0f);

		row.name = current_produce.Count.ToString();
		row.Model = model;
		row.image_bomber.sprite = Resources.Load<Sprite>(string.Format("Sprite/Airplane/airplane_{0}_{1}", model, g.gl.UserBomberLevel[model]));
		row.text_bomber_count.text = string.Format("X {0}", count);
		row.text_remain_time.text = string.Empty;
		row.image_time_bar_background.gameObject.SetActive(false);
		SetRowSprite(row, sprite);

		current_produce.Add(row);
		current_produce_scroll_layer.sizeDelta = new Vector2(120f * current_produce.Count, current_produce_scroll_layer.rect.height);
	}

	void SetRowSprite(CurrentProduceContentPointer row, int sprite)
	{
		Image img_background = row.GetComponent<Image>();
		img_background.sprite = produce_list_sprite[sprite];
		img_background.color = new Color(img_background.color.r, img_background.color.g, img_background.color.b, sprite == 2 ? 0.8f : 1f);
	}

	static Global.bomber_data BomberData(int model)
	{
		return g.gl.Bomber[model, g.gl.UserBomberLevel[model]];
	}

	static int Count(CurrentProduceContentPointer row)
	{
		// "X 3" gives 3.
		return int.Parse(row.text_bomber_count.text.Replace("X ", string.Empty));
	}

	// seconds until the whole queue of a factory is done
	static int RemainTime(Global.user_bomber_factory factory)
	{
		if (factory.production_model.Count == 0)
			return 0;
		// The head counts with its remaining time instead of its full time. A head model of 300 s
		// × 2 with 100 s left, then 200 s × 1, gives 100 − 300 + 600 + 200 = 600.
		int time = factory.produce_time - BomberData(factory.production_model[0]).producing_time;
		for (int i = 0; i < factory.production_model.Count; i++)
			time += BomberData(factory.production_model[i]).producing_time * factory.production_count[i];
		return time;
	}

	// the head bomber of a factory joins the hangar's list; the next one starts
	public static void CompleteBomber(Global.user_bomber_factory factory)
	{
		int model = factory.production_model[0];
		// Fills the next free hangar slot. Its idx is one more than the last bomber's idx, or 1 if
		// the hangar is empty.
		Global.user_bomber bomber = g.gl.UserBomber[g.gl.UserBomberNum];
		bomber.idx = g.gl.UserBomberNum > 0 ? g.gl.UserBomber[g.gl.UserBomberNum - 1].idx + 1 : 1;
		bomber.model = model;
		bomber.health = BomberData(model).health;
		bomber.repair_time = 0;
		g.gl.UserBomberNum++;

		// The head group is removed once its count reaches 0.
		if (--factory.production_count[0] == 0) {
			factory.production_model.RemoveAt(0);
			factory.production_count.RemoveAt(0);
		}
		// The next head starts with its full production time, or 0 when the queue is empty.
		factory.produce_time = factory.production_model.Count > 0 ? BomberData(factory.production_model[0]).producing_time : 0;

		if (g.gl.TutorialOn && g.gl.TutorialIdx == 22) {
			g.gl.TutorialIdx = 23;
			g.tutorial.updateView();
		}
	}

	/* 함수 관리 */
	/// <summary>
	/// 생산목록 터치: 선택한 폭격기를 대기열에 하나 더한다
	/// </summary>
	public void SelectBomber(int model, bool same)
	{
		// Rejects the pick if it would exceed hangar capacity: at 18 of 20, a bomber of population
		// 3 is refused and the last row shows a warning.
		if (total_capacity + BomberData(model).population > g.gl.User[0].hangar_capacity) {
			g.gl.PlaySound_warning_sorry_reject_pop_up();
			if (current_produce.Count > 0)
				current_produce[current_produce.Count - 1].Warning();
			return;
		}

		SelectedBomber = model;
		int last = current_produce.Count - 1;
		// A repeat of the tail model merges into the tail row; anything else becomes a new row.
		if (same && last >= 0 && current_produce[last].Model == model) {
			current_produce[last].text_bomber_count.text = string.Format("X {0}", Count(current_produce[last]) + 1);
			// The merged row switches to sprite 0 to mark it as edited.
			SetRowSprite(current_produce[last], 0);
		}
		else {
			AddRow(model, 1, 0);
		}

		UpdateTotalCapacity(BomberData(model).population);
		UpdateTotalTime(BomberData(model).producing_time);
		UpdateTotalCost(BomberData(model).producing_gold);
		// While edits are pending, Instant is off and Order is on.
		SetGui.SetButton(button_order, true);
		SetGui.SetButton(button_instant, false);
	}

	// 생산중인 첫 폭격기 취소: 그것 없이 주문한다
	public void CancelFirstBomber()
	{
		Global.user_bomber_factory factory = g.gl.UserBomberFactory[FactoryArrIdx];
		CurrentProduceContentPointer head = current_produce[0];

		// Subtracts the head's remaining time and one bomber's population and gold, then drops the
		// whole head row.
		UpdateTotalCapacity(-BomberData(head.Model).population);
		UpdateTotalTime(-factory.produce_time);
		UpdateTotalCost(-BomberData(head.Model).producing_gold);

		current_produce.RemoveAt(0);
		Destroy(head.gameObject);
		// Renumbers and repositions the rows that remain.
		for (int i = 0; i < current_produce.Count; i++) {
			current_produce[i].name = i.ToString();
			current_produce[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(120f * i, 0f);
		}
		// The shortened queue is ordered at once.
		OnTouchOrder();
	}

	public void UpdateTotalCapacity(int value)
	{
		total_capacity += value;
		text_total_capacity.text = string.Format("{0}/{1}", total_capacity, g.gl.User[0].hangar_capacity);
	}

	public void UpdateTotalTime(int value)
	{
		total_time += value;
		text_total_time.text = get_timer.getHourTimer(RemainTime(g.gl.UserBomberFactory[FactoryArrIdx]) + total_time);
	}

	public void UpdateTotalCost(int value)
	{
		total_cost += value;
		text_total_cost.text = Currency.currency(total_cost);
	}

	public void OnTouchOrder()
	{
		// Passes the gold shortfall, total_cost minus current gold, and orders nothing when the
		// check returns true.
		if (IfLackOfResources(total_cost - g.gl.User[0].gold, 0, 0))
			return;

		RequestProduce(false);
	}

	public void OnTouchInstant()
	{
		// Stores the remaining time and its medal price in g for the medal box. A yes answer
		// arrives in closeMessageYes as message 57.
		g.DisplayMedalTimer = RemainTime(g.gl.UserBomberFactory[FactoryArrIdx]);
		g.DisplayMedal = g.SecondToMedal(g.DisplayMedalTimer);
		showMessageBox(4, 57);
	}

	public void OnTouchClose()
	{
		if (g.gl != null) {
			// the tutorial: closed only once its bomber is out
			if (g.gl.TutorialOn) {
				if (g.gl.TutorialIdx != 23)
					return;
				g.gl.TutorialIdx = 24;
				g.tutorial.updateView();
			}
			g.gl.PlaySound_menu_close_cancel();
		}

		// Undoes OpenVC's increment.
		g.vc_count--;
		if (g.gmui != null)
			g.gmui.updateDirectionLight();

		bldg = null;
		g.bomber_factory_vc = null;
		gameObject.SetActive(false);
	}

	void RequestProduce(bool instant)
	{
		is_instant = instant;
		calculated_instant_medal = instant ? g.DisplayMedal : 0;
		request_idx = REQUEST.ORDER;

		string queue = string.Empty;
		foreach (CurrentProduceContentPointer row in current_produce)
			queue += string.Format("{0}` {1}` ", row.Model, Count(row));

		// Parameters: building idx, instant medals, RequiredMedal, LackGold, row count, then
		// model/count pairs, then user id and password. The queue string ends in "` ", so the id
		// joins it directly.
		string parameter = string.Format("{0}` {1}` {2}` {3}` {4}` {5}{6}` {7}", bldg.idx, calculated_instant_medal, g.RequiredMedal, g.LackGold, current_produce.Count, queue, g.gl.UserID, g.gl.Passwd);
		RequestToServer("building/produce_bomber.php", parameter);
	}

	protected override void ResponseFromServer(string content)
	{
		if (request_idx == REQUEST.ORDER) {
			string[] param = Regex.Split(content, "` ");

			if (param[param.Length - 1].Equals("produce_bomber_ok")) {
				g.gl.PlaySound_reward_collect();
				Global.user_bomber_factory factory = g.gl.UserBomberFactory[FactoryArrIdx];
				if (is_instant) {
					// An instant order completes every queued bomber at once.
					while (factory.production_model.Count > 0)
						CompleteBomber(factory);
					g.gl.User[0].medal -= calculated_instant_medal;
				}
				else {
					// 첫 폭격기가 바뀌면 처음부터 생산
					int head = factory.production_model.Count > 0 ? factory.production_model[0] : -1;
					factory.production_model.Clear();
					factory.production_count.Clear();
					foreach (CurrentProduceContentPointer row in current_produce) {
						factory.production_model.Add(row.Model);
						factory.production_count.Add(Count(row));
					}
					// An empty queue sets 0. The same head keeps its remaining time, and a new
					// head starts its full time.
					if (factory.production_model.Count == 0)
						factory.produce_time = 0;
					else if (factory.production_model[0] != head)
						factory.produce_time = BomberData(factory.production_model[0]).producing_time;

					// Charges total_cost and gives back the gold covered by LackGold. With 100
					// gold, a cost of 300 and LackGold 200, gold ends at 0; a negative cost
					// refunds.
					g.gl.User[0].gold += g.LackGold - total_cost;
					g.gl.User[0].medal -= g.RequiredMedal;
				}

				g.moneyVC.updateMoneyVC();
				// The gauge is removed, then added back only if bombers are still queued.
				bldg.destroyProduceGuage();
				if (factory.production_model.Count > 0)
					bldg.addProduceGuage();
				ResetView();

				if (g.gl.TutorialOn && g.gl.TutorialIdx == 21) {
					g.gl.TutorialIdx = 22;
					g.tutorial.updateView();
				}
			}
			else
				ShowNetworkErrorMsg(content);
		}
	}

	protected override void closeMessageYes()
	{
		base.closeMessageYes();

		// Confirms paying the shortfall with medals; with too few medals, the shortage box opens
		// instead.
		if (g.gl.MessageIndex == 43) {							// 생산 비용
			if (g.gl.User[0].medal >= g.RequiredMedal)
				RequestProduce(false);
			else
				showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
		}
		else if (g.gl.MessageIndex == MessageMgr.MessageText.FULL_USER_MEDAL) {						// 메달 부족
			// The medal shortage box leads to the in-app purchase screen.
			LoadInAppVC();
		}
		else if (g.gl.MessageIndex == 57) {
			if (g.gl.User[0].medal >= g.DisplayMedal)
				RequestProduce(true);
			else
				showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
		}
	}
}

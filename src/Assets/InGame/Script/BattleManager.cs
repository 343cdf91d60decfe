/*
 * Runs one attack on another player's base. Start builds the enemy buildings, units and defence
 * missiles, plus a list of the player's bombers ranked by model. Each Update then does three
 * things: it either flies the current bomber or turns a press-and-release swipe into a launch, it
 * lets every defence building try to fire, and it calls Finish once no flight is left or every
 * building is down. The lists buildings, building_hp, missles and reload are parallel, so index i
 * in each refers to UserBuilding[1, i]. Finish sends the whole result in one request;
 * ResponseFromServer applies the server's totals, removes lost bombers and shows the result panel.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BattleManager : NetworkObject
{
	/// <summary>
	/// A building is reached when its centre is within BOMB_RANGE plus half its side: a 2-cell
	/// building within 3.0, a 3-cell one within 3.5. Units use BOMB_RANGE alone.
	/// </summary>
	const float BOMB_RANGE = 2.0f;		// cells around its fall point that a bomb hits
	/// <summary>
	/// For example, a bomber with attack 5 gives bomb_attack 50 for each bomb it drops.
	/// </summary>
	const int BOMB_POWER = 10;			// a bomb hits with its bomber's attack this many times

	public Camera battle_camera;
	public Transform bomber;
	public Transform[] bomber_weak_point;
	public Transform building_parent, unit_parent, hp_canvas, aircraft_layer;
	public GameObject prefab_building, prefab_unit, prefab_health_bar, prefab_bomb, prefab_missle, prefab_cloud, prefab_aircraft, prefab_tutorial;
	public Sprite[] sprite_prefab_scroll_content;
	public List<AircraftScrollContent> unit_list;
	/// <summary>
	/// Holds indices into g.gl.UserBomber for bombers that are not under repair and still have
	/// health, sorted by model descending. A bomber's position in this list is its row in
	/// unit_list.
	/// </summary>
	public List<int> SortedBomberIndex = new List<int>();
	public Text text_enemy_name, text_destruction, text_flight_count, text_bomber_hp;
	public GameObject result_group;
	public Image[] result_star;
	public Text text_result_gold, text_result_iron, text_result_doctor, text_result_wing, text_result_lost;
	public InputField input_attacker_message;	// the result's message to a defender whose command center fell

	public float BomberHP;
	public float BomberSpeed = 6;
	/// <summary>
	/// Flight height of the bomber; lead is derived from it in Launch.
	/// </summary>
	public float BOMBER_LATITUDE = 8;
	public bool IsInvisibility;
	public bool IsUseStealthRadar;
	public bool IsNuclearMode;
	public int bomb_category;
	public int BomberFlightCount;
	/// <summary>
	/// An index into UserBomber, or -1 for none. Launch reads it and resets it to -1.
	/// </summary>
	public int SelectedBomber = -1;
	public int PastSelectedBomber = -1;

	List<BattleBuildingPrefabContentPointer> buildings = new List<BattleBuildingPrefabContentPointer>();
	List<BattleHealthBarContentPointer> building_hp = new List<BattleHealthBarContentPointer>();
	List<BattleHealthBarContentPointer> unit_hp = new List<BattleHealthBarContentPointer>();
	List<UnitBehaviour> units = new List<UnitBehaviour>();
	List<Missle> missles = new List<Missle>();		// by building; null: it does not fire
	/// <summary>
	/// Seconds until the building at the same index may fire again. Defend counts it down, and
	/// float.MaxValue makes a building fire only once.
	/// </summary>
	List<float> reload = new List<float>();
	/// <summary>
	/// A pool of five bombs used in turn by dropped % 5, so a sixth bomb reuses the first bomb
	/// object.
	/// </summary>
	List<Bomb> bombs = new List<Bomb>();
	List<Cloud> clouds = new List<Cloud>();
	/// <summary>
	/// UserBomber indices launched in this battle, in order; Finish reports each with its health.
	/// </summary>
	List<int> flown = new List<int>();
	/// <summary>
	/// Counts, per bomber model, the bombers that ended a flight with 0 health.
	/// </summary>
	int[] lost_bomber_num = new int[14];
	/// <summary>
	/// Indexed by PLUNDER_TYPE: gold, iron and doctor.
	/// </summary>
	int[] plunder = new int[3];
	/// <summary>
	/// flying_bomber is -1 whenever no bomber is in the air; Update uses it to choose between Fly
	/// and reading the swipe.
	/// </summary>
	int flying_bomber = -1, bomb_attack, bomb_num, dropped, destroyed_num, destruction, star, gain_wing;
	/// <summary>
	/// lead, swipe_length and flown_distance are world distances along flight_dir. end_time is the
	/// earliest Time.time at which Finish may run.
	/// </summary>
	float lead, swipe_length, flown_distance, end_time;
	Vector3 swipe_start, flight_dir, touch_start, camera_home;
	/// <summary>
	/// finished stops Update for good once Finish has run.
	/// </summary>
	bool finished, cc_ruined;
	GameObject tutorial_vc;

	void Awake()
	{
		// Setting g.bm in Awake means it is already set before any Start runs.
		g.bm = this;
	}

	void Start()
	{
		// Without loaded Global data nothing is built, and Update also returns at once.
		if (g.gl == null) {
			return;
		}
		camera_home = battle_camera.transform.localPosition;
		text_enemy_name.text = g.gl.User[1].nick_name;
		// Any enemy technology of type 4 lets the defences fire at stealth bombers, as checked in
		// Defend.
		for (int i = 0; i < g.gl.OtherUserTech.Length; i++) {
			if (g.gl.OtherUserTech[i] >= 0 && g.gl.Technology[g.gl.OtherUserTech[i]].type == 4) {
				IsUseStealthRadar = true;
			}
		}

		// the enemy base: buildings with their health bars and defence missiles, units
		for (int i = 0; i < g.gl.UserBuildingNum[1]; i++) {
			Global.user_building b = g.gl.UserBuilding[1, i];
			// Level 0 buildings use the level 1 data.
			Global.building_data d = g.gl.Building[b.model, Mathf.Max(b.level, 1)];
			BattleBuildingPrefabContentPointer bbp = Instantiate(prefab_building).GetComponent<BattleBuildingPrefabContentPointer>();
			bbp.PrefabExtent = g.BuildingSize(b.model);
			bbp.name = "[" + b.idx + "] " + g.gl.BuildingName[b.model];
			bbp.tr.SetParent(building_parent);
			// Centres the building over its cells. A side of 2 at cell (4, 6) gives (4.5, 0, 6.5);
			// a side of 3 shifts by 1.
			bbp.tr.localPosition = new Vector3(b.cell_x + (bbp.PrefabExtent - 1) * 0.5f, 0, b.cell_y + (bbp.PrefabExtent - 1) * 0.5f);
			bbp.ModelFBX = ((GameObject)Instantiate(Resources.Load("Prefabs/Building/building_" + b.model + "_" + Mathf.Max(b.level, 1)))).transform;
			bbp.ModelFBX.SetParent(bbp.model_spawn_point, false);
			buildings.Add(bbp);
			building_hp.Add(NewHealthBar(i, false));

			Missle missle = null;
			// Only buildings with attack and a reload, or model 15 when the enemy has THAAD stock,
			// get a missile. The others add null so that indices stay aligned.
			if (d.attack > 0 && (d.reload > 0 || (b.model == 15 && g.gl.User[1].thaad_num > 0))) {
				missle = Instantiate(prefab_missle).GetComponent<Missle>();
				missle.transform.SetParent(bbp.tr, false);
			}
			missles.Add(missle);
			// Reload starts at 0, so a building can fire on the first frame the bomber is in
			// range.
			reload.Add(0);
		}
		for (int i = 0; i < g.gl.UserUnitNum[1]; i++) {
			Global.user_unit u = g.gl.UserUnit[1, i];
			GameObject obj = Instantiate(prefab_unit);
			obj.name = "[" + u.idx + "] " + g.gl.UnitName[u.model];
			obj.transform.SetParent(unit_parent);
			obj.transform.localPosition = new Vector3(u.cell_x, 0, u.cell_y);
			GameObject model = (GameObject)Instantiate(Resources.Load("Prefabs/Unit/Unit_" + u.model));
			model.transform.SetParent(obj.transform, false);
			units.Add(model.GetComponent<UnitBehaviour>());
			unit_hp.Add(NewHealthBar(i, true));
		}
		for (int i = 0; i < 5; i++) {
			bombs.Add(Instantiate(prefab_bomb).GetComponent<Bomb>());
			clouds.Add(Instantiate(prefab_cloud).GetComponent<Cloud>());
		}

		// my bombers ready to fly, the strongest first
		for (int i = 0; i < g.gl.UserBomberNum; i++) {
			if (g.gl.UserBomber[i].repair_time <= 0 && g.gl.UserBomber[i].health > 0) {
				SortedBomberIndex.Add(i);
			}
		}
		// Sorts by model descending: models 3, 11, 7 become 11, 7, 3.
		SortedBomberIndex.Sort((a, b) => g.gl.UserBomber[b].model - g.gl.UserBomber[a].model);
		for (int i = 0; i < SortedBomberIndex.Count; i++) {
			Global.user_bomber ub = g.gl.UserBomber[SortedBomberIndex[i]];
			int level = g.gl.UserBomberLevel[ub.model];
			AircraftScrollContent row = Instantiate(prefab_aircraft).GetComponent<AircraftScrollContent>();
			row.name = i.ToString();
			row.rt.SetParent(aircraft_layer);
			// Rows are stacked 100 units apart, going downward.
			row.rt.anchoredPosition = new Vector2(0, -i * 100);
			row.bomber_image.sprite = Resources.Load<Sprite>(string.Format("Sprite/Airplane/airplane_{0}_{1}", ub.model, level));
			row.bomber_name.text = g.gl.BomberName[ub.model];
			row.bomber_level.text = level.ToString();
			row.bomb_count.text = g.gl.Bomber[ub.model, level].bomb_num.ToString();
			row.attack.text = g.gl.Bomber[ub.model, level].attack.ToString();
			row.defence.text = ub.health.ToString();
			// The bar width is the health fraction: a 200-wide background with health 30 of 60
			// gives a width of 100.
			row.graph_bar.sizeDelta = new Vector2(row.graph_background.sizeDelta.x * ub.health / g.gl.Bomber[ub.model, level].health, row.graph_bar.sizeDelta.y);
			row.image_tech.enabled = g.IsThisBomberUseStealth(SortedBomberIndex[i]);
			row.EnableUI(true);
			unit_list.Add(row);
		}
		// Flights are capped by the BomberAttackNum entry for the level of the player's first
		// building, and by the number of ready bombers.
		BomberFlightCount = Mathf.Min(g.gl.BomberAttackNum[g.gl.UserBuilding[0, 0].level], SortedBomberIndex.Count);
		UpdateHUD();

		if (g.gl.TutorialOn) {
			g.gl.TutorialIdx = 27;
			g.tutorial.updateView();
		}
	}

	BattleHealthBarContentPointer NewHealthBar(int idx, bool is_unit)
	{
		BattleHealthBarContentPointer bar = Instantiate(prefab_health_bar).GetComponent<BattleHealthBarContentPointer>();
		bar.name = idx.ToString();
		bar.transform.SetParent(hp_canvas);
		bar.Init(is_unit);
		return bar;
	}

	void UpdateHUD()
	{
		// Integer percent of buildings destroyed: 3 of 8 gives 300 / 8 = 37. With no buildings the
		// result is 0, which avoids dividing by zero.
		destruction = buildings.Count > 0 ? destroyed_num * 100 / buildings.Count : 0;
		text_destruction.text = string.Format("{0}%", destruction);
		text_flight_count.text = BomberFlightCount.ToString();
		// The HP text is blank when nothing is flying. It never shows below 0 and rounds up, so
		// 4.2 shows as 5.
		text_bomber_hp.text = flying_bomber >= 0 ? Mathf.CeilToInt(Mathf.Max(BomberHP, 0)).ToString() : string.Empty;
	}

	void Update()
	{
		if (g.gl == null || finished) {
			return;
		}
		// The tutorial overlay is created once and kept in tutorial_vc until Launch destroys it.
		if (g.gl.TutorialOn && g.gl.TutorialIdx == 28 && tutorial_vc == null) {
			tutorial_vc = Instantiate(prefab_tutorial);
		}

		// Touches are ignored while a bomber flies; a swipe runs from press to release.
		if (flying_bomber >= 0) {
			Fly();
		} else if (Input.GetMouseButtonDown(0)) {
			touch_start = Input.mousePosition;
		} else if (Input.GetMouseButtonUp(0)) {
			Launch(touch_start, Input.mousePosition);
		}

		// Defend runs every frame even with no bomber in the air, so reload timers keep counting
		// down.
		for (int i = 0; i < missles.Count; i++) {
			Defend(i);
		}
		for (int i = 0; i < clouds.Count; i++) {
			clouds[i].tr.position += clouds[i].DIRECTION * Time.deltaTime;
		}

		// Ends the battle when no bomber is flying and either no flights are left or every
		// building is destroyed, but only after end_time. EndFlight sets end_time 2 seconds ahead.
		if (flying_bomber < 0 && (BomberFlightCount <= 0 || destroyed_num >= buildings.Count) && Time.time >= end_time) {
			Finish();
		}
	}

	// a swipe across the base: the selected bomber flies it and drops its bombs along it
	void Launch(Vector3 from, Vector3 to)
	{
		RaycastHit a, b;
		int mask = 1 << LayerMask.NameToLayer("GameMain");
		// Both ends of the swipe must hit the GameMain layer within 1000 units. A bomber must be
		// selected and a flight must be left.
		if (SelectedBomber < 0 || BomberFlightCount <= 0 || (g.gl.TutorialOn && g.gl.TutorialIdx != 28)
			|| !Physics.Raycast(battle_camera.ScreenPointToRay(from), out a, 1000, mask)
			|| !Physics.Raycast(battle_camera.ScreenPointToRay(to), out b, 1000, mask)) {
			return;
		}
		flight_dir = new Vector3(b.point.x - a.point.x, 0, b.point.z - a.point.z);
		swipe_length = flight_dir.magnitude;
		// Swipes shorter than 1 world unit are dropped, which also keeps the division below from
		// using a length near 0.
		if (swipe_length < 1) {
			return;
		}
		flight_dir = flight_dir / swipe_length;
		swipe_start = new Vector3(a.point.x, 0, a.point.z);

		flying_bomber = SelectedBomber;
		Global.user_bomber ub = g.gl.UserBomber[flying_bomber];
		int level = g.gl.UserBomberLevel[ub.model];
		BomberHP = ub.health;
		bomb_category = g.gl.Bomber[ub.model, level].type;
		bomb_attack = g.gl.Bomber[ub.model, level].attack * BOMB_POWER;
		bomb_num = g.gl.Bomber[ub.model, level].bomb_num;
		IsInvisibility = g.IsThisBomberUseStealth(flying_bomber) || g.IsAutoStealthBomber(flying_bomber);

		// a bomb lands this far ahead of where it was let go (Bomb: the pull grows with the speed), from 2 below the bomber
		lead = 6.0f * Mathf.Sqrt(2.0f * (BOMBER_LATITUDE - 2.0f) / 5.53f);
		// The bomber starts one lead behind the swipe start, so it is over swipe_start after
		// flying that distance.
		bomber.position = swipe_start - flight_dir * lead + Vector3.up * BOMBER_LATITUDE;
		bomber.LookAt(bomber.position + flight_dir);
		flown_distance = 0;
		dropped = 0;
		for (int i = 0; i < clouds.Count; i++) {
			clouds[i].gameObject.SetActive(true);
			clouds[i].img.color = Color.white;
			// Clouds start 4 units apart ahead of the bomber and 2 units above it, and drift
			// backwards at the bomber's speed.
			clouds[i].tr.position = bomber.position + flight_dir * (i * 4) + Vector3.up * 2;
			clouds[i].DIRECTION = -flight_dir * BomberSpeed;
		}

		// Spends a flight and greys out the bomber's row, found by its position in
		// SortedBomberIndex.
		BomberFlightCount--;
		flown.Add(flying_bomber);
		unit_list[SortedBomberIndex.IndexOf(flying_bomber)].EnableUI(false);
		SelectedBomber = -1;
		UpdateHUD();

		if (g.gl.TutorialOn) {
			g.gl.TutorialIdx = 29;
			Destroy(tutorial_vc);
			g.tutorial.updateView();
		}
	}

	void Fly()
	{
		float step = BomberSpeed * Time.deltaTime;
		bomber.position += flight_dir * step;
		flown_distance += step;

		// bombs fall ahead (0) and are let go over their point before it; missiles (1, 3) and glide bombs (2) over it
		while (dropped < bomb_num && flown_distance >= (bomb_category == 0 ? 0 : lead) + swipe_length * (dropped + 0.5f) / bomb_num) {
			Bomb bomb = bombs[dropped % bombs.Count];
			Vector3 fall = swipe_start + flight_dir * (swipe_length * (dropped + 0.5f) / bomb_num);
			bomb.ReInit();
			// Bombs are let go 2 units below the bomber, the height the lead formula assumes.
			bomb._tr.position = bomber.position - Vector3.up * 2.0f;
			bomb.BombFalling(flight_dir * BomberSpeed, fall);
			if (bomb_category == 2) {
				// Glide bombs are also tweened onto their fall point over one second.
				bomb._tr.DOLocalMove(fall, 1.0f);
			}
			dropped++;
		}

		// The flight ends when the bomber is down, or once it has flown the swipe plus one lead
		// before it and one after it.
		if (BomberHP <= 0 || flown_distance >= swipe_length + 2 * lead) {
			EndFlight();
		}
	}

	void EndFlight()
	{
		Global.user_bomber ub = g.gl.UserBomber[flying_bomber];
		// Rounds the remaining HP up and floors it at 0: 0.3 survives as 1, while 0 or below
		// counts the bomber as lost.
		ub.health = Mathf.Max(0, Mathf.CeilToInt(BomberHP));
		if (ub.health <= 0) {
			lost_bomber_num[ub.model]++;
		}
		flying_bomber = -1;
		BomberHP = 0;
		// The bomber is moved away; Defend no longer fires because flying_bomber is now -1.
		bomber.position = Vector3.up * 100;
		for (int i = 0; i < missles.Count; i++) {
			if (missles[i] != null) {
				missles[i].Reset();
			}
		}
		// Finish waits these 2 seconds after the last flight.
		end_time = Time.time + 2;
		UpdateHUD();
	}

	// a defence building fires a missile at the bomber within its range, again after its reload (THAAD: once)
	void Defend(int i)
	{
		// Missing missiles and destroyed buildings return before the decrement, so their timers
		// stop. Otherwise reload is reduced by this frame's time and the building waits while it
		// is still above 0.
		if (missles[i] == null || building_hp[i].Health <= 0 || (reload[i] -= Time.deltaTime) > 0) {
			return;
		}
		Global.user_building b = g.gl.UserBuilding[1, i];
		Global.building_data d = g.gl.Building[b.model, Mathf.Max(b.level, 1)];
		Vector3 gap = bomber.position - buildings[i].tr.position;
		// Fires only at a flying bomber that is visible, or at any bomber if the enemy has the
		// stealth radar, within range measured on the ground plane only. A bomber 6 across and 8
		// along is at distance 10.
		if (flying_bomber >= 0 && (!IsInvisibility || IsUseStealthRadar) && new Vector2(gap.x, gap.z).magnitude <= d.range) {
			missles[i].Reset();
			missles[i].LaunchMissle(buildings[i].tr, d.attack);
			// A reload of 0 (THAAD) becomes float.MaxValue, so that building fires only once.
			reload[i] = d.reload > 0 ? d.reload : float.MaxValue;
		}
	}

	public int GetPrefabIndex(int bomber_idx)
	{
		// Gives -1 when the bomber is not in the ready list.
		return SortedBomberIndex.IndexOf(bomber_idx);
	}

	public void DamageBomber(int damage)
	{
		if (flying_bomber >= 0) {
			// HP may go below 0; Fly then ends the flight on its next frame.
			BomberHP -= damage;
			UpdateHUD();
		}
	}

	public void DamageEnemyBuildingAndUnit(Vector3 pos)
	{
		// The blast point is set to height 0 before distances are measured.
		pos.y = 0;
		for (int i = 0; i < buildings.Count; i++) {
			// Only standing buildings take damage, and each building in reach takes one hit per
			// bomb.
			if (building_hp[i].Health > 0 && Vector3.Distance(pos, buildings[i].tr.position) <= BOMB_RANGE + buildings[i].PrefabExtent * 0.5f) {
				building_hp[i].UpdateHealthBar(bomb_attack);
			}
		}
		for (int i = 0; i < units.Count; i++) {
			if (unit_hp[i].Health > 0 && Vector3.Distance(pos, units[i].transform.position) <= BOMB_RANGE) {
				unit_hp[i].UpdateHealthBar(bomb_attack);
			}
		}
		UpdateHUD();
	}

	public void DestroyBuilding(int idx)
	{
		destroyed_num++;
		buildings[idx].ModelFBX.gameObject.SetActive(false);
		// Clearing the tag and hiding the model leaves the health bar and the index in place.
		buildings[idx].tag = "Untagged";
		// The last building ends the flight at once instead of waiting for the swipe to finish.
		if (destroyed_num >= buildings.Count && flying_bomber >= 0) {
			EndFlight();
		}
	}

	public void DestroyUnit(int idx)
	{
		units[idx].Die();
		// The tag is on the parent, the prefab_unit holder, because units holds the model child.
		units[idx].transform.parent.tag = "Untagged";
	}

	public void ShakeCamera()
	{
		// Stops any running shake and restores the home position first, so repeated shakes do not
		// drift.
		battle_camera.transform.DOKill();
		battle_camera.transform.localPosition = camera_home;
		// Two yoyo loops move the camera up 0.3 and back, 0.05 seconds each.
		battle_camera.transform.DOLocalMove(camera_home + Vector3.up * 0.3f, 0.05f).SetLoops(2, LoopType.Yoyo);
	}

	// the result (one request): destruction, stars (half, three quarters, all of the buildings), plunder, wings, the
	// bombers' health (0: lost), the buildings destroyed
	void Finish()
	{
		finished = true;
		UpdateHUD();
		// 80% gives 2 stars, 50% gives 1, and 49% gives 0.
		star = destruction >= 100 ? 3 : (destruction >= 75 ? 2 : (destruction >= 50 ? 1 : 0));
		int share = star > 0 ? destruction : 0;		// a victory plunders the share of the base it destroyed
		// For example, 12000 gold at 80% plunders 9600; with no star nothing is plundered.
		plunder[(int)PLUNDER_TYPE.GOLD] = g.gl.User[1].gold * share / 100;
		plunder[(int)PLUNDER_TYPE.IRON] = g.gl.User[1].iron * share / 100;
		plunder[(int)PLUNDER_TYPE.DOCTOR] = g.gl.User[1].doctor * share / 100;
		// 10 wings per star, and 10 even with no star; the result panel shows 0 in that case.
		// Campaign battles give no wings.
		gain_wing = g.is_campaign ? 0 : 10 * Mathf.Max(star, 1);

		// Fields, separated by "` ": star, destruction, gold, iron, doctor, wings, flight count.
		// Then come idx/health pairs, the ruined count and ruined building idxs, and finally the
		// user id and password.
		string text = string.Format("{0}` {1}` {2}` {3}` {4}` {5}` {6}", star, destruction, plunder[(int)PLUNDER_TYPE.GOLD], plunder[(int)PLUNDER_TYPE.IRON], plunder[(int)PLUNDER_TYPE.DOCTOR], gain_wing, flown.Count);
		for (int i = 0; i < flown.Count; i++) {
			text += string.Format("` {0}` {1}", g.gl.UserBomber[flown[i]].idx, g.gl.UserBomber[flown[i]].health);
		}
		List<int> ruined = new List<int>();
		for (int i = 0; i < buildings.Count; i++) {
			if (building_hp[i].Health <= 0) ruined.Add(g.gl.UserBuilding[1, i].idx);
			// A model 0 building that falls outside the campaign enables the message to its
			// defender.
			if (building_hp[i].Health <= 0 && g.gl.UserBuilding[1, i].model == 0) cc_ruined = !g.is_campaign;
		}
		text += string.Format("` {0}", ruined.Count);
		foreach (int idx in ruined) text += "` " + idx;
		RequestToServer("battle/send_battle_result.php", string.Format("{0}` {1}` {2}", text, g.gl.UserID, g.gl.Passwd));
	}

	protected override void ResponseFromServer(string content)
	{
		int idx = 0;
		// The last word of the reply is a status keyword; the leading words are data.
		string[] word = Regex.Split(content, "` ");

		// The reply to the message request goes straight back to OnTouchResultOk. The input is
		// hidden by then, so that call leaves the scene.
		if (word[word.Length - 1].Equals("send_attacker_message_ok")) {
			OnTouchResultOk();
			return;
		}
		if (!word[word.Length - 1].Equals("send_battle_result_ok")) {
			ShowNetworkErrorMsg(content);
			return;
		}
		// Order of the data words: battle log index, then the player's new gold, iron, doctor and
		// wings.
		long log_idx = long.Parse(word[idx++]);
		g.gl.User[0].gold = int.Parse(word[idx++]);
		g.gl.User[0].iron = int.Parse(word[idx++]);
		g.gl.User[0].doctor = int.Parse(word[idx++]);
		g.gl.User[0].wings = int.Parse(word[idx++]);

		// the bombers shot down leave the hangar
		int n = 0;
		// Moves surviving bombers forward, keeping their order, and clears the rest. Healths [5,
		// 0, 3] become [5, 3] with a count of 2.
		for (int i = 0; i < g.gl.UserBomberNum; i++) {
			if (g.gl.UserBomber[i].health > 0) {
				g.CopyUserBomberData(n++, i);
			}
		}
		for (int i = n; i < g.gl.UserBomberNum; i++) {
			g.ResetUserBomberData(i);
		}
		g.gl.UserBomberNum = n;

		if (g.is_campaign) {
			// The campaign keeps its best star count and loses the plundered resources, floored at
			// 0.
			Global.campaign_data c = g.gl.Campaign[g.gl.SelectedCampaignNum];
			c.star = Mathf.Max(c.star, star);
			c.remain_gold = Mathf.Max(0, c.remain_gold - plunder[(int)PLUNDER_TYPE.GOLD]);
			c.remain_iron = Mathf.Max(0, c.remain_iron - plunder[(int)PLUNDER_TYPE.IRON]);
			c.remain_doctor = Mathf.Max(0, c.remain_doctor - plunder[(int)PLUNDER_TYPE.DOCTOR]);
		} else {
			Global.battle_log log = new Global.battle_log();
			log.idx = log_idx; log.star = star; log.gain_wing = gain_wing; log.gold = plunder[(int)PLUNDER_TYPE.GOLD]; log.iron = plunder[(int)PLUNDER_TYPE.IRON]; log.doctor_num = plunder[(int)PLUNDER_TYPE.DOCTOR];
			log.destruction_ratio = destruction; log.battle_time = g.gl.CurrentTime; log.nickname = g.gl.User[1].nick_name; log.user_idx = g.gl.UserIdx[1];
			// log.lost_bomber_num refers to this manager's array, while the bomber levels are
			// cloned.
			log.opponent_wing = g.gl.User[1].wings; log.lost_bomber_num = lost_bomber_num; log.bomber_level = (int[])g.gl.UserBomberLevel.Clone();
			// The newest log goes first in the attack list.
			g.gl.BattleLog[(int)Global.battle_log_type.ATTACK].Insert(0, log);
		}

		result_group.SetActive(true);
		// The message input appears only when a command center fell.
		input_attacker_message.gameObject.SetActive(cc_ruined);
		for (int i = 0; i < result_star.Length; i++) {
			result_star[i].sprite = Resources.Load<Sprite>(i < star ? "Sprite/Battle/star_on" : "Sprite/Battle/star_off");
		}
		text_result_gold.text = Currency.currency(plunder[(int)PLUNDER_TYPE.GOLD]);
		text_result_iron.text = Currency.currency(plunder[(int)PLUNDER_TYPE.IRON]);
		text_result_doctor.text = plunder[(int)PLUNDER_TYPE.DOCTOR].ToString();
		text_result_wing.text = (star > 0 ? gain_wing : 0).ToString();
		text_result_lost.text = System.Linq.Enumerable.Sum(lost_bomber_num).ToString();
	}

	public void OnTouchResultOk()
	{
		// The first tap with a message sends it and hides the input. When the server replies, this
		// method runs again and then leaves the scene.
		if (input_attacker_message.gameObject.activeSelf && input_attacker_message.text.Length > 0) {
			input_attacker_message.gameObject.SetActive(false);
			RequestToServer("battle/send_attacker_message.php", string.Format("{0}` {1}` {2}", input_attacker_message.text, g.gl.UserID, g.gl.Passwd));
			return;
		}
		if (g.gl.TutorialOn) {
			g.gl.TutorialIdx = 33;
		}
		// BaseIndex 0 returns the player to their own base.
		g.gl.BaseIndex = 0;
		g.LoadLevel("GameMain");
	}
}

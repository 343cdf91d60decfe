using System.Collections;
using System.Collections.Generic;
using TGDate;
using UnityEngine;

/// <summary>
/// Lives across scene loads and counts every timer of g.gl down by one each second, redrawing only
/// the screens that are open.
/// </summary>
public class GameManager : MonoBehaviour
{
	public enum LOGOUT { NOT_LOGOUT, FROM_GAMEMAIN, POOR_CONNECTION }

	// the bombers (idx) whose repair ended since the open hangar last showed them
	public List<int> RepairBomberDoneList = new List<int>();

	void Awake()
	{
		// A copy that comes with a reloaded scene removes itself, so only the first GameManager
		// ticks.
		if (g.game_mgr != null) {
			Destroy(gameObject);
			return;
		}
		g.game_mgr = this;
		DontDestroyOnLoad(gameObject);
	}

	void Start()
	{
		StartCoroutine(Ticker());
	}

	public void logOut(LOGOUT reason)
	{
		g.gl.LogoutReason = reason;
		g.LoadLevel("Title");
	}

	IEnumerator Ticker()
	{
		while (true) {
			yield return new WaitForSeconds(1f);
			// Nothing counts down until g.gl exists and CurrentTime is above zero.
			if (g.gl != null && g.gl.CurrentTime > 0)
				Tick();
		}
	}

	// a building of the own base, when it is on screen
	static Building OnMap(int idx)
	{
		// Null unless the own base is shown (BaseIndex 0, the base RankVC leaves at 1) and idx is
		// not negative. The timers still run, but no building is touched.
		return g.gl.BaseIndex == 0 && g.bdm != null && idx > -1 ? g.bdm.building_list[idx] : null;
	}

	// a sub-screen of GameMainUI, when it is open
	static T Opened<T>(GameObject vc) where T : Component
	{
		// A sub-screen that is hidden counts as closed and gives null.
		return vc != null && vc.activeInHierarchy ? vc.GetComponent<T>() : null;
	}

	static void Produce(int idx, int second)
	{
		Building bldg = OnMap(idx);
		if (bldg != null && bldg.produce_guage != null)
			bldg.updateProduceGuage(second);
	}

	// a finished order: the gauge goes, the collection balloon comes
	static void Ready(int idx)
	{
		Building bldg = OnMap(idx);
		if (bldg != null) {
			bldg.destroyProduceGuage();
			bldg.addCollectBalloon();
		}
	}

	/// <summary>
	/// A second of 0 means the order is finished: the gauge goes and the model is redrawn. The func
	/// screen updates only when it shows this building.
	/// </summary>
	static void Order(int idx, int second)
	{
		Produce(idx, second);
		Building bldg = OnMap(idx);
		if (second == 0 && bldg != null) {
			bldg.destroyProduceGuage();
			bldg.setBuildingModel();
		}
		SiloThaadFuncVC vc = g.gmui != null && g.gmui.siloThaadFuncVCIndex == idx ? Opened<SiloThaadFuncVC>(g.gmui._SiloThaadFuncVC) : null;
		if (vc != null) {
			if (second > 0) vc.updateOrderGuage();
			else vc.completeOrderGuage();
		}
	}

	// one second: every timer of g.gl counts down, and the open screens show it
	void Tick()
	{
		Global gl = g.gl;
		GameMainUI ui = g.gmui;
		gl.CurrentTime = DateFunc.getTimeSince(gl.CurrentTime, 1);

		// construction: it completes when its base is on screen
		for (int i = 0; i < gl.UserBuilder.Length; i++) {
			Global.user_builder b = gl.UserBuilder[i];
			// A negative b_idx is an empty builder slot.
			if (b.b_idx < 0)
				continue;
			if (b.second > 0)
				b.second--;
			Building bldg = OnMap(b.b_idx);
			// The countdown stops at 0 while another base is shown. The slot is freed and the
			// builder returned on the first tick back on the own base.
			if (bldg == null)
				continue;
			if (b.second > 0) {
				bldg.updateBuildBuilding();
			} else {
				bldg.completeBuildBuilding();
				gl.UserBuilder[i] = new Global.user_builder();
				gl.User[0].builder--;
				g.moneyVC.updateMoneyVC();
			}
		}

		// mines
		for (int i = 0; i < gl.UserMineNum; i++)
			gl.UserMine[i].amount = Mathf.Clamp(gl.UserMine[i].amount + gl.UserMine[i].prod_per_second, 0, gl.UserMine[i].max_storage);
		// Amounts were clamped to 0..max_storage above: 95 plus 10 with a max of 100 gives 100.
		if (g.moneyVC != null)
			g.moneyVC.updateResourcesBalloons();
		BuildingInfoVC info = ui != null && ui.mineInfoVCIndex > -1 ? Opened<BuildingInfoVC>(ui._BuildingInfoVC) : null;
		if (info != null && info.bldg.collection_balloon_timer_idx > -1)	// a working mine of the own base
			info.updateResourcesAmount();

		// academy
		if (gl.DoctorEduSecond > 0) {
			gl.DoctorEduSecond--;
			// Produce gets the count already lowered, so the gauge shows the time still left.
			Produce(gl.UserAcademyIdx, gl.DoctorEduSecond);
			if (gl.DoctorEduSecond == 0)
				Ready(gl.UserAcademyIdx);
			AcademyFuncVC academy = ui != null && ui.academyFuncVCIndex > -1 ? Opened<AcademyFuncVC>(ui._AcademyFuncVC) : null;
			if (academy != null) {
				if (gl.DoctorEduSecond > 0) academy.updateEducationGuage();
				else academy.completeEducationGuage();
			}
		}

		// silo and THAAD: loaded when the time is up
		if (gl.SiloOrderSecond > 0) {
			// silo_num is set before Order, so the model redraw at zero comes after the count
			// changes.
			if (--gl.SiloOrderSecond == 0) gl.User[0].silo_num = 1;
			Order(gl.SiloOrderBuildingIndex, gl.SiloOrderSecond);
		}
		if (gl.ThaadOrderSecond > 0) {
			if (--gl.ThaadOrderSecond == 0) gl.User[0].thaad_num = 1;
			Order(gl.ThaadOrderBuildingIndex, gl.ThaadOrderSecond);
		}

		// barracks: each finished tank joins the base, the next one starts
		Global.user_barrack bk = gl.UserBarrack;
		if (bk.production_num > 0 && bk.production_time > 0) {
			Produce(gl.UserBarrackIdx, --bk.production_time);
			if (bk.production_time > 0) {
				if (g.barrack_vc != null) g.barrack_vc.UpdateView();
			} else {
				int n = gl.UserUnitNum[0];
				// The new unit takes slot UserUnitNum[0], and its idx is one past the previous
				// unit's (1, 2, 5 gives 6), or 1 for the first.
				gl.UserUnit[0, n].idx = n > 0 ? gl.UserUnit[0, n - 1].idx + 1 : 1;
				gl.UserUnit[0, n].model = bk.production_model;
				g.InstantiateProducedUnitPrefab();
				if (--bk.production_num > 0) {
					// The next queued unit takes the produce time for the player's level of that
					// model.
					bk.production_time = gl.Unit[bk.production_model, gl.UserUnitLevel[0, bk.production_model]].produce_time;
				} else {
					bk.production_model = -1;
					if (OnMap(gl.UserBarrackIdx) != null) OnMap(gl.UserBarrackIdx).destroyProduceGuage();
				}
				if (g.barrack_vc != null) g.barrack_vc.ResetView();
			}
		}
		// armory: the unit waits in a balloon
		if (gl.UserArmory.production_end_time > 0 && gl.UserArmory.production_time > 0) {
			Produce(gl.UserArmoryIdx, --gl.UserArmory.production_time);
			if (gl.UserArmory.production_time == 0)
				Ready(gl.UserArmoryIdx);
			if (g.armory_vc != null) g.armory_vc.UpdateView();
		}
		// tech center: the level goes up
		Global.user_tech_center tc = gl.UserTechCenter;
		if (tc.model > -1 && tc.upgrade_time > 0) {
			Produce(gl.UserTechCenterIdx, --tc.upgrade_time);
			if (tc.upgrade_time == 0) {
				// unit_type 0 raises a bomber level; any other value raises the own base's unit
				// level.
				if (tc.unit_type == 0) {
					gl.UserBomberLevel[tc.model]++;
				} else {
					gl.UserUnitLevel[0, tc.model]++;
					if (g.unm != null) g.unm.completeUpgradeUnit(tc.model);
				}
				// Setting -1 on both marks the tech center idle.
				tc.model = tc.unit_type = -1;
				if (OnMap(gl.UserTechCenterIdx) != null) OnMap(gl.UserTechCenterIdx).destroyProduceGuage();
				if (g.tech_center_vc != null) g.tech_center_vc.ResetView();
			} else if (g.tech_center_vc != null) {
				g.tech_center_vc.UpdateView();
			}
		}

		// bomber factories: each finished bomber joins the hangar's list
		for (int i = 0; i < gl.UserBomberFactoryNum; i++) {
			Global.user_bomber_factory f = gl.UserBomberFactory[i];
			if (f.production_model.Count == 0 || f.produce_time <= 0)
				continue;
			// done is taken before Produce. After CompleteBomber, a model still queued starts a
			// fresh gauge.
			bool done = --f.produce_time == 0;
			Produce(f.building_idx, f.produce_time);
			if (done) {
				BomberFactoryFuncVC.CompleteBomber(f);
				Building bldg = OnMap(f.building_idx);
				if (bldg != null) {
					bldg.destroyProduceGuage();
					if (f.production_model.Count > 0) bldg.addProduceGuage();
				}
			}
			if (g.bomber_factory_vc != null && g.bomber_factory_vc.FactoryArrIdx == i) {
				if (done) g.bomber_factory_vc.ResetView();
				else g.bomber_factory_vc.UpdateView();
			}
		}

		// bomber repairs: a repaired bomber is whole again; the hangars work while one is under repair
		bool repaired = false;
		for (int i = 0; i < gl.UserBomberNum; i++) {
			Global.user_bomber b = gl.UserBomber[i];
			if (b.repair_time > 0 && --b.repair_time == 0) {
				// Health returns to the table value for the model at the player's bomber level.
				b.health = gl.Bomber[b.model, gl.UserBomberLevel[b.model]].health;
				RepairBomberDoneList.Add(b.idx);
				repaired = true;
			}
		}
		if (repaired) {
			g.SetLongestRepairTimeFromRepairingBombers();
			// This runs only while UserHangarRepairBomberIdx is negative, as read after
			// SetLongestRepairTimeFromRepairingBombers, so particles stop only then.
			for (int i = 0; i < gl.UserHangarNum && gl.UserHangarRepairBomberIdx < 0; i++) {
				Building hangar = OnMap(gl.UserHangar[i].b_idx);
				if (hangar != null) hangar.building_model.GetComponent<BuildingParticleController>().DisableParticle();
			}
		}
		if (g.hangar_vc != null) {
			g.hangar_vc.UpdateView(RepairBomberDoneList.Count > 0);
			// Without an open hangar the list keeps filling, so the next hangar still learns of
			// repairs finished meanwhile.
			RepairBomberDoneList.Clear();
		}

		// laboratory: a development ends with the technology's uses; a use ends with its time (the command center's
		// iron model goes), and a slot whose uses are spent is free again
		bool lab_done = false;
		for (int i = 0; i < gl.UserLaboratoryNum; i++) {
			Global.user_laboratory l = gl.UserLaboratory[i];
			if (l.develope_time > 0 && --l.develope_time == 0) {
				l.active_count = gl.Technology[l.technology].count;
				lab_done = true;
			}
			if (l.active_time > 0 && --l.active_time == 0) {
				Building cc = gl.Technology[l.technology].type == 3 && g.bdm != null ? OnMap(g.bdm.cc_idx) : null;
				if (l.active_count <= 0) l.technology = -1;
				if (cc != null) cc.setBuildingModel();
				lab_done = true;
			}
		}
		if (g.moneyVC != null && gl.BaseIndex == 0) {
			// When a slot changes, the whole slot bar is rebuilt; otherwise only the times of its
			// items are updated.
			if (lab_done) g.moneyVC.updateTechSlot();
			else g.moneyVC.updateTechSlotItem();
		}
		LaboratoryFuncVC lab = ui != null && ui.laboratoryFuncVCIndex > -1 ? Opened<LaboratoryFuncVC>(ui._LaboratoryFuncVC) : null;
		if (lab != null) {
			if (lab_done) {
				// Called by name, so LaboratoryFuncVC must keep a method named updateVC.
				lab.SendMessage("updateVC");
				lab.selectTech(lab.select_tech);
			}
			lab.updateTechItem();
			for (int i = 0; i < gl.UserLaboratoryNum; i++)
				if (gl.UserLaboratory[i].technology > -1 && gl.UserLaboratory[i].technology == ui.laboratoryTechInfoIndex)
					lab.updateTechItemInfo(i);
		}

		// shield: its time on the HUD, gone when it ends
		if (gl.User[0].shield > 0) {
			gl.User[0].shield--;
			if (g.moneyVC != null && gl.BaseIndex == 0) {
				g.moneyVC.updateShieldTime();
				// The shield panel hides as soon as the time reaches 0.
				g.moneyVC.panelShieldTime.gameObject.SetActive(gl.User[0].shield > 0);
			}
		}

		// the live price of an open "finish now" box
		if (g.DisplayMedalTimer > 0) {
			g.DisplayMedalTimer--;
			// The price is computed again from the seconds left, so it drops while the box is
			// open.
			g.DisplayMedal = g.SecondToMedal(g.DisplayMedalTimer);
			if (ui != null && ui.msgBox != null) ui.msgBox.updateMedalValue();
		}
	}
}

/*
 * Drives the hangar, laboratory and HUD tech slots through the engine host against the in-process
 * server. Base registers a player, then setup edits the server record before a Restart and LogIn.
 * The hangar is placed at building idx 5, and the laboratory at idx 6 with build_end now, so the
 * server finishes the lab at login. Screen helpers open views by building idx, and Reply waits
 * until no request is pending, then runs a frame so the reply is applied. Tests check the server
 * records and g.gl, and exercise the ticker by running engine seconds or shortening the client's
 * timers.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Hangar and laboratory: see, repair, stealth and scrap bombers; develop, use and finish technologies, buy slots, the
// HUD's tech slots; the ticker's ends of repairs, developments, uses and the shield; the rules they rest on.
public class LabTests : GameTest
{
	// a player whose base also has a hangar (idx 5) and a laboratory (idx 6) whose construction to this level ends on the
	// server as the player logs in (its first slot then comes, unless the setup gave it slots)
	static void Base(int lab_level, Action<Player> setup)
	{
		NewPlayer();
		Me.buildings.Add(new Player.Bldg { idx = 5, model = 9, level = 1, cell_x = 3, cell_y = 3, health = 900, amount_time = server.Now });
		// The lab is stored one level below lab_level; finishing construction at login raises it
		// to lab_level.
		Me.buildings.Add(new Player.Bldg { idx = 6, model = 11, level = lab_level - 1, cell_x = -5, cell_y = 3, build_end = server.Now, amount_time = server.Now });
		setup(Me);
		Restart();
		LogIn();
	}
	/// <summary>
	/// Bombers are appended with idx Count + 1, so the first one added has idx 1.
	/// </summary>
	static void Bomber(Player p, int model, int health) => p.bombers.Add(new Player.Bomber { idx = p.bombers.Count + 1, model = model, health = health });

	static HangarFuncVC Hangar()
	{
		g.gmui.OnClickBuildingFunc(g.bdm.building_list[5]);
		EngineHost.RunSeconds(1);
		return g.hangar_vc;
	}
	static LaboratoryFuncVC Lab()
	{
		g.gmui.OnClickBuildingFunc(g.bdm.building_list[6]);
		EngineHost.Frame();
		return g.gmui._LaboratoryFuncVC.GetComponent<LaboratoryFuncVC>();
	}
	/// <summary>
	/// Tiles are named by their position in the list. SingleOrDefault returns null for a tile
	/// scrolled out of view and throws if two tiles share a name.
	/// </summary>
	static HangarContent Tile(int bomber) => Object.FindObjectsOfType<HangarContent>().SingleOrDefault(x => x.name == bomber.ToString());
	static Button Scrap(HangarFuncVC vc) => vc.transform.Find("button_remove").GetComponent<Button>();
	static Button Close(HangarFuncVC vc) => vc.transform.Find("button_close").GetComponent<Button>();
	static void Medal(int idx) => Press(Box(idx).buttonMedal);
	// a timer that may have ticked once since it was set
	static void Near(int seconds, int timer) => Assert.InRange(timer, seconds - 1, seconds);
	/// <summary>
	/// A frame after Idle lets the views take in the reply before assertions read them.
	/// </summary>
	static void Reply()
	{
		Until(() => EngineHost.Idle);
		EngineHost.Frame();
	}

	[Fact]
	public void HangarShowsSelectsAndScrollsTheBombers()
	{
		Base(1, p => { for (int i = 0; i < 15; i++) Bomber(p, i % 14, i == 0 ? 100 : Data.Bomber(i % 14, 1, "health")); });
		HangarFuncVC vc = Hangar();
		Assert.Equal("33/10", vc.text_capacity.text);
		Assert.Equal("50%", Tile(0).bomber_defence_ratio.text);
		// Only 12 tiles exist for the 15 bombers; the rest appear on scrolling.
		Assert.Equal(12, Object.FindObjectsOfType<HangarContent>().Length);
		Press(Tile(3).GetComponent<Button>());
		Assert.Equal(new[] { "Medium Bomber", "470", "96", "2" }, new[] { vc.text_model_name.text, vc.text_model_defence.text, vc.text_model_attack.text, vc.text_model_bombs.text });
		Assert.StartsWith("A balanced bomber", vc.text_model_detail.text);
		Assert.Equal("airplane_3_1(Clone)", vc.bldgInside.inside_model.name);
		Assert.Equal(LayerMask.NameToLayer("BuildingInsideModel"), vc.bldgInside.inside_model.layer);
		Assert.True(vc.bldgInside.gameObject.activeInHierarchy);
		// The main camera is turned off while the inside model is shown and back on after closing.
		Assert.False(g.gmm._mainCamera.enabled);

		// Scrolling 400 to the left removes tile 0 and brings tile 13 into view.
		EngineHost.Scroll(vc.GetComponent<ScrollRect>(), new Vector2(-400, 0));
		Assert.Null(Tile(0));
		Press(Tile(13).GetComponent<Button>());
		Assert.Equal("Hydrogen Bomber", vc.text_model_name.text);
		Press(Close(vc));
		EngineHost.RunSeconds(1);
		Assert.Null(g.hangar_vc);
		Assert.True(g.gmm._mainCamera.enabled);
		NoErrors();
	}

	[Fact]
	public void RepairsOneAllOrAtOnceAndEndWithTheTicker()
	{
		Base(1, p => { Bomber(p, 0, 100); Bomber(p, 1, 145); Bomber(p, 2, 380); });
		HangarFuncVC vc = Hangar();
		// Only bomber 0 is repaired here: 100 gold and about 60 seconds, so gold goes from 2000 to
		// 1900.
		Assert.Equal("100", vc.text_repair_cost.text);
		Press(vc.button_model_repair);
		Reply();
		Assert.Equal(1900, Me.gold);
		Near(60, g.gl.UserBomber[0].repair_time);
		Assert.Equal(get_timer.getHourTimer(g.gl.UserBomber[0].repair_time), Tile(0).bomber_repair_time.text);

		Press(vc.button_all_repair);
		Ok(42);
		Reply();
		// Bomber 1 costs 135 more, so 1900 - 135 = 1765. Bomber 2 is at full health and gets no
		// timer.
		Assert.Equal(1765, Me.gold);
		Assert.Equal(1765, g.gl.User[0].gold);
		Near(105, g.gl.UserBomber[1].repair_time);
		Assert.Equal(0, g.gl.UserBomber[2].repair_time);

		// 61 seconds ends bomber 0's 60-second repair and brings it to its full 200.
		EngineHost.RunSeconds(61);
		Assert.Equal(200, g.gl.UserBomber[0].health);
		Assert.False(Tile(0).image_repair.gameObject.activeSelf);
		Press(vc.button_instant_repair);
		Medal(57);
		Reply();
		Assert.Equal(99, Me.medal);
		// Instant repair completes every running repair, so all bombers reach full level-1 health.
		Assert.Equal(290, g.gl.UserBomber[1].health);
		Assert.All(Me.bombers, b => Assert.Equal(Data.Bomber(b.model, 1, "health"), b.health));
		Assert.False(vc.button_instant_repair.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void StealthGoesOnTheSelectedBomber()
	{
		// The lab is at level 2, and the stealth slot starts with two uses.
		Base(2, p => { p.labs.Add(new Player.Lab { technology = 1, active_count = 2 }); Bomber(p, 3, 470); Bomber(p, 4, 560); });
		HangarFuncVC vc = Hangar();
		Assert.Equal("2/2", vc.text_remain_stealth.text);
		Press(vc.button_model_stealth);
		Reply();
		// The first stealth entry now holds bomber idx 1, the selected first bomber.
		Assert.Equal(new[] { 1, 0 }, Me.labs[0].bomber_idx);
		Assert.True(g.IsThisBomberUseStealth(0));
		Assert.True(Tile(0).image_tech.gameObject.activeSelf);
		Assert.False(vc.button_model_stealth.gameObject.activeSelf);
		Press(Tile(1).GetComponent<Button>());
		// Choosing the other bomber shows one use left.
		Assert.Equal("1/2", vc.text_remain_stealth.text);
		NoErrors();
	}

	[Fact]
	public void ScrapsABomberButNotOneUnderRepair()
	{
		Base(1, p => { Bomber(p, 3, 470); Bomber(p, 0, 100); p.bombers[1].repair_end = server.Now.AddMinutes(1); });
		HangarFuncVC vc = Hangar();
		Press(Scrap(vc));
		Ok(46);
		Reply();
		// Scrapping the selected first bomber leaves only idx 2.
		Assert.Equal(2, Me.bombers.Single().idx);
		Assert.Equal(1, g.gl.UserBomberNum);
		Assert.Equal("1/10", vc.text_capacity.text);
		Press(Scrap(vc));
		// The second bomber is under repair, so scrapping it is refused with box 47 and the server
		// keeps it.
		Close(47);
		Assert.Single(Me.bombers);
		NoErrors();
	}

	[Fact]
	public void ALaboratoryBuiltFromTheCommandCenterHasItsSlotOnTheServer()
	{
		NewPlayer();
		Me.buildings[0].level = 4;	// the command center's level that allows a laboratory
		Me.gold = 20000; Me.iron = 3000; Me.doctor = 2;
		Restart();
		LogIn();
		g.gmui.onClickCommandCenter();
		EngineHost.Frame();
		Press(GameObject.Find("Item_Laboratory").GetComponent<Button>());
		// Three frames let the placement object appear before it is read.
		EngineHost.RunFrames(3);
		Building lab = g.gmm.select_object.GetComponent<Building>();
		Press(Find<BuildingAddButton>()._buildingAddButtonOk);
		Until(() => lab.build_time > 0);
		g.gmui.OnClickBuildingUpgrade(lab);
		Medal(MessageMgr.MessageText.BUILDING_DONE);
		Until(() => lab.level == 1);
		// Finishing the lab gives it one slot on the server.
		Assert.Single(Me.labs);

		g.gmui.OnClickBuildingFunc(lab);
		EngineHost.Frame();
		Press(g.gmui._LaboratoryFuncVC.GetComponent<LaboratoryFuncVC>().btn_develop);
		Reply();
		Assert.Equal(new[] { 0, 0, 0 }, new[] { Me.labs[0].technology, Me.gold, Me.doctor });
		Restart();
		LogIn();
		// The login after construction did not add a second slot.
		Assert.Equal(new[] { 1, 0 }, new[] { g.gl.UserLaboratoryNum, g.gl.UserLaboratory[0].technology });
		Assert.Single(Me.labs);
		NoErrors();
	}

	[Fact]
	public void LaboratoryDevelopsForGoldAndDoctorsUntilTheTickerEndsIt()
	{
		Base(1, p => { p.gold = 25000; p.doctor = 5; });
		LaboratoryFuncVC lab = Lab();
		// Development costs 20,000 gold and 2 doctors, so 25000 and 5 become 5000 and 3.
		Assert.Equal("20,000", lab.text_developGold.text);
		Press(lab.btn_develop);
		Reply();
		Assert.Equal(new[] { 5000, 3, 0 }, new[] { Me.gold, Me.doctor, Me.labs[0].technology });
		Near(7200, g.gl.UserLaboratory[0].develope_time);
		Assert.True(lab.panel_remainTime.gameObject.activeSelf);

		// Shortening only the client timer and running 3 seconds lets the ticker end the
		// development without waiting 7200 seconds.
		g.gl.UserLaboratory[0].develope_time = 2;
		EngineHost.RunSeconds(3);
		Assert.Equal(1, g.gl.UserLaboratory[0].active_count);
		Assert.True(lab.btn_use.gameObject.activeSelf);
		Assert.Equal("1 / 1", g.moneyVC.slot_items[0].textBottomValue.text);
		NoErrors();
	}

	[Fact]
	public void LaboratoryDevelopsAtOnceOrTheShieldForMedals()
	{
		Base(2, p => {
			p.doctor = 5; p.medal = 1000; p.achievement_value[5] = 1;	// stealth developed before
			// Lab 0 has 30 minutes of development left, priced at 30 medals: 1000 - 30 = 970.
			p.labs.Add(new Player.Lab { technology = 0, develop_end = server.Now.AddMinutes(30) });
			p.labs.Add(new Player.Lab()); p.labs.Add(new Player.Lab());
		});
		LaboratoryFuncVC lab = Lab();
		Assert.Equal("30", lab.text_instantMedal.text);
		Press(lab.btn_instant);
		Medal(57);
		Reply();
		Assert.Equal(970, Me.medal);
		Assert.Equal(1, Me.labs[0].active_count);

		Press(lab.tech_items[2].btnItem);
		Assert.Equal("640", lab.text_instantMedal.text);
		Press(lab.btn_instant);
		Medal(57);
		Reply();
		// The technology in item 2 costs 640 medals and 3 doctors when bought at once: 970 - 640 =
		// 330 and 5 - 3 = 2.
		Assert.Equal(new[] { 330, 2, 2, 1 }, new[] { Me.medal, Me.doctor, Me.labs[1].technology, g.gl.UserLaboratory[1].active_count });

		Press(lab.tech_items[4].btnItem);
		Press(lab.btn_develop);
		Medal(117);
		Reply();
		// The item-4 development is paid in medals through box 117: 330 - 200 = 130.
		Assert.Equal(new[] { 130, 4, 1 }, new[] { Me.medal, Me.labs[2].technology, g.gl.UserLaboratory[2].active_count });
		Assert.Equal(3, Me.achievement_value[5]);	// then the iron curtain and the shield, in the achievement's order
		Assert.True(lab.btn_use.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void LaboratoryUsesTheIronCurtainAndTheShieldUntilTheyEnd()
	{
		Base(2, p => { p.labs.Add(new Player.Lab { technology = 2, active_count = 1 }); p.labs.Add(new Player.Lab { technology = 4, active_count = 1 }); p.shield_end = DateTime.MinValue; });
		LaboratoryFuncVC lab = Lab();
		Press(lab.btn_use);
		Reply();
		// While the iron curtain runs, the command center's model takes the _iron suffix; the
		// curtain lasts 28800 seconds.
		Assert.Equal("building_0_1_iron(Clone)", g.bdm.building_list[0].building_model.name);
		Near(28800, g.gl.UserLaboratory[0].active_time);
		Press(lab.tech_items[4].btnItem);
		Press(lab.btn_use);
		Reply();
		Near(86400, g.gl.User[0].shield);
		// The server's shield end is within ten seconds of a full day.
		Assert.InRange((Me.shield_end - server.Now).TotalSeconds, 86390, 86400);
		Assert.True(g.moneyVC.panelShieldTime.gameObject.activeSelf);

		// Both timers and the shield are cut to 2 so the ticker ends them within the next 3
		// seconds. Each slot then goes back to technology -1 and the command center's model is
		// restored.
		g.gl.UserLaboratory[0].active_time = g.gl.UserLaboratory[1].active_time = g.gl.User[0].shield = 2;
		EngineHost.RunSeconds(3);
		Assert.Equal("building_0_1(Clone)", g.bdm.building_list[0].building_model.name);
		Assert.Equal(new[] { -1, -1 }, new[] { g.gl.UserLaboratory[0].technology, g.gl.UserLaboratory[1].technology });
		Assert.False(g.moneyVC.panelShieldTime.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void DecoyCommandCenterIsPlacedWithTheSlotsUse()
	{
		Base(1, p => p.labs.Add(new Player.Lab { technology = 0, active_count = 1 }));
		Press(Lab().btn_use);
		EngineHost.RunSeconds(0.5f);
		Press(Find<BuildingAddButton>()._buildingAddButtonOk);
		Reply();
		// The decoy is the only building of model 16, and its idx is what fake_cc_idx must hold.
		Player.Bldg decoy = Me.buildings.Single(b => b.model == 16);
		Assert.Equal(new[] { -1, -1, decoy.idx }, new[] { Me.labs[0].technology, g.gl.UserLaboratory[0].technology, g.bdm.fake_cc_idx });
		Assert.Equal(new[] { 1, 1000 }, new[] { g.bdm.building_list[decoy.idx].level, g.bdm.building_list[decoy.idx].hp });
		// With the slot's one use spent, its HUD button is hidden.
		Assert.False(g.moneyVC.slotBtns[0].gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void LaboratoryBuysASecondAndAThirdSlot()
	{
		Base(1, p => p.medal = 300);
		LaboratoryFuncVC lab = Lab();
		Press(lab.btnAddSlot[1]);
		Medal(64);
		Reply();
		// Each slot costs 100 medals: 300 goes to 200 and then to 0, and the server and client
		// slot counts agree.
		Assert.Equal(new[] { 2, 200, 2 }, new[] { Me.labs.Count, Me.medal, g.gl.UserLaboratoryNum });
		Press(lab.btnAddSlot[2]);
		Medal(64);
		Reply();
		Assert.Equal(new[] { 3, 0, 3 }, new[] { Me.labs.Count, Me.medal, g.gl.UserLaboratoryNum });
		Assert.False(lab.btnAddSlot[2].gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void HudSlotsShowTheTechnologiesAndUseThem()
	{
		Base(2, p => { p.labs.Add(new Player.Lab { technology = 0, develop_end = server.Now.AddSeconds(90) }); p.labs.Add(new Player.Lab { technology = 2, active_count = 1 }); });
		GameMainTechSlotItem[] slot = g.moneyVC.slot_items;
		// Ninety seconds of development, read after some time has passed, shows as 00:01:2x.
		Assert.StartsWith("00:01:2", slot[0].textTopValue.text);
		// The iron curtain's 28800 seconds show as 8 h.
		Assert.Equal("8 h", slot[1].textBottomValue.text);
		Assert.False(g.moneyVC.slotBtns[2].gameObject.activeSelf);
		Press(slot[0].btnItem);
		// A slot that is still developing sends no request when pressed.
		Assert.True(EngineHost.Idle);
		Press(slot[1].btnItem);
		Reply();
		Assert.Equal(0, Me.labs[1].active_count);
		Near(28800, g.gl.UserLaboratory[1].active_time);
		Assert.Equal(get_timer.getHourTimer(g.gl.UserLaboratory[1].active_time), slot[1].textTopValue.text);
		Assert.Equal("building_0_1_iron(Clone)", g.bdm.building_list[0].building_model.name);
		NoErrors();
	}

	[Fact]
	public void DevelopmentNeedsEnoughDoctorsAndAFreeSlot()
	{
		Base(1, p => { p.doctor = 1; p.labs.Add(new Player.Lab { technology = 4, active_count = 1 }); });
		LaboratoryFuncVC lab = Lab();
		Press(lab.tech_items[0].btnItem);
		Press(lab.btn_develop);
		EngineHost.RunSeconds(0.5f);
		// Too few doctors only shows the deficit panel, with no message box.
		Assert.True(lab.canvasDoctorDeficitMsg.alpha > 0);
		Assert.Null(Find<MessageMgr>());
		g.gl.User[0].doctor = Me.doctor = 5;
		Press(lab.btn_develop);
		// With enough doctors the refusal is box 65, since the only slot is taken, and nothing is
		// spent.
		Close(65);
		Assert.Equal(4, Me.labs[0].technology);
		Assert.Equal(5, Me.doctor);
		NoErrors();
	}

	[Fact]
	public void StealthIsOfferedOnlyWithAUseLeftAndNotToTheFlyingWing()
	{
		Base(2, p => {
			// The stealth slot has one of its two uses left, and that use is already on bomber idx
			// 2 (the model-4 bomber).
			p.labs.Add(new Player.Lab { technology = 1, active_count = 2, bomber_idx = new[] { 2, 0 } });
			Bomber(p, 3, 470); Bomber(p, 4, 560); Bomber(p, 11, 1190); Bomber(p, 0, 200);
		});
		HangarFuncVC vc = Hangar();
		Assert.Equal("1/2", vc.text_remain_stealth.text);
		Press(Tile(2).GetComponent<Button>());
		// Tile 2 is the model-11 bomber, which the game treats as stealthy on its own, so stealth
		// is not offered for it.
		Assert.True(g.IsAutoStealthBomber(2));
		Assert.False(vc.button_model_stealth.gameObject.activeSelf);
		Press(Tile(1).GetComponent<Button>());
		Assert.False(vc.button_model_stealth.gameObject.activeSelf);
		Press(Scrap(vc));
		Ok(46);
		Reply();
		// Scrapping the stealthed bomber frees its entry (idx 0) without giving back the use.
		Assert.Equal(new[] { 1, 0, 0 }, new[] { Me.labs[0].active_count, Me.labs[0].bomber_idx[0], g.gl.UserLaboratory[0].bomber_idx[0] });
		Assert.Equal("1/2", vc.text_remain_stealth.text);
		Press(vc.button_model_stealth);
		Reply();
		// Tiles are renumbered after the scrap, so tile 2 is now another bomber, and stealth is
		// not offered for it.
		Press(Tile(2).GetComponent<Button>());
		Assert.Equal("Biplane Bomber", vc.text_model_name.text);
		Assert.False(vc.button_model_stealth.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void TheShieldWhileOneRunsIsUsedOnlyWhenConfirmed()
	{
		Base(1, p => { p.labs.Add(new Player.Lab { technology = 4, active_count = 1 }); p.shield_end = server.Now.AddHours(1); });
		Press(g.moneyVC.slot_items[0].btnItem);
		Press(Box(116).buttonCancel);
		// Cancelling box 116 keeps the use.
		Assert.Equal(1, Me.labs[0].active_count);
		Press(g.moneyVC.slot_items[0].btnItem);
		Ok(116);
		Reply();
		Assert.Equal(0, Me.labs[0].active_count);
		Near(86400, g.gl.User[0].shield);
		// The new shield replaces the hour that was left instead of adding to it, so it ends about
		// 24 hours from now.
		Assert.InRange((Me.shield_end - server.Now).TotalHours, 23.9, 24);
		NoErrors();
	}

	[Fact]
	public void RepairCostsGoldAndTheLongestRepairSetsTheInstantPrice()
	{
		Base(1, p => { Bomber(p, 0, 100); Bomber(p, 1, 145); Bomber(p, 4, 560); p.gold = 200; });
		HangarFuncVC vc = Hangar();
		// Repairing all costs 100 + 135 = 235, more than the 200 gold held.
		Assert.Equal("235", vc.text_all_repair_cost.text);
		Assert.Equal("5", vc.text_instant_repair_cost.text);
		Press(vc.button_all_repair);
		Ok(42);
		Medal(43);
		Reply();
		// After box 42 and medal box 43, all gold is spent and the medals drop to 99.
		Assert.Equal(new[] { 0, 99 }, new[] { Me.gold, Me.medal });
		Assert.Equal(2, g.gl.UserHangarRepairBomberIdx);
		Assert.Equal("2", vc.text_instant_repair_cost.text);
		EngineHost.RunSeconds(61);
		// Bomber 0's 60-second repair has ended, but bomber 1's 105-second repair still holds the
		// index at 2.
		Assert.Equal(2, g.gl.UserHangarRepairBomberIdx);
		EngineHost.RunSeconds(45);
		// After 106 seconds every repair is done, the index goes to -1 and the instant button
		// hides.
		Assert.Equal(-1, g.gl.UserHangarRepairBomberIdx);
		Assert.False(vc.button_instant_repair.gameObject.activeSelf);
		NoErrors();
	}
}

/*
 * Builds bases with chosen buildings, runs each production screen through its buttons, and checks
 * the game's state and the values in Me after the work finishes. Clocks advance in two ways: Later
 * moves the server clock and restarts, so work that ended meanwhile is applied at login, while Run
 * moves both clocks together so the running game finishes it. Tests stop Later two seconds short
 * of an end and then Run(3), so the completion happens while frames run. Prices and limits are
 * checked against the shown labels, the medal box, and the helpers g.GoldToMedal and
 * g.SecondToMedal.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Production: the barracks, armory, academy, silo and THAAD, tech center and bomber factory screens as GameMainUI opens
// them, the ticker's completions, the server's record; the limits, locks, maximum levels and the medal prices.
public class ProductionTests : GameTest
{
	// the new player's base also has these buildings (model, cell_x, cell_y, level) when it logs in again
	static void BaseWith(params (int model, int x, int y, int level)[] add)
	{
		// Each new building's idx is the list count at that moment, so indexes follow on from the
		// existing ones; health comes from the level's data and amount_time is the server's
		// current time.
		foreach (var (model, x, y, level) in add)
			Me.buildings.Add(new Player.Bldg { idx = Me.buildings.Count, model = model, level = level, cell_x = x, cell_y = y,
				health = Data.Building(model, level, "health"), amount_time = server.Now });
		// Restart and login are needed for the game to load the added buildings.
		Restart();
		LogIn();
	}

	/// <summary>
	/// Throws when the base has no building of that model; with several, the first in the list
	/// wins.
	/// </summary>
	static Building Bldg(int model) => g.bdm.building_obj_list.Select(o => o.GetComponent<Building>()).First(b => b.model == model);

	// the building's Function button
	static T Open<T>(int model) where T : Component
	{
		g.gmui.OnClickBuildingFunc(Bldg(model));
		EngineHost.Frame();
		return Find<T>();
	}

	// the game started again later: the server's clock moved on
	static void Later(int seconds)
	{
		// Only the server clock moves; the restarted game sees the gap at login.
		server.Skew += TimeSpan.FromSeconds(seconds);
		Restart();
		LogIn();
	}

	// time runs on the phone and on the server
	static void Run(int seconds)
	{
		server.Skew += TimeSpan.FromSeconds(seconds);
		EngineHost.RunSeconds(seconds);
	}

	[Fact]
	public void BarracksTrainsTanksThatJoinTheBase()
	{
		NewPlayer();
		BaseWith((4, 3, 3, 1));
		BarracksFuncVC vc = Open<BarracksFuncVC>(4);
		Button plus = vc.button_minus_plus[1];
		Press(plus);
		Assert.Equal("1", vc.text_count.text);
		// Holding the button repeats presses, and after one second the count stops at 2 with the
		// button disabled.
		Assert.True(EngineHost.Down(plus));				// held, it repeats up to the barracks' limit of 2
		EngineHost.RunSeconds(1);
		EngineHost.Up(plus);
		Assert.Equal("2", vc.text_count.text);
		Assert.False(plus.interactable);
		// Two tanks at 150 gold each; starting from 2000 gold this leaves 1700.
		Assert.Equal("300", vc.text_total_cost_value.text);
		Press(vc.button_training);
		Until(() => g.gl.UserBarrack.production_num == 2);
		Assert.Equal(1700, g.gl.User[0].gold);
		Assert.Equal(1700, Me.gold);

		// 178 + 3 = 181 seconds passes the first tank's end during the run, and the second tank
		// starts.
		Later(178);
		vc = Open<BarracksFuncVC>(4);
		Run(3);						// the first tank joins the base, the second starts
		Assert.Equal(1, g.gl.UserUnitNum[0]);
		Assert.Single(g.unm.unit_canvas_obj_list);
		Assert.Equal("1", vc.text_count.text);
		Assert.NotNull(Bldg(4).produce_guage);
		Press(vc.button_instant);						// the second one now, for its time left
		MessageMgr box = Box(57);
		// Three medals pay for the second tank's full remaining time; 100 - 3 = 97.
		Assert.Equal("3", box.textButtonMedal.text);
		Press(box.buttonMedal);
		Until(() => g.gl.UserUnitNum[0] == 2);
		Assert.Equal(97, g.gl.User[0].medal);
		// -1 marks a barracks with nothing queued, and its gauge is removed.
		Assert.Equal(-1, g.gl.UserBarrack.production_model);
		Assert.True(Bldg(4).produce_guage == null);
		Assert.Equal("0", vc.text_count.text);
		Assert.Equal(2, g.unm.unit_canvas_obj_list.Count);
		// The positions the game gave the tanks match the ones stored in Me.units, in the same
		// order.
		Assert.Equal(Enumerable.Range(0, 2).Select(i => (g.gl.UserUnit[0, i].cell_x, g.gl.UserUnit[0, i].cell_y)), Me.units.Select(u => (u.cell_x, u.cell_y)));
		Assert.Equal(97, Me.medal);
		NoErrors();
	}

	[Fact]
	public void ArmoryOrdersADefenceUnitThatIsPlacedOnTheBase()
	{
		NewPlayer();
		BaseWith((5, 3, 3, 1));
		ArmoryFuncVC vc = Open<ArmoryFuncVC>(5);
		Press(vc.button_order);
		Until(() => g.gl.UserArmory.production_model == 17);
		// 300 iron spent from 2000.
		Assert.Equal(1700, g.gl.User[0].iron);
		Assert.Equal(1700, Me.iron);

		// 298 + 3 seconds passes the order's end while frames run.
		Later(298);
		Run(3);
		Building armory = Bldg(5);
		Assert.True(armory.produce_guage == null);
		// Collecting from the balloon places the new unit as the selected object, and confirming
		// it stores its cell.
		Press(armory.collection_balloon.resourceBalloonImage.GetComponent<Button>());
		EngineHost.RunSeconds(1);
		Building unit = g.gmm.select_object.GetComponent<Building>();
		Assert.Equal(17, unit.model);
		g.gmui.OnClickAddBuildingOk(unit);
		Until(() => g.gl.UserArmory.production_model == 0);
		Assert.Contains(Me.buildings, b => b.model == 17 && b.cell_x == (int)unit.cell_pos.x && b.cell_y == (int)unit.cell_pos.y);
		// The armory is free again once the unit is placed.
		Assert.Equal(0, Me.armory_model);
		NoErrors();
	}

	[Fact]
	public void AcademyTrainsADoctorToCollect()
	{
		NewPlayer();
		BaseWith((6, 3, 3, 1));
		AcademyFuncVC vc = Open<AcademyFuncVC>(6);
		Press(vc.btn_education);
		Until(() => g.gl.DoctorEduSecond > 0);
		// Training takes all 2000 gold.
		Assert.Equal(0, g.gl.User[0].gold);
		Assert.Equal(0, Me.gold);

		// Training lasts four hours; the clock stops two seconds short of that.
		Later(4 * 3600 - 2);
		vc = Open<AcademyFuncVC>(6);
		Run(3);
		Assert.NotNull(Bldg(6).collection_balloon);
		Assert.Equal("Ready", vc.text_eduTime.text);
		Press(vc.btn_collect);
		Until(() => Me.doctor == 1);
		Assert.Equal(1, g.gl.User[0].doctor);
		Assert.Equal("Owned : 1/2", vc.text_ownedDoctor.text);
		NoErrors();
	}

	[Fact]
	public void SiloReloadsAndThaadLoadsInstantly()
	{
		NewPlayer();
		// The silo order costs 250000 - 50000 = 200000 gold.
		Me.gold = 250000;
		Me.medal = 3000;
		BaseWith((14, 3, 3, 1), (15, -5, 3, 1));
		SiloThaadFuncVC vc = Open<SiloThaadFuncVC>(14);
		Press(vc.btn_order);
		Until(() => g.gl.SiloOrderSecond > 0);
		Assert.Equal(50000, Me.gold);

		Later(22 * 3600 - 2);
		Run(3);
		Assert.Equal(1, g.gl.User[0].silo_num);
		// The model name's suffix changes to show the loaded silo.
		Assert.StartsWith("building_14_1_1", Bldg(14).building_model.name);
		vc = Open<SiloThaadFuncVC>(14);
		Assert.Equal("Loaded", vc.text_reloadTime.text);
		Assert.False(vc.btn_order.interactable);
		vc.OnTouchClose();

		vc = Open<SiloThaadFuncVC>(15);
		Press(vc.btn_instant);
		MessageMgr box = Box(57);
		// 3000 - 2320 leaves 680 medals.
		Assert.Equal("2,320", box.textButtonMedal.text);		// 100,000 gold and 22 hours
		Press(box.buttonMedal);
		Until(() => g.gl.User[0].thaad_num == 1);
		Assert.Equal(680, Me.medal);
		Assert.Equal(1, Me.thaad_num);
		Assert.StartsWith("building_15_1_1", Bldg(15).building_model.name);
		NoErrors();
	}

	[Fact]
	public void TechCenterUpgradesABomberModel()
	{
		NewPlayer();
		Me.doctor = 1;
		BaseWith((10, 3, 3, 1), (3, -5, 3, 1));
		TechCenterFuncVC vc = Open<TechCenterFuncVC>(10);
		Press(vc.button_upgrade);
		Until(() => g.gl.UserTechCenter.model == 0);
		Assert.False(vc.gameObject.activeSelf);
		// The upgrade takes 1000 of the 2000 gold and the one doctor, and the window closes.
		Assert.Equal((1000, 0), (Me.gold, Me.doctor));

		Later(1198);
		vc = Open<TechCenterFuncVC>(10);
		Run(3);
		Assert.Equal(2, g.gl.UserBomberLevel[0]);
		// -1 marks a tech center with no upgrade running.
		Assert.Equal(-1, g.gl.UserTechCenter.model);
		Assert.True(Bldg(10).produce_guage == null);
		Assert.Equal("Requires Tech Center Lv.2", vc.scrolling_layer.GetComponentsInChildren<TechCenterContent>()[0].unit_required_level.text);
		// A further restart shows the new level stored in Me.bomber_level.
		Later(3);
		Assert.Equal(2, Me.bomber_level[0]);
		NoErrors();
	}

	[Fact]
	public void BomberFactoryProducesAQueueOfBombers()
	{
		NewPlayer();
		BaseWith((3, 3, 3, 1), (9, -5, 3, 1));
		BomberFactoryFuncVC vc = Open<BomberFactoryFuncVC>(3);
		ProduceListContentPointer[] list = vc.produce_list_scrolling_layer.GetComponentsInChildren<ProduceListContentPointer>();
		// The third model needs a level 2 factory, so its button is disabled.
		Assert.False(list[2].GetComponent<Button>().interactable);		// needs factory level 2
		Press(list[0].GetComponent<Button>());
		Press(list[0].GetComponent<Button>());
		Press(list[1].GetComponent<Button>());
		Assert.Equal(new[] { "X 2", "X 1" }, vc.current_produce.Select(r => r.text_bomber_count.text));
		// Three bombers: 670 gold, 3 of 10 hangar places, and 7:30, which is 2 + 2 + 3.5 minutes.
		Assert.Equal(("670", "3/10", "00:07:30"), (vc.text_total_cost.text, vc.text_total_capacity.text, vc.text_total_time.text));
		Press(vc.button_order);
		Until(() => g.gl.UserBomberFactory[0].production_model.Count == 2);
		Assert.Equal(1330, Me.gold);
		// The queue holds model and count pairs: two of model 0, then one of model 1.
		Assert.Equal(new[] { 0, 2, 1, 1 }, Me.factories[0].queue.SelectMany(q => q));

		// 118 + 3 seconds passes the first two-minute bomber, leaving one of each.
		Later(118);
		vc = Open<BomberFactoryFuncVC>(3);
		Run(3);
		Assert.Equal(1, g.gl.UserBomberNum);
		Assert.Equal(new[] { "X 1", "X 1" }, vc.current_produce.Select(r => r.text_bomber_count.text));
		Press(vc.button_instant);
		MessageMgr box = Box(57);
		Assert.Equal("6", box.textButtonMedal.text);			// 2 + 3.5 minutes
		Press(box.buttonMedal);
		Until(() => g.gl.UserBomberNum == 3);
		Assert.Equal(new[] { 0, 0, 1 }, Enumerable.Range(0, 3).Select(i => g.gl.UserBomber[i].model));
		// Bombers 1 to 3 are stored in the order built, two of model 0 and then one of model 1.
		Assert.Equal(new[] { 1, 2, 3 }, Me.bombers.Select(b => b.idx));
		Assert.Empty(vc.current_produce);
		Assert.True(Bldg(3).produce_guage == null);
		NoErrors();
	}

	[Fact]
	public void BarracksLimitCountsTheTanksOwnedAndTheWarfareCenter()
	{
		NewPlayer();
		Me.units.Add(new Player.Unit { idx = 1, cell_x = 6, cell_y = 6, health = 200 });
		// One owned tank, two places from the barracks and two more from the level 2 center give
		// 1/4, so only three more can be queued.
		BaseWith((4, 3, 3, 1), (13, -5, 3, 2));				// 2 tanks for the barracks, 2 more for the center
		BarracksFuncVC vc = Open<BarracksFuncVC>(4);
		Assert.Equal("Tank(1/4)", vc.text_modelName.text);
		Assert.True(EngineHost.Down(vc.button_minus_plus[1]));
		EngineHost.RunSeconds(1);
		EngineHost.Up(vc.button_minus_plus[1]);
		Assert.Equal("3", vc.text_count.text);
		Assert.False(vc.button_minus_plus[1].interactable);
		// Three tanks are 3 × 150 = 450 gold and 3 × 180 = 540 seconds.
		Assert.Equal(g.GoldToMedal(450) + g.SecondToMedal(540), int.Parse(vc.text_instant.text));
		NoErrors();
	}

	[Fact]
	public void ShortOfGoldPaysTheDifferenceInMedals()
	{
		NewPlayer();
		// One tank needs 150, so 50 gold are missing, and that shortfall costs 1 medal.
		Me.gold = 100;
		BaseWith((4, 3, 3, 1));
		BarracksFuncVC vc = Open<BarracksFuncVC>(4);
		Press(vc.button_minus_plus[1]);
		Press(vc.button_training);
		MessageMgr box = Box(43);
		Assert.Equal(("50", "1"), (box.textLackOfResources.text, box.textButtonMedal.text));
		Press(box.buttonMedal);
		Until(() => g.gl.UserBarrack.production_num == 1);
		// All 100 gold are spent along with the one medal.
		Assert.Equal((0, 99), (g.gl.User[0].gold, g.gl.User[0].medal));
		Assert.Equal((0, 99, 1), (Me.gold, Me.medal, Me.barrack_num));
		NoErrors();
	}

	[Fact]
	public void ArmoryLocksUnitsByItsLevelAndRefusesOneTooMany()
	{
		NewPlayer();
		BaseWith((5, 3, 3, 1), (17, 6, 6, 1));
		ArmoryFuncVC vc = Open<ArmoryFuncVC>(5);
		ArmoryProduceContentPointer[] items = vc.produce_list_scrolling_layer.GetComponentsInChildren<ArmoryProduceContentPointer>();
		// The unit already on the base fills the one place this armory allows.
		Assert.Equal("1/1", items[0].defender_count.text);
		Assert.True(items[1].defender_lock.gameObject.activeSelf);
		Assert.Equal("Requires Armory Lv.2", items[1].defender_required_level.text);
		Assert.False(items[1].GetComponent<Button>().interactable);
		// The instant price counts 300 iron and 300 seconds.
		Assert.Equal(g.IronToMedal(300) + g.SecondToMedal(300), int.Parse(vc.text_instant.text));
		Press(vc.button_order);
		// A second unit is refused and no order is stored.
		Close(45);
		Assert.Equal(0, Me.armory_model);
		NoErrors();
	}

	[Fact]
	public void AcademyCannotCollectAboveTheDoctorMaximum()
	{
		NewPlayer();
		Me.doctor = 2;
		// Two doctors with training already finished show the academy as full.
		Me.doctor_end = server.Now;
		BaseWith((6, 3, 3, 1));
		AcademyFuncVC vc = Open<AcademyFuncVC>(6);
		Assert.Equal("Full", vc.text_eduTime.text);
		Assert.False(vc.btn_collect.interactable);
		Press(Bldg(6).collection_balloon.resourceBalloonImage.GetComponent<Button>());
		EngineHost.RunSeconds(1);
		// Collecting from the balloon adds nothing above the maximum.
		Assert.Equal((2, 2), (g.gl.User[0].doctor, Me.doctor));
		NoErrors();
	}

	[Fact]
	public void InstantPriceFollowsTheTimeLeft()
	{
		NewPlayer();
		Me.doctor_end = server.Now.AddSeconds(62);
		BaseWith((6, 3, 3, 1));
		AcademyFuncVC vc = Open<AcademyFuncVC>(6);
		Press(vc.btn_instant);
		MessageMgr box = Box(57);
		// 62 seconds left costs 2 medals; after three more seconds, 59 left costs 1, and the open
		// box updates.
		Assert.Equal("2", box.textButtonMedal.text);
		Run(3);
		Assert.Equal("1", box.textButtonMedal.text);
		Press(box.buttonMedal);
		Until(() => g.gl.DoctorEduSecond == 0);
		Assert.Equal((99, 99), (g.gl.User[0].medal, Me.medal));
		Assert.NotNull(Bldg(6).collection_balloon);
		// Paying ends the training early, leaving the doctor to collect.
		Assert.True(Me.doctor_end <= server.Now);
		NoErrors();
	}

	[Fact]
	public void ShortOfMedalsGoesToTheStore()
	{
		NewPlayer();
		Me.gold = 0;
		Me.medal = 10;
		BaseWith((6, 3, 3, 1));
		AcademyFuncVC vc = Open<AcademyFuncVC>(6);
		Press(vc.btn_education);
		// Paying 2000 gold would take 20 medals and only 10 are held, so confirming opens the
		// store and hides the academy.
		Press(Box(43).buttonMedal);						// 20 medals for 2,000 gold
		Ok(58);
		Assert.NotNull(Find<InAppVC>());
		Assert.False(vc.gameObject.activeSelf);
		g.gmui.onClickDoctorPlus();						// the academy opens again from the top bar
		Assert.True(vc.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void TechCenterLocksAndMaximumLevels()
	{
		NewPlayer();
		Me.bomber_level[0] = 10;
		Me.unit_level = 5;
		BaseWith((10, 3, 3, 1), (3, -5, 3, 1));
		TechCenterFuncVC vc = Open<TechCenterFuncVC>(10);
		TechCenterContent[] items = vc.scrolling_layer.GetComponentsInChildren<TechCenterContent>();
		Assert.Equal("Requires Bomber Factory Lv.2", items[2].unit_required_level.text);
		// Bomber 0 is selected first and already at level 10.
		Assert.Equal("Max Level", vc.text_model_upgrade_time.text);		// bomber 0 at level 10
		Assert.False(vc.button_upgrade.interactable);
		Press(items[1].GetComponent<Button>());
		// Choosing the second bomber enables upgrading.
		Assert.True(vc.button_upgrade.interactable);
		Press(vc.tab_btn[1]);
		// Tank level 5 is the maximum, so instant is disabled as well.
		Assert.Equal(("5", "Max Level"), (vc.text_model_level.text, vc.text_model_upgrade_time.text));
		Assert.False(vc.button_instant.interactable);
		NoErrors();
	}

	[Fact]
	public void TechCenterUpgradesTheTankInstantly()
	{
		NewPlayer();
		Me.units.Add(new Player.Unit { idx = 1, cell_x = 6, cell_y = 6, health = 200 });
		Me.medal = 500;
		Me.doctor = 3;
		BaseWith((10, 3, 3, 2));
		TechCenterFuncVC vc = Open<TechCenterFuncVC>(10);
		Press(vc.tab_btn[1]);
		Press(vc.button_instant);
		MessageMgr box = Box(57);
		// The price counts 12000 gold and 7200 seconds, and the tank on the base shows the new
		// level.
		Assert.Equal(g.GoldToMedal(12000) + g.SecondToMedal(7200), int.Parse(box.textButtonMedal.text));
		Press(box.buttonMedal);
		Until(() => g.gl.UserUnitLevel[0, 0] == 2);
		Assert.Equal(2, g.unm.unit_canvas_obj_list[0].GetComponent<UnitLabelManager>().unit.level);
		Assert.Equal((3, 3), (g.gl.User[0].doctor, Me.doctor));		// a tank costs no doctors
		Assert.Equal(2, Me.unit_level);
		NoErrors();
	}

	[Fact]
	public void BomberFactoryKeepsToTheHangarAndCancelsTheFirst()
	{
		NewPlayer();
		for (int i = 1; i <= 9; i++)
			Me.bombers.Add(new Player.Bomber { idx = i, health = 200 });
		BaseWith((3, 3, 3, 1), (9, -5, 3, 1));
		BomberFactoryFuncVC vc = Open<BomberFactoryFuncVC>(3);
		Button first = vc.produce_list_scrolling_layer.GetComponentsInChildren<Button>()[0];
		Press(first);
		// The second press adds nothing, since the hangar is full at 10/10.
		Press(first);										// the hangar is full: 10/10
		Assert.Equal(("X 1", "10/10"), (vc.current_produce[0].text_bomber_count.text, vc.text_total_capacity.text));
		Press(vc.button_order);
		Until(() => g.gl.UserBomberFactory[0].produce_time > 0);
		// One bomber costs 200 gold.
		Assert.Equal(1800, Me.gold);
		// Removing the only bomber in the row empties the queue, refunds the 200 gold, and removes
		// the gauge.
		Press(vc.current_produce[0].GetComponentInChildren<Button>());	// its last one: production stops
		Until(() => g.gl.UserBomberFactory[0].production_model.Count == 0);
		Assert.Empty(Me.factories[0].queue);
		Assert.Equal((2000, 2000), (g.gl.User[0].gold, Me.gold));
		Assert.True(Bldg(3).produce_guage == null);
		NoErrors();
	}
}

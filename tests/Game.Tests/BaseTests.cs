/*
 * Base play is driven through screen input. OnScreen turns a map cell into a screen point through
 * Camera.main, and Tap or Hold feed it to EngineHost and then run frames. Tests check Me, the
 * server-side player, alongside g's managers and the scene objects. Again restarts and logs in, so
 * that changes made to Me directly are loaded. Place opens the command-center list and returns the
 * building left waiting for OK.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Base: select, move, build, upgrade, finish now, collect, info, command-center repair, units; and their refusals.
public class BaseTests : GameTest
{
	/// <summary>
	/// Cell x lies on world x and cell y on world z, on the ground plane at height 0.
	/// </summary>
	static Vector2 OnScreen(float x, float y) { Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(x, 0, y)); return new Vector2(p.x, p.y); }

	// a finger on the map at cell (x, y): a tap, or a long press dragged to cell (tx, ty)
	static void Tap(float x, float y) { EngineHost.Tap(OnScreen(x, y)); EngineHost.RunFrames(10); }
	/// <summary>
	/// RunSeconds(2) lets the press, the drag and the move request finish before the caller checks
	/// positions.
	/// </summary>
	static void Hold(float x, float y, float tx, float ty) { EngineHost.Hold(OnScreen(x, y), OnScreen(tx, ty), 1, 0.5f); EngineHost.RunSeconds(2); }
	/// <summary>
	/// A building is tapped at its middle: cell_pos plus (size - 1) / 2 on each axis. A size-3
	/// building at (2, 4) is tapped at (3, 5); a size-2 one is tapped half a cell in.
	/// </summary>
	internal static void Tap(Building b) => Tap(b.cell_pos.x + (b.size - 1) / 2f, b.cell_pos.y + (b.size - 1) / 2f);
	static Button Named(string name) => GameObject.Find(name).GetComponent<Button>();

	static void Again() { Restart(); LogIn(); }
	static void Medal(int idx) => Press(Box(idx).buttonMedal);

	// the command center's list, a row chosen: the new building placed at a free spot, waiting for OK
	static Building Place(string row)
	{
		// One frame builds the list before the row is pressed. Three more frames leave the new
		// building placed and selected.
		g.gmui.onClickCommandCenter();
		EngineHost.Frame();
		Press(Named(row));
		EngineHost.RunFrames(3);
		return g.gmm.select_object.GetComponent<Building>();
	}

	[Fact]
	public void ATouchSelectsABuildingAndTouchingElsewhereDeselects()
	{
		NewPlayer();
		// building_list[1] is the gold mine, with a Function button. building_list[3] is the gold
		// storage, without one. The empty cell (0, 8) deselects both.
		Building mine = g.bdm.building_list[1];
		Tap(mine);
		Assert.Same(mine.gameObject, g.gmm.select_object);
		Assert.Equal("Gold Mine", Find<BuildingLabel>()._textName.text);
		BuildingButton buttons = Find<BuildingButton>();
		Assert.True(buttons.btnInfo.gameObject.activeSelf && buttons.btnUpgrade.interactable && buttons.btnFunction.gameObject.activeSelf);
		Assert.Equal("spriteFunc_1", buttons.imageFunctionBtn.sprite.name);

		Tap(g.bdm.building_list[3]);	// the gold storage: no Function
		Assert.False(Find<BuildingButton>().btnFunction.gameObject.activeSelf);
		Tap(0, 8);
		Assert.Null(g.gmm.select_object);
		Assert.False(mine.is_selected || g.bdm.building_list[3].is_selected);
		NoErrors();
	}

	[Fact]
	public void ABuildingMovesAndABlockedSpotSendsItBack()
	{
		NewPlayer();
		Building storage = g.bdm.building_list[4];
		Hold(-1, -5, 4, -6);
		Until(() => Me.buildings[4].cell_x == 4);
		Assert.Equal(-6, Me.buildings[4].cell_y);
		// AvailableCell is indexed [y + 10, x + 10], so cell (4, -6) is [4, 14]. The new spot
		// becomes 1 and the old spot (-1, -5) is freed to 0.
		Assert.Equal(new[] { 1, 0 }, new[] { g.gl.AvailableCell[-6 + 10, 4 + 10], g.gl.AvailableCell[-5 + 10, -1 + 10] });

		EngineHost.Drag(OnScreen(4, -6), OnScreen(3, -2), 0.5f);		// the selected storage onto the gold mine: red floor, no request
		EngineHost.RunSeconds(1);
		Assert.True(storage.impossible_area);
		Assert.Equal(new Color(1, 0.2f, 0.2f, storage.sprite_floor[0].color.a), storage.sprite_floor[0].color);
		// Tapping elsewhere ends the drag onto a blocked spot. The storage goes back to (4, -6),
		// which stays marked 1.
		Tap(0, 8);
		Assert.Equal(new Vector3(4, 0, -6), storage.transform.localPosition);
		Assert.Equal(4, Me.buildings[4].cell_x);
		Assert.Equal(1, g.gl.AvailableCell[-6 + 10, 4 + 10]);
		NoErrors();
	}

	[Fact]
	public void AUnitIsSelectedMovedAndShowsItsInfo()
	{
		NewPlayer();
		Me.units.Add(new Player.Unit { idx = 1, model = 0, cell_x = 6, cell_y = 6, health = 200 });
		Again();
		Unit unit = Find<Unit>();
		Assert.Equal(new Vector3(6, 0, 6), unit.transform.localPosition);
		// A unit marks its cell 2, where buildings mark 1. After the move to (8, 5), [15, 18]
		// holds the 2 and [16, 16] is freed.
		Assert.Equal(2, g.gl.AvailableCell[16, 16]);

		Hold(6, 6, 8, 5);
		Until(() => Me.units[0].cell_x == 8);
		Assert.Equal(5, Me.units[0].cell_y);
		Assert.Equal(new[] { 0, 2 }, new[] { g.gl.AvailableCell[16, 16], g.gl.AvailableCell[15, 18] });
		Assert.Same(unit.gameObject, g.gmm.select_object);
		UnitLabelManager label = g.unm.unit_canvas_obj_list[0].GetComponent<UnitLabelManager>();
		Assert.Equal("Tank", label._textName.text);

		Press(label.btnInfo);
		UnitInfoVC vc = Find<UnitInfoVC>();
		Assert.Equal(new[] { "1", "200", "16", "3" }, new[] { vc.textLevel.text, vc.textHp.text, vc.textAttack.text, vc.textAttackRange.text });
		vc.OnTouchClose();
		Tap(0, 8);
		Assert.Null(g.gmm.select_object);
		Assert.False(label.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void TheCommandCenterBuildsANewBuilding()
	{
		NewPlayer();
		Building factory = Place("Item_Bomber Factory");
		Assert.True(g.gmm.add_mode && factory.is_moving);
		Assert.False(g.gmm.cc_open);
		Press(Find<BuildingAddButton>()._buildingAddButtonOk);
		Until(() => g.gl.User[0].builder == 1);
		Player.Bldg b = Me.buildings[5];
		// The factory takes the next index, 5, with model 3 at level 0 until built. Its end falls
		// 55 to 60 seconds after the server's time, and iron drops to 1500.
		Assert.Equal(new[] { 5, 3, 0, (int)factory.cell_pos.x, (int)factory.cell_pos.y }, new[] { b.idx, b.model, b.level, b.cell_x, b.cell_y });
		Assert.InRange(b.build_end, server.Now.AddSeconds(55), server.Now.AddSeconds(60));
		Assert.Equal(1500, Me.iron);
		Assert.Equal(new[] { 1500, 1, 5 }, new[] { g.gl.User[0].iron, g.gl.User[0].builder, g.gl.UserBuilder[0].b_idx });
		Assert.False(g.gmm.add_mode);
		Assert.NotNull(factory.build_guage);

		Building hangar = Place("Item_Hangar");	// cancelled: gone
		Press(Find<BuildingAddButton>()._buildingAddButtonCancel);
		EngineHost.RunFrames(3);
		// Cancelling destroys the placed hangar. Only the five starting buildings and the factory
		// remain, six in all, and no model 9 is counted.
		Assert.True(hangar == null);
		Assert.Equal(new[] { 6, 0 }, new[] { g.gl.UserBuildingNum[0], g.gl.UserBuildingCount[9] });
		Assert.Equal(6, Me.buildings.Count);
		NoErrors();
	}

	[Fact]
	public void IronShortIsMadeUpWithMedalsOrRefused()
	{
		NewPlayer();
		Me.iron = 100;
		Again();
		Place("Item_Hangar");
		Press(Find<BuildingAddButton>()._buildingAddButtonOk);
		// With only 100 iron, the missing iron is paid in medals: iron goes to 0 and medals from
		// their starting count to 95.
		Medal(MessageMgr.MessageText.BUILDING_START);
		Until(() => g.gl.User[0].medal == 95);
		Assert.Equal(new[] { 0, 95 }, new[] { Me.iron, Me.medal });
		Assert.Equal(new[] { 0, 95 }, new[] { g.gl.User[0].iron, g.gl.User[0].medal });

		Me.medal = 1;
		Again();
		Place("Item_Academy");
		Press(Find<BuildingAddButton>()._buildingAddButtonOk);
		// A single medal cannot cover the academy, so FULL_USER_MEDAL follows and no seventh
		// building is added.
		Medal(MessageMgr.MessageText.BUILDING_START);
		Box(MessageMgr.MessageText.FULL_USER_MEDAL);
		EngineHost.RunSeconds(1);
		Assert.Equal(6, Me.buildings.Count);
		NoErrors();
	}

	[Fact]
	public void WithNoIdleBuilderNothingIsBuiltOrUpgraded()
	{
		NewPlayer();
		Me.max_builder = 3;
		// With max_builder 3 and buildings 1 to 3 busy for an hour, no builder is free. Both a new
		// building and an upgrade are refused with MAX_BUILDER.
		for (int i = 1; i <= 3; i++)
			Me.buildings[i].build_end = server.Now.AddHours(1);
		Again();
		g.gmui.onClickCommandCenter();
		Press(Named("Item_Hangar"));
		Close(MessageMgr.MessageText.MAX_BUILDER);
		Assert.False(g.gmm.add_mode);
		Assert.Equal(5, g.bdm.building_obj_list.Count);

		g.cc.OnTouchClose();
		Tap(g.bdm.building_list[4]);
		g.gmui.OnClickBuildingUpgrade(g.bdm.building_list[4]);
		Find<BuildingUpgradeVC>().OnTouchUpgrade();
		Close(MessageMgr.MessageText.MAX_BUILDER);
		Assert.Equal(DateTime.MinValue, Me.buildings[4].build_end);
		NoErrors();
	}

	[Fact]
	public void UpgradesStartFromTheirScreens()
	{
		NewPlayer();
		Building mine = g.bdm.building_list[1];
		Tap(mine);
		Press(Find<BuildingButton>().btnUpgrade);
		BuildingUpgradeVC vc = Find<BuildingUpgradeVC>();
		// The mine's upgrade costs 280 iron and 5 minutes. Iron then shows 1720 on both sides, and
		// the builder's 300 seconds equal those 5 minutes.
		Assert.Equal(new[] { "1 > 2", "400 > 540", "280", "00:05:00" }, new[] { vc.textLevel.text, vc.textHp.text, vc.textCost.text, vc.textTime.text });
		Press(Named("buttonUpgrade"));
		Until(() => mine.build_guage != null);
		Assert.Equal(new[] { 1720, 1720 }, new[] { Me.iron, g.gl.User[0].iron });
		Assert.InRange(Me.buildings[1].build_end, server.Now.AddSeconds(295), server.Now.AddSeconds(300));
		Assert.Equal(new[] { 1, 300 }, new[] { g.gl.UserBuilder[0].b_idx, g.gl.UserBuilder[0].second });
		Assert.False(vc.gameObject.activeSelf);

		Tap(g.bdm.cc_obj.GetComponent<Building>());	// the command center's next level: barracks and alliance hall
		Press(Find<BuildingButton>().btnUpgrade);
		BuildingUpgradeUnlockVC unlock = Find<BuildingUpgradeUnlockVC>();
		EngineHost.Frame();
		Assert.Equal(new[] { "building_4_1", "building_12_1" }, unlock.scrollLayer.GetComponentsInChildren<BuildingUpgradeUnlockItem>().Select(i => i.imageIcon.sprite.name));
		NoErrors();
	}

	[Fact]
	public void ABusyBuildingIsNotUpgraded()
	{
		NewPlayer();
		// A level-1 model-4 building training two units until three minutes from now counts as
		// busy, so its upgrade is refused.
		Me.buildings.Add(new Player.Bldg { idx = 5, model = 4, level = 1, cell_x = 5, cell_y = 5, health = 700 });
		Me.barrack_model = 0;
		Me.barrack_num = 2;
		Me.barrack_end = server.Now.AddMinutes(3);
		Again();
		g.gmui.OnClickBuildingUpgrade(g.bdm.building_list[5]);
		Close(MessageMgr.MessageText.BUILDING_CANT_UPGRADE);
		Assert.False(g.gmui._BuildingUpgradeVC.activeSelf);
		NoErrors();
	}

	[Fact]
	public void ConstructionCompletesInTimeOrAtOnceForMedals()
	{
		NewPlayer();
		Building factory = Place("Item_Bomber Factory");
		Press(Find<BuildingAddButton>()._buildingAddButtonOk);
		Until(() => factory.build_time > 0);
		// 61 seconds covers the factory's build time of at most 60. The builder then goes back to
		// 0 and b_idx to -1.
		EngineHost.RunSeconds(61);
		Assert.Equal(new[] { 1, 0, -1 }, new[] { factory.level, g.gl.User[0].builder, g.gl.UserBuilder[0].b_idx });
		Assert.Equal(1, g.gl.UserBomberFactoryNum);
		Assert.Null(factory.build_guage);

		Building hangar = Place("Item_Hangar");
		Press(Find<BuildingAddButton>()._buildingAddButtonOk);
		Until(() => hangar.build_time > 0);
		g.gmui.OnClickBuildingUpgrade(hangar);
		// Finishing the hangar at once costs one medal, leaving 99, and it adds a hangar capacity
		// of 10.
		Medal(MessageMgr.MessageText.BUILDING_DONE);
		Until(() => hangar.level == 1);
		Assert.Equal(new[] { 1, DateTime.MinValue.Year }, new[] { Me.buildings[6].level, Me.buildings[6].build_end.Year });
		Assert.Equal(99, Me.medal);
		Assert.Equal(new[] { 99, 0, 10 }, new[] { g.gl.User[0].medal, g.gl.User[0].builder, g.gl.User[0].hangar_capacity });

		server.Skew = TimeSpan.FromSeconds(61);	// the server's clock past the factory's end: a new login shows both finished
		Again();
		Assert.Equal(new[] { 1, 1, 1 }, new[] { g.bdm.building_list[5].level, g.gl.UserBomberFactoryNum, g.gl.UserHangarNum });
		Assert.Equal(5, g.gl.UserBomberFactory[0].building_idx);
		NoErrors();
	}

	[Fact]
	public void MinesAreCollectedUntilTheStorageIsFull()
	{
		NewPlayer();
		// 2800 gold plus the mine's 500 fills storage at 3000. That moves only 200, leaving 300 or
		// 301 if a unit is produced meanwhile.
		Me.buildings[1].amount = 500;
		Me.gold = 2800;
		Again();
		Building mine = g.bdm.building_list[1];
		Assert.True(mine.collection_balloon.is_active && mine.collection_balloon.is_enabled);
		Tap(mine);	// the balloon's building: collected, not selected
		Assert.Null(g.gmm.select_object);
		Until(() => Me.gold == 3000);
		Assert.InRange(Me.buildings[1].amount, 300, 301);
		Assert.Equal(3000, g.gl.User[0].gold);
		Assert.Equal(new Color(1, 1, 1, 0.6f), mine.collection_balloon.resourceImage.color);

		Tap(mine);	// full storage: the dimmed balloon lets the mine be selected
		Assert.Same(mine.gameObject, g.gmm.select_object);
		Press(Find<BuildingButton>().btnInfo);
		BuildingInfoVC info = Find<BuildingInfoVC>();
		Assert.Equal(new[] { "200/h", "300 / 1,200" }, new[] { info.textInfo1.text, info.textResourcesCapacity.text });
		// At 200 per hour, 18 seconds makes 200 × 18 / 3600 = 1, taking the display from 300 to
		// 301.
		EngineHost.RunSeconds(18);
		Assert.Equal("301 / 1,200", info.textResourcesCapacity.text);
		Assert.True(info.btnResourcesCollect.gameObject.activeInHierarchy);

		Press(info.transform.Find("btnClose").GetComponent<Button>());	// the command center's: no capacity, no collect button
		Tap(g.bdm.cc_obj.GetComponent<Building>());
		Press(Find<BuildingButton>().btnInfo);
		Assert.False(info.textResourcesCapacity.gameObject.activeInHierarchy || info.sliderResourcesCapacity.gameObject.activeInHierarchy);
		Assert.False(info.btnResourcesCollect.gameObject.activeInHierarchy);
		NoErrors();
	}

	[Fact]
	public void TheDestroyedCommandCenterIsRepaired()
	{
		NewPlayer();
		// A command center at 0 health is broken when the player logs in. Tapping it shows the
		// attacker's message, restores 2000 health and clears the message. Six seconds later the
		// broken state is gone.
		Me.buildings[0].health = 0;
		Me.attacker_nickname = "raider";
		Me.attacker_message = "Thanks for the gold";
		Again();
		Assert.True(g.gmm.cc_broken);
		Assert.Equal(0, g.gl.UserBuilding[0, 0].health);
		Building cc = g.bdm.cc_obj.GetComponent<Building>();
		Tap(cc);
		Until(() => Find<AttackerMessageVC>() != null);
		Assert.Equal("From. raider", Find<AttackerMessageVC>().textAttackerNickname.text);
		Assert.Equal(2000, Me.buildings[0].health);
		Assert.Equal("", Me.attacker_message);
		Assert.Equal(2000, g.gl.UserBuilding[0, 0].health);
		EngineHost.RunSeconds(6);
		Assert.False(g.gmm.cc_broken);
		Assert.Equal(2000, cc.hp);
		NoErrors();
	}
}

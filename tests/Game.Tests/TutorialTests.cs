/*
 * Walks the tutorial through its steps. Tests either start from the offer shown after the first
 * NewPlayer, or set tutorial_on and tutorial_idx on the server record and restart so the client
 * resumes there. Focused checks that the highlight sits on the button to press next. Tap and Build
 * act on buildings as a player would. Each test waits for the server record to catch up with the
 * client's TutorialIdx.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The tutorial: offered at the first GameMain, its steps' texts and focus, declined, finished, resumed after a restart.
public class TutorialTests : GameTest
{
	static TutorialManager View => g.tutorial;

	static void Next() => Press(View.btnNext);

	// the focus stands on the button
	static void Focused(Button b)
	{
		// A frame first so the focus can move; the check passes when any TutorialUnblockFocus is a
		// direct child of the button.
		EngineHost.Frame();
		Assert.Contains(Object.FindObjectsOfType<TutorialUnblockFocus>(), f => f.transform.parent == b.transform);
	}

	static void Tap(Building b)
	{
		// Taps the middle of the footprint: a size-3 building at cell (2, 4) is tapped at world
		// (3, 0, 5), turned into a screen point by the main camera.
		Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(b.cell_pos.x + (b.size - 1) / 2f, 0, b.cell_pos.y + (b.size - 1) / 2f));
		EngineHost.Tap(new Vector2(p.x, p.y));
		EngineHost.RunFrames(10);
	}

	// at a command-center step: the row of the model, then OK; the new building
	static Building Build(int model)
	{
		Press(View.btnCommandCenter);
		EngineHost.Frame();
		// The command-center row with the matching model is focused and pressed; the new building
		// is the one selected on the map, and the wait ends once the OK has given it a build time.
		CommandCenterScrollItem row = Object.FindObjectsOfType<CommandCenterScrollItem>().First(i => i.model == model);
		Focused(row.btnItem);
		Press(row.btnItem);
		EngineHost.RunFrames(3);
		Building b = g.gmm.select_object.GetComponent<Building>();
		Button ok = Find<BuildingAddButton>()._buildingAddButtonOk;
		Focused(ok);
		Press(ok);
		Until(() => b.build_time > 0);
		return b;
	}

	static void Start()
	{
		NewPlayer();
		TutorialVC vc = Find<TutorialVC>();
		Assert.Equal("Would you like a short tour of your base?", vc.textMessage.text);
		// Accepting the offer turns the tutorial on at its first text.
		Press(vc.textStart.GetComponent<Button>());
	}

	[Fact]
	public void NewPlayerTakesTheTutorialStepByStep()
	{
		Start();
		Assert.True(g.gl.TutorialOn);
		Assert.Equal("Welcome, Commander! Let me show you around your base.", View.textTutorial.text);
		// Five presses reach step 5, where Next is hidden and the command center must be tapped;
		// the server record follows with tutorial_idx 5.
		for (int i = 0; i < 5; i++)
			Next();
		Assert.Equal("Tap HQ to see what you can build.", View.textTutorial.text);
		Assert.False(View.btnNext.gameObject.activeSelf);
		Focused(View.btnCommandCenter);

		Until(() => Me.tutorial_idx == 5);
		Assert.Equal(1, Me.tutorial_on);

		Press(View.btnCommandCenter);
		Assert.Equal("Choose the Gold Mine and place it with OK.", View.textTutorial.text);
		NoErrors();
	}

	[Fact]
	public void TheBuildStepsGoThroughTheCommandCenter()
	{
		NewPlayer();
		Me.tutorial_on = 1;
		Me.tutorial_idx = 5;
		Restart();
		LogIn();
		Building mine = Build(1);
		Assert.Equal("Tap the new Gold Mine and finish it now with medals.", View.textTutorial.text);
		Tap(mine);
		Button finish = Find<BuildingButton>().btnUpgrade;
		Focused(finish);
		Press(finish);
		Press(Box(MessageMgr.MessageText.BUILDING_DONE).buttonMedal);
		// Finishing with medals makes the mine level 1 and moves the tutorial to step 8, which the
		// server record then follows.
		Until(() => g.gl.TutorialIdx == 8);
		Assert.Equal(1, mine.level);
		Until(() => Me.tutorial_idx == 8);

		Next();
		Build(2);
		Assert.Equal(11, g.gl.TutorialIdx);
		// Two minutes of server skew finish the second building while the game restarts, and the
		// login shows the hangar text.
		server.Skew = System.TimeSpan.FromMinutes(2);	// the construction ends while the game is off
		Restart();
		LogIn();
		Assert.Equal("Well done! Your bombers will need a Hangar.", View.textTutorial.text);
		NoErrors();
	}

	[Fact]
	public void TheBomberFactorySteps()
	{
		NewPlayer();
		Me.tutorial_on = 1;
		Me.tutorial_idx = 19;
		Me.buildings.Add(new Player.Bldg { idx = 5, model = 9, level = 1, cell_x = 3, cell_y = 3, health = 900, amount_time = server.Now });
		Me.buildings.Add(new Player.Bldg { idx = 6, model = 3, level = 1, cell_x = -5, cell_y = 3, health = 800, amount_time = server.Now });
		Restart();
		LogIn();
		Tap(g.bdm.building_list[6]);
		Button open = Find<BuildingButton>().btnFunction;
		Focused(open);
		Press(open);
		Assert.Equal("Choose a bomber.", View.textTutorial.text);
		BomberFactoryFuncVC vc = g.bomber_factory_vc;
		Button close = vc.transform.Find("button_close").GetComponent<Button>();
		Press(close);											// not before its bomber is out
		Assert.True(vc.gameObject.activeSelf);
		Button row = Object.FindObjectsOfType<ProduceListContentPointer>().First(r => r.name == "0").GetComponent<Button>();
		Focused(row);
		Press(row);
		Focused(vc.button_order);
		Press(vc.button_order);
		// Ordering reaches step 22 and finishing with medals step 23 with one bomber; closing then
		// gives the attack step, saved on the server as 24.
		Until(() => g.gl.TutorialIdx == 22);
		Focused(vc.button_instant);
		Press(vc.button_instant);
		Press(Box(57).buttonMedal);
		Until(() => g.gl.TutorialIdx == 23);
		Assert.Equal(1, g.gl.UserBomberNum);
		Press(close);
		Assert.Equal("Time to attack! Tap Attack.", View.textTutorial.text);
		Until(() => Me.tutorial_idx == 24);
		NoErrors();
	}

	[Fact]
	public void TheAttackBattleHangarAndBattleLogSteps()
	{
		NewPlayer();
		Me.tutorial_on = 1;
		Me.tutorial_idx = 24;
		Me.buildings.Add(new Player.Bldg { idx = 5, model = 9, level = 1, cell_x = 3, cell_y = 3, health = 900, amount_time = server.Now });
		Me.bombers.Add(new Player.Bomber { idx = 1, model = 0, health = 200 });
		Restart();
		LogIn();
		Focused(View.btnAttack);
		Press(View.btnAttack);
		Button match = Find<AttackListVC>().group[0].GetComponentInChildren<Button>();
		Focused(match);
		Press(match);
		Until(() => Application.loadedLevelName == "Battle" && g.bm != null && g.bm.unit_list.Count > 0);
		Assert.Equal("Airforce Strike", g.gl.User[1].nick_name);			// the practice base, though every player is shielded
		Button bomber = g.bm.unit_list[0].GetComponent<Button>();
		Focused(bomber);
		Press(bomber);
		Assert.Equal("Swipe across the enemy base to send it in.", View.textTutorial.text);
		Until(() => Find<TutorialBattleBlockingVC>() != null);
		Camera cam = g.bm.battle_camera;
		// A swipe from world x −8 to 6 along z −1 sends the bomber across the base; the wait for
		// the result group is given 60.
		EngineHost.Drag(cam.WorldToScreenPoint(new Vector3(-8, 0, -1)), cam.WorldToScreenPoint(new Vector3(6, 0, -1)), 0.3f);
		Until(() => g.bm.result_group.activeSelf, 60);
		Press(g.bm.result_group.GetComponentInChildren<Button>());
		ReachBase();
		Assert.Equal(39, g.gl.TutorialIdx);

		Next();
		Tap(g.bdm.building_list[5]);
		Button open = Find<BuildingButton>().btnFunction;
		Focused(open);
		Press(open);
		EngineHost.RunSeconds(1);
		// Step 41 asks for a repair only when the bomber came back below its 200 health; otherwise
		// the tutorial is already at 42.
		Assert.Equal(g.gl.UserBomber[0].health < 200 ? 41 : 42, g.gl.TutorialIdx);
		if (g.gl.TutorialIdx == 41) {
			Focused(g.hangar_vc.button_model_repair);
			Press(g.hangar_vc.button_model_repair);
			Until(() => g.gl.TutorialIdx == 42);
		}
		Press(g.hangar_vc.transform.Find("button_close").GetComponent<Button>());
		Focused(View.btnBattleLog);
		Press(View.btnBattleLog);
		BattleLogVC log = Find<BattleLogVC>();
		Focused(log.button_tab[1]);
		Press(log.button_tab[1]);
		Next();
		Press(log.transform.Find("button_close").GetComponent<Button>());
		Next();
		// The last Next after the battle log turns the tutorial off, and the server then marks it
		// done.
		Assert.False(g.gl.TutorialOn);
		Until(() => Me.tutorial_done == 1);
		NoErrors();
	}

	[Fact]
	public void DecliningEndsItForGood()
	{
		NewPlayer();
		// Skipping removes the offer and marks the tutorial done on the server, so later logins
		// show neither the offer nor the tutorial text.
		Press(Find<TutorialVC>().textSkip.GetComponent<Button>());
		Assert.Null(Find<TutorialVC>());
		Until(() => Me.tutorial_done == 1);
		Restart();
		LogIn();
		Assert.Null(Find<TutorialVC>());
		Assert.False(View.textTutorial.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void FinishingEndsItForGood()
	{
		NewPlayer();
		Me.tutorial_on = 1;
		Me.tutorial_idx = 47;
		Restart();
		LogIn();
		Assert.Equal("That's all, Commander. Good luck!", View.textTutorial.text);
		Next();
		Assert.False(g.gl.TutorialOn);
		Assert.False(View.textTutorial.gameObject.activeSelf);
		Until(() => Me.tutorial_done == 1);
		Restart();
		LogIn();
		Assert.Null(Find<TutorialVC>());
		NoErrors();
	}

	[Fact]
	public void ARestartResumesTheStepOrTheStepThatOpensItsScreen()
	{
		Start();
		Next();
		Next();
		// After a restart at step 2 the offer is not shown again and the step's text returns.
		Until(() => Me.tutorial_idx == 2);
		Restart();
		LogIn();
		Assert.Null(Find<TutorialVC>());
		Assert.Equal("Builders put up the buildings; medals finish any work at once.", View.textTutorial.text);

		Me.tutorial_idx = 5;
		Restart();
		LogIn();
		// Pressing the command center at step 5 opens its screen; after a restart the step is
		// still 5, the step that opens that screen.
		Press(View.btnCommandCenter);
		EngineHost.RunSeconds(1);
		Restart();
		LogIn();
		Assert.Equal(5, g.gl.TutorialIdx);

		// Setting step 33 locally and loading GameMain, as returning from the battle does, shows
		// the hangar text, and the server record follows with 39.
		g.gl.TutorialIdx = 33;			// back from the battle
		g.LoadLevel("GameMain");
		ReachBase();
		Assert.Equal("Well done! Now let's look after your bombers in the Hangar.", View.textTutorial.text);
		Until(() => Me.tutorial_idx == 39);
		NoErrors();
	}
}

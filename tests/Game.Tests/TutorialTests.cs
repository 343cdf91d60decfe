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
		EngineHost.Frame();
		Assert.Contains(Object.FindObjectsOfType<TutorialUnblockFocus>(), f => f.transform.parent == b.transform);
	}

	static void Tap(Building b)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(b.cell_pos.x + (b.size - 1) / 2f, 0, b.cell_pos.y + (b.size - 1) / 2f));
		EngineHost.Tap(new Vector2(p.x, p.y));
		EngineHost.RunFrames(10);
	}

	// at a command-center step: the row of the model, then OK; the new building
	static Building Build(int model)
	{
		Press(View.btnCommandCenter);
		EngineHost.Frame();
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
		Press(vc.textStart.GetComponent<Button>());
	}

	[Fact]
	public void NewPlayerTakesTheTutorialStepByStep()
	{
		Start();
		Assert.True(g.gl.TutorialOn);
		Assert.Equal("Welcome, Commander! Let me show you around your base.", View.textTutorial.text);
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
		Until(() => g.gl.TutorialIdx == 8);
		Assert.Equal(1, mine.level);
		Until(() => Me.tutorial_idx == 8);

		Next();
		Build(2);
		Assert.Equal(11, g.gl.TutorialIdx);
		server.Skew = System.TimeSpan.FromMinutes(2);	// the construction ends while the game is off
		Restart();
		LogIn();
		Assert.Equal("Well done! Your bombers will need a Hangar.", View.textTutorial.text);
		NoErrors();
	}

	[Fact]
	public void DecliningEndsItForGood()
	{
		NewPlayer();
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
		Until(() => Me.tutorial_idx == 2);
		Restart();
		LogIn();
		Assert.Null(Find<TutorialVC>());
		Assert.Equal("Builders put up the buildings; medals finish any work at once.", View.textTutorial.text);

		Me.tutorial_idx = 5;
		Restart();
		LogIn();
		Press(View.btnCommandCenter);
		EngineHost.RunSeconds(1);
		Restart();
		LogIn();
		Assert.Equal(5, g.gl.TutorialIdx);

		g.gl.TutorialIdx = 33;			// back from the battle
		g.LoadLevel("GameMain");
		ReachBase();
		Assert.Equal("Victory! Your bomber came back damaged.", View.textTutorial.text);
		Until(() => Me.tutorial_idx == 39);
		NoErrors();
	}
}

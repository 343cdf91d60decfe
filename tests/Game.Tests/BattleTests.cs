/*
 * Drives the real game through the engine host against the in-process server to check battles from
 * the attack list to the result screen and the battle log. Setup helpers write players, bombers
 * and logs straight into the server's records, then Restart and LogIn so the client loads them. UI
 * helpers press buttons and wait on engine conditions. Foe registers one player, shields every
 * other player, then registers Me on a cleared phone; Ruin and Defeat build on it. Each test
 * asserts both the client's g.gl copies and the server's Player records.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Battle: random match, campaign, the fight and its result, the battle log and revenge; their rules and refusals.
public class BattleTests : GameTest
{
	// a player registered on another phone, without a shield and offline (every other player shielded); then me, with
	// bombers of these models (level 10, full health)
	static Player Foe(params int[] models)
	{
		// Me resolves through the client's g.gl.UserID, so the foe has to be captured here, before
		// the second registration changes what Me returns.
		NewPlayer();
		Player foe = Me;
		// The loop also covers the foe, whose shield the next line clears, so a match can only
		// pick the foe.
		foreach (Player x in server.players.Values)
			x.shield_end = server.Now.AddDays(1);
		foe.shield_end = foe.seen = DateTime.MinValue;
		// Clearing PlayerPrefs drops the stored login, so after Restart the Play button leads to
		// registration and not back into the foe's account.
		PlayerPrefs.DeleteAll();
		Restart();
		NewPlayer();
		Arm(models);
		return foe;
	}

	/// <summary>
	/// The bombers are written into the server record and appended to any bombers already there,
	/// with idx as Count + 1 so indexes stay unique. The client only sees them after the Restart
	/// and LogIn at the end.
	/// </summary>
	static void Arm(params int[] models)
	{
		foreach (int m in models) {
			Me.bomber_level[m] = 10;
			// Health is the full value from the "bomber" table row whose model and level columns
			// match as strings. For example, Arm(12) reads the row with model "12" and level "10".
			Me.bombers.Add(new Player.Bomber { idx = Me.bombers.Count + 1, model = m, health = Data.Int(Data.Rows("bomber").Find(r => r["model"] == m.ToString() && r["level"] == "10"), "health") });
		}
		Restart();
		LogIn();
	}

	static AttackListVC OpenAttackList()
	{
		g.gmui.onClickAttack();
		// One frame lets the attack list view be created before Find looks for it.
		EngineHost.Frame();
		return Find<AttackListVC>();
	}

	/// <summary>
	/// Fly indexes unit_list by row, so the battle only counts as reached once the unit list has at
	/// least one entry.
	/// </summary>
	static void ReachBattle() => Until(() => Application.loadedLevelName == "Battle" && g.bm != null && g.bm.unit_list.Count > 0);

	/// <summary>
	/// The stage is searched on every map page by its number label, and First throws when no page
	/// has it.
	/// </summary>
	static AttackListCampaignContent Stage(AttackListVC vc, int n) => vc.map.SelectMany(m => m.buttons).First(b => b.campaign_num.text == n.ToString());

	static void AttackStage(int n)
	{
		AttackListVC vc = OpenAttackList();
		Press(Stage(vc, n).button_campaign);
		Press(vc.button_pvc_attack);
		ReachBattle();
	}

	// the bomber of that row of the list flies a swipe between two points of the ground, to its end
	static void Fly(int row, Vector3 from, Vector3 to)
	{
		// Selecting the bomber's list button comes before the drag. The path is given in ground
		// coordinates and projected through the battle camera, so it does not depend on screen
		// size.
		Press(g.bm.unit_list[row].GetComponent<UnityEngine.UI.Button>());
		Camera cam = g.bm.battle_camera;
		EngineHost.Drag(cam.WorldToScreenPoint(from), cam.WorldToScreenPoint(to), 0.3f);
		// The HP text is empty until the bomber launches and empty again once its flight ends.
		// Waiting for both states makes Fly return only after the flight, so later assertions see
		// all of its damage.
		Until(() => g.bm.text_bomber_hp.text != "");
		Until(() => g.bm.text_bomber_hp.text == "");
	}

	static void Match()
	{
		OpenAttackList().OnTouchMatch();
		Ok(41);
		ReachBattle();
	}

	// a match in which two bombers destroy the foe's whole base, its command center too; the foe
	static Player Ruin()
	{
		// The first swipe runs along x and the second along z, so they cross the base at (-0.5,
		// -0.5).
		Player foe = Foe(12, 12);
		Match();
		Fly(0, new Vector3(-6, 0, -0.5f), new Vector3(5, 0, -0.5f));
		Fly(1, new Vector3(-0.5f, 0, -6), new Vector3(-0.5f, 0, 5));
		return foe;
	}

	// a battle the foe won against me, as the server keeps it; then my new login
	static BattleLog Defeat(Player foe)
	{
		// The log is stored with the foe as attacker and Me as defender, with its 14 levels at
		// zero. new_battle_log lets the next login report a new log.
		var log = new BattleLog { idx = server.logs.Count + 1, attacker = foe, defender = Me, star = 2, destruction = 80, gold = 300, iron = 200, gain_wing = 20, time = server.Now, levels = new int[14] };
		server.logs.Add(log);
		Me.new_battle_log = true;
		// The log only reaches the client through a fresh login.
		Restart();
		LogIn();
		return log;
	}

	// the battle log, once its check_battle_log.php is answered (the screen has one request kind at a time)
	static BattleLogVC OpenBattleLog()
	{
		g.gmui.onClickBattleLog();
		EngineHost.Frame();
		// Waiting for Idle means the log's reply has been applied, so the rows exist before Find
		// runs.
		Until(() => EngineHost.Idle);
		return Find<BattleLogVC>();
	}

	static void ReturnHome()
	{
		Until(() => g.bm.result_group.activeSelf);
		// The ok button is looked up by name under the result panel.
		Press(g.bm.result_group.transform.Find("button_result_ok").GetComponent<UnityEngine.UI.Button>());
		ReachBase();
	}

	[Fact]
	public void RandomMatchShowsTheOpponentsBase()
	{
		// Me gets a single model-0 bomber.
		Player foe = Foe(0);
		foe.labs.Add(new Player.Lab { technology = 2, active_end = server.Now.AddHours(1) });	// its iron curtain
		int gold = Me.gold;
		AttackListVC vc = OpenAttackList();
		// The 50 shown here is checked later as the gold taken from both the server and the client
		// copy.
		Assert.Equal("50", vc.text_match_cost.text);
		vc.OnTouchMatch();
		Ok(41);
		ReachBattle();

		Assert.Equal(foe.idx, g.gl.UserIdx[1]);
		Assert.Equal(foe.nick_name, g.bm.text_enemy_name.text);
		// The names come in the order of the foe's buildings, with the command center first.
		Assert.Equal(new[] { "[0] Command Center", "[1] Gold Mine", "[2] Iron Mine", "[3] Gold Storage", "[4] Iron Storage" },
			g.bm.building_parent.Cast<Transform>().Select(t => t.name));
		Assert.Equal(gold - 50, Me.gold);
		Assert.Equal(gold - 50, g.gl.User[0].gold);
		// Starting the match removes Me's shield on the server (MinValue) and on the client (0).
		Assert.Equal(DateTime.MinValue, Me.shield_end);
		Assert.Equal(0, g.gl.User[0].shield);
		Assert.Equal("0", g.bm.unit_list[0].name);
		// The first bar's maximum is the 2000 base health scaled by 1.3 while the foe's iron
		// curtain runs, so 2600.
		Assert.Equal(2000 * 1.3f, g.bm.hp_canvas.GetComponentsInChildren<BattleHealthBarContentPointer>()[0].MaxHealth);
		NoErrors();
	}

	[Fact]
	public void CampaignStageShowsItsBase()
	{
		NewPlayer();
		Arm(12);
		AttackListVC vc = OpenAttackList();
		Assert.True(vc.group[1].gameObject.activeSelf);
		Press(Stage(vc, 1).button_campaign);
		// The label joins the stage number and the stage name with an underscore.
		Assert.Equal("1_Desert Outpost", vc.text_campaign_name.text);
		Assert.Equal("500", vc.text_campaign_gold.text);
		Press(vc.button_pvc_attack);
		ReachBattle();

		Assert.True(g.is_campaign);
		Assert.Equal("Desert Outpost", g.bm.text_enemy_name.text);
		Assert.Equal(new[] { "[0] Command Center", "[1] Fortified Bunker", "[2] Fortified Bunker" }, g.bm.building_parent.Cast<Transform>().Select(t => t.name));
		// The last of the three buildings is expected at local position (3, 0, 1).
		Assert.Equal(new Vector3(3, 0, 1), g.bm.building_parent.Cast<Transform>().Last().localPosition);
		NoErrors();
	}

	[Fact]
	public void CampaignStagesOpenOneStarAtATime()
	{
		NewPlayer();
		Arm(12);
		AttackListVC vc = OpenAttackList();
		// For a new player only stage 1 is unlocked.
		Assert.False(Stage(vc, 1).image_lock.enabled);
		Assert.True(Stage(vc, 2).image_lock.enabled);
		Press(Stage(vc, 2).button_campaign);
		// The locked stage's attack button is not interactable, so OnTouchAttack is called
		// directly to reach the refusal, which is box 15 with the key stage_locked.
		Assert.False(vc.button_pvc_attack.interactable);
		vc.OnTouchAttack();
		Close(15);
		Assert.Equal("stage_locked", g.gl.MessageAdd);

		Me.campaign[1] = new[] { 1, 0, 0, 0 };
		Restart();
		LogIn();
		vc = OpenAttackList();
		// An earned star uses sprite_star[1] and an unearned one uses sprite_star[0].
		Assert.Same(vc.sprite_star[1], Stage(vc, 1).image_star[0].sprite);
		Assert.Same(vc.sprite_star[0], Stage(vc, 1).image_star[1].sprite);
		Assert.False(Stage(vc, 2).image_lock.enabled);
		Assert.True(Stage(vc, 3).image_lock.enabled);
		NoErrors();
	}

	[Fact]
	public void BombersFlyTheSwipeDestroyTheStageAndTheResultComesHome()
	{
		NewPlayer();
		Arm(0, 12);
		AttackStage(1);
		int full = g.gl.UserBomber[0].health;
		Fly(1, new Vector3(-3, 0, 0), new Vector3(3, 0, 0));	// model 0: one bomb on the command center, under its missiles
		BattleHealthBarContentPointer[] bars = g.bm.hp_canvas.GetComponentsInChildren<BattleHealthBarContentPointer>();
		// One bomb takes 620 from the command center's 2000, leaving 1380. The bar width is then
		// the integer 100 * 1380 / 2000 = 69, compared to one decimal place.
		Assert.Equal(2000 - 620, bars[0].Health);
		Assert.Equal(100 * 1380 / 2000, bars[0].health_bar.sizeDelta.x, 1);
		// The bomber was hit but survived.
		Assert.InRange(g.gl.UserBomber[0].health, 1, full - 1);
		// Damage alone does not count toward destruction; the text stays at 0% until a building
		// falls.
		Assert.Equal("0%", g.bm.text_destruction.text);
		Assert.False(g.bm.result_group.activeSelf);

		Fly(0, new Vector3(-2, 0, 0.5f), new Vector3(5, 0, 0.5f));	// model 12: five bombs across it all
		Assert.All(bars, b => Assert.Equal(0, b.Health));
		Assert.Equal("100%", g.bm.text_destruction.text);
		Until(() => g.bm.result_group.activeSelf);
		Assert.All(g.bm.result_star, i => Assert.Equal("star_on", i.sprite.name));
		Assert.Equal("500", g.bm.text_result_gold.text);
		Assert.False(g.bm.input_attacker_message.gameObject.activeInHierarchy);	// a campaign's command center: no message
		// The flown health is written back to the server's bomber.
		Assert.Equal(g.gl.UserBomber[0].health, Me.bombers[0].health);
		ReturnHome();

		// 2000 starting gold plus the 500 stage plunder gives 2500.
		Assert.Equal(2500, g.gl.User[0].gold);
		Assert.Equal(2500, Me.gold);
		Assert.Equal(3, g.gl.Campaign[1].star);
		Assert.Equal(new[] { 3, 0, 0, 0 }, Me.campaign[1]);
		NoErrors();
	}

	[Fact]
	public void ABomberFinishedOnThePhonesTickerFightsAndTheResultComesHome()
	{
		NewPlayer();
		// Idx 5 is the building whose function view is the bomber factory, and idx 6 matches the
		// hangar that LabTests also places at idx 6.
		Me.buildings.Add(new Player.Bldg { idx = 5, model = 3, level = 1, cell_x = 3, cell_y = 3, health = Data.Building(3, 1, "health"), amount_time = server.Now });
		Me.buildings.Add(new Player.Bldg { idx = 6, model = 9, level = 1, cell_x = -5, cell_y = 3, health = Data.Building(9, 1, "health"), amount_time = server.Now });
		Restart();
		LogIn();
		g.gmui.OnClickBuildingFunc(g.bdm.building_list[5]);
		EngineHost.Frame();
		BomberFactoryFuncVC vc = Find<BomberFactoryFuncVC>();
		Press(vc.produce_list_scrolling_layer.GetComponentsInChildren<UnityEngine.UI.Button>()[0]);
		Press(vc.button_order);
		// A produce_time above zero shows the order was accepted and production is running.
		Until(() => g.gl.UserBomberFactory[0].produce_time > 0);
		server.Skew = TimeSpan.FromSeconds(121);	// the phone and the server: the bomber's two minutes pass
		EngineHost.RunSeconds(121);
		// The client's ticker has finished the bomber after the 121 seconds.
		Assert.Equal(1, g.gl.UserBomberNum);
		vc.OnTouchClose();
		EngineHost.RunSeconds(1);

		AttackStage(1);
		Fly(0, new Vector3(-3, 0, 0), new Vector3(3, 0, 0));
		ReturnHome();
		// Single also checks that the server holds exactly one bomber, so finishing it did not add
		// a duplicate.
		Assert.Equal(g.gl.UserBomber[0].health, Me.bombers.Single().health);
		Assert.Equal(1, g.gl.UserBomberNum);
		NoErrors();
	}

	[Fact]
	public void StarsAndPlunderFollowTheDestruction()
	{
		NewPlayer();
		Arm(12);
		AttackStage(1);
		Fly(0, new Vector3(5, 0, -2), new Vector3(5, 0, 3));	// the two bunkers, not the command center
		Until(() => g.bm.result_group.activeSelf);
		// Two of the three buildings give 2 * 100 / 3 = 66 after integer division.
		Assert.Equal("66%", g.bm.text_destruction.text);
		Assert.Equal(new[] { "star_on", "star_off", "star_off" }, g.bm.result_star.Select(i => i.sprite.name));
		// 330 of the 500 gold was plundered, so 500 - 330 = 170 is left in the stored entries, and
		// the first element records 1 star.
		Assert.Equal(new[] { 1, 500 - 330, 500 - 330, 1 }, Me.campaign[1]);
		// 2000 plus the 330 plundered gives 2330.
		Assert.Equal(2330, Me.gold);
		Assert.Equal(2, Me.achievement_value[7]);
		NoErrors();
	}

	[Fact]
	public void MatchNeedsTheCostAndAsksBeforeTheShieldGoes()
	{
		NewPlayer();
		Arm(0);
		AttackListVC vc = OpenAttackList();
		// Only the client's gold is lowered, to one below the 50 cost, so box 40 must come from
		// the client's own check.
		g.gl.User[0].gold = 49;
		vc.OnTouchMatch();
		Close(40);
		g.gl.User[0].gold = 50;
		vc.OnTouchMatch();
		// Cancelling box 41 leaves Me in the base with the shield and the full 2000 gold.
		Press(Box(41).buttonCancel);
		EngineHost.RunSeconds(1);
		Assert.Equal("GameMain", Application.loadedLevelName);
		Assert.True(Me.shield_end > server.Now);
		Assert.Equal(2000, Me.gold);

		foreach (Player x in server.players.Values)	// nobody to attack: the shield stays
			x.shield_end = server.Now.AddDays(1);
		vc.OnTouchMatch();
		Ok(41);
		// Box 15 with no_opponent is shown, and the gold is unchanged, so no cost was taken.
		Close(15);
		Assert.Equal("no_opponent", g.gl.MessageAdd);
		Assert.Equal(2000, Me.gold);
		Restart();
		LogIn();
		// After a fresh login the shield is about one day in seconds, with slack for time that
		// passed.
		Assert.InRange(g.gl.User[0].shield, 86000, 86400);
		NoErrors();
	}

	[Fact]
	public void UnitsShootTheBomberDownAndItIsLost()
	{
		Player foe = Foe(0);
		foe.units.Add(new Player.Unit { idx = 0, model = 0, cell_x = 7, cell_y = 6 });
		// Health 10 lets a single hit from the unit bring the bomber down.
		Me.bombers[0].health = 10;
		Restart();
		LogIn();
		Match();
		Fly(0, new Vector3(7, 0, 6 + 8.84f), new Vector3(7, 0, 20));	// the bomber sets off right over the unit
		ReturnHome();

		// The bomber is removed on both the server and the client.
		Assert.Empty(Me.bombers);
		Assert.Equal(0, g.gl.UserBomberNum);
		// lost[0] counts the one model-0 bomber lost, in the server log and in the client's attack
		// log list BattleLog[0].
		Assert.Equal(1, server.logs.Last().lost[0]);
		Assert.Equal(1, g.gl.BattleLog[0][0].lost_bomber_num[0]);
		Assert.Equal(10, foe.wings);	// the defence held
		Assert.Equal(1, Me.defeat);
		NoErrors();
	}

	[Fact]
	public void BattleLogShowsTheBattleToBothPlayers()
	{
		// Me is kept as me because Me follows the logged-in player, which changes once the test
		// logs in as the foe.
		Player foe = Ruin(), me = Me;
		ReturnHome();
		Assert.Equal("", foe.attacker_nickname);	// no message written: none sent
		Assert.Equal(3000, me.gold);	// 2000 - 50 + 2000 plundered, up to the storage
		Assert.Equal(30, me.wings);
		Assert.Equal(0, foe.gold);
		Assert.All(foe.buildings, b => Assert.Equal(0, b.health));

		OpenBattleLog();
		BattleLogContent row = Find<BattleLogContent>();
		Assert.Equal(foe.nick_name, row.text_enemy_name.text);
		Assert.Equal("100%", row.text_destruction_ratio.text);
		// Gold is shown with a thousands separator.
		Assert.Equal("2,000", row.plunder_gold.text);
		Assert.Equal("30", row.plunder_wing.text);

		// With the foe's credentials stored, the next Play logs in as the foe.
		PlayerPrefs.SetString("CHECK_USER_ID", foe.user_id);
		PlayerPrefs.SetString("CHECK_PASSWD", foe.passwd);
		Restart();
		LogIn();
		Assert.True(g.gmm.cc_broken);	// its command center waits for a repair, the rest are repaired as the base loads
		Assert.True(foe.buildings.Skip(1).All(b => b.health > 0));
		Assert.True(g.gl.IsNewBattleLog);
		BattleLogVC vc = OpenBattleLog();
		// The log opens on tab 1, where the defence row is.
		Assert.Equal(1, vc.SelectedTab);
		row = Find<BattleLogContent>();
		Assert.Equal(me.nick_name, row.text_enemy_name.text);
		Assert.Equal("Lost", row.text_defence_got_or_lost.text);
		Assert.Equal("2,000", row.text_defence_penalty[0].text);
		Assert.True(row.button_revenge.gameObject.activeInHierarchy);
		// The server clears the foe's new-log flag once the log is opened; Until is used because
		// the request is asynchronous.
		Until(() => !foe.new_battle_log);
		Press(vc.button_tab[0]);
		// The foe attacked no one, so tab 0 has no rows.
		Assert.Null(Find<BattleLogContent>());
		NoErrors();
	}

	[Fact]
	public void TheDefenderReadsTheAttackersMessageOnceItsCommandCenterIsRepaired()
	{
		Player foe = Ruin(), me = Me;
		// The message field is only reachable once the result panel is showing.
		Until(() => g.bm.result_group.activeSelf);
		EngineHost.Type(g.bm.input_attacker_message, "Thanks for the gold");
		ReturnHome();

		PlayerPrefs.SetString("CHECK_USER_ID", foe.user_id);
		PlayerPrefs.SetString("CHECK_PASSWD", foe.passwd);
		Restart();
		LogIn();
		BaseTests.Tap(g.bdm.cc_obj.GetComponent<Building>());
		AttackerMessageVC vc = null;
		Until(() => (vc = Find<AttackerMessageVC>()) != null);
		// The tuple compares the nickname label and the message in one assertion.
		Assert.Equal(("From. " + me.nick_name, "Thanks for the gold"), (vc.textAttackerNickname.text, vc.textAttackerMessage.text));
		Press(vc.transform.Find("btnClose").GetComponent<UnityEngine.UI.Button>());
		// After the message is closed, a new login must bring neither the message data nor its
		// view back.
		Restart();
		LogIn();
		Assert.Null(g.gl.AttackerMessage);
		Assert.Null(Find<AttackerMessageVC>());
		NoErrors();
	}

	[Fact]
	public void LostBombersArePaged()
	{
		Player foe = Foe();
		// Levels of 1 give sprites named airplane_<model>_1. lost has models 0 to 5 once each and
		// model 13 twice, so seven models across pages of five.
		BattleLog log = new BattleLog { idx = server.logs.Count + 1, attacker = Me, defender = foe, time = server.Now, levels = Enumerable.Repeat(1, 14).ToArray() };
		log.lost = new[] { 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0, 2 };
		server.logs.Add(log);
		Restart();
		LogIn();
		OpenBattleLog();
		BattleLogContent row = Find<BattleLogContent>();
		Assert.Equal(5, row.lcp.Count(l => l.gameObject.activeSelf));
		Assert.False(row.button_arrow[0].interactable);
		Press(row.button_arrow[1]);
		// The second page shows the last two models, and the X2 marks the two model-13 losses.
		Assert.Equal(new[] { "airplane_5_1", "airplane_13_1" }, row.lcp.Where(l => l.gameObject.activeSelf).Select(l => l.img.sprite.name));
		Assert.Equal("X2", row.lcp[1].count.text);
		Assert.False(row.button_arrow[1].interactable);
		Press(row.button_arrow[0]);
		Assert.Equal(5, row.lcp.Count(l => l.gameObject.activeSelf));
		NoErrors();
	}

	[Fact]
	public void ALogRowShowsOnlyItsLostBombers()
	{
		Player foe = Foe();
		BattleLog log = new BattleLog { idx = server.logs.Count + 1, attacker = Me, defender = foe, time = server.Now, levels = new int[14] };
		// Only model 13 has a loss, so only one icon is active.
		log.lost[13] = 1;
		server.logs.Add(log);
		Restart();
		LogIn();
		OpenBattleLog();
		Assert.Equal(1, Find<BattleLogContent>().lcp.Count(l => l.gameObject.activeSelf));
		NoErrors();
	}

	[Fact]
	public void RevengeAttacksTheAttackerOfADefenceLog()
	{
		Player foe = Foe(0);
		BattleLog log = Defeat(foe);
		OpenBattleLog();
		Press(Find<BattleLogContent>().button_revenge);
		// Revenge goes through box 90 and then box 41 before the battle loads.
		Ok(90);
		Ok(41);
		ReachBattle();
		Assert.True(g.is_revenge);
		Assert.Equal(foe.nick_name, g.bm.text_enemy_name.text);
		// State 1 is set on the server log and in the client's defence list BattleLog[1].
		Assert.Equal(1, log.state);
		Assert.Equal(1, g.gl.BattleLog[1][0].state);
		NoErrors();
	}

	[Fact]
	public void RevengeIsRefused()
	{
		Player foe = Foe(0);
		// A bomber under repair brings box 92, which is cancelled.
		Me.bombers[0].repair_end = server.Now.AddHours(1);
		BattleLog log = Defeat(foe);
		OpenBattleLog();
		Press(Find<BattleLogContent>().button_revenge);
		Press(Box(92).buttonCancel);

		Me.bombers[0].repair_end = DateTime.MinValue;
		Defeat(foe);
		// A foe seen just now is refused with box 38.
		foe.seen = server.Now;
		OpenBattleLog();
		Press(Find<BattleLogContent>().button_revenge);
		Ok(90);
		Ok(41);
		Close(38);

		foe.seen = DateTime.MinValue;
		// With the foe offline again but shielded, the refusal is box 39.
		foe.shield_end = server.Now.AddHours(1);
		Press(Find<BattleLogContent>().button_revenge);
		Ok(90);
		Ok(41);
		Close(39);
		// After all three refusals the first log is unrevenged, no gold was taken and Me is still
		// in the base.
		Assert.Equal(0, log.state);
		Assert.Equal(2000, Me.gold);
		Assert.Equal("GameMain", Application.loadedLevelName);
		NoErrors();
	}

	[Fact]
	public void AllianceIsAskedToAvenge()
	{
		Player foe = Foe(0);
		BattleLog log = Defeat(foe);
		OpenBattleLog();
		Press(Find<BattleLogContent>().button_request_revenge);
		Ok(91);
		Close(15);
		Assert.Equal("no_alliance", g.gl.MessageAdd);
		// The alliance is set only on the server, and the second request goes through.
		Me.alliance_id = 1;
		Press(Find<BattleLogContent>().button_request_revenge);
		Ok(91);
		Until(() => log.revenge_requested);
		NoErrors();
	}

	[Fact]
	public void TheTutorialsBattleStepsAlong()
	{
		Foe(0);
		Me.tutorial_on = 1;
		// Tutorial step 24 is the point where the match is free; step 27 is expected once the
		// battle loads.
		Me.tutorial_idx = 24;
		Me.tutorial_done = 0;
		Restart();
		LogIn();
		OpenAttackList().OnTouchMatch();	// free, no shield question
		ReachBattle();
		Assert.Equal(27, g.gl.TutorialIdx);
		Press(g.bm.unit_list[0].GetComponent<UnityEngine.UI.Button>());
		Until(() => Find<TutorialBattleBlockingVC>() != null);
		Camera cam = g.bm.battle_camera;
		EngineHost.Drag(cam.WorldToScreenPoint(new Vector3(-3, 0, 0)), cam.WorldToScreenPoint(new Vector3(3, 0, 0)), 0.3f);
		// The swipe must move the tutorial to step 29 and take the blocking view away.
		Until(() => g.gl.TutorialIdx == 29 && Find<TutorialBattleBlockingVC>() == null);
		Until(() => g.bm.text_destruction.text == "20%");	// every target has 1 HP: the command center falls
		ReturnHome();
		// Returning home moves the tutorial on to step 39, and the gold stays at 2000 because the
		// match was free.
		Assert.Equal(39, g.gl.TutorialIdx);
		Assert.Equal(2000, Me.gold);
		NoErrors();
	}
}

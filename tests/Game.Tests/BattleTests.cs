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
		NewPlayer();
		Player foe = Me;
		foreach (Player x in server.players.Values)
			x.shield_end = server.Now.AddDays(1);
		foe.shield_end = foe.seen = DateTime.MinValue;
		PlayerPrefs.DeleteAll();
		Restart();
		NewPlayer();
		Arm(models);
		return foe;
	}

	static void Arm(params int[] models)
	{
		foreach (int m in models) {
			Me.bomber_level[m] = 10;
			Me.bombers.Add(new Player.Bomber { idx = Me.bombers.Count + 1, model = m, health = Data.Int(Data.Rows("bomber").Find(r => r["model"] == m.ToString() && r["level"] == "10"), "health") });
		}
		Restart();
		LogIn();
	}

	static AttackListVC OpenAttackList()
	{
		g.gmui.onClickAttack();
		EngineHost.Frame();
		return Find<AttackListVC>();
	}

	static void ReachBattle() => Until(() => Application.loadedLevelName == "Battle" && g.bm != null && g.bm.unit_list.Count > 0);

	[Fact]
	public void RandomMatchShowsTheOpponentsBase()
	{
		Player foe = Foe(0);
		int gold = Me.gold;
		AttackListVC vc = OpenAttackList();
		Assert.Equal("50", vc.text_match_cost.text);
		vc.OnTouchMatch();
		Ok(41);
		ReachBattle();

		Assert.Equal(foe.idx, g.gl.UserIdx[1]);
		Assert.Equal(foe.nick_name, g.bm.text_enemy_name.text);
		Assert.Equal(new[] { "[0] Command Center", "[1] Gold Mine", "[2] Iron Mine", "[3] Gold Storage", "[4] Iron Storage" },
			g.bm.building_parent.Cast<Transform>().Select(t => t.name));
		Assert.Equal(gold - 50, Me.gold);
		Assert.Equal(gold - 50, g.gl.User[0].gold);
		Assert.Equal(DateTime.MinValue, Me.shield_end);
		Assert.Equal(0, g.gl.User[0].shield);
		Assert.Equal("0", g.bm.unit_list[0].name);
		NoErrors();
	}
}

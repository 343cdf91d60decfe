// Stand-in for the PHP server's battle endpoints (battle/, alliance/request_revenge.php): an opponent to attack (a random
// player or a revenge target), a campaign stage's base (the tables campaign and campaign_base), the battle's result
// applied to both players, the battle logs and the revenge requests.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class Player
{
	public DateTime seen;					// the last request: online for two minutes after it
	public Player target;					// the opponent of the battle under way
	public int stage;						// or its campaign stage
	public int[][] campaign = new int[51][];	// by stage: star, gold, iron, doctor left to plunder (null: never attacked)
}

public class BattleLog
{
	public int idx, star, gain_wing, gold, iron, doctor, destruction, state;
	public Player attacker, defender;
	public DateTime time;
	public int[] lost = new int[14], levels;
	public bool revenge_requested;			// the defender asked the alliance to avenge it
}

public partial class Server
{
	public readonly List<BattleLog> logs = new List<BattleLog>();
	static readonly Random rng = new Random();

	Player Seen(Player p)
	{
		p.seen = Now;
		return p;
	}

	int[] Stage(Player p, int n)
	{
		var r = Data.Rows("campaign").Find(x => x["stage"] == n.ToString());
		return p.campaign[n] ??= new[] { 0, Data.Int(r, "gold"), Data.Int(r, "iron"), Data.Int(r, "doctor") };
	}

	// appended to the login reply: every campaign stage, then the attack and the defence logs, newest first
	List<object> BattleTokens(Player p)
	{
		int stages = Data.Rows("campaign").Count;
		var t = new List<object> { stages };
		for (int n = 1; n <= stages; n++)
			t.AddRange(Stage(p, n).Cast<object>());
		foreach (bool attack in new[] { true, false }) {
			List<BattleLog> l = logs.Where(x => (attack ? x.attacker : x.defender) == p).Reverse().ToList();
			t.Add(l.Count);
			foreach (BattleLog x in l) {
				Player o = attack ? x.defender : x.attacker;
				t.AddRange(new object[] { x.idx, x.star, x.gain_wing, x.gold, x.iron, x.doctor, x.destruction, x.state, Stamp(x.time), o.nick_name, o.idx, o.wings });
				for (int j = 0; j < 14; j++)
					t.AddRange(new object[] { x.lost[j], x.levels[j] });
			}
		}
		return t;
	}

	// log idx (0: a random opponent)` UserID` Passwd  →  the opponent and its base` get_battle_user_detail_ok |
	// opponent_online | opponent_shield (revenge) | lack_gold | no_opponent
	[Endpoint("battle/get_battle_user_detail_1.php")]
	string GetBattleUserDetail(string[] f)
	{
		Player p = Auth(f[1], f[2]);
		if (p == null)
			return "login_fail";
		BattleLog log = logs.Find(x => x.idx.ToString() == f[0] && x.defender == p && x.state == 0 && x.star > 0);
		if (f[0] != "0" && log == null)
			return "no_battle_log";
		if (log != null && log.attacker.seen > Now.AddMinutes(-2))
			return "opponent_online";
		if (log != null && log.attacker.shield_end > Now)
			return "opponent_shield";
		int cost = p.tutorial_on == 1 ? 0 : Data.Int(Data.Rows("command_center").Find(r => r["level"] == p.buildings[0].level.ToString()), "match_cost");
		if (p.gold < cost)
			return "lack_gold";

		List<Player> free = players.Values.Where(x => x != p && x.shield_end <= Now).ToList();
		Player o = log != null ? log.attacker : p.tutorial_on == 1 ? Practice() : free.Count > 0 ? free[rng.Next(free.Count)] : null;
		if (o == null)
			return "no_opponent";
		// the attacker gave up its shield (message 41)
		p.shield_end = DateTime.MinValue;
		foreach (Player.Lab l in p.labs.Where(l => l.technology >= 0 && l.active_end > Now))
			if (Tech(l.technology, "type") == 5) {
				l.technology = -1;
				l.active_end = DateTime.MinValue;
			}
		p.gold -= cost;
		if (log != null)
			log.state = 1;
		p.target = o;
		p.stage = 0;
		CatchUp(o);

		int cc = o.buildings[0].level;
		var t = new List<object> { o.idx, o.gold, o.iron, o.doctor, o.wings, o.nick_name, 20 + cc - (cc % 2 == 0 ? 1 : 0), o.unit_level, o.map_style, o.thaad_num, o.buildings.Count };
		foreach (Player.Bldg b in o.buildings)
			t.AddRange(new object[] { b.idx, b.model, b.level, b.cell_x, b.cell_y, Left(b.build_end) });
		t.Add(o.units.Count);
		foreach (Player.Unit u in o.units)
			t.AddRange(new object[] { u.idx, u.model, u.cell_x, u.cell_y });
		List<Player.Lab> active = o.labs.Where(l => l.technology >= 0 && l.active_end > Now).ToList();
		t.Add(active.Count);
		t.AddRange(active.Select(l => (object)l.technology));
		t.Add("get_battle_user_detail_ok");
		return Reply(t);
	}

	// stage` UserID` Passwd  →  the stage's base` get_campaign_data_ok | stage_locked (the stage before has no star)
	[Endpoint("battle/get_campaign_data.php")]
	string GetCampaignData(string[] f)
	{
		Player p = Auth(f[1], f[2]);
		if (p == null)
			return "login_fail";
		int n = int.Parse(f[0]);
		var r = Data.Rows("campaign").Find(x => x["stage"] == f[0]);
		if (r == null || n > 1 && Stage(p, n - 1)[0] == 0)
			return "stage_locked";
		int[] s = Stage(p, n);
		p.target = null;
		p.stage = n;
		List<Dictionary<string, string>> b = Data.Rows("campaign_base").Where(x => x["stage"] == f[0]).ToList();
		var t = new List<object> { Data.Int(r, "lot_size"), s[1], s[2], s[3], Data.Int(r, "unit_level"), Data.Int(r, "map_style"), b.Count };
		for (int i = 0; i < b.Count; i++)
			t.AddRange(new object[] { b[i]["type"], i, b[i]["model"], b[i]["level"], b[i]["cell_x"], b[i]["cell_y"] });
		t.AddRange(new object[] { 0, "get_campaign_data_ok" });
		return Reply(t);
	}

	// star` destruction %` gold` iron` doctor` wings` N` N x (bomber idx` health)` M` M x building idx` UserID` Passwd:
	//   the battle under way ends; the opponent's buildings destroyed are at 0 health
	//   →  log idx` gold` iron` doctor` wings (the attacker's)` send_battle_result_ok | no_battle
	[Endpoint("battle/send_battle_result.php")]
	string SendBattleResult(string[] f)
	{
		Player p = Auth(f[f.Length - 2], f[f.Length - 1]);
		if (p == null)
			return "login_fail";
		if (p.target == null && p.stage == 0)
			return "no_battle";
		int[] v = f.Take(7).Select(int.Parse).ToArray();
		var lost = new int[14];
		for (int i = 0; i < v[6]; i++) {
			Player.Bomber b = p.bombers.Find(x => x.idx.ToString() == f[7 + 2 * i]);
			b.health = int.Parse(f[8 + 2 * i]);
			if (b.health <= 0) {
				lost[b.model]++;
				p.bombers.Remove(b);
			}
		}
		p.gold = Math.Min(p.gold + v[2], Math.Max(p.gold, Storage(p, 7)));
		p.iron = Math.Min(p.iron + v[3], Math.Max(p.iron, Storage(p, 8)));
		p.doctor += v[4];
		p.achievement_value[7] += f.Length - 2 - (8 + 2 * v[6]);	// the enemy buildings destroyed
		BattleLog log = new BattleLog();
		if (p.stage > 0) {
			int[] s = Stage(p, p.stage);
			s[0] = Math.Max(s[0], v[0]);
			for (int i = 1; i <= 3; i++)
				s[i] = Math.Max(0, s[i] - v[1 + i]);
		} else {
			Player o = p.target;
			o.gold = Math.Max(0, o.gold - v[2]);
			o.iron = Math.Max(0, o.iron - v[3]);
			o.doctor = Math.Max(0, o.doctor - v[4]);
			if (v[0] > 0) {
				p.wings += v[5];
				o.wings = Math.Max(0, o.wings - v[5]);
				p.victory++;
				o.defeat++;
			} else {
				o.wings += v[5];
				p.defeat++;
				o.victory++;
			}
			o.new_battle_log = true;
			for (int i = 8 + 2 * v[6]; i < f.Length - 2; i++)
				o.buildings.Find(b => b.idx == int.Parse(f[i])).health = 0;
			log = new BattleLog { idx = logs.Count + 1, attacker = p, defender = o, star = v[0], destruction = v[1], gold = v[2], iron = v[3], doctor = v[4],
				gain_wing = v[5], time = Now, lost = lost, levels = (int[])p.bomber_level.Clone() };
			logs.Add(log);
		}
		p.target = null;
		p.stage = 0;
		return Reply(new object[] { log.idx, p.gold, p.iron, p.doctor, p.wings, "send_battle_result_ok" });
	}

	// message` UserID` Passwd  →  send_attacker_message_ok: the defender of the player's last battle, its command center
	// still destroyed, reads it with the attacker's nickname once it is repaired | no_battle_log
	[Endpoint("battle/send_attacker_message.php")]
	string SendAttackerMessage(string[] f)
	{
		Player p = Auth(f[1], f[2]);
		BattleLog log = logs.LastOrDefault(x => x.attacker == p);
		if (p == null || log == null || log.defender.buildings[0].health > 0)
			return "no_battle_log";
		log.defender.attacker_nickname = p.nick_name;
		log.defender.attacker_message = f[0];
		return "send_attacker_message_ok";
	}

	// DeveloperLogin` UserID` Passwd  →  check_battle_log_ok: the player has seen its defence logs
	[Endpoint("battle/check_battle_log.php")]
	string CheckBattleLog(string[] f)
	{
		Player p = Auth(f[1], f[2]);
		if (p == null)
			return "login_fail";
		p.new_battle_log = false;
		return "check_battle_log_ok";
	}

	// log idx` UserID` Passwd  →  request_revenge_ok: the alliance is asked to avenge a lost defence | no_battle_log | no_alliance
	[Endpoint("alliance/request_revenge.php")]
	string RequestRevenge(string[] f)
	{
		Player p = Auth(f[1], f[2]);
		BattleLog log = logs.Find(x => x.idx.ToString() == f[0] && x.defender == p && x.star > 0);
		if (p == null || log == null)
			return "no_battle_log";
		if (p.alliance_id == 0)
			return "no_alliance";
		log.revenge_requested = true;
		return "request_revenge_ok";
	}
}

// Stand-in for the PHP server's account endpoints (initial_set/): register a player, log in with all of its data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public partial class Server
{
	// socialType` social_id` language` 0` countrySeq` passwd` nickname  →  user_id` register_user_ok | used_nickname
	[Endpoint("initial_set/register_user_1.php")]
	string RegisterUser(string[] f)
	{
		if (players.Values.Any(x => x.nick_name == f[6]))
			return "used_nickname";

		Player p = new Player { idx = players.Count + 1, social_type = int.Parse(f[0]), social_id = f[1], language = int.Parse(f[2]), passwd = f[5], nick_name = f[6] };
		p.user_id = p.idx.ToString();
		p.gold = Data.Start("gold"); p.iron = Data.Start("iron"); p.doctor = Data.Start("doctor"); p.medal = Data.Start("medal");
		p.wings = Data.Start("wings"); p.max_builder = Data.Start("max_builder");
		p.shield_end = Now.AddSeconds(Data.Start("shield"));
		Array.Fill(p.bomber_level, 1);
		foreach (var r in Data.Rows("start_base")) {
			int model = Data.Int(r, "model"), level = Data.Int(r, "level");
			p.buildings.Add(new Player.Bldg { idx = p.buildings.Count, model = model, level = level, cell_x = Data.Int(r, "cell_x"), cell_y = Data.Int(r, "cell_y"),
				health = Data.Building(model, level, "health"), amount_time = Now });
		}
		players[p.user_id] = p;
		return Reply(new object[] { p.user_id, "register_user_ok" });
	}

	// a mine's amount grows at its level's rate, up to its storage
	void Accrue(Player.Bldg b, DateTime to)
	{
		if ((b.model == 1 || b.model == 2) && b.level > 0)
			b.amount = Math.Min(Data.Building(b.model, b.level, "max_storage"),
				b.amount + Data.Building(b.model, b.level, "production") / 3600.0 * (to - b.amount_time).TotalSeconds);
		b.amount_time = to;
	}

	// what happened while nobody looked: constructions that ended, in order, and the mines' production
	void CatchUp(Player p)
	{
		foreach (Player.Bldg b in p.buildings.Where(b => b.build_end > DateTime.MinValue && b.build_end <= Now).OrderBy(b => b.build_end)) {
			Accrue(b, b.build_end);
			b.level++;
			b.health = Data.Building(b.model, b.level, "health");
			b.build_end = DateTime.MinValue;
			Completed(p, b);
		}
		foreach (Player.Bldg b in p.buildings)
			Accrue(b, Now);
		CatchUpLab(p);
		Produce(p);
	}

	int Storage(Player p, int model) => p.buildings.Where(b => b.model == model).Sum(b => Data.Building(b.model, b.level, "max_storage"));

	// UserID` Passwd  →  the player's data in the order Global.LoadUserData reads it` login_user_ok | login_fail
	[Endpoint("initial_set/login_user.php")]
	string LoginUser(string[] f)
	{
		Player p = Auth(f[0], f.Length > 1 ? f[1] : "");
		if (p == null)
			return "login_fail";

		int cc = p.buildings[0].level;
		List<Player.Bldg> busy = p.buildings.Where(b => b.build_end > Now).ToList();
		alliances.TryGetValue(p.alliance_id, out Alliance a);
		var t = new List<object> {
			p.idx, p.nick_name, p.gold, p.iron, p.doctor, p.medal, p.wings,
			Storage(p, 7), Storage(p, 8), p.buildings.Where(b => b.model == 6).Select(b => Data.Building(6, b.level, "max_storage")).FirstOrDefault(),
			busy.Count, p.max_builder, 20 + cc - (cc % 2 == 0 ? 1 : 0), Left(p.shield_end), p.silo_num, p.thaad_num, p.map_style,
			Storage(p, 9), 1 + players.Values.Count(x => x.wings > p.wings), p.victory, p.defeat, p.doctor_end > DateTime.MinValue ? Stamp(p.doctor_end) : 0,
			a == null ? 0 : a.id, a == null ? "" : a.name, a == null ? -1 : a.logo, a == null ? 0 : a.master_idx, a == null ? 0 : a.members.Count,
			Stamp(Now), p.tutorial_on, p.tutorial_idx, p.tutorial_done,
			p.new_achievement ? 1 : 0, p.new_battle_log ? 1 : 0, p.new_message ? 1 : 0, p.new_announce ? 1 : 0,
			Left(p.doctor_end), Left(p.silo_end), Left(p.thaad_end),
			p.buildings.Count };
		foreach (Player.Bldg b in p.buildings)
			t.AddRange(new object[] { b.idx, b.model, b.level, b.cell_x, b.cell_y, b.health, Left(b.build_end) });
		foreach (Player.Bldg b in p.buildings.Where(b => b.model != 0))	// the game repairs them as the base loads
			b.health = Data.Building(b.model, Math.Max(b.level, 1), "health");
		t.Add(busy.Count);
		foreach (Player.Bldg b in busy)
			t.AddRange(new object[] { b.idx, b.model, b.level, Left(b.build_end) });
		t.Add(p.unit_level);
		t.Add(p.units.Count);
		foreach (Player.Unit u in p.units)
			t.AddRange(new object[] { u.idx, u.model, u.cell_x, u.cell_y, u.health });
		t.Add(p.bomber_level.Length);
		t.AddRange(p.bomber_level.Cast<object>());
		t.Add(p.bombers.Count);
		foreach (Player.Bomber x in p.bombers)
			t.AddRange(new object[] { x.idx, x.model, x.health, Left(x.repair_end) });
		t.Add(p.factories.Count);
		foreach (Player.Factory x in p.factories) {
			t.AddRange(new object[] { x.building_idx, x.queue.Count > 0 ? Left(x.head_end) : 0, x.queue.Count });
			foreach (int[] q in x.queue)
				t.AddRange(new object[] { q[0], q[1] });
		}
		t.Add(p.labs.Count);
		foreach (Player.Lab x in p.labs)
			t.AddRange(new object[] { x.technology, Left(x.develop_end), Left(x.active_end), x.active_count, x.bomber_idx[0], x.bomber_idx[1] });
		List<Player.Bldg> mines = p.buildings.Where(b => (b.model == 1 || b.model == 2) && b.level > 0).ToList();
		t.Add(mines.Count);
		foreach (Player.Bldg b in mines)
			t.AddRange(new object[] { b.idx, b.amount.ToString("0.###", CultureInfo.InvariantCulture) });
		t.AddRange(new object[] { p.barrack_model, p.barrack_num, p.barrack_num > 0 ? Left(p.barrack_end) : 0 });
		t.AddRange(new object[] { p.armory_model, Left(p.armory_end), p.armory_end > DateTime.MinValue ? Stamp(p.armory_end) : 0 });
		t.AddRange(new object[] { p.tech_model, p.tech_type, Left(p.tech_end) });
		t.AddRange(new object[] { p.attacker_nickname, p.attacker_message });
		t.AddRange(BattleTokens(p));
		t.AddRange(SocialLogin(p));
		t.Add("login_user_ok");
		return Reply(t);
	}
}

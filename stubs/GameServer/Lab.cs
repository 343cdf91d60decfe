// Stand-in for the PHP server's hangar and laboratory endpoints (bomber/ repairs and scrapping; building/ developments,
// the use of technologies, laboratory slots). Repairs, developments and technologies in use are end times.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class Server
{
	static int Tech(int tech, string column) => Data.Int(Data.Rows("technology").Find(r => r["tech"] == tech.ToString()), column);
	static int Plane(Player p, Player.Bomber b, string column) => Data.Bomber(b.model, p.bomber_level[b.model], column);
	// what mending a bomber's damage takes: the share of its producing gold or time (as the hangar computes it)
	static int Mend(Player p, Player.Bomber b, string column) => (int)Math.Ceiling(Plane(p, b, column) * (1f - (float)b.health / Plane(p, b, "health")));
	bool Repairing(Player.Bomber b) => b.repair_end > Now;
	bool InUse(Player p, int type) => p.labs.Any(l => l.technology >= 0 && Tech(l.technology, "type") == type && l.active_end > Now);

	// what ended while nobody looked: repairs (the bomber is whole), developments (the technology's uses are there),
	// technologies used up (the slot is free)
	void CatchUpLab(Player p)
	{
		if (p.labs.Count == 0 && Level(p, 11) > 0)	// a laboratory has its first slot from level 1 (Building.afterCompleteBuildingInfoChange)
			p.labs.Add(new Player.Lab());
		foreach (Player.Lab l in p.labs.Where(l => l.develop_end > DateTime.MinValue && l.develop_end <= Now)) {
			l.active_count = Tech(l.technology, "count");
			l.develop_end = DateTime.MinValue;
			int step = p.achievement_value[5];	// the laboratory achievement: stealth, iron curtain, shield, hydrogen bomb in turn
			if (step < 4 && Tech(l.technology, "type") == new[] { 2, 3, 5, 7 }[step])
				p.achievement_value[5]++;
		}
		foreach (Player.Bomber b in p.bombers.Where(b => b.repair_end > DateTime.MinValue && !Repairing(b))) {
			b.health = Plane(p, b, "health");
			b.repair_end = DateTime.MinValue;
		}
		foreach (Player.Lab l in p.labs.Where(l => l.active_count <= 0 && l.active_end <= Now && l.develop_end <= Now))
			l.technology = -1;
	}

	// the decoy command center (building/build_building_2.php) takes a use of the laboratory's decoy (type 1)
	bool UseDecoy(Player p)
	{
		Player.Lab l = p.labs.Find(x => x.technology >= 0 && Tech(x.technology, "type") == 1 && x.develop_end <= Now && x.active_count > 0);
		if (l != null && --l.active_count == 0)
			l.technology = -1;
		return l != null;
	}

	// the player of the request's last two fields
	Player Requester(string[] f) => Auth(f[f.Length - 2], f[f.Length - 1]);

	// the damaged bombers not under repair start their repairs: gold (medals make up lacking gold), then time
	string Repair(Player p, IEnumerable<Player.Bomber> bombers, int medal, int lack_gold, string ok)
	{
		List<Player.Bomber> list = bombers.Where(b => b != null && !Repairing(b) && b.health < Plane(p, b, "health")).ToList();
		int gold = list.Sum(b => Mend(p, b, "producing_gold"));
		if (list.Count == 0 || medal > p.medal || p.gold + lack_gold < gold)
			return "repair_fail";
		p.gold = Math.Max(0, p.gold - gold);
		p.medal -= medal;
		foreach (Player.Bomber b in list)
			b.repair_end = Now.AddSeconds(Mend(p, b, "producing_time"));
		return ok;
	}

	// bomber idx` RequiredMedal` LackGold` UserID` Passwd  →  repair_bomber_ok | repair_fail
	[Endpoint("bomber/repair_bomber.php")]
	string RepairBomber(string[] f)
	{
		Player p = Requester(f);
		return p == null ? "login_fail" : Repair(p, new[] { p.bombers.Find(b => b.idx.ToString() == f[0]) }, int.Parse(f[1]), int.Parse(f[2]), "repair_bomber_ok");
	}

	// RequiredMedal` LackGold` UserID` Passwd  →  repair_bomber_all_ok | repair_fail
	[Endpoint("bomber/repair_bomber_all.php")]
	string RepairBomberAll(string[] f)
	{
		Player p = Requester(f);
		return p == null ? "login_fail" : Repair(p, p.bombers, int.Parse(f[0]), int.Parse(f[1]), "repair_bomber_all_ok");
	}

	// medals` UserID` Passwd  →  repair_bomber_instant_ok | repair_fail: every bomber whole now
	[Endpoint("bomber/repair_bomber_instant.php")]
	string RepairBomberInstant(string[] f)
	{
		Player p = Requester(f);
		int medal = int.Parse(f[0]);
		if (p == null || medal > p.medal || !p.bombers.Any(b => b.health < Plane(p, b, "health")))
			return "repair_fail";
		p.medal -= medal;
		foreach (Player.Bomber b in p.bombers) {
			b.health = Plane(p, b, "health");
			b.repair_end = DateTime.MinValue;
		}
		return "repair_bomber_instant_ok";
	}

	// bomber idx` UserID` Passwd  →  remove_bomber_ok | remove_bomber_fail (none, or under repair); its stealth goes
	[Endpoint("bomber/remove_bomber.php")]
	string RemoveBomber(string[] f)
	{
		Player p = Requester(f);
		Player.Bomber x = p?.bombers.Find(b => b.idx.ToString() == f[0]);
		if (x == null || Repairing(x))
			return "remove_bomber_fail";
		p.bombers.Remove(x);
		foreach (Player.Lab l in p.labs.Where(l => l.bomber_idx.Contains(x.idx))) {
			l.bomber_idx = l.bomber_idx.Where(i => i != x.idx).Append(0).ToArray();
			if (--l.active_count <= 0)
				l.technology = -1;
		}
		return "remove_bomber_ok";
	}

	// UserID` Passwd  →  expand_lab_slot_ok | expand_lab_slot_fail: a second slot for 100 medals, a third for 200
	[Endpoint("building/expand_lab_slot.php")]
	string ExpandLabSlot(string[] f)
	{
		Player p = Requester(f);
		int cost = p == null ? 0 : p.labs.Count * 100;
		if (p == null || p.labs.Count == 0 || p.labs.Count >= 3 || p.medal < cost)
			return "expand_lab_slot_fail";
		p.medal -= cost;
		p.labs.Add(new Player.Lab());
		return "expand_lab_slot_ok";
	}

	// slot` tech` medals for at once` RequiredMedal` LackGold` UserID` Passwd  →  develop_tech_ok | a refusal:
	// the running development of the slot finished for medals, or a new one in a free slot: for gold and doctors
	// (medals make up lacking gold), at once for medals, or the shield (type 5) for its medal price
	[Endpoint("building/develop_tech_2.php")]
	string DevelopTech(string[] f)
	{
		Player p = Requester(f);
		Player.Lab l = p != null && int.TryParse(f[0], out int s) && s >= 0 && s < p.labs.Count ? p.labs[s] : null;
		int tech = int.Parse(f[1]), medal = int.Parse(f[2]), required = int.Parse(f[3]), lack_gold = int.Parse(f[4]);
		if (l == null)
			return "develop_tech_fail";
		if (l.technology == tech && l.develop_end > Now) {
			if (medal <= 0 || medal > p.medal)
				return "develop_tech_fail";
			p.medal -= medal;
			l.develop_end = Now;
			CatchUpLab(p);
			return "develop_tech_ok";
		}
		int type = Tech(tech, "type"), doctor = Tech(tech, "doctor"), gold = Tech(tech, "develop_gold");
		if (l.technology >= 0 || p.labs.Any(x => x.technology >= 0 && Tech(x.technology, "type") == type))
			return "no_free_slot";
		if (Tech(tech, "laboratory_level") > p.buildings.Where(b => b.model == 11).Select(b => b.level).DefaultIfEmpty().Max())
			return "develop_tech_fail";
		if (p.doctor < doctor)
			return "lack_doctor";
		if (type == 5)
			medal = Tech(tech, "develop_medal");
		if (medal > p.medal || required > p.medal || medal == 0 && p.gold + lack_gold < gold)
			return "lack_resources";
		if (medal > 0) {
			p.medal -= medal;
		} else {
			p.gold += lack_gold - gold;
			p.medal -= required;
		}
		p.doctor -= doctor;
		l.technology = tech;
		l.active_count = 0;
		l.develop_end = medal > 0 ? Now : Now.AddSeconds(Tech(tech, "develop_time"));
		l.active_end = DateTime.MinValue;
		l.bomber_idx = new int[2];
		CatchUpLab(p);
		return "develop_tech_ok";
	}

	// slot` bomber idx or 0` UserID` Passwd  →  use_tech_ok | use_tech_fail. With a bomber: stealth (type 2) on it, while
	// the slot has a use left for it; else one use of the slot's technology, for its duration (the shield: the base's)
	[Endpoint("building/use_tech.php")]
	string UseTech(string[] f)
	{
		Player p = Requester(f);
		Player.Lab l = p != null && int.TryParse(f[0], out int s) && s >= 0 && s < p.labs.Count ? p.labs[s] : null;
		if (l == null || l.technology < 0 || l.develop_end > Now)
			return "use_tech_fail";
		int type = Tech(l.technology, "type"), duration = Tech(l.technology, "duration"), bomber = int.Parse(f[1]);
		int used = l.bomber_idx.Count(i => i > 0);
		if (bomber > 0) {
			if (type != 2 || used >= Math.Min(l.active_count, l.bomber_idx.Length) || l.bomber_idx.Contains(bomber) || !p.bombers.Any(b => b.idx == bomber))
				return "use_tech_fail";
			l.bomber_idx[used] = bomber;
			return "use_tech_ok";
		}
		if (l.active_count <= 0 || InUse(p, type))
			return "use_tech_fail";
		l.active_count--;
		l.active_end = duration > 0 ? Now.AddSeconds(duration) : DateTime.MinValue;
		if (type == 5)
			p.shield_end = l.active_end;
		if (l.active_count == 0 && duration == 0)
			l.technology = -1;
		return "use_tech_ok";
	}
}

// Stand-in for the PHP server's base endpoints (building/): move a building or a unit, build, upgrade, finish now,
// collect a mine, repair the command center. Each applies the request to the player it keeps.
using System;
using System.Globalization;
using System.Linq;

public partial class Server
{
	static int Num(string s) => (int)double.Parse(s, CultureInfo.InvariantCulture);

	// the building's cost of a level: gold for the iron mine and the iron storage, iron for the others
	static bool PaidInGold(int model) => model == 2 || model == 8;

	int Busy(Player p) => p.buildings.Count(b => b.build_end > Now);

	// pays cost gold or iron (lack of it made up with medals) and doctors; false when short
	bool Pay(Player p, int model, int level, int medal, int lack)
	{
		int cost = Data.Building(model, level, "build_iron"), doctor = Data.Building(model, level, "upgrade_doctor");
		int have = (PaidInGold(model) ? p.gold : p.iron) + lack;
		if (p.medal < medal || have < cost || p.doctor < doctor || Busy(p) >= p.max_builder && Data.Building(model, level, "build_time") > 0)
			return false;
		if (PaidInGold(model)) p.gold = have - cost; else p.iron = have - cost;
		p.medal -= medal;
		p.doctor -= doctor;
		return true;
	}

	// what a finished construction adds, as Building.afterCompleteBuildingInfoChange does on the phone
	void Completed(Player p, Player.Bldg b)
	{
		if (b.model == 0)
			p.buildings.FindAll(x => x.model == 16).ForEach(x => x.level++);
		if (b.level != 1)
			return;
		if (b.model == 3) p.factories.Add(new Player.Factory { building_idx = b.idx });
		if (b.model == 14) p.silo_num = 1;
		if (b.model == 15) p.thaad_num = 1;
	}

	// idx` x` y` UserID` Passwd  →  move_building_ok
	[Endpoint("building/move_building.php")]
	string MoveBuilding(string[] f)
	{
		Player.Bldg b = Auth(f[3], f[4])?.buildings.Find(x => x.idx == Num(f[0]));
		if (b == null)
			return "move_building_fail";
		b.cell_x = Num(f[1]); b.cell_y = Num(f[2]);
		return "move_building_ok";
	}

	// idx` x` y` UserID` Passwd  →  move_unit_ok
	[Endpoint("building/move_unit.php")]
	string MoveUnit(string[] f)
	{
		Player.Unit u = Auth(f[3], f[4])?.units.Find(x => x.idx == Num(f[0]));
		if (u == null)
			return "move_unit_fail";
		u.cell_x = Num(f[1]); u.cell_y = Num(f[2]);
		return "move_unit_ok";
	}

	// model` x` y` RequiredMedal` lack` UserID` Passwd  →  build_building_ok: a new building (idx max + 1) at level 0
	// until its construction ends; the decoy command center (16) stands at once at the command center's level
	[Endpoint("building/build_building_2.php")]
	string BuildBuilding(string[] f)
	{
		Player p = Auth(f[5], f[6]);
		int model = Num(f[0]);
		if (p == null || model == 16 && !UseDecoy(p) || !Pay(p, model, 1, Num(f[3]), Num(f[4])))
			return "build_building_fail";
		p.buildings.Add(new Player.Bldg { idx = p.buildings.Max(b => b.idx) + 1, model = model, level = model == 16 ? p.buildings[0].level : 0,
			cell_x = Num(f[1]), cell_y = Num(f[2]), health = Data.Building(model, 1, "health"), amount_time = Now,
			build_end = model == 16 ? DateTime.MinValue : Now.AddSeconds(Data.Building(model, 1, "build_time")) });
		return "build_building_ok";
	}

	// idx` RequiredMedal` lack` UserID` Passwd  →  upgrade_building_ok: the building works towards level + 1
	[Endpoint("building/upgrade_building.php")]
	string UpgradeBuilding(string[] f)
	{
		Player p = Auth(f[3], f[4]);
		Player.Bldg b = p?.buildings.Find(x => x.idx == Num(f[0]));
		if (b == null || b.build_end > Now || Data.Building(b.model, b.level + 1, "health") <= 0 || !Pay(p, b.model, b.level + 1, Num(f[1]), Num(f[2])))
			return "upgrade_building_fail";
		b.build_end = Now.AddSeconds(Data.Building(b.model, b.level + 1, "build_time"));
		return "upgrade_building_ok";
	}

	// idx` medal` UserID` Passwd  →  build_building_done_ok: the construction ends now, paid in medals
	[Endpoint("building/build_building_done_1.php")]
	string BuildBuildingDone(string[] f)
	{
		Player p = Auth(f[2], f[3]);
		Player.Bldg b = p?.buildings.Find(x => x.idx == Num(f[0]));
		int medal = Num(f[1]);
		if (b == null || b.build_end <= Now || p.medal < medal)
			return "build_building_done_fail";
		p.medal -= medal;
		b.build_end = Now;
		CatchUp(p);
		return "build_building_done_ok";
	}

	// idx` amount` mine's amount left` UserID` Passwd  →  collect_resources_ok
	[Endpoint("building/collect_resources.php")]
	string CollectResources(string[] f)
	{
		Player p = Auth(f[3], f[4]);
		Player.Bldg b = p?.buildings.Find(x => x.idx == Num(f[0]));
		if (b == null || b.model != 1 && b.model != 2)
			return "collect_resources_fail";
		Accrue(b, Now);
		int amount = Math.Min(Num(f[1]), (int)Math.Ceiling(b.amount));
		b.amount = Math.Max(0, b.amount - amount);
		if (b.model == 1) p.gold = Math.Min(p.gold + amount, Storage(p, 7));
		else p.iron = Math.Min(p.iron + amount, Storage(p, 8));
		return "collect_resources_ok";
	}

	// UserID` Passwd  →  repair_command_center_ok: the destroyed command center at full health, the attacker's message read
	[Endpoint("building/repair_command_center.php")]
	string RepairCommandCenter(string[] f)
	{
		Player p = Auth(f[0], f[1]);
		if (p == null || p.buildings[0].health > 0)
			return "repair_command_center_fail";
		p.buildings[0].health = Data.Building(0, p.buildings[0].level, "health");
		p.attacker_nickname = p.attacker_message = "";
		return "repair_command_center_ok";
	}
}

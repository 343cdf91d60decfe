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
}

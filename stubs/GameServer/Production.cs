// Stand-in for the PHP server's production endpoints (building/): tanks in the barracks, defence units in the armory,
// doctors in the academy, the silo's and THAAD's missile, upgrades in the tech center, the bomber factories' queues.
// Each order is an end time on the player; Produce hands over what has ended (CatchUp runs it as every request comes).
// An instant medal > 0 finishes what runs, or orders and finishes at once when nothing runs; the medals are the
// price the client shows.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class Server
{
	static int Row(string table, int model, int level, string column) =>
		Data.Int(Data.Rows(table).Find(r => r["model"] == model.ToString() && r["level"] == level.ToString()), column);

	static int Unlock(string table, int level, int model) => Data.Int(Data.Rows(table).Find(r => r["level"] == level.ToString()), model.ToString());

	static int Level(Player p, int model) => p.buildings.Where(b => b.model == model).Select(b => b.level).DefaultIfEmpty(0).Max();

	// medals (and the gold or iron they make up for) for a price of `cost`: false when short
	static bool Pay(Player p, ref int stock, int cost, int lack, int medal)
	{
		if (p.medal < medal || stock + lack < cost)
			return false;
		stock += lack - cost;
		p.medal -= medal;
		return true;
	}

	void Produce(Player p)
	{
		while (p.barrack_num > 0 && p.barrack_end <= Now) {
			Tank(p);
			p.barrack_end = --p.barrack_num > 0 ? p.barrack_end.AddSeconds(Row("unit", 0, p.unit_level, "produce_time")) : DateTime.MinValue;
		}
		if (p.barrack_num == 0)
			p.barrack_model = -1;
		if (p.tech_model > -1 && p.tech_end <= Now)
			Upgrade(p, p.tech_type, p.tech_model);
		if (p.silo_end > DateTime.MinValue && p.silo_end <= Now) { p.silo_num = 1; p.silo_end = DateTime.MinValue; }
		if (p.thaad_end > DateTime.MinValue && p.thaad_end <= Now) { p.thaad_num = 1; p.thaad_end = DateTime.MinValue; }
		foreach (Player.Bldg b in p.buildings.Where(b => b.model == 3 && b.level > 0 && !p.factories.Any(x => x.building_idx == b.idx)))
			p.factories.Add(new Player.Factory { building_idx = b.idx });
		foreach (Player.Factory x in p.factories)
			while (x.queue.Count > 0 && x.head_end <= Now) {
				NextBomber(p, x);
				if (x.queue.Count > 0)
					x.head_end = x.head_end.AddSeconds(Row("bomber", x.queue[0][0], p.bomber_level[x.queue[0][0]], "producing_time"));
			}
	}

	// a new tank on the first free cell around the barracks, scanned as the game does (g.InstantiateProducedUnitPrefab)
	void Tank(Player p)
	{
		Player.Bldg bk = p.buildings.First(b => b.model == 4);
		int cc = p.buildings[0].level, half = (20 + cc - (cc % 2 == 0 ? 1 : 0)) / 2;
		Func<int, int, bool> taken = (x, y) => p.units.Any(u => u.cell_x == x && u.cell_y == y) || p.buildings.Any(b => {
			int s = b.model == 0 || b.model == 16 ? 3 : b.model < 16 ? 2 : 1;
			return x >= b.cell_x && x < b.cell_x + s && y >= b.cell_y && y < b.cell_y + s; });
		int cx = 0, cy = 0;
		for (int r = 1, found = 0; r <= 2 * half && found == 0; r++)
			for (int y = bk.cell_y - r; y <= bk.cell_y + r && found == 0; y++)
				for (int x = bk.cell_x - r; x <= bk.cell_x + r && found == 0; x++)
					if (Math.Abs(x) <= half && Math.Abs(y) <= half && !taken(x, y)) { cx = x; cy = y; found = 1; }
		p.units.Add(new Player.Unit { idx = p.units.Count > 0 ? p.units.Last().idx + 1 : 1, model = 0, cell_x = cx, cell_y = cy,
			health = Row("unit", 0, p.unit_level, "health") });
	}

	// the head bomber of a factory joins the hangar
	void NextBomber(Player p, Player.Factory x)
	{
		int model = x.queue[0][0];
		p.bombers.Add(new Player.Bomber { idx = p.bombers.Count > 0 ? p.bombers.Last().idx + 1 : 1, model = model, health = Row("bomber", model, p.bomber_level[model], "health") });
		if (--x.queue[0][1] == 0)
			x.queue.RemoveAt(0);
	}

	void Upgrade(Player p, int type, int model)
	{
		if (type == 0) p.bomber_level[model]++;
		else p.unit_level++;
		p.tech_model = p.tech_type = -1;
		p.tech_end = DateTime.MinValue;
	}

	int Tanks(Player p) => Unlock("unit_unlock", Level(p, 4), 0) + Math.Min(Level(p, 13), 4);

	// unit model` count` instant medal` required medal` lack gold` UserID` Passwd  →  produce_barrack_unit_ok
	[Endpoint("building/produce_barrack_unit.php")]
	string ProduceBarrackUnit(string[] f)
	{
		Player p = Requester(f);
		int count = int.Parse(f[1]), instant = int.Parse(f[2]);
		if (p == null || (p.barrack_num == 0 && (count < 1 || p.units.Count + count > Tanks(p))))
			return "produce_barrack_unit_fail";
		if (instant > 0) {
			if (p.medal < instant)
				return "produce_barrack_unit_fail";
			p.medal -= instant;
			for (int i = p.barrack_num > 0 ? p.barrack_num : count; i > 0; i--)
				Tank(p);
			p.barrack_num = 0;
			p.barrack_model = -1;
			return "produce_barrack_unit_ok";
		}
		if (p.barrack_num > 0 || !Pay(p, ref p.gold, Row("unit", 0, p.unit_level, "produce_gold") * count, int.Parse(f[4]), int.Parse(f[3])))
			return "produce_barrack_unit_fail";
		p.barrack_model = 0;
		p.barrack_num = count;
		p.barrack_end = Now.AddSeconds(Row("unit", 0, p.unit_level, "produce_time"));
		return "produce_barrack_unit_ok";
	}

	// model (17..25)` instant medal` required medal` lack iron` UserID` Passwd  →  produce_armory_unit_ok
	[Endpoint("building/produce_armory_unit.php")]
	string ProduceArmoryUnit(string[] f)
	{
		Player p = Requester(f);
		int model = int.Parse(f[0]), instant = int.Parse(f[1]);
		if (p == null || p.buildings.Count(b => b.model == model) >= Unlock("building_unlock", Level(p, 5), model))
			return "produce_armory_unit_fail";
		if (instant > 0 && p.medal >= instant && (p.armory_model == 0 || (p.armory_model == model && p.armory_end > Now))) {
			p.medal -= instant;
			p.armory_model = model;
			p.armory_end = Now;
			return "produce_armory_unit_ok";
		}
		if (instant > 0 || p.armory_model != 0 || !Pay(p, ref p.iron, Data.Building(model, 1, "build_iron"), int.Parse(f[3]), int.Parse(f[2])))
			return "produce_armory_unit_fail";
		p.armory_model = model;
		p.armory_end = Now.AddSeconds(Data.Building(model, 1, "build_time"));
		return "produce_armory_unit_ok";
	}

	// cell_x` cell_y` UserID` Passwd  →  deploy_armory_unit_ok: the ready unit of the armory stands on the base
	[Endpoint("building/deploy_armory_unit.php")]
	string DeployArmoryUnit(string[] f)
	{
		Player p = Requester(f);
		if (p == null || p.armory_model == 0 || p.armory_end > Now)
			return "deploy_armory_unit_fail";
		p.buildings.Add(new Player.Bldg { idx = p.buildings.Max(b => b.idx) + 1, model = p.armory_model, level = 1, cell_x = (int)double.Parse(f[0]),
			cell_y = (int)double.Parse(f[1]), health = Data.Building(p.armory_model, 1, "health"), amount_time = Now });
		p.armory_model = 0;
		p.armory_end = DateTime.MinValue;
		return "deploy_armory_unit_ok";
	}

	// instant medal` required medal` lack gold` UserID` Passwd  →  educate_doctor_ok
	[Endpoint("building/educate_doctor_2.php")]
	string EducateDoctor(string[] f)
	{
		Player p = Requester(f);
		if (p == null)
			return "educate_doctor_fail";
		int instant = int.Parse(f[0]), academy = Level(p, 6);
		if (p.doctor >= Data.Building(6, academy, "max_storage") || (p.doctor_end > DateTime.MinValue && p.doctor_end <= Now))
			return "educate_doctor_fail";
		if (instant > 0 && p.medal >= instant) {
			p.medal -= instant;
			p.doctor_end = Now;
			return "educate_doctor_ok";
		}
		if (instant > 0 || p.doctor_end > DateTime.MinValue || !Pay(p, ref p.gold, 2000, int.Parse(f[2]), int.Parse(f[1])))
			return "educate_doctor_fail";
		p.doctor_end = Now.AddHours(Data.Building(6, academy, "production"));
		return "educate_doctor_ok";
	}

	// UserID` Passwd  →  hire_doctor_ok: the trained doctor joins, unless the academy is full
	[Endpoint("building/hire_doctor.php")]
	string HireDoctor(string[] f)
	{
		Player p = Requester(f);
		if (p == null || p.doctor_end == DateTime.MinValue || p.doctor_end > Now || p.doctor >= Data.Building(6, Level(p, 6), "max_storage"))
			return "hire_doctor_fail";
		p.doctor++;
		p.doctor_end = DateTime.MinValue;
		return "hire_doctor_ok";
	}

	// model (14 silo, 15 THAAD)` instant medal` required medal` lack gold` UserID` Passwd  →  order_silo_thaad_ok
	[Endpoint("building/order_silo_thaad_1.php")]
	string OrderSiloThaad(string[] f)
	{
		Player p = Requester(f);
		int model = int.Parse(f[0]), instant = int.Parse(f[1]);
		bool silo = model == 14;
		if (p == null || (silo ? p.silo_num : p.thaad_num) > 0 || (instant > 0 ? p.medal < instant : (silo ? p.silo_end : p.thaad_end) > DateTime.MinValue))
			return "order_silo_thaad_fail";
		if (instant > 0) {
			p.medal -= instant;
			if (silo) { p.silo_num = 1; p.silo_end = DateTime.MinValue; }
			else { p.thaad_num = 1; p.thaad_end = DateTime.MinValue; }
			return "order_silo_thaad_ok";
		}
		if (!Pay(p, ref p.gold, silo ? 200000 : 100000, int.Parse(f[3]), int.Parse(f[2])))
			return "order_silo_thaad_fail";
		DateTime end = Now.AddHours(Data.Building(model, Level(p, model), "production"));
		if (silo) p.silo_end = end;
		else p.thaad_end = end;
		return "order_silo_thaad_ok";
	}

	// tab (0 bomber, 1 unit)` model` instant medal` required medal` lack gold` UserID` Passwd  →  upgrade_unit_ok
	[Endpoint("building/upgrade_unit.php")]
	string UpgradeUnit(string[] f)
	{
		Player p = Requester(f);
		int type = int.Parse(f[0]), model = int.Parse(f[1]), instant = int.Parse(f[2]);
		if (p == null || (instant > 0 && p.medal < instant))
			return "upgrade_unit_fail";
		if (instant > 0 && p.tech_model > -1) {
			p.medal -= instant;
			Upgrade(p, p.tech_type, p.tech_model);
			return "upgrade_unit_ok";
		}
		int level = type == 0 ? p.bomber_level[model] : p.unit_level, tech = Level(p, 10);
		bool open = type == 0
			? level < 10 && Row("bomber", model, level + 1, "techcenter_level") <= Math.Min(tech, 10) && Level(p, 3) >= Row("bomber", model, 1, "factory_level")
			: level < 5 && Row("unit", model, level + 1, "techcenter_level") <= tech;
		int doctor = type == 0 ? Row("bomber", model, level + 1, "upgrade_doctor") : 0;
		if (p.tech_model > -1 || !open || p.doctor < doctor)
			return "upgrade_unit_fail";
		if (instant > 0) {
			p.medal -= instant;
			p.doctor -= doctor;
			Upgrade(p, type, model);
			return "upgrade_unit_ok";
		}
		if (!Pay(p, ref p.gold, Row(type == 0 ? "bomber" : "unit", model, level + 1, "upgrade_gold"), int.Parse(f[4]), int.Parse(f[3])))
			return "upgrade_unit_fail";
		p.doctor -= doctor;
		p.tech_type = type;
		p.tech_model = model;
		p.tech_end = Now.AddSeconds(Row(type == 0 ? "bomber" : "unit", model, level + 1, "upgrade_time"));
		return "upgrade_unit_ok";
	}

	// the factory's building idx` instant medal` required medal` lack gold` n` n x (model` count)` UserID` Passwd  →  produce_bomber_ok.
	// The queue replaces the factory's: the difference of their costs is paid (or given back); the head keeps its time when
	// its model stays first. An instant medal finishes the whole queue.
	[Endpoint("building/produce_bomber.php")]
	string ProduceBomber(string[] f)
	{
		Player p = Requester(f);
		Player.Factory x = p?.factories.Find(q => q.building_idx == int.Parse(f[0]));
		int instant = int.Parse(f[1]);
		if (x == null || (instant > 0 && (x.queue.Count == 0 || p.medal < instant)))
			return "produce_bomber_fail";
		if (instant > 0) {
			p.medal -= instant;
			while (x.queue.Count > 0)
				NextBomber(p, x);
			return "produce_bomber_ok";
		}
		var queue = Enumerable.Range(0, int.Parse(f[4])).Select(i => new[] { int.Parse(f[5 + 2 * i]), int.Parse(f[6 + 2 * i]) }).ToList();
		Func<IEnumerable<int[]>, string, int> sum = (q, column) => q.Sum(e => Row("bomber", e[0], p.bomber_level[e[0]], column) * e[1]);
		int level = p.buildings.First(b => b.idx == x.building_idx).level;
		int used = p.bombers.Sum(b => Row("bomber", b.model, p.bomber_level[b.model], "population")) + sum(p.factories.Where(q => q != x).SelectMany(q => q.queue), "population");
		if (queue.Any(e => e[1] < 1 || Row("bomber", e[0], 1, "factory_level") > level) || used + sum(queue, "population") > Storage(p, 9)
			|| !Pay(p, ref p.gold, sum(queue, "producing_gold") - sum(x.queue, "producing_gold"), int.Parse(f[3]), int.Parse(f[2])))
			return "produce_bomber_fail";
		if (queue.Count == 0 || x.queue.Count == 0 || x.queue[0][0] != queue[0][0])
			x.head_end = queue.Count > 0 ? Now.AddSeconds(Row("bomber", queue[0][0], p.bomber_level[queue[0][0]], "producing_time")) : DateTime.MinValue;
		x.queue = queue;
		return "produce_bomber_ok";
	}
}

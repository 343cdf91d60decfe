// Stand-in for the PHP server's database: one registered player, in memory. Timers are end times on the server's
// clock (DateTime.MinValue: none), so that a later login sees the time that passed. A later area adds its fields
// in its own file (partial).
using System;
using System.Collections.Generic;

public partial class Player
{
	public class Bldg
	{
		public int idx, model, level, cell_x, cell_y, health;
		public DateTime build_end;				// construction or upgrade to level + 1
		public double amount;					// a mine's gold or iron, at amount_time
		public DateTime amount_time;
	}
	public class Unit { public int idx, model, cell_x, cell_y, health; }
	public class Bomber { public int idx, model, health; public DateTime repair_end; }
	public class Factory
	{
		public int building_idx;
		public DateTime head_end;				// the first bomber of the queue
		public List<int[]> queue = new List<int[]>();	// {model, count}
	}
	public class Lab
	{
		public int technology = -1, active_count;
		public DateTime develop_end, active_end;
		public int[] bomber_idx = new int[2];
	}

	public int idx;
	public string user_id, passwd, nick_name, social_id = "";
	public int social_type, language;
	public int gold, iron, doctor, medal, wings, max_builder, map_style, victory, defeat, alliance_id;
	public int unit_level = 1, silo_num, thaad_num;
	public int[] bomber_level = new int[14];
	public DateTime shield_end, doctor_end, silo_end, thaad_end;
	public bool new_achievement, new_battle_log, new_message, new_announce;
	public string attacker_nickname = "", attacker_message = "";

	public List<Bldg> buildings = new List<Bldg>();		// by idx; the command center is idx 0
	public List<Unit> units = new List<Unit>();
	public List<Bomber> bombers = new List<Bomber>();
	public List<Factory> factories = new List<Factory>();
	public List<Lab> labs = new List<Lab>();
	public int barrack_model = -1, barrack_num;			// barrack_end: the unit in training
	public DateTime barrack_end;
	public int armory_model;
	public DateTime armory_end;
	public int tech_model = -1, tech_type = -1;
	public DateTime tech_end;
}

public partial class Alliance
{
	public int id, logo, master_idx;
	public string name;
	public List<Player> members = new List<Player>();
}

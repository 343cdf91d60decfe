// Stand-in for the PHP server's alliance endpoints (alliance/): found an alliance, the hall's list (the member's own
// alliance, or the alliances to join), join one, send a member a doctor, ban a member (the master).
using System.Collections.Generic;
using System.Linq;

public partial class Player
{
	public int doctor_received, doctor_sent;	// in the present alliance
}

public partial class Alliance
{
	public int min_wings;						// silver units, as the player's wings
}

public partial class Server
{
	// name` logo` min_wings` UserID` Passwd  →  alliance_id` create_alliance_ok | used_alliance_name
	[Endpoint("alliance/create_alliance.php")]
	string CreateAlliance(string[] f)
	{
		Player p = Auth(f[3], f[4]);
		if (p == null)
			return "login_fail";
		if (alliances.Values.Any(x => x.name == f[0]))
			return "used_alliance_name";
		Alliance a = new Alliance { id = alliances.Count + 1, name = f[0], logo = int.Parse(f[1]), min_wings = int.Parse(f[2]), master_idx = p.idx };
		alliances[a.id] = a;
		Join(p, a);
		return Reply(new object[] { a.id, "create_alliance_ok" });
	}

	void Join(Player p, Alliance a)
	{
		p.alliance_id = a.id;
		p.doctor_received = p.doctor_sent = 0;
		a.members.Add(p);
	}

	// UserID` Passwd  →  a member: alliance_id` name` logo` master_idx` N` N x (user_idx` nickname` victory` defeat` wings`
	// doctors received` doctors sent), the master first; else: 0` N` N x (alliance_id` name` logo` master's nickname`
	// minimum wings` members);  then get_alliance_list_ok
	[Endpoint("alliance/get_alliance_list.php")]
	string GetAllianceList(string[] f)
	{
		Player p = Auth(f[0], f[1]);
		if (p == null)
			return "login_fail";
		var t = new List<object>();
		if (alliances.TryGetValue(p.alliance_id, out Alliance a)) {
			t.AddRange(new object[] { a.id, a.name, a.logo, a.master_idx, a.members.Count });
			foreach (Player m in a.members)
				t.AddRange(new object[] { m.idx, m.nick_name, m.victory, m.defeat, m.wings, m.doctor_received, m.doctor_sent });
		} else {
			t.AddRange(new object[] { 0, alliances.Count });
			foreach (Alliance x in alliances.Values)
				t.AddRange(new object[] { x.id, x.name, x.logo, x.members.First(m => m.idx == x.master_idx).nick_name, x.min_wings, x.members.Count });
		}
		t.Add("get_alliance_list_ok");
		return Reply(t);
	}

	// alliance_id` UserID` Passwd  →  join_alliance_ok | lack_of_wings | full_alliance (30 members)
	[Endpoint("alliance/join_alliance.php")]
	string JoinAlliance(string[] f)
	{
		Player p = Auth(f[1], f[2]);
		if (p == null || !alliances.TryGetValue(int.Parse(f[0]), out Alliance a))
			return "join_alliance_fail";
		if (p.wings < a.min_wings)
			return "lack_of_wings";
		if (a.members.Count >= 30)
			return "full_alliance";
		Join(p, a);
		return "join_alliance_ok";
	}

	// the member user_idx of p's alliance, or null
	Player Member(Player p, int user_idx) =>
		p != null && alliances.TryGetValue(p.alliance_id, out Alliance a) ? a.members.FirstOrDefault(m => m.idx == user_idx) : null;

	// user_idx` UserID` Passwd  →  send_doctor_ok | lack_of_doctor: one of the sender's doctors goes to that member
	[Endpoint("alliance/send_doctor.php")]
	string SendDoctor(string[] f)
	{
		Player p = Auth(f[1], f[2]), m = Member(p, int.Parse(f[0]));
		if (m == null || m == p)
			return "send_doctor_fail";
		if (p.doctor < 1)
			return "lack_of_doctor";
		p.doctor--; p.doctor_sent++;
		m.doctor++; m.doctor_received++;
		return "send_doctor_ok";
	}

	// user_idx` UserID` Passwd  →  ban_player_ok: the master puts that member out of the alliance
	[Endpoint("alliance/ban_player.php")]
	string BanPlayer(string[] f)
	{
		Player p = Auth(f[1], f[2]), m = Member(p, int.Parse(f[0]));
		if (m == null || m == p || alliances[p.alliance_id].master_idx != p.idx)
			return "ban_player_fail";
		alliances[p.alliance_id].members.Remove(m);
		m.alliance_id = 0;
		return "ban_player_ok";
	}
}

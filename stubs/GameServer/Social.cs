// Stand-in for the PHP server's mail, notices, ranking and achievements (message/, info/get_other_user_data,
// alliance/get_alliance_member, user_detail/reward_achievement) and their part of the login reply.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class Player
{
	public class Mail
	{
		public int id, from_server, alliance, data;
		public Player from;
		public string text;
		public DateTime time;
	}

	public List<Mail> mails = new List<Mail>();			// received, newest first
	public int[] achievement = new int[10];				// rewards claimed, per achievement
	public int[] achievement_value = new int[10];		// what other parts count: technologies in order (5), enemy buildings destroyed (7)
}

public class Notice
{
	public string title, content;
	public DateTime time;
}

public partial class Server
{
	public readonly List<Notice> notices = new List<Notice>();	// the operator's announcements, newest first
	int mail_ids;

	// the operator's account is there from the start: reports and letters to "admin" are kept in its mailbox
	public Server() => RegisterUser(new[] { "0", "", "0", "0", "0", Guid.NewGuid().ToString("N"), "admin" });

	Player ByIdx(int idx) => players.Values.FirstOrDefault(x => x.idx == idx);
	string AllianceName(Player p) => alliances.TryGetValue(p.alliance_id, out Alliance a) ? a.name : "";

	// how far a player is in an achievement (TG.ACHIEVEMENT), from what the server keeps
	int AchievementValue(Player p, int i) => i switch {
		0 => p.buildings[0].level,
		1 => p.victory,
		2 => p.buildings.Count,
		3 => p.campaign.Where(c => c != null).Sum(c => c[0]),
		4 => p.units.Count,
		6 => p.bombers.Count,
		8 => p.buildings.Count(b => b.model == 1 && b.level >= 2),
		_ => p.achievement_value[i] };

	// the login reply's part: announcements (title content time), the ranking of players (by wings) and of alliances (by
	// their members' wings), each achievement's claimed rewards and value
	List<object> SocialLogin(Player p)
	{
		var t = new List<object> { notices.Count };
		foreach (Notice x in notices)
			t.AddRange(new object[] { x.title, x.content, Stamp(x.time) });
		List<Player> top = players.Values.OrderByDescending(x => x.wings).ThenBy(x => x.idx).Take(100).ToList();
		t.Add(top.Count);
		foreach (Player x in top)
			t.AddRange(new object[] { x.idx, x.nick_name, AllianceName(x), x.victory, x.defeat, x.wings });
		List<Alliance> atop = alliances.Values.OrderByDescending(a => a.members.Sum(m => m.wings)).ThenBy(a => a.id).Take(100).ToList();
		t.Add(atop.Count);
		foreach (Alliance a in atop)
			t.AddRange(new object[] { a.id, a.name, a.logo, ByIdx(a.master_idx)?.nick_name ?? "", a.members.Sum(m => m.wings), a.members.Count });
		int num = Data.Rows("achievement").Max(r => Data.Int(r, "idx")) + 1;
		t.Add(num);
		for (int i = 0; i < num; i++)
			t.AddRange(new object[] { p.achievement[i], AchievementValue(p, i) });
		return t;
	}

	// UserID` Passwd  →  N` N x (id` from` text` yyyyMMddHHmm` from_server` alliance` data` alliance name` emblem
	// [` from idx` purchases: to "admin" only])` get_message_ok
	[Endpoint("message/get_message.php")]
	string GetMessage(string[] f)
	{
		Player p = Auth(f[0], f[1]);
		if (p == null)
			return "get_message_fail";
		p.new_message = false;
		var t = new List<object> { p.mails.Count };
		foreach (Player.Mail m in p.mails) {
			alliances.TryGetValue(m.from.alliance_id, out Alliance a);
			t.AddRange(new object[] { m.id, m.from.nick_name, m.text, Stamp(m.time) / 100, m.from_server, m.alliance, m.data, a == null ? "" : a.name, a == null ? 0 : a.logo });
			if (p.nick_name == "admin")
				t.AddRange(new object[] { m.from.idx, 0 });		// the stand-in keeps no purchases
		}
		t.Add("get_message_ok");
		return Reply(t);
	}

	// to nickname` text` alliance` data` UserID` Passwd  →  send_message_ok | no_user
	[Endpoint("message/send_message.php")]
	string SendMessage(string[] f)
	{
		Player p = Auth(f[4], f[5]);
		Player to = players.Values.FirstOrDefault(x => x.nick_name == f[0]);
		if (p == null)
			return "send_message_fail";
		if (to == null)
			return "no_user";
		to.mails.Insert(0, new Player.Mail { id = ++mail_ids, from = p, text = f[1], alliance = int.Parse(f[2]), data = int.Parse(f[3]), time = Now });
		to.new_message = true;
		return "send_message_ok";
	}

	// message id` UserID` Passwd  →  remove_message_ok (the whole reply)
	[Endpoint("message/remove_message.php")]
	string RemoveMessage(string[] f)
	{
		Player p = Auth(f[1], f[2]);
		return p != null && p.mails.RemoveAll(m => m.id.ToString() == f[0]) > 0 ? "remove_message_ok" : "remove_message_fail";
	}

	// UserID` Passwd  →  remove_message_all_ok (the whole reply)
	[Endpoint("message/remove_message_all.php")]
	string RemoveMessageAll(string[] f)
	{
		Player p = Auth(f[0], f[1]);
		if (p == null)
			return "remove_message_all_fail";
		p.mails.Clear();
		return "remove_message_all_ok";
	}

	// user idx` UserID` Passwd  →  that player's base, in RankVC's order` get_other_user_data_ok
	[Endpoint("info/get_other_user_data.php")]
	string GetOtherUserData(string[] f)
	{
		Player o = ByIdx(int.Parse(f[0]));
		if (Auth(f[1], f[2]) == null || o == null)
			return "get_other_user_data_fail";
		CatchUp(o);
		int cc = o.buildings[0].level;
		var t = new List<object> { o.wings, o.alliance_id, o.nick_name, o.gold, o.iron, Storage(o, 7), Storage(o, 8), 20 + cc - (cc % 2 == 0 ? 1 : 0),
			o.doctor, o.buildings.Where(b => b.model == 6).Select(b => Data.Building(6, b.level, "max_storage")).FirstOrDefault(), o.unit_level, o.map_style,
			o.buildings.Count };
		foreach (Player.Bldg b in o.buildings)
			t.AddRange(new object[] { b.idx, b.model, b.level, b.cell_x, b.cell_y, b.build_end > Now ? Stamp(b.build_end) : 0 });
		t.Add(o.units.Count);
		foreach (Player.Unit u in o.units)
			t.AddRange(new object[] { u.idx, u.model, u.cell_x, u.cell_y });
		t.Add("get_other_user_data_ok");
		return Reply(t);
	}

	// alliance id` UserID` Passwd  →  N` N x (user idx` nickname)` get_alliance_member_ok (N = 0: no such alliance)
	[Endpoint("alliance/get_alliance_member.php")]
	string GetAllianceMember(string[] f)
	{
		if (Auth(f[1], f[2]) == null)
			return "get_alliance_member_fail";
		List<Player> members = alliances.TryGetValue(int.Parse(f[0]), out Alliance a) ? a.members : new List<Player>();
		var t = new List<object> { members.Count };
		foreach (Player m in members)
			t.AddRange(new object[] { m.idx, m.nick_name });
		t.Add("get_alliance_member_ok");
		return Reply(t);
	}

	// achievement` step (rewards claimed + 1)` UserID` Passwd  →  reward_achievement_ok, the step's medals added, when
	// the value reaches the step's condition (campaign stars: percent of 150) | reward_achievement_fail
	[Endpoint("user_detail/reward_achievement.php")]
	string RewardAchievement(string[] f)
	{
		Player p = Auth(f[2], f[3]);
		int i = int.Parse(f[0]), step = int.Parse(f[1]);
		var row = Data.Rows("achievement").Find(r => Data.Int(r, "idx") == i && Data.Int(r, "step") == step);
		if (p == null || row == null || step != p.achievement[i] + 1)
			return "reward_achievement_fail";
		int condition = Data.Int(row, "condition");
		if (AchievementValue(p, i) < (i == 3 ? (int)(150f * (condition / 100f)) : condition))
			return "reward_achievement_fail";
		p.achievement[i] = step;
		p.medal += Data.Int(row, "reward");
		return "reward_achievement_ok";
	}
}

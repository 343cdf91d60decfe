// Stand-in for the PHP server's account endpoints of the options screen: nickname change, Google Play link,
// loading the linked account, transfer codes. An account that moves takes this phone's password with it.
using System;
using System.Linq;

public partial class Player
{
	public string code;		// the transfer code, 10 characters
}

public partial class Server
{
	const int NICKNAME_COST = 50;

	// nickname` UserID` Passwd  →  change_nickname_ok | used_nickname
	[Endpoint("change_user_info/change_nickname.php")]
	string ChangeNickname(string[] f)
	{
		Player p = Auth(f[1], f[2]);
		if (p == null)
			return "login_fail";
		if (players.Values.Any(x => x.nick_name == f[0]))
			return "used_nickname";
		if (p.medal < NICKNAME_COST)
			return "lack_medal";
		p.nick_name = f[0];
		p.medal -= NICKNAME_COST;
		return "change_nickname_ok";
	}

	// socialType` SocialID` UserID` Passwd  →  check_account_ok | exist_account_id | already_registered | already_exist_social_account
	[Endpoint("initial_set/check_account.php")]
	string CheckAccount(string[] f)
	{
		Player p = Auth(f[2], f[3]);
		if (p == null)
			return "login_fail";
		Player other = players.Values.FirstOrDefault(x => x.social_id == f[1]);
		if (other != null && other != p)
			return p.social_id == "" ? "exist_account_id" : "already_exist_social_account";
		if (p.social_id != "")
			return "already_registered";
		p.social_type = int.Parse(f[0]);
		p.social_id = f[1];
		return "check_account_ok";
	}

	// socialType` SocialID` UserID` Passwd  →  user_id` load_account_ok (the account linked to SocialID, now on this phone)
	[Endpoint("account/load_account.php")]
	string LoadAccount(string[] f)
	{
		if (Auth(f[2], f[3]) == null)
			return "login_fail";
		Player other = players.Values.FirstOrDefault(x => x.social_id == f[1] && f[1] != "");
		if (other == null)
			return "no_account";
		other.passwd = f[3];
		return Reply(new object[] { other.user_id, "load_account_ok" });
	}

	// socialType` SocialID` UserID` Passwd  →  code` download_code_ok | guest_user
	[Endpoint("account/download_code.php")]
	string DownloadCode(string[] f)
	{
		Player p = Auth(f[2], f[3]);
		if (p == null)
			return "login_fail";
		if (p.social_id == "")
			return "guest_user";
		do
			p.code = string.Concat(Enumerable.Range(0, 10).Select(i => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[Random.Shared.Next(32)]));
		while (players.Values.Count(x => x.code == p.code) > 1);
		return Reply(new object[] { p.code, "download_code_ok" });
	}

	// code` socialType` SocialID` UserID` Passwd  →  user_id` load_account_ok | already_registered (signed in to another
	// Google Play account than the code's) | invalid_code_length | not_match_code
	[Endpoint("account/confirm_code.php")]
	string ConfirmCode(string[] f)
	{
		if (Auth(f[3], f[4]) == null)
			return "login_fail";
		if (f[0].Length != 10)
			return "invalid_code_length";
		Player other = players.Values.FirstOrDefault(x => x.code == f[0]);
		if (other == null)
			return "not_match_code";
		if (other.social_id != f[2])
			return "already_registered";
		other.code = null;
		other.passwd = f[4];
		return Reply(new object[] { other.user_id, "load_account_ok" });
	}
}

// Stand-in for the PHP server's store endpoints (in_app/, develop/): packs of gold, iron and doctors for medals,
// medal packs for a store receipt, builders for medals; the developers' cheat, refused (there are no developers).
using System;
using System.Collections.Generic;
using System.Text.Json;

public partial class Server
{
	// medals of each medal pack, the store's products 0..4 (the store screen's credit_num)
	static readonly int[] MedalPacks = { 100, 550, 1200, 2500, 6500 };
	// the orders the store was paid for, each credited once: only a test marks one (the store's billing answers unpaid)
	public readonly HashSet<string> paid_orders = new HashSet<string>();

	// kind (1 gold, 2 iron, 3 doctor)` count (0 half, 1 full)` UserID` Passwd  →  buy_item_ok
	[Endpoint("in_app/buy_item.php")]
	string BuyItem(string[] f)
	{
		Player p = Auth(f[2], f[3]);
		if (p == null)
			return "login_fail";
		int kind = int.Parse(f[0]);
		int max = Storage(p, kind == 1 ? 7 : kind == 2 ? 8 : 6);
		int have = kind == 1 ? p.gold : kind == 2 ? p.iron : p.doctor;
		int amount = kind == 3 || f[1] == "0" ? max / 2 : max - have;
		int cost = kind == 3 ? 700 : (amount + 99) / 100;
		if (kind < 1 || kind > 3 || have >= max)
			return "invalid_item";
		if (p.medal < cost)
			return "lack_medal";
		have = Math.Min(have + amount, max);
		if (kind == 1) p.gold = have; else if (kind == 2) p.iron = have; else p.doctor = have;
		p.medal -= cost;
		return "buy_item_ok";
	}

	// receipt` UserID` Passwd  →  medals` buy_medal_ok | unpaid_receipt; the receipt is the store's purchase data, {"orderId": .., "productId": ..}
	[Endpoint("in_app/buy_medal.php")]
	string BuyMedal(string[] f)
	{
		Player p = Auth(f[1], f[2]);
		if (p == null)
			return "login_fail";
		JsonElement r = JsonDocument.Parse(f[0]).RootElement;
		if (!paid_orders.Remove(r.GetProperty("orderId").GetString()))
			return "unpaid_receipt";
		int medal = MedalPacks[int.Parse(r.GetProperty("productId").GetString())];
		p.medal += medal;
		return Reply(new object[] { medal, "buy_medal_ok" });
	}

	// UserID` Passwd  →  add_builder_ok (300 medals for the 2nd builder, 500 for the 3rd)
	[Endpoint("in_app/add_builder.php")]
	string AddBuilder(string[] f)
	{
		Player p = Auth(f[0], f[1]);
		if (p == null)
			return "login_fail";
		int cost = p.max_builder == 1 ? 300 : 500;
		if (p.max_builder >= 3)
			return "max_builder";
		if (p.medal < cost)
			return "lack_medal";
		p.max_builder++;
		p.medal -= cost;
		return "add_builder_ok";
	}

	// cheat (0 medals, 1 doctors)` UserID` Passwd: only for developers
	[Endpoint("develop/cheat_medal_doctor.php")]
	string CheatMedalDoctor(string[] f) => "not_developer";
}

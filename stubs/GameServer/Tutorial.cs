// Stand-in for the PHP server's tutorial state: a new player has not done it (the first GameMain offers it);
// the game records where it stands at each step, and login hands it back. Its match is against a practice base.
using System;
using System.Linq;

public partial class Player
{
	public int tutorial_on, tutorial_idx, tutorial_done;
}

public partial class Server
{
	// TutorialOn` TutorialIdx` TutorialDone` UserID` Passwd  →  update_tutorial_ok
	[Endpoint("initial_set/update_tutorial.php")]
	string UpdateTutorial(string[] f)
	{
		Player p = Auth(f[3], f[4]);
		if (p == null)
			return "login_fail";
		// done is for good; the steps only go forward (requests may cross)
		if (p.tutorial_done == 0) {
			int[] v = f.Take(3).Select(int.Parse).ToArray();
			p.tutorial_on = v[0]; p.tutorial_idx = Math.Max(p.tutorial_idx, v[1]); p.tutorial_done = v[2];
		}
		return "update_tutorial_ok";
	}

	// the tutorial's random match: a practice base as a new player's, unshielded, kept by no one
	Player Practice()
	{
		Player o = new Player { nick_name = "Airforce Strike", gold = Data.Start("gold"), iron = Data.Start("iron") };
		foreach (var r in Data.Rows("start_base")) {
			int model = Data.Int(r, "model"), level = Data.Int(r, "level");
			o.buildings.Add(new Player.Bldg { idx = o.buildings.Count, model = model, level = level, cell_x = Data.Int(r, "cell_x"), cell_y = Data.Int(r, "cell_y"),
				health = Data.Building(model, level, "health"), amount_time = Now });
		}
		return o;
	}
}

// Stand-in for the PHP server's tutorial state: a new player has not done it (the first GameMain offers it);
// the game records where it stands at each step, and login hands it back.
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
}

using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
	public enum LOGOUT { NOT_LOGOUT, FROM_GAMEMAIN, POOR_CONNECTION }

	public List<int> RepairBomberDoneList = new List<int>();

	void Awake()
	{
		if (g.game_mgr != null) {
			Destroy(gameObject);
			return;
		}
		g.game_mgr = this;
		DontDestroyOnLoad(gameObject);
	}

	public void logOut(LOGOUT reason)
	{
		g.gl.LogoutReason = reason;
		g.LoadLevel("Title");
	}
}

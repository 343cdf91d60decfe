using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class TutorialManager : NetworkObject
{
	public Text textTutorial;
	public Button btnNext;
	public Button btnCommandCenter;
	public Button btnAttack;
	public Button btnBattleLog;

	GameObject focus_obj;

	// steps that only tell something: the next button moves on
	int[] next_steps = { 0, 1, 2, 3, 4, 8, 12, 39, 45, 47 };

	// steps inside a screen or the battle: not kept, a restart goes back to the step that opens it
	int[] screen_steps = { 6, 10, 14, 17, 20, 21, 22, 23, 25, 27, 28, 29, 41, 42, 44, 45, 46 };

	void Awake()
	{
		g.tutorial = this;
	}

	// the step's text and focus; the server keeps where the tutorial stands
	public void updateView()
	{
		if (!g.gl.TutorialOn || Array.IndexOf(screen_steps, g.gl.TutorialIdx) < 0)
		{
			RequestToServer("initial_set/update_tutorial.php", string.Format("{0}` {1}` {2}` {3}` {4}",
				g.gl.TutorialOn ? 1 : 0, g.gl.TutorialIdx, g.gl.TutorialDone, g.gl.UserID, g.gl.Passwd));
		}

		StopCoroutine("pointFocus");
		if (focus_obj != null)
		{
			Destroy(focus_obj);
		}

		int idx = g.gl.TutorialIdx;
		textTutorial.gameObject.SetActive(g.gl.TutorialOn);
		btnNext.gameObject.SetActive(g.gl.TutorialOn && Array.IndexOf(next_steps, idx) >= 0);
		if (!g.gl.TutorialOn)
		{
			return;
		}
		textTutorial.text = g.sub_lang.getString("tutorial_" + idx);

		StartCoroutine("pointFocus", idx);
	}

	// the step's building or button, once the base or the step's screen shows it
	IEnumerator pointFocus(int idx)
	{
		Button btn = null;
		while (btn == null)
		{
			yield return null;
			switch (idx)
			{
			case 7: focusBuilding(1); yield break;
			case 11: focusBuilding(2); yield break;
			case 15: case 40: focusBuilding(9); yield break;
			case 18: case 19: focusBuilding(3); yield break;
			}
			btn = stepButton(idx);
		}
		focus_obj = Instantiate(Resources.Load<GameObject>("Prefabs/Misc/TutorialUnblockFocus"));
		focus_obj.SendMessage("startFocusAnimation", btn);
	}

	Button stepButton(int idx)
	{
		switch (idx)
		{
		case 5: case 9: case 13: case 16: return btnCommandCenter;
		case 6: return ccItem(1);
		case 10: return ccItem(2);
		case 14: return ccItem(9);
		case 17: return ccItem(3);
		case 20:
			foreach (ProduceListContentPointer row in FindObjectsOfType<ProduceListContentPointer>())
			{
				if (row.name == "0")
				{
					return row.GetComponent<Button>();
				}
			}
			return null;
		case 21: return g.bomber_factory_vc.button_order;
		case 22: return g.bomber_factory_vc.button_instant;
		case 24: return btnAttack;
		case 25:
			AttackListVC attack_list = FindObjectOfType<AttackListVC>();
			return attack_list == null ? null : attack_list.group[0].GetComponentInChildren<Button>();
		case 27: return g.bm.unit_list[0].GetComponent<Button>();
		case 41: return g.hangar_vc.button_model_repair;
		case 43: return btnBattleLog;
		case 44:
			BattleLogVC battle_log = FindObjectOfType<BattleLogVC>();
			return battle_log == null ? null : battle_log.button_tab[1];
		}
		return null;
	}

	// the command center's row of the model to build
	Button ccItem(int model)
	{
		foreach (CommandCenterScrollItem item in FindObjectsOfType<CommandCenterScrollItem>())
		{
			if (item.model == model)
			{
				return item.btnItem;
			}
		}
		return null;
	}

	// the newest building of the model; a construction that ended while the game was off moves on
	void focusBuilding(int model)
	{
		Building bldg = null;
		foreach (GameObject obj in g.bdm.building_obj_list)
		{
			if (obj.GetComponent<Building>().model == model)
			{
				bldg = obj.GetComponent<Building>();
			}
		}
		if (bldg == null)
		{
			return;
		}
		if (bldg.level > 0 && bldg.build_time == 0 && g.gl.TutorialIdx != 19 && g.gl.TutorialIdx != 40)
		{
			g.gl.TutorialIdx++;
			updateView();
			return;
		}
		bldg.addTutorialBuildingFocus();
	}

	public void OnTouchNext()
	{
		g.gl.PlaySound_menu_select_ok();
		if (g.gl.TutorialIdx == 47)
		{
			g.gl.TutorialOn = false;
			g.gl.TutorialDone = 1;
		}
		else
		{
			g.gl.TutorialIdx++;
		}
		updateView();
	}

	protected override void ResponseFromServer(string content)
	{
		string[] token = Regex.Split(content, "` ");
		if (!token[token.Length - 1].Equals("update_tutorial_ok"))
		{
			ShowNetworkErrorMsg(content);
		}
	}
}

/*
 * OpenVC registers itself as g.cc, clears any selection, builds the fifteen rows on the first
 * opening and refreshes them every time, and hides each building's collection balloon while
 * g.gmm.cc_open is true; CloseVC undoes this. Touching a row checks the requirement, builders,
 * doctors and a free spot, then closes the screen, adds a new building of that model and, a frame
 * later, selects it in move mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

// the command center's screen: a row per building model to build, the base's buildings labelled meanwhile
public class CommandCenterVC : NetworkObject
{
	[HideInInspector]
	public Building bldg;
	/// <summary>
	/// Balloon canvases hidden on opening; CloseVC makes them visible again and clears the list.
	/// </summary>
	public List<CanvasGroup> otherLabels;
	public GameObject prefab_item;
	public RectTransform scrollLayer;

	private string pref_name = "CommandCenterScrollItem";
	private List<CommandCenterScrollItem> items = new List<CommandCenterScrollItem>();

	public void OpenVC()
	{
		g.cc = this;
		if (g.gmm.select_object != null)
		{
			g.gmm.unSelectObject(g.gmm.select_object);
			g.gmm.select_object = null;
		}
		gameObject.SetActive(true);
		g.vc_count++;
		g.gmui.updateDirectionLight();

		// Rows are made only once, so items[model - 1] is the row of model, for models 1 to 15.
		if (items.Count == 0)
		{
			for (int model = 1; model <= 15; model++)
			{
				GameObject obj = Instantiate(prefab_item);
				// A row's name is pref_name plus its model, such as "CommandCenterScrollItem7",
				// which OnTouchModelInfo parses back to 7.
				obj.name = pref_name + model;
				obj.transform.SetParent(scrollLayer);
				obj.transform.localScale = Vector3.one;
				items.Add(obj.GetComponent<CommandCenterScrollItem>());
				items[model - 1].initItem();
			}
		}
		for (int i = 0; i < items.Count; i++)
		{
			items[i].updateItem();
		}

		// every building's green label; the balloons hidden
		g.gmm.cc_open = true;
		for (int i = 0; i < g.bdm.building_obj_list.Count; i++)
		{
			g.bdm.selectBuilding(g.bdm.building_obj_list[i]);
			BuildingCollectionBalloon balloon = g.bdm.building_obj_list[i].GetComponent<Building>().collection_balloon;
			if (balloon != null)
			{
				balloon.canvas.alpha = 0.0f;
				otherLabels.Add(balloon.canvas);
			}
		}
	}

	public void CloseVC()
	{
		for (int i = 0; i < g.bdm.building_obj_list.Count; i++)
		{
			g.bdm.unSelectBuilding(g.bdm.building_obj_list[i]);
		}
		g.gmm.cc_open = false;
		for (int i = 0; i < otherLabels.Count; i++)
		{
			// Canvases destroyed while the screen was open are skipped.
			if (otherLabels[i] != null) otherLabels[i].alpha = 1.0f;
		}
		otherLabels.Clear();

		g.vc_count--;
		g.gmui.updateDirectionLight();
		gameObject.SetActive(false);
	}

	public void OnTouchClose()
	{
		if (g.gl != null) g.gl.PlaySound_menu_close_cancel();
		CloseVC();
	}

	// a row: the new building in add mode at the first free spot, selected and moving
	public void OnTouchModel()
	{
		CommandCenterScrollItem item = EventSystem.current.currentSelectedGameObject.GetComponent<CommandCenterScrollItem>();
		// A shown requirement, or model 13 with fewer than 30 wings, flashes the row's message
		// instead of building.
		if (item.btnRequiredMsg.gameObject.activeSelf || (item.model == 13 && g.gl.User[0].wings < 30))
		{
			item.fadeInImpossibleMessage();
			return;
		}
		if (g.gl.User[0].builder >= g.gl.User[0].max_builder)
		{
			g.gmui.onClickBuilderPlus();
			return;
		}
		// Doctors lacking are those needed for level 1 minus those held.
		if (IfLackOfResources(0, 0, g.gl.Building[item.model, 1].upgrade_doctor - g.gl.User[0].doctor)) return;

		Vector2 pos = g.moneyVC.snailChecker(2);
		// An x of 9999 or more means no free spot was found, which shows message 183.
		if (pos.x >= 9999)
		{
			showMessageBox(2, 183);
			return;
		}
		g.gl.PlaySound_menu_select_ok();
		CloseVC();

		g.gmm._mainCamera.orthographicSize = 15f;
		g.gmm._mainCamera.transform.localPosition = Vector3.zero;
		g.gmm.add_mode = true;

		// The new idx is the last building's idx plus one and maps to the next list position: last
		// idx 41 with 20 entries gives 42 at position 20.
		int new_bldg_idx = g.bdm.building_obj_list[g.bdm.building_obj_list.Count - 1].GetComponent<Building>().idx + 1;
		g.bdm.building_list_idx.Add(new_bldg_idx, g.bdm.building_list_idx.Count);
		g.bdm.addBuilding(g.gl.UserBuildingNum[0], new_bldg_idx, item.model, 1, (int)pos.x, (int)pos.y, 0, g.gl.Building[item.model, 1].health);

		// Started on g.gmui because CloseVC has just deactivated this object, and Unity runs no
		// coroutine on an inactive object.
		g.gmui.StartCoroutine(SelectDelay());
	}

	// a row's info or requirement: its message flashes
	public void OnTouchModelInfo()
	{
		// The model comes from the touched object's name, as set when the rows were made.
		int model = int.Parse(EventSystem.current.currentSelectedGameObject.name.Replace(pref_name, string.Empty));
		CommandCenterScrollItem item = items[model - 1];
		item.textImpossibleMsg.text = item.btnRequiredMsg.gameObject.activeSelf ? item.textRequiredMsg.text : g.gl.BuildingDescription[model];
		item.fadeInImpossibleMessage();
	}

	IEnumerator SelectDelay()
	{
		// Waits one frame before selecting the building just added, the last in building_obj_list.
		yield return null;

		// selected as it is, not through the touch's checks (the tutorial lets no other building be selected)
		g.gmm.add_mode = true;
		g.gmm.select_object = g.bdm.building_obj_list[g.bdm.building_obj_list.Count - 1];
		g.gmm.selectObject(g.gmm.select_object);

		Building add_bldg = g.gmm.select_object.GetComponent<Building>();
		add_bldg.setMoveMode();
		add_bldg.areaCheck();
		add_bldg.moveBuilding(new Vector2(add_bldg.cell_pos.x, add_bldg.cell_pos.y));
	}
}

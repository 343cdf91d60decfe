/*
 * Places the current base's units on the map and keeps one world-canvas label per unit. Start adds
 * every unit of g.gl.UserUnit for g.gl.BaseIndex. addUnit creates the unit, marks its cell as
 * taken and makes a hidden label. unit_list_idx maps each unit's idx to its label's position in
 * unit_canvas_obj_list, and selectUnit and unSelectUnit use that mapping to show and hide the
 * label.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitManager : MonoBehaviour
{
	public Transform _unit_parent;
	public Transform _unit_canvas;
	public GameObject _unit_prefab;
	public GameObject _unit_label_manager;
	public GameObject particle_dust;

	public List<GameObject> unit_canvas_obj_list;
	public Dictionary<int, int> unit_list_idx = new Dictionary<int, int>();

	void Awake()
	{
		g.unm = this;
	}

	void Start()
	{
		if (g.gl == null)
			return;
		for (int i = 0; i < g.gl.UserUnitNum[g.gl.BaseIndex]; i++)
			addUnit(i);
	}

	// the unit of g.gl.UserUnit[BaseIndex, user_unit_idx] on the map, with its label (units are added in their order)
	public void addUnit(int user_unit_idx)
	{
		Global.user_unit u = g.gl.UserUnit[g.gl.BaseIndex, user_unit_idx];
		GameObject obj = Instantiate(_unit_prefab);
		Unit unit = obj.GetComponent<Unit>();
		unit.user_unit_idx = user_unit_idx;
		unit.idx = u.idx;
		unit.model = u.model;
		unit.level = g.gl.UserUnitLevel[g.gl.BaseIndex, u.model];
		unit.hp = u.health;
		unit.size = 1;
		unit.name = g.gl.UnitName[u.model];
		unit.particle_dust = particle_dust;

		obj.name = "[" + unit.idx + "] " + unit.name;
		obj.transform.parent = _unit_parent;
		obj.transform.localPosition = new Vector3(u.cell_x, 0, u.cell_y);
		// Cell coordinates are offset by half the lot size to index AvailableCell: a lot of 40 and
		// cell (-3, 5) mark AvailableCell[25, 17] with 2.
		int half = g.gl.User[g.gl.BaseIndex].lot_size / 2;
		g.gl.AvailableCell[u.cell_y + half, u.cell_x + half] = 2;

		GameObject label = Instantiate(_unit_label_manager);
		label.transform.SetParent(_unit_canvas);
		label.name = obj.name;
		label.GetComponent<UnitLabelManager>().unit = unit;
		// Hidden until the unit is selected.
		label.SetActive(false);
		unit_list_idx[unit.idx] = unit_canvas_obj_list.Count;
		unit_canvas_obj_list.Add(label);
	}

	public void selectUnit(GameObject obj)
	{
		Unit unit = obj.GetComponent<Unit>();
		unit.selectUnit();
		unit_canvas_obj_list[unit_list_idx[unit.idx]].GetComponent<UnitLabelManager>().OpenLabel();
	}

	public void unSelectUnit(GameObject obj)
	{
		Unit unit = obj.GetComponent<Unit>();
		// A unit moved onto a forbidden or occupied spot is put back before its label closes.
		if ((unit.impossible_area || unit.overlab_cnt > 0) && unit.is_moving) {
			g.gmm.is_moved = false;
			unit.resetPosition();
		}
		unit_canvas_obj_list[unit_list_idx[unit.idx]].GetComponent<UnitLabelManager>().CloseLabel();
		unit.unSelectUnit();
	}

	/// <summary>
	/// Called by GameManager when a tech-center upgrade finishes: every unit of that model, reached
	/// through its label, takes the new level of base 0.
	/// </summary>
	public void completeUpgradeUnit(int model)
	{
		for (int i = 0; i < unit_canvas_obj_list.Count; i++) {
			Unit unit = unit_canvas_obj_list[i].GetComponent<UnitLabelManager>().unit;
			if (unit.model == model)
				unit.level = g.gl.UserUnitLevel[0, model];
		}
	}
}

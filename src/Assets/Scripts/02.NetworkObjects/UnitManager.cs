using System.Collections.Generic;
using UnityEngine;

public class UnitManager : MonoBehaviour
{
	public Transform _unit_canvas;
	public List<GameObject> unit_canvas_obj_list;
	public Dictionary<int, int> unit_list_idx = new Dictionary<int, int>();

	void Awake()
	{
		g.unm = this;
	}

	public void selectUnit(GameObject obj)
	{
		obj.GetComponent<Unit>().selectUnit();
	}

	public void unSelectUnit(GameObject obj)
	{
		obj.GetComponent<Unit>().unSelectUnit();
	}

	public void completeUpgradeUnit(int model)
	{
	}
}

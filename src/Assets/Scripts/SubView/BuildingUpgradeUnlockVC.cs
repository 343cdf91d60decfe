/*
 * Extends the upgrade screen: after the base OpenVC fills level, health and cost, it clears the
 * old rows and adds one for each thing the next level makes available, chosen by the building's
 * model. Each row gets an icon, a level and a count through addItem.
 */
using UnityEngine;

// the upgrade screen of a building whose next level unlocks more: a row per building, bomber, tank level or technology
public class BuildingUpgradeUnlockVC : BuildingUpgradeVC
{
	public GameObject prefab_item;
	public RectTransform scrollLayer;

	public override void OpenVC()
	{
		base.OpenVC();

		foreach (BuildingUpgradeUnlockItem old in scrollLayer.GetComponentsInChildren<BuildingUpgradeUnlockItem>())
			Destroy(old.gameObject);

		// The unlock tables are indexed by level, so each row compares the next level with the
		// current one.
		int next = bldg.level + 1;
		if (bldg.model == 0 || bldg.model == 5)		// CC: buildings, armory: defence units
		{
			// The command center goes over models 1 to 15, the armory over 17 to 25; a row appears
			// only where the allowed count grows, with the difference as its count: 2 allowed next
			// against 1 now shows "x1".
			for (int m = bldg.model == 0 ? 1 : 17; m <= (bldg.model == 0 ? 15 : 25); m++)
				if (g.gl.BuildingUnlock[next, m] > g.gl.BuildingUnlock[bldg.level, m])
					addItem("Sprite/Building/building_" + m + "_1", 1, g.gl.BuildingUnlock[next, m] - g.gl.BuildingUnlock[bldg.level, m]);
		}
		else if (bldg.model == 3 || bldg.model == 10)	// bomber factory: new bombers, tech center: their levels and the tank's
		{
			for (int m = 0; m < g.gl.BomberName.Length; m++)
				for (int l = 1; l < g.gl.Bomber.GetLength(1); l++)
					if (g.gl.Bomber[m, l] != null && (bldg.model == 3 ? l == 1 && g.gl.Bomber[m, l].factory_level == next : g.gl.Bomber[m, l].techcenter_level == next))
						addItem("Sprite/Airplane/airplane_" + m + "_" + l, l, 1);
			// The model test sits in the loop condition, so for the bomber factory this loop never
			// runs.
			for (int l = 1; bldg.model == 10 && l < g.gl.Unit.GetLength(1); l++)
				if (g.gl.Unit[0, l] != null && g.gl.Unit[0, l].techcenter_level == next)
					addItem("Sprite/Unit/unit_0", l, 1);
		}
		else if (bldg.model == 11)	// laboratory: technologies
		{
			for (int t = 0; t < g.gl.Technology.Length; t++)
				if (g.gl.Technology[t] != null && g.gl.Technology[t].laboratory_level == next)
					addItem("Sprite/Laboratory/lab_icon" + t + "_on", 1, g.gl.Technology[t].count);
		}
	}

	void addItem(string icon, int level, int count)
	{
		GameObject obj = Instantiate(prefab_item);
		obj.transform.SetParent(scrollLayer);
		obj.transform.localScale = Vector3.one;

		BuildingUpgradeUnlockItem item = obj.GetComponent<BuildingUpgradeUnlockItem>();
		item.imageIcon.sprite = Resources.Load<Sprite>(icon);
		item.textLevel.text = level.ToString();
		item.textItemCount.text = string.Format("x{0}", count);
	}
}

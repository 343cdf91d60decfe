/*
 * Shows build progress for a building under construction or upgrade. Start finds the building's
 * label manager through g.bdm's index list and resets the rect. setTime reads the duration for the
 * next level from g.gl.Building and asks the building to refresh its build state.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingBuildGuage : MonoBehaviour
{
	public	BuildingLabelManager		bldg_label_manager;

	public	RectTransform				_buildingBuildGuageRect;
	public	Building					bldg;
	public	Slider						guageProgress;
	public	Text						textBuildTime;
	public	CanvasGroup					canvas;

	public	int							max_build_time;
	public	int							timer_idx;


	//////////////////////////////////////////////////////////////////////
	// LABEL
	//////////////////////////////////////////////////////////////////////
	void Start()
	{
		bldg_label_manager = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[bldg.idx]].GetComponent<BuildingLabelManager>();

		_buildingBuildGuageRect.anchoredPosition			= new Vector2(0.0f, 5.0f);
		_buildingBuildGuageRect.localEulerAngles			= Vector3.zero;
		_buildingBuildGuageRect.localScale					= Vector3.one;
	}

	//////////////////////////////////////////////////////////
	// SET TIME
	//////////////////////////////////////////////////////////
	public void setTime(int timer_idx)
	{
		// Level+1 is the target level. An existing building with a model above 16 uses
		// defense_upgrade_time; every other case, including level 0, uses build_time. For example,
		// model 20 at level 3 reads row 4's defense_upgrade_time.
		if (bldg.model > 16 && bldg.level > 0)
		{
			max_build_time				= g.gl.Building[bldg.model, bldg.level+1].defense_upgrade_time;
		}
		else
		{
			max_build_time				= g.gl.Building[bldg.model, bldg.level+1].build_time;
		}
		bldg.updateBuildBuilding();
	}
}

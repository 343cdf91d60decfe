/*
 * Drives a building's production gauge. setImage picks the icon for what the building is
 * producing. setTime works out the total duration and the current time value, then passes that
 * value to bldg.updateProduceGuage. Both methods branch on bldg.model and read production state
 * from g.gl, so that state has to be filled first. Start finds this building's label manager
 * through g.bdm's lists, indexed by bldg.idx.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;

public class BuildingProduceGuage : MonoBehaviour {

	public BuildingLabelManager bldg_label_manager;

	public RectTransform _buildingProduceGuageRect;

	public Building bldg;

	public Slider guageProgress;
	public Text textProdTime;
	public Image imageProdIcon;
	public Sprite[] spriteIcon;
	public CanvasGroup canvas;

	/// <summary>
	/// Total duration of the current job, set by setTime. It keeps its previous value whenever no
	/// branch assigns it.
	/// </summary>
	public int max_produce_time;
	public int timer_idx;

	public int produce_time;

	// Use this for initialization
	void Start () {
		bldg_label_manager = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[bldg.idx]].GetComponent<BuildingLabelManager>();
		_buildingProduceGuageRect.anchoredPosition = new Vector2(0f, 5f);
		_buildingProduceGuageRect.localEulerAngles = Vector3.zero;
		_buildingProduceGuageRect.localScale = Vector3.one;
	}

	public void setImage() {
		// The default icon size is 30×30; models 4 and 9 change it to 27 and 40.
		imageProdIcon.rectTransform.sizeDelta = new Vector2(30f, 30f);
		if (bldg.model == 3) {
			int bomberfactory_idx = 0;
			// Scans every factory and keeps the last one whose building_idx matches. If none
			// matches, factory 0 is used.
			for (int i=0; i<g.gl.UserBomberFactoryNum; i++) {
				if (g.gl.UserBomberFactory[i].building_idx == bldg.idx) {
					bomberfactory_idx = i;
				}
			}
			// The path is airplane_{first production model}_{that model's current bomber level}.
			imageProdIcon.sprite = Resources.Load<Sprite>("Sprite/Airplane/airplane_"+g.gl.UserBomberFactory[bomberfactory_idx].production_model[0]+"_"+g.gl.UserBomberLevel[g.gl.UserBomberFactory[bomberfactory_idx].production_model[0]]);
		} else if (bldg.model == 4) {
			imageProdIcon.rectTransform.sizeDelta = new Vector2(27f, 27f);
			imageProdIcon.sprite = Resources.Load<Sprite>("Sprite/Unit/unit_"+g.gl.UserBarrack.production_model);
		} else if (bldg.model == 5) {
			imageProdIcon.sprite = Resources.Load<Sprite>("Sprite/Building/building_"+g.gl.UserArmory.production_model+"_1");
		} else if (bldg.model == 6) {
			imageProdIcon.sprite = spriteIcon[0];
		} else if (bldg.model == 9) {
			imageProdIcon.rectTransform.sizeDelta = new Vector2(40f, 40f);
			imageProdIcon.sprite = spriteIcon[3];
		} else if (bldg.model == 10) {
			if (g.gl.UserTechCenter.unit_type == 0) {
				// Uses the level one above the current one, which is the level being upgraded to.
				imageProdIcon.sprite = Resources.Load<Sprite>("Sprite/Airplane/airplane_"+g.gl.UserTechCenter.model+"_"+(g.gl.UserBomberLevel[g.gl.UserTechCenter.model]+1));
			} else if (g.gl.UserTechCenter.unit_type == 1) {
				imageProdIcon.sprite = Resources.Load<Sprite>("Sprite/Unit/unit_"+g.gl.UserTechCenter.model);
			}
		} else if (bldg.model == 14) {
			imageProdIcon.sprite = spriteIcon[1];
		} else if (bldg.model == 15) {
			imageProdIcon.sprite = spriteIcon[2];
		}
	}

	public void setTime() {
		if (bldg.model == 3) {	//BomberFactory
			int bomberfactory_idx = 0;
			for (int i=0; i<g.gl.UserBomberFactoryNum; i++) {
				if (g.gl.UserBomberFactory[i].building_idx == bldg.idx) {
					bomberfactory_idx = i;
				}
			}
			max_produce_time = g.gl.Bomber[g.gl.UserBomberFactory[bomberfactory_idx].production_model[0], g.gl.UserBomberLevel[g.gl.UserBomberFactory[bomberfactory_idx].production_model[0]]].producing_time;
			produce_time = g.gl.UserBomberFactory[bomberfactory_idx].produce_time;
		} else if (bldg.model == 4) {	//Barrack
			max_produce_time = g.gl.Unit[g.gl.UserBarrack.production_model, g.gl.UserUnitLevel[0, g.gl.UserBarrack.production_model]].produce_time;
			produce_time = g.gl.UserBarrack.production_time;
		} else if (bldg.model == 5) {	//Armory
			max_produce_time = g.gl.Building[g.gl.UserArmory.production_model , 1].build_time;
			produce_time = g.gl.UserArmory.production_time;
		} else if (bldg.model == 6) {	//Doctorholl
			// production is multiplied by 3600, so a value of 2 gives 7200.
			max_produce_time = g.gl.Building[bldg.model, bldg.level].production*3600;
			produce_time = g.gl.DoctorEduSecond;
		} else if (bldg.model == 9) {	//Hangar
			int bomber_idx = -1;
			for (int i=0; i<g.gl.UserBomberNum; i++) {
				if (g.gl.UserBomber[i].idx == g.gl.UserHangarRepairBomberIdx) {
					bomber_idx = i;
				}
			}
			// If no bomber matches g.gl.UserHangarRepairBomberIdx, the method returns before
			// updating the gauge, and both fields keep their old values.
			if (bomber_idx == -1) {
				return;
			}
			max_produce_time = Mathf.CeilToInt((float)g.gl.Bomber[g.gl.UserBomber[bomber_idx].model, g.gl.UserBomberLevel[g.gl.UserBomber[bomber_idx].model]].producing_time);
			produce_time = g.gl.UserBomber[bomber_idx].repair_time;
			Debug.Log(bldg.gameObject.name+" = "+produce_time+" / "+max_produce_time);
		} else if (bldg.model == 10) {	//TechCenter
			if (g.gl.UserTechCenter.unit_type == 0) {
				max_produce_time = g.gl.Bomber[g.gl.UserTechCenter.model, (g.gl.UserBomberLevel[g.gl.UserTechCenter.model]+1)].upgrade_time;
			} else if (g.gl.UserTechCenter.unit_type == 1) {
				max_produce_time = g.gl.Unit[g.gl.UserTechCenter.model, (g.gl.UserUnitLevel[0, g.gl.UserTechCenter.model]+1)].upgrade_time;
			}
			produce_time = g.gl.UserTechCenter.upgrade_time;
		} else if (bldg.model == 14) { //MissileSilo
			max_produce_time = g.gl.Building[bldg.model, bldg.level].production*3600;
			produce_time = g.gl.SiloOrderSecond;
		} else if (bldg.model == 15) { //Thaad
			max_produce_time = g.gl.Building[bldg.model, bldg.level].production*3600;
			produce_time = g.gl.ThaadOrderSecond;
		}

		// Models outside the branches still reach this call, using the previous produce_time.
		bldg.updateProduceGuage(produce_time);
	}
}

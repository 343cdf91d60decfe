/*
 * Animates a building's hp back to full with a DOTween tween and shows progress on a slider whose
 * fill shades from red to white. On completion it removes itself from the label manager's groups,
 * clears repair mode and destroys itself. Finishing a broken CC also clears g.gmm.cc_broken and
 * refreshes the label mode of every building.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using System.Xml.Serialization;

public class BuildingRepairGuage : MonoBehaviour {

	public BuildingLabelManager bldg_label_manager;

	public RectTransform _buildingRepairGuageRect;

	public Building bldg;

	public Slider guageProgress;
	public Image guageFillColor;

	public int max_hp;
	public int timer_idx;

	public float tween_time = 5f;

	void Awake() {
	}

	// Use this for initialization
	void Start () {
		bldg_label_manager = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[bldg.idx]].GetComponent<BuildingLabelManager>();
		_buildingRepairGuageRect.anchoredPosition = new Vector2(0f, 5f);
		_buildingRepairGuageRect.localEulerAngles = Vector3.zero;
		_buildingRepairGuageRect.localScale = Vector3.one;

		max_hp = g.gl.Building[bldg.model, bldg.level].health;

		// For the CC, the gauge is enlarged 1.5 times and is hidden instead of run while
		// g.gmm.cc_broken is set.
		if (bldg.model == 0) {
			//CC
			_buildingRepairGuageRect.localScale = new Vector3(1.5f, 1.5f, 1.5f);
			if (!g.gmm.cc_broken) {
				startRepair();
			} else {
				gameObject.SetActive(false);
			}
		} else if (bldg.hp < max_hp) {
			startRepair();
		} else {
			completeRepairGuage();
		}
	}

	public void startRepair() {
		if (!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}

		max_hp = g.gl.Building[bldg.model, bldg.level].health;
		// Tweens bldg.hp linearly from its current value to max_hp over tween_time seconds, which
		// is 5 by default.
		DOTween.To(()=> bldg.hp, x=> bldg.hp = x, max_hp, tween_time)
			.SetEase(Ease.Linear)
			.OnUpdate(updateRepairGuage)
			.OnComplete(completeRepairGuage);
	}

	private void updateRepairGuage() {
		guageProgress.value = (float)bldg.hp / (float)max_hp;
		// Green and blue follow progress: half hp gives (1, 0.5, 0.5), and full hp gives white.
		guageFillColor.color = new Color(1f, guageProgress.value, guageProgress.value);
		// A broken building has its model reset once it reaches half health.
		if (bldg.is_broken && guageProgress.value >= 0.5f) {
			bldg.setBuildingModel();
		}
	}

	public void completeRepairGuage() {
		bldg_label_manager.otherCanvasGroup.Remove(bldg_label_manager.canvas_repairGuage);
		bldg_label_manager.canvas_repairGuage = null;
		bldg.is_repair_mode = false;
		Destroy(gameObject);
		if (bldg.model == 0 && g.gmm.cc_broken) {//CC
			g.gmm.cc_broken = false;
			g.moneyVC.onSubVC();
			for (int i=0; i<g.bdm.building_canvas_obj_list.Count; i++) {
				if (g.bdm.building_canvas_obj_list[i] != null) {
					BuildingLabelManager label_manager = g.bdm.building_canvas_obj_list[i].GetComponent<BuildingLabelManager>();
					label_manager.bldg.is_repair_mode = false;
					label_manager.setBuildingMode();
				}
			}
		} else if (!bldg.is_repair_mode && !g.gmm.cc_broken) {
			bldg_label_manager.setBuildingMode();
		}
	}
}

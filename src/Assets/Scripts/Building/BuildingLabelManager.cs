/*
 * Places a building's floating label canvas over the building centre and controls which of its
 * canvas groups are shown. Start hands its rects to the Building and places itself there. Update
 * follows the centre when it moves, except while g.gmm.cc_open is set. setBuildingMode picks the
 * visible groups from the building's repair and build flags. The remaining methods pass open,
 * close or animation requests to single groups through SendMessage.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class BuildingLabelManager : MonoBehaviour {

	public RectTransform _buildingLabelManagerRect;
	public RectTransform _topRect;
	public float _topLabelheight;

	public Building bldg;

	public CanvasGroup canvas_label;
	public CanvasGroup canvas_button;
	public CanvasGroup canvas_greenLabel;
	public CanvasGroup canvas_addButton;
	public CanvasGroup canvas_collectionBallon;
	public CanvasGroup canvas_produceGuage;
	public CanvasGroup canvas_buildGuage;
	public CanvasGroup canvas_repairGuage;
	public CanvasGroup canvas_fadeoutMessage;
	public CanvasGroup canvas_tutorialFocus;

	/// <summary>
	/// These are the groups setBuildingMode toggles. Null entries are skipped, and
	/// BuildingRepairGuage removes the repair group from this list when it completes.
	/// </summary>
	public List<CanvasGroup> otherCanvasGroup = new List<CanvasGroup>();

	/// <summary>
	/// Stays at 1 here, so the top rect keeps unit scale.
	/// </summary>
	private float top_rect_scale;

	/// <summary>
	/// Holds the last centre applied, so Update repositions only when the building centre actually
	/// changes.
	/// </summary>
	private Vector3 before_pos;
	// Use this for initialization
	void Start () {
		bldg.labelManagerRect = _buildingLabelManagerRect.transform;
		bldg.labelTopRect = _topRect.transform;
		_buildingLabelManagerRect.position = bldg.building_center;
		_buildingLabelManagerRect.localEulerAngles = Vector3.zero;
		_buildingLabelManagerRect.localScale = Vector3.one;
		before_pos = bldg.building_center;

		top_rect_scale = 1f;

		// The two-argument Vector3 sets z to 0, so this raises the top rect by _topLabelheight and
		// flattens its local depth.
		_topRect.localPosition = new Vector3(_topRect.localPosition.x, _topRect.localPosition.y + _topLabelheight);
		_topRect.localEulerAngles = Vector3.zero;
		_topRect.localScale = new Vector3(top_rect_scale, top_rect_scale, top_rect_scale);
	}
	
	// Update is called once per frame
	void Update () {
		if (g.gmm.cc_open) {
			return;
		}
		if (bldg.building_center != before_pos) {
			before_pos = bldg.building_center;
			_buildingLabelManagerRect.position = bldg.building_center;
			// Assigning localPosition again with two components keeps x and y from the world
			// placement but sets local z to zero.
			_buildingLabelManagerRect.localPosition = new Vector3(_buildingLabelManagerRect.localPosition.x,
				_buildingLabelManagerRect.localPosition.y);
		}
	}

	public void setBuildingMode() {
		// Repair mode takes priority over build mode, and only the repair gauge stays visible.
		if (bldg.is_repair_mode) {
			for (int i=0; i<otherCanvasGroup.Count; i++) {
				if (otherCanvasGroup[i] != null && otherCanvasGroup[i] != canvas_repairGuage) {
					otherCanvasGroup[i].gameObject.SetActive(false);
				} else if (otherCanvasGroup[i] != null && otherCanvasGroup[i] == canvas_repairGuage) {
					otherCanvasGroup[i].gameObject.SetActive(true);
				}
			}
		} else if (bldg.is_build_mode) {
			// Build mode hides every group except the build and repair gauges. The build gauge is
			// shown, and the repair gauge keeps its current state.
			for (int i=0; i<otherCanvasGroup.Count; i++) {
				if (otherCanvasGroup[i] != null && otherCanvasGroup[i] != canvas_buildGuage && otherCanvasGroup[i] != canvas_repairGuage) {
					otherCanvasGroup[i].gameObject.SetActive(false);
				} else if (otherCanvasGroup[i] != null && otherCanvasGroup[i] == canvas_buildGuage && otherCanvasGroup[i] != canvas_repairGuage) {
					otherCanvasGroup[i].gameObject.SetActive(true);
				}
			}
		} else {
			// In normal mode every group except the repair gauge is shown; the repair gauge keeps
			// its current state.
			for (int i=0; i<otherCanvasGroup.Count; i++) {
				if (otherCanvasGroup[i] != null && otherCanvasGroup[i] != canvas_repairGuage) {
					otherCanvasGroup[i].gameObject.SetActive(true);
				}
			}
		}
	}

	public void OpenLabel(CanvasGroup canvas) {
		// With DontRequireReceiver, nothing is raised when no component on the group handles the
		// message.
		canvas.gameObject.SendMessage("OpenLabel", SendMessageOptions.DontRequireReceiver);
	}

	public void CloseLabel(CanvasGroup canvas) {
		canvas.gameObject.SendMessage("CloseLabel", SendMessageOptions.DontRequireReceiver);
	}

	public void buildingMovingFadeOut() {
		if (canvas_button == null) {
			return;
		}
		canvas_button.gameObject.SendMessage("movingfadeOutAnimation", SendMessageOptions.DontRequireReceiver);
	}

	public void buildingMovingFadeIn() {
		if (canvas_button == null) {
			return;
		}
		canvas_button.gameObject.SendMessage("movingfadeInAnimation", SendMessageOptions.DontRequireReceiver);
	}

	public void buildingOkButtonEnable() {
		if (canvas_addButton == null) {
			return;
		}
		canvas_addButton.gameObject.SendMessage("okButtonEnable", SendMessageOptions.DontRequireReceiver);
	}

	public void buildingOkButtonDisable() {
		if (canvas_addButton == null) {
			return;
		}
		canvas_addButton.gameObject.SendMessage("okButtonDisable", SendMessageOptions.DontRequireReceiver);
	}

	public void updateLabelManager() {
		if (canvas_label != null) {
			OpenLabel(canvas_label);
		}
		// The button label is not reopened while the building is moving.
		if (canvas_button != null && !bldg.is_moving) {
			OpenLabel(canvas_button);
		}
		if (canvas_greenLabel != null) {
			OpenLabel(canvas_greenLabel);
		}
	}
}

/*
 * Drives the confirm and cancel popup shown under a building being placed. OpenLabel positions it
 * beneath the building through setInfo and tweens it in, and CloseLabel tweens it out and destroys
 * it once the scale tween finishes. Both buttons hand the building to g.gmui, which acts on the
 * choice. During some tutorial steps cancel is disabled and a focus prefab highlights the OK
 * button; that focus object belongs to this popup and is destroyed with it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BuildingAddButton : NetworkObject
{
	public RectTransform			_buildingButtonRect;
	public Button					_buildingAddButtonOk;
	public Button					_buildingAddButtonCancel;
	public Building 				bldg;
	public CanvasGroup				canvas;
	public GameObject				focus_obj;



	//////////////////////////////////////////////////////////////////////
	// LABEL
	//////////////////////////////////////////////////////////////////////
	public void OpenLabel()
	{
		Debug.Log("OpenLabel! " + gameObject.name + " [ " + bldg.level + " ] " + bldg.name);
		setInfo();
		openAnimation();
	}

	public void CloseLabel()
	{
		Debug.Log("CloseLabel! " + gameObject.name + " [ " + bldg.level + " ] " + bldg.name);
		closeAnimation();
	}

	public void setInfo()
	{
		// The offset grows with the building's size: size 2 gives y = -15*2 - 35 = -65, so larger
		// footprints push the popup further down.
		_buildingButtonRect.localPosition			= new Vector2(0.0f, -15.0f * bldg.size - 35);
		_buildingButtonRect.localEulerAngles		= Vector3.zero;
		_buildingButtonRect.localScale				= Vector3.one;

		// Removes any highlight left from an earlier open, so repeated setInfo calls don't stack
		// focus objects.
		if (focus_obj != null)
		{
			Destroy(focus_obj);
		}

		// tutorial
		if (g.gl.TutorialOn)
		{
     		// On these tutorial steps cancel is locked and the OK button gets the focus animation;
     		// on all other steps, and outside the tutorial, cancel is re-enabled.
     		if (g.gl.TutorialIdx == 6 ||
				g.gl.TutorialIdx == 10 ||
				g.gl.TutorialIdx == 14 ||
				g.gl.TutorialIdx == 17)
			{
				SetGui.SetButtonDisable(_buildingAddButtonCancel);

				focus_obj = Instantiate(Resources.Load<GameObject>("Prefabs/Misc/TutorialUnblockFocus"));
				focus_obj.SendMessage("startFocusAnimation", _buildingAddButtonOk);
			}
			else
			{
				SetGui.SetButtonEnable(_buildingAddButtonCancel);
			}
		}
		else
		{
			SetGui.SetButtonEnable(_buildingAddButtonCancel);
		}
	}

	public void OnClickAddBuildingOk()
	{
		g.gmui.OnClickAddBuildingOk(bldg);
	}

	public void OnClickAddBuildingCancel()
	{
		g.gmui.OnClickAddBuildingCancel(bldg);
	}

	//////////////////////////////////////////////////////////////////
	// ANIMATION
	//////////////////////////////////////////////////////////////////
	public void openAnimation()
	{
		_buildingButtonRect.DOScale(Vector3.one, g.gmm.canvas_tween_time).SetEase(Ease.OutBack);
		canvas.DOFade(1.0f, g.gmm.canvas_tween_time).SetEase(Ease.OutBack);
	}

	public void closeAnimation()
	{
		// Closing takes half the open duration. Only the scale tween calls destroyLabel, so the
		// fade uses the same duration to finish at the same moment.
		_buildingButtonRect.DOScale(Vector3.zero, g.gmm.canvas_tween_time/2.0f).SetEase(Ease.InBack).OnComplete(destroyLabel);
		canvas.DOFade(0.0f, g.gmm.canvas_tween_time/2.0f).SetEase(Ease.InBack);
	}

	void destroyLabel()
	{
		Destroy(gameObject);

		if (focus_obj != null)
		{
			Destroy(focus_obj);
		}
	}

	public void okButtonEnable()
	{
		SetGui.SetButtonEnable(_buildingAddButtonOk);
	}
	public void okButtonDisable()
	{
		SetGui.SetButtonDisable(_buildingAddButtonOk);
	}
}

/*
 * Shows a level-and-name plate that pops in under a building and pops out before destroying
 * itself. setInfo resets it to zero scale and alpha, fills the texts and sizes it, and the DOTween
 * scale and fade bring it in.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BuildingLabel : MonoBehaviour
{
	public RectTransform			_buildingLabelRect;
	public Text						_textLevel;
	public Text						_textName;
	public Building 				bldg;
	public CanvasGroup				canvas;

	//////////////////////////////////////////////////////////////////////
	// LABEL
	//////////////////////////////////////////////////////////////////////
	public void OpenLabel()
	{
		setInfo();
		openAnimation();
	}

	public void CloseLabel()
	{
		closeAnimation();
	}

	public void setInfo()
	{
		_buildingLabelRect.anchoredPosition			= Vector2.zero;
		_buildingLabelRect.localEulerAngles			= Vector3.zero;
		_buildingLabelRect.localScale				= Vector3.zero;
		canvas.alpha								= 0.0f;

		// A level 0 building still shows "1".
		if (bldg.level == 0)
		{
			_textLevel.text = "1";
		}
		else
		{
			_textLevel.text = bldg.level.ToString();
		}
		_textName.text = g.gl.BuildingName[bldg.model];
		// Width is the text width plus 50, with a floor of 150, as on the other name plates.
		if (_textName.preferredWidth < 100)
		{
			_buildingLabelRect.sizeDelta = new Vector2(150, _buildingLabelRect.sizeDelta.y);
		}
		else
		{
			_buildingLabelRect.sizeDelta = new Vector2(_textName.preferredWidth+50, _buildingLabelRect.sizeDelta.y);
		}
	}

	//////////////////////////////////////////////////////////////////
	// ANIMATION
	//////////////////////////////////////////////////////////////////
	public void openAnimation()
	{
		_buildingLabelRect.DOScale(Vector3.one, g.gmm.canvas_tween_time).SetEase(Ease.OutBack);
		canvas.DOFade(1.0f, g.gmm.canvas_tween_time).SetEase(Ease.OutBack);
	}

	public void closeAnimation()
	{
		// Destruction follows the scale tween, which runs at half the open time.
		_buildingLabelRect.DOScale(Vector3.zero, g.gmm.canvas_tween_time/2.0f).SetEase(Ease.InBack).OnComplete(destroyLabel);
		canvas.DOFade(0.0f, g.gmm.canvas_tween_time/2.0f).SetEase(Ease.InBack);
	}

	void destroyLabel()
	{
		Destroy(gameObject);
	}
}

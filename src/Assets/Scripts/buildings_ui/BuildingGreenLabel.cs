/*
 * Shows a level-and-name label that opens by widening from zero to its text width, and closes by
 * shrinking back before it destroys itself. setInfo fills the level and the name from
 * g.gl.BuildingName and computes the target width. Update spins the level icon while the command
 * center view is open.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BuildingGreenLabel : MonoBehaviour
{
	public RectTransform			_buildingLabelRect;
	public RectTransform			_buildingLineRect;
	public RectTransform			_buildingNameRect;
	public Building					bldg;
	public CanvasGroup				canvas;
	public Image					_imageLevel;
	public Text						_textLevel;
	public Text						_textName;

	/// <summary>
	/// Current icon angle in degrees. Because C# remainder keeps the sign, the modulo holds it in
	/// (-360, 0].
	/// </summary>
	public float					_buildLevelImageRot;
	public float					_buildLabelWidth;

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

	void Update()
	{
		if ( g.gmm.cc_open == true)
		{
			// level icon rotation
			_buildLevelImageRot -= 11.0f;
			_buildLevelImageRot %= 360.0f;
			_imageLevel.rectTransform.localEulerAngles = new Vector3(_imageLevel.rectTransform.localEulerAngles.x, _imageLevel.rectTransform.localEulerAngles.y, _buildLevelImageRot);
		}
	}

	public void setInfo()
	{
		_buildingLabelRect.anchoredPosition			= new Vector2(0.0f, -50.0f);
		_buildingLabelRect.localEulerAngles			= Vector3.zero;
		_buildingLabelRect.localScale				= Vector3.one;
		canvas.alpha								= 1.0f;

		_textLevel.text = bldg.level.ToString();
		_textName.text = g.gl.BuildingName[bldg.model];
		_buildingNameRect.sizeDelta = new Vector2(_textName.preferredWidth+10, _buildingNameRect.sizeDelta.y);
		_buildingLineRect.sizeDelta = new Vector2(_textName.preferredWidth+50, _buildingLineRect.sizeDelta.y);
		_buildLabelWidth = _textName.preferredWidth+50;
		// Width is reset to 0 so openAnimation grows it to _buildLabelWidth. A name 100 wide gives
		// a name plate of 110 and a line and final label width of 150.
		_buildingLabelRect.sizeDelta = new Vector2(0.0f, _buildingLabelRect.sizeDelta.y);
	}

	//////////////////////////////////////////////////////////////////
	// ANIMATION
	//////////////////////////////////////////////////////////////////
	public void openAnimation()
	{
		_buildingLabelRect.DOSizeDelta(new Vector2(_buildLabelWidth, _buildingLabelRect.sizeDelta.y), g.gmm.canvas_tween_time*2.0f);
	}

	public void closeAnimation()
	{
		_buildingLabelRect.DOSizeDelta(new Vector2(0.0f, _buildingLabelRect.sizeDelta.y), g.gmm.canvas_tween_time).OnComplete(destroyLabel);
	}

	void destroyLabel()
	{
		Destroy(gameObject);
	}
}

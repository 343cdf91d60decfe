/*
 * Shows a plain name plate for a building: Start resets its rect, and setLabel writes buildingName
 * and sizes the plate to fit the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingEtcLabel : MonoBehaviour
{
	public RectTransform			_buildingEtcLabelRect;
	public Building					bldg;
	public Text						_textName;
	public string					buildingName;


	//////////////////////////////////////////////////////////////////////
	// LABEL
	//////////////////////////////////////////////////////////////////////
	void Start()
	{
		_buildingEtcLabelRect.anchoredPosition			= new Vector2(0.0f, 0.0f);
		_buildingEtcLabelRect.localEulerAngles			= Vector3.zero;
		_buildingEtcLabelRect.localScale				= Vector3.one;
	}

	public void setLabel ()
	{
		_textName.text = buildingName.ToString();
		// Width is the text width plus 50, with a floor of 150: text 80 wide gives 150, text 120
		// wide gives 170.
		if (_textName.preferredWidth < 100)
		{
			_buildingEtcLabelRect.sizeDelta = new Vector2(150, _buildingEtcLabelRect.sizeDelta.y);
		}
		else
		{
			_buildingEtcLabelRect.sizeDelta = new Vector2(_textName.preferredWidth+50, _buildingEtcLabelRect.sizeDelta.y);
		}
	}
}

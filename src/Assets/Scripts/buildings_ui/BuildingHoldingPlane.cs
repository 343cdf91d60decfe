/*
 * Shows a small badge below a building with an image and a count; Start resets its rect to 15
 * units below centre, and setText writes a fixed count of 99.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BuildingHoldingPlane : MonoBehaviour
{
	public RectTransform			_buildingHoldingPlaneRect;
	public Building					bldg;
	public Image					imageHoldingPlane;
	public Text						textHoldingPlaneCount;
	private float					rect_scale;

	// Use this for initialization
	void Start()
	{
		_buildingHoldingPlaneRect.anchoredPosition			= new Vector2(0.0f, -15.0f);
		_buildingHoldingPlaneRect.localEulerAngles			= Vector3.zero;
		_buildingHoldingPlaneRect.localScale				= Vector3.one;
	}

	public void setImage()
	{
	}

	public void setText()
	{
		textHoldingPlaneCount.text = 99 + string.Empty;
	}
}

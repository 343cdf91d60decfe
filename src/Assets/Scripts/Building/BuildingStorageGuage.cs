/*
 * Holds references for a building storage gauge (a slider, sprites and an image) and defines no
 * behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;

public class BuildingStorageGuage : MonoBehaviour {

	public RectTransform _buildingStorageGuageRect;

	public Building bldg;

	public Slider guageProgress;
	public Sprite[] guageSprite;
	public Image guageImage;

	private float rect_scale;
}

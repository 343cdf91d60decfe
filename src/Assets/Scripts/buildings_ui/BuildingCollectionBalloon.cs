/*
 * Shows a clickable resource balloon above a producing building. Start places it, has models 1, 2
 * and 6 refresh production, and while the command center view is open starts it invisible and
 * registers its canvas group with CommandCenterVC. setImage chooses the icon by model,
 * OnClickBalloon collects through the building, and updateBalloon draws the is_active and
 * is_enabled flags.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BuildingCollectionBalloon : MonoBehaviour
{
	public RectTransform			_buildingBalloonRect;
	public Building					bldg;
	public CanvasGroup				canvas;
	public Sprite[]					resourceSprite;
	public Image					resourceBalloonImage;
	public Image					resourceImage;
	private float					rect_scale;

	/// <summary>
	/// If is_active is false the balloon is fully hidden. If is_enabled is false it is dimmed to
	/// 60% alpha. In both cases clicks are blocked.
	/// </summary>
	public bool						is_enabled				= true;
	public bool						is_active				= true;


	void Awake()
	{

	}

	// Use this for initialization
	void Start()
	{
		_buildingBalloonRect.anchoredPosition			= new Vector2(0.0f, 15.0f);
		_buildingBalloonRect.localEulerAngles			= Vector3.zero;
		_buildingBalloonRect.localScale					= Vector3.one;

		if (bldg.model == 1 || bldg.model == 2 || bldg.model == 6)
		{
			bldg.updateProductResources();
		}

		if (g.gmm.cc_open == true)	// 커맨드 센터 냈을 때
		{
			canvas.alpha = 0.0f;
			g.gmui._CommandCenterVC.GetComponent<CommandCenterVC>().otherLabels.Add(canvas);
		}
		else
		{
			canvas.alpha = 1.0f;
		}
	}

	public void setImage()
	{
		// main resource
		if (bldg.model == 1)
		{
			resourceImage.sprite = resourceSprite[0];
		}
		else if (bldg.model == 2)
		{
			resourceImage.sprite = resourceSprite[1];
		}
		else if (bldg.model == 5)
		{
			resourceImage.rectTransform.sizeDelta = new Vector2 (42, 42);
			// Model 5 shows the sprite of whatever model the armory is producing, loaded from
			// Resources by that model number.
			resourceImage.sprite = Resources.Load<Sprite>("Sprite/Building/building_" + g.gl.UserArmory.production_model + "_1");
		}
		else if (bldg.model == 6)
		{
			resourceImage.rectTransform.sizeDelta = new Vector2 (42, 42);
			resourceImage.sprite = resourceSprite[2];
		}
		else if (bldg.model == 14 || bldg.model == 15)
		{
			resourceImage.rectTransform.sizeDelta = new Vector2 (42, 42);
			resourceImage.sprite = resourceSprite[3];
		}

	}

	//////////////////////////////////////////////////////////////////////
	// LABEL
	//////////////////////////////////////////////////////////////////////
	public void OnClickBalloon()
	{
		Debug.Log("Click");

		// Clicks do nothing while a building is being placed or while the tutorial runs.
		if (g.gmm.add_mode)
		{
			return;
		}
		if (g.gl.TutorialOn)
		{
			return;
		}

		// main resource
		if (bldg.model == 1 || bldg.model == 2)
		{
			// Models 1 and 2 collect resources, models 5 and 6 collect production, and any other
			// model does nothing.
			bldg.collectResources(true);
		}
		else if (bldg.model == 5)
		{
			bldg.collectProduction();
		}
		else if (bldg.model == 6)
		{
			bldg.collectProduction();
		}
	}

	public void updateBalloon()
	{
		if (is_active == true)
		{
			if (is_enabled == true)
			{
				resourceBalloonImage.color	= Color.white;
				resourceImage.color			= Color.white;
				canvas.blocksRaycasts		= true;
			}
			else
			{
				resourceBalloonImage.color	= new Color(1.0f, 1.0f, 1.0f, 0.6f);
				resourceImage.color			= new Color(1.0f, 1.0f, 1.0f, 0.6f);
				canvas.blocksRaycasts		= false;
			}
		}
		else
		{
			// When inactive, both images are fully transparent and raycasts are off, whatever
			// is_enabled holds.
			resourceBalloonImage.color    = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			resourceImage.color           = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			canvas.blocksRaycasts         = false;
		}
	}
}

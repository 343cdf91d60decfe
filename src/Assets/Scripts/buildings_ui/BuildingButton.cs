/*
 * Builds the row of info, upgrade and function buttons that pops up under a selected building.
 * OpenLabel hides the bar at zero scale and alpha. setButton then picks which buttons show and
 * which are enabled from base index, model, level, build state and tutorial step, lays out the
 * visible ones in a row and resizes the bar. The open tween then scales the bar in. Clicks hand
 * the building to g.gmui, and CloseLabel tweens out and destroys the bar together with any
 * tutorial focus object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BuildingButton : NetworkObject
{
	public RectTransform			_buildingButtonRect;
	public RectTransform[]			_buildingButtons;
	public Button					btnInfo;
	public Button					btnUpgrade;
	public Text						textMaxLevel;
	public Button					btnFunction;
	public Image					imageFunctionBtn;
	public Sprite[]					spriteFunc;
	public CanvasGroup				canvas;
	public Building 				bldg;
	public int						btnCount;
	public float					btnWidth;	
	/// <summary>
	/// Tutorial highlight created in setButton; it is destroyed when setButton runs again and in
	/// destroyLabel.
	/// </summary>
	private GameObject				focus_obj;

	//////////////////////////////////////////////////////////////////////
	// LABEL
	//////////////////////////////////////////////////////////////////////
	public void OpenLabel()
	{
		setInfo();
		setButton();
		openAnimation();
	}

	public void CloseLabel()
	{
		closeAnimation();
	}

	public void setInfo()
	{
		_buildingButtonRect.localPosition			= new Vector2(0.0f, -15.0f * bldg.size - 35);
		_buildingButtonRect.localEulerAngles		= Vector3.zero;
		// Starts at zero scale and alpha so openAnimation grows it from nothing.
		_buildingButtonRect.localScale				= Vector3.zero;
		canvas.alpha								= 0.0f;
		btnWidth									= _buildingButtons[0].sizeDelta.x;
		SetGui.SetButtonEnable(btnFunction);
	}

	public void setButton()
	{
		// Every button is first made visible and enabled with the default icon. The branches below
		// then hide, disable or restyle from that baseline, so nothing from an earlier building
		// carries over.
		btnInfo.gameObject.SetActive(true);
		btnUpgrade.gameObject.SetActive(true);
		textMaxLevel.gameObject.SetActive(false);
		btnFunction.gameObject.SetActive(true);
		imageFunctionBtn.sprite	= spriteFunc[0];
		SetGui.SetButtonEnable(btnInfo);
		SetGui.SetButtonEnable(btnUpgrade);
		SetGui.SetButtonEnable(btnFunction);
		if (focus_obj != null)
		{
			Destroy(focus_obj);
		}

		// BaseIndex 0 applies the full rule set. BaseIndex 1 hides upgrade and function and leaves
		// only info. Any other value keeps all three buttons.
		if (g.gl.BaseIndex == 0)
		{
			if (bldg.level == 0)
			{
				btnFunction.gameObject.SetActive(false);
			}
			// no upgrade available
			else if(g.gl.Building[bldg.model, bldg.level+1] == null ||
					g.gl.Building[bldg.model, bldg.level+1].health <= 0)
			{
				SetGui.SetButtonDisable(btnUpgrade);
				textMaxLevel.gameObject.SetActive(true);
				textMaxLevel.text = g.sub_lang.getString("maxlevel");
			}

			if (bldg.model == 1 || bldg.model == 2)		// GOLD, IRON
			{
				// Models 1 and 2 choose their icon by model number, so spriteFunc needs at least
				// three entries.
				imageFunctionBtn.sprite = spriteFunc[bldg.model];
			}
			else if (bldg.model == 7 || bldg.model == 8)	// 정비소 병원
			{
				btnFunction.gameObject.SetActive(false);
			}
			else if (bldg.model > 16)						// 포탑
			{
				btnFunction.gameObject.SetActive(false);
			}
			else if (bldg.model == 14 || bldg.model == 15)	// 길, 벽
			{
				// Models 14 and 15 hide upgrade only when build_time is zero or less.
				if (bldg.build_time <= 0)
				{
					btnUpgrade.gameObject.SetActive(false);
				}
			}
			else if (bldg.model == 16)						// 무빙 태그
			{
				btnUpgrade.gameObject.SetActive(false);
				btnFunction.gameObject.SetActive(false);
			}

			// While build_time is positive, function is disabled for every model except 9.
			if (bldg.build_time > 0 && bldg.model != 9)
			{
				SetGui.SetButtonDisable(btnFunction);
			}

			// tutorial
			if (g.gl.TutorialOn == true)
			{
				// A focus object is created for every tutorial step, but only the listed steps
				// start its animation and lock buttons.
				focus_obj = Instantiate(Resources.Load<GameObject>("Prefabs/Misc/TutorialUnblockFocus"));

				if (g.gl.TutorialIdx == 7)
				{
					SetGui.SetButtonDisable(btnInfo);
					focus_obj.SendMessage("startFocusAnimation", btnUpgrade);
				}
				else if (g.gl.TutorialIdx == 11)
				{
					SetGui.SetButtonDisable(btnInfo);
					focus_obj.SendMessage("startFocusAnimation", btnUpgrade);
				}
				else if (g.gl.TutorialIdx == 15)
				{
					SetGui.SetButtonDisable(btnInfo);
					focus_obj.SendMessage("startFocusAnimation", btnUpgrade);
				}
				else if (g.gl.TutorialIdx == 18)
				{
					SetGui.SetButtonDisable(btnInfo);
					focus_obj.SendMessage("startFocusAnimation", btnUpgrade);
				}
				else if (g.gl.TutorialIdx == 19)
				{
					SetGui.SetButtonDisable(btnInfo);
					SetGui.SetButtonDisable(btnUpgrade);
					focus_obj.SendMessage("startFocusAnimation", btnFunction);
				}
				else if (g.gl.TutorialIdx == 40)
				{
					SetGui.SetButtonDisable(btnInfo);
					SetGui.SetButtonDisable(btnUpgrade);
					focus_obj.SendMessage("startFocusAnimation", btnFunction);
				}
			}
		}
		else if (g.gl.BaseIndex == 1)
		{
			btnUpgrade.gameObject.SetActive(false);
			btnFunction.gameObject.SetActive(false);
		}

		// calculate btn position
		btnCount = 0;
		// Each visible button sits at count times 1.25 of its width and half a width down. With
		// width 80 the positions are 0, 100 and 200, all at y -40.
		for (int i=0; i<_buildingButtons.Length; i++)
		{
			if (_buildingButtons[i].gameObject.activeSelf)
			{
				_buildingButtons[i].anchoredPosition = new Vector2(btnCount*(_buildingButtons[i].sizeDelta.x + _buildingButtons[i].sizeDelta.x/4.0f), _buildingButtons[i].sizeDelta.x/2.0f*-1.0f);
				btnCount++;
			}
		}
		// The bar covers the buttons plus quarter-width gaps: three buttons of 80 give 3*80 + 2*20
		// = 280. This uses button 0's width for all buttons, so it matches the loop only when they
		// share one width. With no visible buttons it gives minus a quarter width.
		_buildingButtonRect.sizeDelta = new Vector2(btnCount*_buildingButtons[0].sizeDelta.x + (btnCount-1)*(_buildingButtons[0].sizeDelta.x/4.0f), _buildingButtonRect.sizeDelta.y);
	}

	public void OnClickBuildingInfo()
	{
		g.gmui.OnClickBuildingInfo(bldg);
	}

	public void OnClickBuildingUpgrade()
	{
		g.gmui.OnClickBuildingUpgrade(bldg);
	}

	public void OnClickBuildingFunc()
	{
		g.gmui.OnClickBuildingFunc(bldg);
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
		_buildingButtonRect.DOScale(Vector3.zero, g.gmm.canvas_tween_time/2.0f).SetEase(Ease.InBack).OnComplete(destroyLabel);
		canvas.DOFade(0.0f, g.gmm.canvas_tween_time/2.0f).SetEase(Ease.InBack);
	}

	/// <summary>
	/// Unlike closeAnimation, the moving fade-out uses the full duration and does not destroy the
	/// object, so movingfadeInAnimation can bring the same bar back.
	/// </summary>
	public void movingfadeInAnimation()
	{
		_buildingButtonRect.DOScale(Vector3.one, g.gmm.canvas_tween_time).SetEase(Ease.OutBack);
		canvas.DOFade(1.0f, g.gmm.canvas_tween_time).SetEase(Ease.OutBack);
	}

	public void movingfadeOutAnimation()
	{
		_buildingButtonRect.DOScale(Vector3.zero, g.gmm.canvas_tween_time).SetEase(Ease.InBack);
		canvas.DOFade(0.0f, g.gmm.canvas_tween_time).SetEase(Ease.InBack);
	}

	void destroyLabel()
	{
		Destroy(gameObject);

		if (focus_obj != null)
		{
			Destroy(focus_obj);
		}
	}
}

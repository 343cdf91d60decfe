/*
 * Fills one build-list entry for a building model: initItem reads the model from the object's name
 * and sets fixed cost, requirement and time texts, and updateItem then reddens costs the player
 * can't meet and shows a level or max-build notice. initItem must run once, before updateItem,
 * since it sets model and the default text color and renames the object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CommandCenterScrollItem : MonoBehaviour {

	public int model;
	public Button btnItem;
	public Button btnInfo;

	public Text textName;
	public Text textBuildCnt;
	public Image imageBuilding;

	public Button btnRequiredMsg;
	public Text textRequiredMsg;
	public Image imageRequiredMsgBg;
	public Image imageBuildCntBack;

	public Text textImpossibleMsg;
	public CanvasGroup canvasImpossibleMsg;

	public Image imageBuildCost;
	public Text textBuildCost;
	public Image imageBuildRequired;
	public Text textBuildRequired;
	public Text textBuildTime;
	public Text textMaxBuild;

	public Sprite spriteSilverWing;

	private string pref_name = "CommandCenterScrollItem";
	private Color text_color;
	public Sprite[] spriteCost;

	//요구 윙 개수
	private int cfc_wing_required = 30;



	public void initItem()
	{
		// A name like "CommandCenterScrollItem5" gives model 5; after the rename below, a second
		// call would throw.
		model = int.Parse(gameObject.name.Replace(pref_name, string.Empty));
		text_color = textBuildCost.color;

		textBuildRequired.gameObject.SetActive(true);
		gameObject.name = "Item_" + g.gl.BuildingName[model];

		imageBuilding.sprite = Resources.Load<Sprite>("Sprite/Building/building_" + model + "_1");
		// Models 2 and 8 use the first cost icon and are checked against gold; others use the
		// second and iron, though both show build_iron.
		if(model==2 || model==8)
		{
			imageBuildCost.sprite = spriteCost[0];
			textBuildCost.text = Currency.currency(g.gl.Building[model,1].build_iron);
		}
		else
		{
			imageBuildCost.sprite = spriteCost[1];
			textBuildCost.text = Currency.currency(g.gl.Building[model,1].build_iron);
		}

		//도시 빌딩은 특별히 처리한다.
		if(g.gl.Building[model,1].upgrade_doctor>0)
		{
			textBuildRequired.text = Currency.currency(g.gl.Building[model,1].upgrade_doctor);
		}
		else if(model==13)
		{
			imageBuildRequired.sprite = spriteSilverWing;
			imageBuildRequired.rectTransform.sizeDelta = new Vector2(51,51);
			textBuildRequired.text = Currency.currency(cfc_wing_required);
		}
		else
		{
			// With no second requirement the cost text widens to its preferred width plus 5 and
			// the requirement is hidden.
			textBuildCost.rectTransform.sizeDelta = new Vector2(textBuildCost.preferredWidth+5, textBuildCost.rectTransform.sizeDelta.y);
			textBuildRequired.gameObject.SetActive(false);
		}

		textBuildTime.text = get_timer.getHourTimer(g.gl.Building[model,1].build_time);		
		btnItem.onClick.AddListener(g.cc.OnTouchModel);

		// Both buttons take the prefix-plus-model name that initItem itself parses.
		btnInfo.gameObject.name = string.Format("{0}{1}", pref_name, model);
		btnInfo.onClick.AddListener(g.cc.OnTouchModelInfo);

		btnRequiredMsg.gameObject.name = string.Format("{0}{1}", pref_name, model);
		btnRequiredMsg.onClick.AddListener(g.cc.OnTouchModelInfo);
	}

	public void updateItem()
	{
		textName.text = g.gl.BuildingName[model];
		textBuildCnt.text = string.Format("{0}/{1}",g.gl.UserBuildingCount[model], g.gl.BuildingUnlock[g.cc.bldg.level,model]);


		// Resets colors and notices first, since updateItem reruns on the same item and only sets
		// the red or warning states.
		textBuildCost.color = text_color;
		textBuildRequired.color = text_color;
		imageBuildCntBack.gameObject.SetActive(true);

		btnRequiredMsg.gameObject.SetActive(false);
		canvasImpossibleMsg.alpha = 0.0f;

		if(model==2 || model==8)
		{
			if(g.gl.User[0].gold < g.gl.Building[model,1].build_iron)
			{
				textBuildCost.color = new Color(0.7f, 0.0f, 0.0f, 1.0f);
			}
		}
		else
		{
			if(g.gl.User[0].iron < g.gl.Building[model,1].build_iron)
			{
				textBuildCost.color = new Color(0.7f, 0.0f, 0.0f, 1.0f);
			}
		}


		//도시 빌딩이 아니라면 도시 망치를 초과했는지 체크
		if(g.gl.User[0].doctor < g.gl.Building[model,1].upgrade_doctor)
		{
			textBuildRequired.color = new Color(0.7f, 0.0f, 0.0f, 1.0f);
		}
		else if(model==13 && g.gl.User[0].wings<cfc_wing_required)
		{
			textBuildRequired.color = new Color(0.7f, 0.0f, 0.0f, 1.0f);
		}

		//도시 레벨 체크
		if(g.gl.UserBuilding[0,0].level < g.gl.Building[model,1].cc_lv)
		{
			imageBuildCntBack.gameObject.SetActive(false);
			textRequiredMsg.text = string.Format(g.sub_lang.getString("cc_required"), g.gl.Building[model,1].cc_lv);
			imageRequiredMsgBg.color = new Color(1.0f, 0.0f, 0.0f,0.5f);
			btnRequiredMsg.gameObject.SetActive(true);				
		}
		else if(g.gl.UserBuildingCount[model] >= g.gl.BuildingUnlock[g.cc.bldg.level,model])
		{
			// Below the level-10 cap, the notice names the first level from the current one upward
			// whose unlock exceeds the count; count 2 with unlocks 2, 2, 3 at levels 3 to 5,
			// starting at 3, gives 5.
			if(g.gl.UserBuildingCount[model] < g.gl.BuildingUnlock[10,model])
			{
				int level = g.gl.UserBuilding[0,0].level;
				while(level < 10 && g.gl.UserBuildingCount[model] >= g.gl.BuildingUnlock[level,model])
				{
					level++;
				}
				textRequiredMsg.text = string.Format(g.sub_lang.getString("cc_required"), level);
				imageRequiredMsgBg.color = new Color(1.0f, 0.0f, 0.0f,0.5f);
				btnRequiredMsg.gameObject.SetActive(true);		
			}
			else
			{
				// At or past the level-10 cap the notice turns yellow and reports the maximum.
				textRequiredMsg.text = g.sub_lang.getString("cc_maxbuild");
				imageRequiredMsgBg.color = new Color(1.0f, 1.0f, 0.0f,0.5f);
				btnRequiredMsg.gameObject.SetActive(true);			
			}
		}
	}


	public void fadeInImpossibleMessage()
	{
		// Killing running tweens without completing them lets repeated taps restart the fade from
		// the current alpha.
		canvasImpossibleMsg.DOKill(false);
		canvasImpossibleMsg.DOFade(1.0f, g.gmm.ui_tween_time/2.0f).OnComplete(fadeOutImpossibleMessage);
	}
	public void fadeOutImpossibleMessage()
	{
		// Hides the message again after it stays visible for one second.
		canvasImpossibleMsg.DOFade(0.0f, g.gmm.ui_tween_time/2.0f).SetDelay(1.0f);
	}
}

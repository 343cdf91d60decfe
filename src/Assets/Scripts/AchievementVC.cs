/*
 * Shows the achievement list and lets the player claim tier rewards. Start fills the localized
 * texts and then calls UpdateView, which styles each row as completed, claimable or in progress.
 * It works from the progress in g.gl.Achievement and the tier table
 * g.gl.AchievementClearCondition. A row's accept button reaches RequestAccept, which posts the
 * claim, and ResponseFromServer credits the medals, advances progress and redraws. Start and
 * OnTouchClose must stay paired because both adjust g.vc_count.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using TG;
using TGDate;
using TGExtensions;

public class AchievementVC : NetworkObject 
{
	public List<AchievementContent> content_list;
	public Sprite[] quest_background;
	public Sprite[] reward_background;
	public Text[] text_language;
	
	/// <summary>
	/// Each colour pair uses index 0 for a row that is not yet claimable and index 1 for a row that
	/// is claimable or completed.
	/// </summary>
	Color[] color_text_progress = new Color[]{Color.white, new Color(216f / 255, 1, 0, 1)};
	Color[] color_image_reward = new Color[]{new Color(59f / 255, 59f / 255, 59f / 255, 1), Color.white};
	Color[] color_text_reward = new Color[]{Color.black, new Color(60f / 255, 180f / 255, 250f / 255, 1)};
	
	/// <summary>
	/// Index of the achievement waiting for a server reply; ResponseFromServer reads it back.
	/// </summary>
	int request_achievement_idx = -1;
	
	private REQUEST request_idx = REQUEST.ACCEPT_REWARD;
	
	enum REQUEST
	{
		ACCEPT_REWARD,
	}
	
	//--------------------------------------------------------------------
	void Start () 
	{
		g.vc_count++;
		g.gmui.updateDirectionLight();

		InitLanguage();
		UpdateView();
	}
	
	//-------------------------------------------------------
	void InitLanguage()
	{
		if(g.sub_lang == null)
			return;
		
		text_language[0].text = g.sub_lang.getString("achievement_title");
		// Row i takes its label from the key achievement_message_i, so the rows must be in
		// achievement index order.
		for(var i = 0; i < content_list.Count; i++)
		{
			content_list[i].text_language[0].text = g.sub_lang.getString(string.Format("achievement_message_{0}", i));
		}
	}
	
	//-------------------------------------------------------
	void UpdateView()
	{
		if(g.gl == null)
			return;
		
		for(var i = 0; i < content_list.Count; i++)
		{
			// Progress counts claimed tiers, so reaching the number of tiers means every tier is
			// done.
			if(g.gl.Achievement[i].progress >= g.gl.AchievementClearCondition[i].Length)
			{
				content_list[i].background.sprite = quest_background[1];
				
				content_list[i].button_accept.image.color = color_image_reward[1];
				content_list[i].button_accept.image.sprite = reward_background[1];
				
				content_list[i].text_reward.color = color_text_reward[1];
				content_list[i].text_reward.text = "-";
				content_list[i].text_reward.GetComponent<Outline>().enabled = true;
				
				content_list[i].text_progress.color = color_text_progress[1];
				content_list[i].text_progress.text = string.Empty;
				
				content_list[i].button_accept.interactable = false;
				
				// Tiered icons use progress - 1, because progress already equals the tier count
				// here.
				if(i == (int)ACHIEVEMENT.사령관) {
					content_list[i].image_quest.sprite = Resources.Load<Sprite>(string.Format("Sprite/Achievement/ach_icon{0}_{1}", i, g.gl.Achievement[i].progress - 1));
				} else if(i == (int)ACHIEVEMENT.전랑) {
					content_list[i].image_quest.sprite = Resources.Load<Sprite>(string.Format("Sprite/Achievement/ach_icon{0}_{1}", i, g.gl.Achievement[i].progress - 1));
				} else {
					content_list[i].image_quest.sprite = Resources.Load<Sprite>(string.Format("Sprite/Achievement/ach_icon{0}", i));
				}
			}
			else if(g.gl.Achievement[i].progress < g.AchievementProgressCheck(i))
			{
				// A row is claimable when g.AchievementProgressCheck(i) reports more tiers than
				// have been claimed; this is the only state that enables the button.
				content_list[i].background.sprite = quest_background[1];
				
				content_list[i].button_accept.image.color = color_image_reward[1];
				content_list[i].button_accept.image.sprite = reward_background[1];
				
				content_list[i].text_reward.color = color_text_reward[1];
				content_list[i].text_reward.text = this.GetAchievementReward(i).ToString();
				content_list[i].text_reward.GetComponent<Outline>().enabled = true;
				
				content_list[i].text_progress.color = color_text_progress[1];
				content_list[i].text_progress.text = this.GetProgressText(i);
				
				content_list[i].button_accept.interactable = true;
				
				if(i == (int)ACHIEVEMENT.사령관) {
					content_list[i].image_quest.sprite = Resources.Load<Sprite>(string.Format("Sprite/Achievement/ach_icon{0}_{1}", i, g.gl.Achievement[i].progress));
				} else if(i == (int)ACHIEVEMENT.전랑) {
					content_list[i].image_quest.sprite = Resources.Load<Sprite>(string.Format("Sprite/Achievement/ach_icon{0}_{1}", i, g.gl.Achievement[i].progress));
				} else {
					content_list[i].image_quest.sprite = Resources.Load<Sprite>(string.Format("Sprite/Achievement/ach_icon{0}", i));
				}
			}
			else
			{
				// Neither completed nor claimable: dim styling, a reward preview and progress
				// toward the next tier.
				content_list[i].background.sprite = quest_background[0];
				
				content_list[i].button_accept.image.color = color_image_reward[0];
				content_list[i].button_accept.image.sprite = reward_background[0];
				
				content_list[i].text_reward.color = color_text_reward[0];
				content_list[i].text_reward.text = this.GetAchievementReward(i).ToString();
				content_list[i].text_reward.GetComponent<Outline>().enabled = false;
				
				content_list[i].text_progress.color = color_text_progress[0];
				content_list[i].text_progress.text = this.GetProgressText(i);
				
				content_list[i].button_accept.interactable = false;
				
				if(i == (int)ACHIEVEMENT.사령관) {
					content_list[i].image_quest.sprite = Resources.Load<Sprite>(string.Format("Sprite/Achievement/ach_icon{0}_{1}", i, g.gl.Achievement[i].progress));
				} else if(i == (int)ACHIEVEMENT.전랑) {
					content_list[i].image_quest.sprite = Resources.Load<Sprite>(string.Format("Sprite/Achievement/ach_icon{0}_{1}", i, g.gl.Achievement[i].progress));
				} else {
					content_list[i].image_quest.sprite = Resources.Load<Sprite>(string.Format("Sprite/Achievement/ach_icon{0}", i));
				}
			}
			
			// One star per tier. Stars past the tier count are hidden and the first progress stars
			// are lit: with 3 tiers and progress 1, star 0 is on, stars 1 and 2 are off, and any
			// further stars are hidden.
			for(var j = 0; j < content_list[i].image_star.Length; j++)
			{
				if(j >= g.gl.AchievementClearCondition[i].Length)
					content_list[i].image_star[j].enabled = false;
				else if(j < g.gl.Achievement[i].progress)
				{
					content_list[i].image_star[j].enabled = true;
					content_list[i].image_star[j].sprite = Resources.Load<Sprite>("Sprite/Battle/star_on");
				}
				else 
				{
					content_list[i].image_star[j].enabled = true;
					content_list[i].image_star[j].sprite = Resources.Load<Sprite>("Sprite/Battle/star_off");
				}
			}
		}
	}
	
	//-------------------------------------------------------
	string GetProgressText(int achievement_idx)
	{
		var str_progress = string.Empty;
		var clear_condition = 0;
		
		// Only rows that are not completed call this, so indexing the tier table with progress
		// stays in range.
		switch(achievement_idx)
		{
		case (int)ACHIEVEMENT.사령관:
			clear_condition = g.gl.AchievementClearCondition[achievement_idx][g.gl.Achievement[achievement_idx].progress];
			// Clamp with the value as its own minimum only caps it at the goal. Against a goal of
			// 10, a level of 12 shows 10/10 and a level of 7 shows 7/10. 사령관 reads the level of
			// g.gl.UserBuilding[0, 0].
			str_progress = string.Format("{0}/{1}", Mathf.Clamp(g.gl.UserBuilding[0, 0].level, g.gl.UserBuilding[0, 0].level, clear_condition), clear_condition);
			break;
		case (int)ACHIEVEMENT.전랑:
			// 전랑 rows show no progress text.
			str_progress = string.Empty;
			break;
		case (int)ACHIEVEMENT.개척자:
			var _value = 0;
			// 개척자 counts the user's GFC buildings at level 2 or higher.
			for(var i = 0; i < g.gl.UserBuildingNum[0]; i++)
			{
				if( g.gl.UserBuilding[0, i].model == (int)BUILDINGMODEL.GFC && 
				    g.gl.UserBuilding[0, i].level >= 2)
				{
					_value++;
				}
			}
			clear_condition = g.gl.AchievementClearCondition[achievement_idx][g.gl.Achievement[achievement_idx].progress];
			str_progress = string.Format("{0}/{1}", Mathf.Clamp(_value, _value, clear_condition), clear_condition);
			break;
		case (int)ACHIEVEMENT.정복자:
			var _star = 0;
			// Campaign stars are summed from index 1, leaving entry 0 out.
			for(var i = 1; i < g.gl.Campaign.Length; i++)
				_star += g.gl.Campaign[i].star;
			// The tier value is taken as a percentage of 150 stars: 50 needs 75 stars. The int
			// cast truncates, so 33 gives 49.
			clear_condition = (int)(150f * (g.gl.AchievementClearCondition[achievement_idx][g.gl.Achievement[achievement_idx].progress] / 100f));
			
			str_progress = string.Format("{0}/{1}", Mathf.Clamp(_star, _star, clear_condition), clear_condition);
			break;
		default:
			clear_condition = g.gl.AchievementClearCondition[achievement_idx][g.gl.Achievement[achievement_idx].progress];
			str_progress = string.Format("{0}/{1}", Mathf.Clamp(g.gl.Achievement[achievement_idx].value, g.gl.Achievement[achievement_idx].value, clear_condition), clear_condition);
			break;
		}
		
		return str_progress;
	}
	
	//-------------------------------------------------------
	int GetAchievementReward(int achievement_idx)
	{
		var reward_medal = 0;
		// The reward is for the next tier, progress + 1, so it must be read before progress is
		// incremented.
		var progress = g.gl.Achievement[achievement_idx].progress + 1;
		
		switch(achievement_idx)
		{
        // 사령관 pays 10, 20 and 50 for tiers 1 to 3 and 0 after that. 개척자 and 정복자 pay 10, 20, 30 and
        // 50 for tiers 1 to 4.
        case (int)ACHIEVEMENT.사령관:
				if(progress == 1)
					reward_medal = 10;
				else if(progress == 2)
					reward_medal = 20;
				else if(progress == 3)
					reward_medal = 50;
			break;
		case (int)ACHIEVEMENT.개척자:
			if(progress == 1)
				reward_medal = 10;
			else if(progress == 2)
				reward_medal = 20;
			else if(progress == 3)
				reward_medal = 30;
			else if(progress == 4)
				reward_medal = 50;
			break;
		case (int)ACHIEVEMENT.정복자:
			if(progress == 1)
				reward_medal = 10;
			else if(progress == 2)
				reward_medal = 20;
			else if(progress == 3)
				reward_medal = 30;
			else if(progress == 4)
				reward_medal = 50;
			break;
		default:
			// Other achievements pay ten medals per tier number: at progress 2, tier 3 is claimed
			// for 30.
			reward_medal = progress * 10;
			break;
		}
		
		return reward_medal;
	}
	
	//-------------------------------------------------------
	public void RequestAccept(int achievement_idx)
	{
		// A negative index is ignored, so nothing is sent for it.
		if(achievement_idx < 0)
			return;

		this.request_achievement_idx = achievement_idx;
		
		request_idx = REQUEST.ACCEPT_REWARD;
		// Sends the achievement index, the tier being claimed and the user's login fields,
		// separated by a backtick and a space.
		var send_data = string.Format("{0}` {1}` {2}` {3}",
			request_achievement_idx,
			g.gl.Achievement[achievement_idx].progress + 1,
			g.gl.UserID, 
            g.gl.Passwd);
		
		RequestToServer("user_detail/reward_achievement.php", send_data);
	}
	
	//-------------------------------------------------------
	public void OnTouchClose()
	{
		if(g.gl != null)
			g.gl.PlaySound_menu_close_cancel();

		// Balances the increment in Start before the panel is destroyed.
		g.vc_count--;
		g.gmui.updateDirectionLight();
		Destroy(this.gameObject);
	}
	
	//-------------------------------------------------------
	protected override void ResponseFromServer(string content)
	{
		if(request_idx == REQUEST.ACCEPT_REWARD)
		{
			// Only the last field of the reply is checked for the success token.
			string[] strResult = System.Text.RegularExpressions.Regex.Split(content, "` ");
			if(strResult[strResult.Length - 1].Equals("reward_achievement_ok"))
			{
				// The reward is computed before progress++, so it matches the tier sent by
				// RequestAccept.
				g.gl.User[0].medal += GetAchievementReward(request_achievement_idx);
				g.gl.Achievement[request_achievement_idx].progress++;
				// The new-achievement flag and the money bar are refreshed because claiming
				// changes what is still claimable.
				g.gl.IsNewAchievement = g.IsAchievementClaimable();
				
				g.moneyVC.updateMoneyVC();
				g.moneyVC.updateNewMark();
				
				UpdateView();
			} else {
				ShowNetworkErrorMsg(content);
			}
		}
	}
}

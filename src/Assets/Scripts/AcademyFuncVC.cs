/*
 * Runs the panel where the player trains doctors in a building. OpenVC shows the panel, and
 * setBuildingInfo picks one of three states (idle, training, ready to collect) from
 * doctor_end_time and DoctorEduSecond. A run starts in one of two ways. Paying gold goes through
 * OnTouchEducation; paying medals goes through OnTouchInstant, whose confirmation returns through
 * closeMessageYes. Both paths end in EducateDoctor, which posts to the server, and
 * ResponseFromServer applies the confirmed costs and timer to the user data and redraws. OpenVC
 * and CloseVC must stay paired because each adjusts g.vc_count.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Text.RegularExpressions;

using TG;
using TGDate;
using TGExtensions;

public class AcademyFuncVC : NetworkObject
{	
	/// <summary>
	/// Gold price of one training run. It is also converted into the medal price of an instant run
	/// that has not started yet.
	/// </summary>
	public const int DoctorEduCost = 2000;
	
	public Building bldg;
	
	public Button btn_education;
	public Button btn_instant;
	public Button btn_collect;
	
	public Text text_bldgLevel;
	public Text text_bldgName;
	public Text text_education;
	public Text text_instant;
	public Text text_collect;
	
	public RectTransform cur_edu_fill;
	public RectTransform max_edu_fill;
	
	public Image image_eduEffect;
	
	public Text text_eduTime;
	public Image image_eduTimeIcon;
	public Text text_ownedDoctor;
	
	public Text text_eduCost;
	public Text text_instantCost;
	
	/// <summary>
	/// Chooses which payload EducateDoctor sends and how ResponseFromServer applies the result. It
	/// is set right before every EducateDoctor call.
	/// </summary>
	private bool is_instant = false;
	/// <summary>
	/// Medal price shown on the instant button. setBuildingInfo, OnTouchInstant and
	/// updateEducationGuage each recalculate it, so it is only current after one of them has run.
	/// </summary>
	private int instant_medal = 0;
	private bool is_developing = false;
	
	/// <summary>
	/// ResponseFromServer acts only when this is EDUCATE_DOCTOR_1, so a response that arrives
	/// before EducateDoctor has run is ignored.
	/// </summary>
	private REQUEST request_idx = REQUEST.EDUCATE_DOCTOR;
	
	/// <summary>
	/// Fraction of the training period already elapsed; it sets the width of the progress fill.
	/// </summary>
	private float edu_value;
	
	enum REQUEST
	{
		EDUCATE_DOCTOR,
		EDUCATE_DOCTOR_1,
		EDUCATE_DOCTOR_2,
	}
	
	//##################################################################################################
	void Start() {
	}
	
	//-------------------------------------------------------
	public void OpenVC()
	{
		// Without a building there is no model or level to look up names and production, so the
		// panel stays closed.
		if(bldg == null)
			return;
		
		this.gameObject.SetActive(true);
		
		setBuildingInfo();
		
		// CloseVC counts this down again, so every open must be matched by exactly one close.
		g.vc_count++;
		g.gmui.updateDirectionLight();
	}
	
	//-------------------------------------------------------
	void setBuildingInfo()
	{
		text_bldgLevel.text = bldg.level.ToString();
		text_bldgName.text = g.gl.BuildingName[bldg.model];
		
		text_education.text = g.sub_lang.getString("education");
		text_instant.text = g.sub_lang.getString("instant");
		text_collect.text = g.sub_lang.getString("collect");
		
		// The cost colours are reset first because the red warnings further down are only ever set
		// in this method, never cleared.
		text_eduCost.color = Color.white;
		text_instantCost.color = Color.white;
		
		// Default button layout; each state below then shows the buttons it needs. If
		// doctor_end_time is positive but DoctorEduSecond is negative, neither inner branch runs
		// and this default stays, with the previous instant_medal.
		btn_education.gameObject.SetActive(false);
		btn_instant.gameObject.SetActive(true);
		btn_collect.gameObject.SetActive(false);
		
		// A positive end time means a training run exists. DoctorEduSecond then tells a running
		// run (above 0) from a finished one (exactly 0).
		if(g.gl.User[0].doctor_end_time > 0)
		{
			if(g.gl.DoctorEduSecond > 0)
			{
				// While a run is in progress, the instant price covers only the remaining seconds,
				// with no gold part.
				instant_medal = g.SecondToMedal(g.gl.DoctorEduSecond);
				btn_education.gameObject.SetActive(true);
				SetGui.SetButtonDisable(btn_education);
				SetGui.SetButtonEnable(btn_instant);
				
				updateEducationGuage();
			}
			else if(g.gl.DoctorEduSecond == 0)
			{
				btn_collect.gameObject.SetActive(true);
				// Collecting is allowed only while the owned count is below max_doctor; otherwise
				// both buttons are disabled and the text shows "full".
				if(g.gl.User[0].doctor < g.gl.User[0].max_doctor)
				{
					SetGui.SetButtonEnable(btn_collect);
					SetGui.SetButtonDisable(btn_instant);
					
					text_eduTime.text = g.sub_lang.getString("ready");
				}
				else
				{
					SetGui.SetButtonDisable(btn_collect);
					SetGui.SetButtonDisable(btn_instant);
					
					text_eduTime.text = g.sub_lang.getString("full");
				}
				
				// Price of a whole new run: the gold cost converted to medals plus the full
				// period. production is multiplied by 3600, so it is counted in hours and passed
				// on in seconds; production 2 gives 7200 seconds.
				instant_medal = g.GoldToMedal(DoctorEduCost) + g.SecondToMedal(g.gl.Building[bldg.model, bldg.level].production * 3600);
				
				image_eduTimeIcon.gameObject.SetActive(false);
				text_eduTime.rectTransform.sizeDelta = new Vector2(text_eduTime.preferredWidth, text_eduTime.rectTransform.sizeDelta.y);
				 	
				image_eduEffect.gameObject.SetActive(false);
				// A finished run shows a full bar.
				cur_edu_fill.sizeDelta = max_edu_fill.sizeDelta;
			}
		}
		else
		{
			btn_education.gameObject.SetActive(true);
			if(g.gl.User[0].doctor < g.gl.User[0].max_doctor)
			{
				SetGui.SetButtonEnable(btn_education);
				SetGui.SetButtonEnable(btn_instant);
				
				text_eduTime.text = get_timer.getHourTimer(g.gl.Building[bldg.model, bldg.level].production * 3600);
			}
			else
			{
				SetGui.SetButtonDisable(btn_education);
				SetGui.SetButtonDisable(btn_instant);
				
				text_eduTime.text = g.sub_lang.getString("full");
			}
			
			instant_medal = g.GoldToMedal(DoctorEduCost) + g.SecondToMedal(g.gl.Building[bldg.model, bldg.level].production * 3600);
			
			image_eduTimeIcon.gameObject.SetActive(true);
			text_eduTime.rectTransform.sizeDelta = new Vector2(text_eduTime.preferredWidth, text_eduTime.rectTransform.sizeDelta.y);
			
			image_eduEffect.gameObject.SetActive(false);
			// The idle state shows an empty bar that keeps the full bar's height.
			cur_edu_fill.sizeDelta = new Vector2(0, max_edu_fill.sizeDelta.y);
		}
		
		text_ownedDoctor.text = string.Format("{0} : {1}/{2}",
				g.sub_lang.getString("owned"),
				g.gl.User[0].doctor,
				g.gl.User[0].max_doctor);
		
		text_eduCost.text = Currency.currency(DoctorEduCost);
		text_eduCost.rectTransform.sizeDelta = new Vector2(text_eduCost.preferredWidth, text_eduCost.rectTransform.sizeDelta.y);
		
		text_instantCost.text = Currency.currency(instant_medal);
		text_instantCost.rectTransform.sizeDelta = new Vector2(text_instantCost.preferredWidth, text_instantCost.rectTransform.sizeDelta.y);
		
		// A cost the user cannot afford turns red, or a darker red when its button is disabled.
		if(g.gl.User[0].gold < DoctorEduCost)
		{
			if(btn_education.interactable)
				text_eduCost.color = Color.red;
			else
				text_eduCost.color = new Color(0.65f, 0, 0);
		}
		
		if(g.gl.User[0].medal < instant_medal)
		{
			if(btn_instant.interactable)
				text_instantCost.color = Color.red;
			else
				text_instantCost.color = new Color(0.65f, 0, 0);
		}
	}
	
	//-------------------------------------------------------
	public void CloseVC()
	{
		g.gmui.academyFuncVCIndex = -1;
		g.vc_count--;
		g.gmui.updateDirectionLight();
		
		bldg = null;
		this.gameObject.SetActive(false);
	}
		
	//-------------------------------------------------------
	public void OnTouchClose()
	{
		if(g.gl != null)
			g.gl.PlaySound_menu_close_cancel();
		
		g.gmui.academyFuncVCIndex = -1;
		CloseVC();
	}
	
	//-------------------------------------------------------
	public void OnTouchEducation()
	{	
		// The first argument is the gold shortfall: with 1500 gold and a cost of 2000 it is 500.
		// Training starts here, with no medal top-up, only when IfLackOfResources returns false.
		if(!IfLackOfResources((DoctorEduCost - g.gl.User[0].gold), 0, 0))
		{
			is_instant = false;
			EducateDoctor();
		}
	}
	
	//-------------------------------------------------------
	public void OnTouchInstant()
	{
		// A run in progress costs medals for its remaining seconds only. Otherwise the price of a
		// full new run is used, the same as in setBuildingInfo.
		is_developing = false;
		if(g.gl.DoctorEduSecond > 0)
		{
			is_developing = true;
			instant_medal = g.SecondToMedal(g.gl.DoctorEduSecond);
		} else {
			instant_medal = g.GoldToMedal(DoctorEduCost) + g.SecondToMedal(g.gl.Building[bldg.model, bldg.level].production * 3600);
		}
		
		if(g.gl.User[0].medal < instant_medal) {
			showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
		} else {
			// DisplayMedal has to be set here because EducateDoctor sends it once message 57 is
			// confirmed in closeMessageYes.
			g.DisplayMedalTimer = 0;
			if(is_developing)
				g.DisplayMedalTimer = g.gl.DoctorEduSecond;
			
			g.DisplayMedal = instant_medal;
			showMessageBox(4, 57);
		}
	}
	
	//-------------------------------------------------------
	public void EducateDoctor()
	{
		if(is_instant)
		{
			// Fields are joined by a backtick and a space, the separator ResponseFromServer also
			// splits on. The instant payload carries the medal price and zeros in the two top-up
			// fields; the gold payload has 0 first, then RequiredMedal and LackGold.
			var send_data = string.Format("{0}` {1}` {2}` {3}` {4}",
				g.DisplayMedal,
				0,
				0,
				g.gl.UserID,
				g.gl.Passwd);
			
			request_idx = REQUEST.EDUCATE_DOCTOR_1;
			RequestToServer("building/educate_doctor_2.php", send_data);
		}
		else
		{
			var send_data = string.Format("{0}` {1}` {2}` {3}` {4}",
				0,
				g.RequiredMedal,
				g.LackGold,
				g.gl.UserID,
				g.gl.Passwd);
			
			request_idx = REQUEST.EDUCATE_DOCTOR_1;
			RequestToServer("building/educate_doctor_2.php", send_data);
		}
	}
	
	//-------------------------------------------------------
	public void OnTouchCollect()
	{
		if(g.gl != null)
			g.gl.PlaySound_doctor_collect();
		
		// Redraws after collecting so the state and the owned count reflect whatever
		// collectProduction changed.
		bldg.collectProduction();
		setBuildingInfo();
	}
	
	//-------------------------------------------------------
	public void updateEducationGuage()
	{
		// Elapsed share of the full period. With production 2 the period is 7200 seconds, and 1800
		// seconds remaining gives (7200 - 1800) / 7200 = 0.75, a fill three quarters of the max
		// width.
		edu_value = (g.gl.Building[bldg.model, bldg.level].production * 3600f - g.gl.DoctorEduSecond) / (g.gl.Building[bldg.model, bldg.level].production * 3600f);
		if(image_eduTimeIcon.gameObject.activeSelf == false)
			image_eduTimeIcon.gameObject.SetActive(true);
		
		if(image_eduEffect.gameObject.activeSelf == false)
			image_eduEffect.gameObject.SetActive(true);
		
		text_eduTime.text = get_timer.getHourTimer(g.gl.DoctorEduSecond);
		text_eduTime.rectTransform.sizeDelta = new Vector2(text_eduTime.preferredWidth, text_eduTime.rectTransform.sizeDelta.y);
		
		cur_edu_fill.sizeDelta = new Vector2(max_edu_fill.sizeDelta.x * edu_value, max_edu_fill.sizeDelta.y);
		
		instant_medal = g.SecondToMedal(g.gl.DoctorEduSecond);
		
		text_eduCost.text = Currency.currency(DoctorEduCost);
		text_eduCost.rectTransform.sizeDelta = new Vector2(text_eduCost.preferredWidth, text_eduCost.rectTransform.sizeDelta.y);
		
		text_instantCost.text = Currency.currency(instant_medal);
		text_instantCost.rectTransform.sizeDelta = new Vector2(text_instantCost.preferredWidth, text_instantCost.rectTransform.sizeDelta.y);
		
		// This also resets the colour when the price is affordable, because it runs repeatedly as
		// the price falls. Grey marks a disabled button.
		if(g.gl.User[0].medal < instant_medal)
		{
			if(btn_instant.interactable)
				text_instantCost.color = Color.red;
			else
				text_instantCost.color = new Color(0.65f, 0, 0);
		}
		else
		{
			if(btn_instant.interactable)
				text_instantCost.color = Color.white;
			else
				text_instantCost.color = new Color(0.65f, 0.65f, 0.65f);
		}
	}
	
	//-------------------------------------------------------
	public void completeEducationGuage()
	{
		// Rebuilding the whole panel lets it leave the training state once DoctorEduSecond reaches
		// 0.
		setBuildingInfo();
	}
	
	//-------------------------------------------------------
	protected override void closeMessageYes()
	{
		base.closeMessageYes();
		
		// MessageIndex tells which dialog was confirmed. 43 starts gold training once
		// g.RequiredMedal is affordable, 57 is the dialog opened by OnTouchInstant, and
		// FULL_USER_MEDAL closes this panel before calling LoadInAppVC.
		if(g.gl.MessageIndex == 43)
		{
			if(g.gl.User[0].medal < g.RequiredMedal)
				showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
			else
			{
				is_instant = false;
				EducateDoctor();
			}
		}
		else if(g.gl.MessageIndex == 57)
		{
			is_instant = true;
			EducateDoctor();
		}
		else if(g.gl.MessageIndex == MessageMgr.MessageText.FULL_USER_MEDAL)
		{
			CloseVC();
			LoadInAppVC();
		}
	}
	
	//-------------------------------------------------------
	protected override void ResponseFromServer(string content)
	{
		if(request_idx == REQUEST.EDUCATE_DOCTOR_1)
		{
			// The reply is split on the same separator as the request, and only its last field is
			// checked for the success token.
			string[] strResult = System.Text.RegularExpressions.Regex.Split(content, "` ");
			if(strResult[strResult.Length - 1].Equals("educate_doctor_ok"))
			{
				if(g.gl != null)
					g.gl.PlaySound_reward_collect();
				
				if(is_instant)
				{
					// Instant path: deduct the confirmed medals and mark the run as ending now, so
					// setBuildingInfo lands on the collect state.
					g.gl.User[0].medal -= g.DisplayMedal;
					g.gl.User[0].doctor_end_time = DateFunc.getTimeSince(g.gl.CurrentTime, 0);
					g.gl.DoctorEduSecond = 0;
					
					if(bldg.produce_guage != null)
						bldg.destroyProduceGuage();
					
					bldg.addCollectBalloon();
					setBuildingInfo();
				} else {
					// Gold path: apply the top-up, set the end time one full period ahead, and
					// derive the remaining seconds from it. Gold is added before the cost is
					// taken, so 1500 gold with LackGold 500 and a cost of 2000 ends at 0.
					g.gl.User[0].gold += g.LackGold;
					g.gl.User[0].iron += g.LackIron;
					g.gl.User[0].medal -= g.RequiredMedal;
					
					g.gl.User[0].doctor_end_time = DateFunc.getTimeSince(g.gl.CurrentTime, g.gl.Building[bldg.model, bldg.level].production * 3600);
					
					var interval = DateFunc.getTimeInterval(g.gl.CurrentTime, g.gl.User[0].doctor_end_time);
					g.gl.DoctorEduSecond = (int)interval;
					
					g.gl.User[0].gold -= DoctorEduCost;
					bldg.addProduceGuage();
					setBuildingInfo();
				}
				
				// Both paths change currency, so the money display is refreshed.
				g.moneyVC.updateMoneyVC();
			} else {
				ShowNetworkErrorMsg(content);
			}
		}
	}
}

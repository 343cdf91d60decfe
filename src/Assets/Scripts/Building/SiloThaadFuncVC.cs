/*
 * Drives a building panel for two building models: model 14 reads the silo fields (silo_num,
 * SiloOrderSecond) and model 15 the thaad fields (thaad_num, ThaadOrderSecond). The panel shows a
 * missile's reload state and offers either a gold order or an instant medal purchase. OpenVC
 * builds the preview model and fills the panel through setBuildingInfo. The buttons lead through
 * message boxes to closeMessageYes, which sets is_instant before calling OrderMissile.
 * OrderMissile sends the request, and ResponseFromServer applies the result to the shared g.gl
 * user and timer state and then redraws the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class SiloThaadFuncVC : NetworkObject {
	public Building bldg;
	
	public Transform model_parent;
	/// <summary>
	/// The preview instance under model_parent; setBuildingModel and CloseVC destroy it before it
	/// is replaced or dropped, so only one instance exists at a time.
	/// </summary>
	GameObject model;
	
	public Button btn_order;
	public Button btn_instant;
	
	public Text text_order;
	public Text text_instant;
	public Text textButtonOrderCost;
	public Text textButtonInstantCost;
	
	/// <summary>
	/// Gold prices for an order; OnTouchInstant and setBuildingInfo also convert them through
	/// g.GoldToMedal to build the instant medal price.
	/// </summary>
	public const int SiloMissileCost = 200000;
	public const int ThaadMissileCost = 100000;
	
	public Text text_bldgName;
	
	public RectTransform cur_reload_fill;
	public RectTransform max_reload_fill;
	public Image image_loadingEffect;
	public Text text_reloadTime;
	public Image image_reloadTimeIcon;
	
	float model_scale;
	int instant_medal;
	/// <summary>
	/// Chooses which payload OrderMissile builds and how ResponseFromServer charges the user, so it
	/// must be set before every OrderMissile call.
	/// </summary>
	bool is_instant;
	
	enum REQUEST {
		ORDER_SILO_THAAD,
		ORDER_SILO_THAAD_1
	};
	/// <summary>
	/// Only ORDER_SILO_THAAD_1 is assigned in this class; ResponseFromServer does nothing with a
	/// reply while request_idx holds any other value.
	/// </summary>
	REQUEST request_idx;
	
	/// <summary>
	/// True when a reload is already running, so the instant price covers only the remaining
	/// seconds and not the gold cost plus a full reload.
	/// </summary>
	bool is_developing;
	/// <summary>
	/// Fraction of the reload already elapsed. For example, production 2 gives 7200 seconds; with
	/// 1800 seconds left, (7200-1800)/7200 = 0.75, and the fill becomes three quarters of
	/// max_reload_fill's width.
	/// </summary>
	public float reload_value;

	void Start () {
	}
	
	/// <summary>
	/// Returns without showing anything if bldg is unset. Each OpenVC must be matched by one
	/// CloseVC so that g.vc_count stays balanced before updateDirectionLight reads it.
	/// </summary>
	public void OpenVC() {
		if(bldg == null)
			return;
		
		gameObject.SetActive(true);

		setBuildingModel();
		setBuildingInfo();
		g.vc_count++;
		g.gmui.updateDirectionLight();
	}
	
	/// <summary>
	/// The prefab path includes the current missile count, so the model shows the loaded or empty
	/// variant. For example, model 14, level 3 and silo_num 1 load
	/// "Prefabs/Building/building_14_3_1".
	/// </summary>
	void setBuildingModel() {
		
		model_scale = 110.0f;
		
		if(model != null) {
			Destroy(model);
			model = null;
		}
		
		if(bldg.model == 14) {
			model = Instantiate(Resources.Load<GameObject>(string.Format("Prefabs/Building/building_{0}_{1}_{2}", bldg.model, bldg.level, g.gl.User[0].silo_num))); 
		}
		else if(bldg.model == 15) {
			model = Instantiate(Resources.Load<GameObject>(string.Format("Prefabs/Building/building_{0}_{1}_{2}", bldg.model, bldg.level, g.gl.User[0].thaad_num))); 
		}
		
		model.transform.parent = model_parent;
		model.transform.localScale = new Vector3(model_scale, model_scale, model_scale);
		model.transform.localEulerAngles = new Vector3(0, 135, 0);
		model.transform.localPosition = Vector3.zero;
		
		g.gl.SetLayer(model, "UI");
	}
	
	/// <summary>
	/// Picks one of three states. Loaded (count above 0, timer 0): both buttons are disabled and
	/// the bar is full. Reloading (count 0, timer above 0): only instant is enabled and
	/// updateOrderGuage draws the bar. Otherwise idle: both buttons are enabled, the bar is empty
	/// and the full reload time is shown.
	/// </summary>
	void setBuildingInfo() {
		text_bldgName.text = bldg.name;
		
		text_order.text = g.sub_lang.getString("reload");
		text_instant.text = g.sub_lang.getString("instant");
		
		// Resetting to white first keeps a red colour from an earlier call from remaining once the
		// user can afford the price.
		textButtonOrderCost.color = Color.white;
		textButtonInstantCost.color = Color.white;
		
		if(bldg.model == 14) {
			if(g.gl.User[0].silo_num > 0 && g.gl.SiloOrderSecond == 0) {
				
				instant_medal = g.GoldToMedal(SiloMissileCost) + g.SecondToMedal(g.gl.Building[bldg.model, bldg.level].production * 3600);
				
				SetGui.SetButtonDisable(btn_instant);
				SetGui.SetButtonDisable(btn_order);
				
				image_reloadTimeIcon.gameObject.SetActive(false);
				text_reloadTime.text = g.sub_lang.getString("reloaded");
				// The text rect is resized to preferredWidth after each text change so that its
				// width fits the new string.
				text_reloadTime.rectTransform.sizeDelta = new Vector2(text_reloadTime.preferredWidth, text_reloadTime.rectTransform.sizeDelta.y);
				
				image_loadingEffect.gameObject.SetActive(false);
				cur_reload_fill.sizeDelta = max_reload_fill.sizeDelta;
			}
			else if(g.gl.User[0].silo_num == 0 && g.gl.SiloOrderSecond > 0) {
				instant_medal = g.SecondToMedal(g.gl.SiloOrderSecond);
				
				SetGui.SetButtonEnable(btn_instant);
				SetGui.SetButtonDisable(btn_order);
				
				updateOrderGuage();
			}
			else {
				instant_medal = g.GoldToMedal(SiloMissileCost) + g.SecondToMedal(g.gl.Building[bldg.model, bldg.level].production * 3600);
				
				SetGui.SetButtonEnable(btn_instant);
				SetGui.SetButtonEnable(btn_order);
				
				image_reloadTimeIcon.gameObject.SetActive(true);
				text_reloadTime.text = get_timer.getHourTimer(g.gl.Building[bldg.model, bldg.level].production * 3600);
				text_reloadTime.rectTransform.sizeDelta = new Vector2(text_reloadTime.preferredWidth, text_reloadTime.rectTransform.sizeDelta.y);
				
				image_loadingEffect.gameObject.SetActive(false);
				cur_reload_fill.sizeDelta = new Vector2(0, cur_reload_fill.sizeDelta.y);
			}
			
			textButtonOrderCost.text = Currency.currency(SiloMissileCost);
			textButtonOrderCost.rectTransform.sizeDelta = new Vector2(textButtonOrderCost.preferredWidth, textButtonOrderCost.rectTransform.sizeDelta.y);
			
			textButtonInstantCost.text = Currency.currency(instant_medal);
			textButtonInstantCost.rectTransform.sizeDelta = new Vector2(textButtonInstantCost.preferredWidth, textButtonInstantCost.rectTransform.sizeDelta.y);
			
			// A price the user can't cover is drawn red on an enabled button and dark red on a
			// disabled one.
			if(g.gl.User[0].gold < SiloMissileCost) {
				Debug.Log("ㅇㅕㄱㅣ");
				if(btn_order.interactable) {
					textButtonOrderCost.color = Color.red;
				}
				else {
				     textButtonOrderCost.color = new Color(0.65f, 0, 0);
				}
				
			}
			
			if(g.gl.User[0].medal < instant_medal) {
				
				if(btn_instant.interactable) {
					textButtonInstantCost.color = Color.red;
				}
				else {
				     textButtonInstantCost.color = new Color(0.65f, 0, 0);
				}
			}
		}
		else if(bldg.model == 15) {
			if(g.gl.User[0].thaad_num > 0 && g.gl.ThaadOrderSecond == 0) {
				
				instant_medal = g.GoldToMedal(ThaadMissileCost) + g.SecondToMedal(g.gl.Building[bldg.model, bldg.level].production * 3600);
				
				SetGui.SetButtonDisable(btn_instant);
				SetGui.SetButtonDisable(btn_order);
				
				image_reloadTimeIcon.gameObject.SetActive(false);
				text_reloadTime.text = g.sub_lang.getString("reloaded");
				text_reloadTime.rectTransform.sizeDelta = new Vector2(text_reloadTime.preferredWidth, text_reloadTime.rectTransform.sizeDelta.y);
				
				image_loadingEffect.gameObject.SetActive(false);
				cur_reload_fill.sizeDelta = max_reload_fill.sizeDelta;
			}
			else if(g.gl.User[0].thaad_num == 0 && g.gl.ThaadOrderSecond > 0) {
				instant_medal = g.SecondToMedal(g.gl.ThaadOrderSecond);
				
				SetGui.SetButtonEnable(btn_instant);
				SetGui.SetButtonDisable(btn_order);
				
				updateOrderGuage();
			}
			else {
				instant_medal = g.GoldToMedal(ThaadMissileCost) + g.SecondToMedal(g.gl.Building[bldg.model, bldg.level].production * 3600);
				
				SetGui.SetButtonEnable(btn_instant);
				SetGui.SetButtonEnable(btn_order);
				
				image_reloadTimeIcon.gameObject.SetActive(true);
				text_reloadTime.text = get_timer.getHourTimer(g.gl.Building[bldg.model, bldg.level].production * 3600);
				text_reloadTime.rectTransform.sizeDelta = new Vector2(text_reloadTime.preferredWidth, text_reloadTime.rectTransform.sizeDelta.y);
				
				image_loadingEffect.gameObject.SetActive(false);
				cur_reload_fill.sizeDelta = new Vector2(0, cur_reload_fill.sizeDelta.y);
			}
			
			textButtonOrderCost.text = Currency.currency(ThaadMissileCost);
			textButtonOrderCost.rectTransform.sizeDelta = new Vector2(textButtonOrderCost.preferredWidth, textButtonOrderCost.rectTransform.sizeDelta.y);
			
			textButtonInstantCost.text = Currency.currency(instant_medal);
			textButtonInstantCost.rectTransform.sizeDelta = new Vector2(textButtonInstantCost.preferredWidth, textButtonInstantCost.rectTransform.sizeDelta.y);
			
			if(g.gl.User[0].gold < ThaadMissileCost) {
				if(btn_order.interactable) {
					textButtonOrderCost.color = Color.red;
				}
				else {
				     textButtonOrderCost.color = new Color(0.65f, 0, 0);
				}
			}
			
			if(g.gl.User[0].medal < instant_medal) {
				
				if(btn_instant.interactable) {
					textButtonInstantCost.color = Color.red;
				}
				else {
				     textButtonInstantCost.color = new Color(0.65f, 0, 0);
				}
			}
			
		}
	}
	
	/// <summary>
	/// Clearing bldg means OpenVC needs a new building assigned before it shows the panel again.
	/// </summary>
	public void CloseVC() {
		
		g.vc_count--;
		g.gmui.updateDirectionLight();
		
		Destroy(model);
		model = null;
		bldg = null;
		
		gameObject.SetActive(false);
	}
	
	public void OnTouchClose() {
		// sound
		if(g.gl != null) {
			g.gl.PlaySound_menu_close_cancel();
		}
		
		CloseVC();
	}
	
	/// <summary>
	/// Passes the gold shortfall (cost minus gold, negative when gold is enough) to
	/// IfLackOfResources; the gold order is sent directly only when that returns false. For
	/// example, 150000 gold against the silo cost gives 50000.
	/// </summary>
	public void OnTouchOrder() {
		is_instant = false;
		
		if(bldg.model == 14) {
			if(!IfLackOfResources(SiloMissileCost - g.gl.User[0].gold, 0, 0)) {
				OrderMissile();
			}
		}
		else if(bldg.model == 15) {
			if(!IfLackOfResources(ThaadMissileCost - g.gl.User[0].gold, 0, 0)) {
				OrderMissile();
			}
		}
	}
	
	/// <summary>
	/// Recomputes the medal price from the current timers rather than reusing instant_medal.
	/// </summary>
	public void OnTouchInstant() {
		is_developing = false;
		
		if(bldg.model == 14) {
			if(g.gl.SiloOrderSecond > 0) {
				is_developing = true;
				
				instant_medal = g.SecondToMedal(g.gl.SiloOrderSecond);
			}
			else {
				instant_medal = g.GoldToMedal(SiloMissileCost) + g.SecondToMedal(g.gl.Building[bldg.model, bldg.level].production * 3600);
			}
		}
		else if(bldg.model == 15) {
			if(g.gl.ThaadOrderSecond > 0) {
				is_developing = true;
				instant_medal = g.SecondToMedal(g.gl.ThaadOrderSecond);
			}
			else {
				instant_medal = g.GoldToMedal(ThaadMissileCost) + g.SecondToMedal(g.gl.Building[bldg.model, bldg.level].production * 3600);
			}
		}
		
		// Without enough medals this opens the FULL_USER_MEDAL box, whose yes closes the panel and
		// opens the in-app view.
		if(g.gl.User[0].medal < instant_medal) {
			showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
		}
		else {
			// DisplayMedalTimer stays 0 for an idle building and holds the remaining seconds while
			// a reload is running.
			g.DisplayMedalTimer = 0;
			
			if(is_developing) {
				if(bldg.model == 14) {
					g.DisplayMedalTimer = g.gl.SiloOrderSecond;
				}
				else if(bldg.model == 15) {
					g.DisplayMedalTimer = g.gl.ThaadOrderSecond;
				}
			}

			g.DisplayMedal = instant_medal;
			// The yes answer to box 57 reaches closeMessageYes, which sets is_instant and orders.
			showMessageBox(4, 57);
		}
	}
	
	/// <summary>
	/// Both branches send six fields joined by "` " to the same endpoint: model, instant medals,
	/// required medals, lacking gold, user id and password. An instant order fills only the second
	/// field, and a gold order fills only the third and fourth.
	/// </summary>
	public void OrderMissile() {
		if(is_instant) {
			string SendData = string.Format("{0}` {1}` {2}` {3}` {4}` {5}", bldg.model, g.DisplayMedal, 0, 0, g.gl.UserID, g.gl.Passwd);
			request_idx = REQUEST.ORDER_SILO_THAAD_1;
			RequestToServer("building/order_silo_thaad_1.php", SendData);
		}
		else {
			string SendData = string.Format("{0}` {1}` {2}` {3}` {4}` {5}", bldg.model, 0, g.RequiredMedal, g.LackGold, g.gl.UserID, g.gl.Passwd);
			request_idx = REQUEST.ORDER_SILO_THAAD_1;
			RequestToServer("building/order_silo_thaad_1.php", SendData);
		}
	}
	
	/// <summary>
	/// Changes only the local count; no request is sent.
	/// </summary>
	public void OnTouchUse() {
		Debug.Log("OnTouchUse");
		
		if(bldg.model == 14) {
			g.gl.User[0].silo_num = 0;
		}
		else if(bldg.model == 15) {
			g.gl.User[0].thaad_num = 0;
		}
	}
	
	/// <summary>
	/// Draws the running reload: bar fill, remaining time and the instant price for the remaining
	/// seconds. Unlike setBuildingInfo, it also restores the price colour (white, or grey when
	/// disabled) when medals suffice.
	/// </summary>
	public void updateOrderGuage() {
		if(bldg.model == 14) {
			reload_value = (float)(g.gl.Building[bldg.model, bldg.level].production * 3600 - g.gl.SiloOrderSecond) / (float)(g.gl.Building[bldg.model, bldg.level].production * 3600);
			
			if(!image_reloadTimeIcon.gameObject.activeSelf) {
				image_reloadTimeIcon.gameObject.SetActive(true);
			}
			
			if(!image_loadingEffect.gameObject.activeSelf) {
				image_loadingEffect.gameObject.SetActive(true);
			}
			
			text_reloadTime.text = get_timer.getHourTimer(g.gl.SiloOrderSecond);
			text_reloadTime.rectTransform.sizeDelta = new Vector2(text_reloadTime.preferredWidth, text_reloadTime.rectTransform.sizeDelta.y);
			
			cur_reload_fill.sizeDelta = new Vector2(max_reload_fill.sizeDelta.x * reload_value, cur_reload_fill.sizeDelta.y);
			
			instant_medal = g.SecondToMedal(g.gl.SiloOrderSecond);
			
			textButtonInstantCost.text = Currency.currency(instant_medal);
			textButtonInstantCost.rectTransform.sizeDelta = new Vector2(textButtonInstantCost.preferredWidth, textButtonInstantCost.rectTransform.sizeDelta.y);
			
			if(g.gl.User[0].medal < instant_medal) {
				if(btn_instant.interactable) {
					textButtonInstantCost.color = Color.red;
				}
				else {
				     textButtonInstantCost.color = new Color(0.65f, 0, 0);
				}
			}
			else {
				if(btn_instant.interactable) {
					textButtonInstantCost.color = Color.white;
				}
				else {
				     textButtonInstantCost.color = new Color(0.65f, 0.65f, 0.65f);
				}
			}
		}
		else if(bldg.model == 15) {
			reload_value = (float)(g.gl.Building[bldg.model, bldg.level].production * 3600 - g.gl.ThaadOrderSecond) / (float)(g.gl.Building[bldg.model, bldg.level].production * 3600);
			
			if(!image_reloadTimeIcon.gameObject.activeSelf) {
				image_reloadTimeIcon.gameObject.SetActive(true);
			}
			
			if(!image_loadingEffect.gameObject.activeSelf) {
				image_loadingEffect.gameObject.SetActive(true);
			}
			
			text_reloadTime.text = get_timer.getHourTimer(g.gl.ThaadOrderSecond);
			text_reloadTime.rectTransform.sizeDelta = new Vector2(text_reloadTime.preferredWidth, text_reloadTime.rectTransform.sizeDelta.y);
			
			cur_reload_fill.sizeDelta = new Vector2(max_reload_fill.sizeDelta.x * reload_value, cur_reload_fill.sizeDelta.y);
			
			instant_medal = g.SecondToMedal(g.gl.ThaadOrderSecond);
			
			textButtonInstantCost.text = Currency.currency(instant_medal);
			textButtonInstantCost.rectTransform.sizeDelta = new Vector2(textButtonInstantCost.preferredWidth, textButtonInstantCost.rectTransform.sizeDelta.y);
			
			if(g.gl.User[0].medal < instant_medal) {
				if(btn_instant.interactable) {
					textButtonInstantCost.color = Color.red;
				}
				else {
				     textButtonInstantCost.color = new Color(0.65f, 0, 0);
				}
			}
			else {
				if(btn_instant.interactable) {
					textButtonInstantCost.color = Color.white;
				}
				else {
				     textButtonInstantCost.color = new Color(0.65f, 0.65f, 0.65f);
				}
			}
		}
	}
	
	/// <summary>
	/// The model is rebuilt as well as the info because the prefab path depends on the missile
	/// count.
	/// </summary>
	public void completeOrderGuage() {
		setBuildingModel();
		setBuildingInfo();
	}
	
	/// <summary>
	/// Acts on the box that was confirmed, found in g.gl.MessageIndex.
	/// </summary>
	protected override void closeMessageYes() {
		base.closeMessageYes();
		
		if(g.gl.MessageIndex == 43) {
			// Medals are checked again against g.RequiredMedal before the gold order is sent.
			if(g.gl.User[0].medal < g.RequiredMedal) {
				showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
			}
			else {
				is_instant = false;
				OrderMissile();
			}
		}
		else if(g.gl.MessageIndex == 57) {
			is_instant = true;
			OrderMissile();
		}
		else if(g.gl.MessageIndex == MessageMgr.MessageText.FULL_USER_MEDAL) {
			CloseVC();
			LoadInAppVC();
		}
	}
	
	/// <summary>
	/// Replies are split on "` ", and success is judged only by the last element; any other last
	/// element shows the raw content as a network error.
	/// </summary>
	protected override void ResponseFromServer (string content)
	{
		if(request_idx == REQUEST.ORDER_SILO_THAAD_1) {
			string[] result = Regex.Split(content, "` ");
			
			if(result[result.Length - 1].Equals("order_silo_thaad_ok")) {
				g.gl.PlaySound_build_upgrade();
				// Instant path: charges g.DisplayMedal and sets the count to 1. It removes the
				// gauge (while reloading) or the balloon (when idle) from the building stored at
				// the order index, refreshes that building's model, zeroes the timer and redraws
				// the panel.
				if(is_instant) {
					g.gl.User[0].medal -= g.DisplayMedal;
					
					if(bldg.model == 14) {
						g.gl.User[0].silo_num = 1;
						
						if(g.gl.SiloOrderSecond > 0) {
							g.bdm.building_list[g.gl.SiloOrderBuildingIndex].destroyProduceGuage();
						}
						else {
							g.bdm.building_list[g.gl.SiloOrderBuildingIndex].destroyCollectionBalloon();
						}

						
						g.bdm.building_list[g.gl.SiloOrderBuildingIndex].setBuildingModel();
						
						g.gl.SiloOrderSecond = 0;
						
						completeOrderGuage();
					}
					else if(bldg.model == 15) {
						g.gl.User[0].thaad_num = 1;
						
						if(g.gl.ThaadOrderSecond > 0) {
							g.bdm.building_list[g.gl.ThaadOrderBuildingIndex].destroyProduceGuage();
						}
						else {
							g.bdm.building_list[g.gl.ThaadOrderBuildingIndex].destroyCollectionBalloon();
						}
						
						g.bdm.building_list[g.gl.ThaadOrderBuildingIndex].setBuildingModel();
						
						g.gl.ThaadOrderSecond = 0;
						
						completeOrderGuage();
					}
					
				}
				else {
					
					// Gold path: adds LackGold, subtracts RequiredMedal and then the full cost.
					// For example, 150000 gold with LackGold 50000 and the silo cost ends at
					// 150000+50000-200000 = 0.
					g.gl.User[0].gold += g.LackGold;
					g.gl.User[0].medal -= g.RequiredMedal;
					
					// The reload starts at the full production time in seconds, production hours
					// times 3600.
					int max_second = g.gl.Building[bldg.model, bldg.level].production * 3600;
					
					if(bldg.model == 14) {
						g.gl.SiloOrderSecond = max_second;
						
						g.gl.User[0].gold -= SiloMissileCost;
					}
					else if(bldg.model == 15) {
						g.gl.ThaadOrderSecond = max_second;
						
						g.gl.User[0].gold -= ThaadMissileCost;
					}
					
					// The building swaps its collection balloon for a production gauge while the
					// reload runs.
					bldg.destroyCollectionBalloon();
					bldg.addProduceGuage();
					
					// setBuildingInfo sees count 0 with a timer above 0 and takes the reloading
					// branch; updateOrderGuage is then called again directly.
					setBuildingInfo();
					updateOrderGuage();
				}
				
				// Runs after either successful branch so that the money display shows the new gold
				// and medal totals.
				g.moneyVC.updateMoneyVC();
			}
			else {
				ShowNetworkErrorMsg(content);
			}
		}
	}
}

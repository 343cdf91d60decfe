/*
 * OpenVC reads bldg's current and next level from g.gl.Building and shows level, health, cost,
 * doctors and time. OnTouchUpgrade needs a free builder, then checks the resources and sends the
 * request; message-box answers come back through closeMessageYes, where a medal shortage leads to
 * the store instead. On upgrade_building_ok the local gold, iron and medals are adjusted by
 * g.LackGold, g.LackIron and g.RequiredMedal and the building upgrades itself.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

// a building's next level: what it gives, what it costs; Upgrade sends building/upgrade_building.php
public class BuildingUpgradeVC : NetworkObject
{
	[HideInInspector]
	public Building bldg;
	public Text textBuildingName;
	public Text textLevel;
	public Text textHp;
	public Image imageCost;
	public Text textCost;
	public Text textDoctor;
	public Text textTime;
	public Sprite[] spriteCost;

	enum REQUEST { UPGRADE_BUILDING }
	REQUEST request_idx;

	public virtual void OpenVC()
	{
		// bldg must be set before OpenVC, and its level plus one must exist in the building table.
		Global.building_data next = g.gl.Building[bldg.model, bldg.level + 1];
		gameObject.SetActive(true);

		textBuildingName.text = g.gl.BuildingName[bldg.model];
		textLevel.text = string.Format("{0} > {1}", bldg.level, bldg.level + 1);
		textHp.text = string.Format("{0} > {1}", Currency.currency(g.gl.Building[bldg.model, bldg.level].health), Currency.currency(next.health));
		// Models 2 and 8 cost gold (sprite 0), all others iron (sprite 1); OnTouchUpgrade makes
		// the same split.
		imageCost.sprite = spriteCost[bldg.model == 2 || bldg.model == 8 ? 0 : 1];
		textCost.text = Currency.currency(next.build_iron);
		textDoctor.text = Currency.currency(next.upgrade_doctor);
		textTime.text = get_timer.getHourTimer(next.build_time);

		g.vc_count++;
		g.gmui.updateDirectionLight();
	}

	public void CloseVC()
	{
		g.vc_count--;
		g.gmui.updateDirectionLight();
		gameObject.SetActive(false);
	}

	public void OnTouchClose()
	{
		if (g.gl != null) g.gl.PlaySound_menu_close_cancel();
		CloseVC();
	}

	public void OnTouchUpgrade()
	{
		// With every builder busy, the touch opens the builder purchase instead.
		if (g.gl.User[0].builder >= g.gl.User[0].max_builder)
		{
			g.gmui.onClickBuilderPlus();
			return;
		}

		Global.building_data next = g.gl.Building[bldg.model, bldg.level + 1];
		if (bldg.model == 2 || bldg.model == 8)
		{
			// The lack is passed as needed minus held: 500 needed and 300 held gives 200.
			if (!IfLackOfResources(next.build_iron - g.gl.User[0].gold, 0, next.upgrade_doctor - g.gl.User[0].doctor)) UpgradeBuildingOk();
		}
		else
		{
			if (!IfLackOfResources(0, next.build_iron - g.gl.User[0].iron, next.upgrade_doctor - g.gl.User[0].doctor)) UpgradeBuildingOk();
		}
	}

	void UpgradeBuildingOk()
	{
		// The lacking gold and iron are sent summed as one number, after the building idx and the
		// medals.
		string _str = string.Format("{0}` {1}` {2}` {3}` {4}", bldg.idx, g.RequiredMedal, g.LackGold + g.LackIron, g.gl.UserID, g.gl.Passwd);
		request_idx = REQUEST.UPGRADE_BUILDING;
		RequestToServer("building/upgrade_building.php", _str);
	}

	protected override void closeMessageYes()
	{
		base.closeMessageYes();

		if (g.gl.MessageIndex == MessageMgr.MessageText.BUILDING_START)
		{
			// Too few medals replaces the confirmation with a FULL_USER_MEDAL question, whose yes
			// closes this screen and opens the store.
			if (g.gl.User[0].medal < g.RequiredMedal) { showMessageBox(MessageMgr.MessageType.YES_NO, MessageMgr.MessageText.FULL_USER_MEDAL); return; }
			UpgradeBuildingOk();
		}
		else if (g.gl.MessageIndex == MessageMgr.MessageText.FULL_USER_MEDAL)
		{
			CloseVC();
			LoadInAppVC();
		}
	}

	protected override void ResponseFromServer(string content)
	{
		if (request_idx == REQUEST.UPGRADE_BUILDING)
		{
			string[] token = Regex.Split(content, "` ");
			if (token[token.Length - 1].Equals("upgrade_building_ok"))
			{
				g.gl.PlaySound_build_upgrade();
				// Local resources change only after upgrade_building_ok: the lacking amounts are
				// added and the medals taken.
				g.gl.User[0].gold += g.LackGold;
				g.gl.User[0].iron += g.LackIron;
				g.gl.User[0].medal -= g.RequiredMedal;

				bldg.upgradeBuilding();
				CloseVC();
			}
			else
			{
				ShowNetworkErrorMsg(content);
			}
		}
	}
}

/*
 * Holds one alliance member row's widgets and forwards its three buttons (view, send doctor, ban)
 * to the matching AllianceVC method six parents above rt. Each passes the row's GameObject name,
 * parsed as an integer.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TGDate;
using TGExtensions;

public class AllianceMemberContent : MonoBehaviour
{
	public RectTransform rt;
	public Image image_background;
	public Text text_member_name;
	public Text text_win_count;
	public Text text_defeat_count;
	public Text text_gold_wing_count;
	public Text text_silver_wing_count;
	public Text text_receive_doctor_count;
	public Text text_send_doctor_count;
	public Text[] text_language;
	
	public Button button_ban_player;
	public Button button_send_doctor;
	public Button button_view_other;

	//--------------------------------------------------
	public void OnTouchViewOtherUser()
	{
		// The row's name must be a plain integer and the six-level parent chain must end at the
		// AllianceVC, or these calls throw.
		rt.parent.parent.parent.parent.parent.parent.GetComponent<AllianceVC>().ViewOtherUser(int.Parse(this.name));
	}
	
	//--------------------------------------------------
	public void OnTouchSendDoctor()
	{
		rt.parent.parent.parent.parent.parent.parent.GetComponent<AllianceVC>().SendDoctor(int.Parse(this.name));	
	}
	
	//--------------------------------------------------
	public void OnTouchBanPlayer()
	{
		rt.parent.parent.parent.parent.parent.parent.GetComponent<AllianceVC>().BanPlayer(int.Parse(this.name));
	}
}

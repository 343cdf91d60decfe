/*
 * Holds one alliance row's widgets. Its join button parses the row's GameObject name as an integer
 * and passes it to JoinAlliance on the AllianceVC six parents above rt.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TGDate;
using TGExtensions;

public class AllianceContent : MonoBehaviour
{
	public RectTransform rt;
	public Image image_symbol;
	public Text text_alliance_name;
	public Text text_master_name;
	public Text text_gold_wing_count;
	public Text text_silver_wing_count;
	public Text text_alliance_member_count;
	public Text[] text_language;
	
	public Button button_join;

	//--------------------------------------------------
	public void OnTouchJoin()
	{
		rt.parent.parent.parent.parent.parent.parent.GetComponent<AllianceVC>().JoinAlliance(int.Parse(this.name));
	}
}

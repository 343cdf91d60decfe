/*
 * Forwards a tap, after the +/- sound when g.gl exists, to the parent AttackListVC with this
 * RectTransform and the displayed number.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttackListCampaignContent : MonoBehaviour {
	public Button button_campaign;
	public Image[] image_star;
	public Image image_lock;
	public Text campaign_num;
	public Text campaign_name;
	AttackListVC avc;

	public void OnTouchButton() {
		if(avc == null)
			avc = GetComponentInParent<AttackListVC>();

		/* 사운드 */
		if(g.gl != null) {
			g.gl.PlaySound_button_plus_minus();		// 효과음 - +- 버튼
		}
		/* e 사운드 */

		avc.TouchCampaignContentButton(GetComponent<RectTransform>(), int.Parse(campaign_num.text));
	}
}

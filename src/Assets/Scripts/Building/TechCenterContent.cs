/*
 * Holds a tech center entry's UI images and texts; on touch it plays a menu sound, then selects
 * the unit numbered by its GameObject name.
 */
using UnityEngine;
using UnityEngine.UI;

public class TechCenterContent : MonoBehaviour {
	
	public Image img;
	public Image image_unit;
	public Image image_unit_lock;
	public Text unit_required_level;
	public Image image_level;
	public Text text_level;
	public Image image_time_bar_background;
	public Image image_time_bar;
	public Text text_remain_time;
	
	public void OnTouchButton() {
		// 터치
		if(g.gl != null) {
			g.gl.PlaySound_menu_select_ok();
		}
		
		// A GameObject named "3" selects unit 3; a non-numeric name makes int.Parse throw before
		// SelectUnit runs.
		int i = int.Parse(name);
		g.tech_center_vc.SelectUnit(i, false);
	}
}

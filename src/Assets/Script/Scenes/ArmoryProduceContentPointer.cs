/*
 * Handles a tap on a defender entry: it plays a select sound, maps the object's numeric name to
 * its index in the armory defender list, punches the entry's scale, then selects that index.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ArmoryProduceContentPointer : MonoBehaviour {
	public Image	image_defender_count;
	public Text		defender_count;
	public Text		defender_cost;
	public Image	defender_image;

	public Image	defender_cost_icon;
	public Image	defender_lock;
	public Text		defender_required_level;

	public void OnTouchButton() {
		if( g.gl!=null )
			g.gl.PlaySound_menu_select_ok();

		Transform		my_prefab = transform;
		int				my_prefab_model = int.Parse(my_prefab.name);
		// If no entry matches the parsed name, index 0 is selected.
		int				real_idx = 0;
		for(int i=0; i<g.armory_vc.DefenderList.Length; i++) {
			if( my_prefab_model == g.armory_vc.DefenderList[i] ) {
				real_idx = i;
				break;
			}
		}

		// Stops running tweens and resets the scale so repeated taps don't stack the punch.
		my_prefab.DOKill(false);
		my_prefab.localScale = Vector3.one;
		my_prefab.DOPunchScale(Vector3.one/20, 0.2f, 10, 1);

		g.armory_vc.SelectDefender( real_idx );
	}
}

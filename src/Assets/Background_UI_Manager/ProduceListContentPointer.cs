/*
 * Handles a tap on a bomber in the selectable list. It plays a sound, and during the tutorial it
 * either jumps to step 21 or blocks the tap. It then punches the entry's scale and calls
 * SelectBomber with the model parsed from the object's name, passing true when that model is
 * already selected.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ProduceListContentPointer : MonoBehaviour {

	public Text bomber_name;
	public Text bomber_level;
	public Text bomber_cost;

	public Image bomber_image;
	public Image bomber_cost_icon;
	public Image bomber_lock;
	public Text bomber_required_level;

	public void OnTouchButton() {
		// 공장 생산 튜토리얼중에는 다른 폭격기를 선택하지 못하도록 막는다.
		if (g.gl != null) {
			g.gl.PlaySound_menu_select_ok();

			if (g.gl.TutorialOn) {
					if (g.gl.TutorialIdx < 21) {
						g.gl.TutorialIdx = 21;
						g.tutorial.updateView();
					} else {
						return;
					}
			}
		}

		Transform tr = this.transform;

		int model = int.Parse(tr.name);
		
		// Stopping the running tween and resetting scale keeps rapid taps from stacking the punch.
		tr.DOKill(false);
		tr.localScale = Vector3.one;
		tr.DOPunchScale( Vector3.one / 20f, 0.2f, 10, 1f );

		if (g.bomber_factory_vc.SelectedBomber == model) {
			g.bomber_factory_vc.SelectBomber(model, true);
		} else {
			g.bomber_factory_vc.SelectBomber(model, false);
		}
	}
}

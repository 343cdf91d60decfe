/*
 * A selectable list card for one bomber, whose background sprite is itself the selection state:
 * index 1 of g.bm.sprite_prefab_scroll_content means selected, index 0 means not. A tap toggles
 * the card and plays a punch-scale tween. Selecting writes the bomber index to g.bm.SelectedBomber
 * and resets the previously selected card in g.bm.unit_list. Deselecting writes -1. EnableUI dims
 * the card to alpha 0.3 and turns off its Button, or restores full alpha.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class AircraftScrollContent : MonoBehaviour {
	/// <summary>
	/// Alpha used by EnableUI(false). The colours' RGB is kept.
	/// </summary>
	const float TRANSPARENCY = 0.3f;

	public RectTransform rt;
	public RectTransform graph_background;
	public RectTransform graph_bar;

	public Image content_background;
	public Image bomber_background;
	public Image bomber_image;
	public Image level_background;
	public Image image_tech;
	public Image image_model_bomb;

	public Image[] symbols;

	public Text bomber_level;
	public Text bomber_name;
	public Text bomb_count;
	public Text attack;
	public Text defence;

	/// <summary>
	/// Ignored while BomberFlightCount is zero or below, or when the background shows neither
	/// sprite.
	/// </summary>
	public void OnTouchSelectFighter() {
		if(g.bm.BomberFlightCount <= 0)
			return;
		
		// While TutorialOn is set, a selected card cannot be deselected.
		if(content_background.sprite == g.bm.sprite_prefab_scroll_content[1]) {
			/*wiki - 계정생성-튜토리얼 */
			if(g.gl != null && g.gl.TutorialOn == true)
				return;
			/*e wiki*/
			content_background.sprite = g.bm.sprite_prefab_scroll_content[0];

			// Scale is reset and running tweens are killed first, so a quick second tap cannot
			// leave a half-finished punch as the new size.
			rt.localScale = Vector3.one;
			rt.DOKill();
			rt.DOPunchScale(Vector3.one / 10.0f, 0.2f, 10, 1);

			g.bm.SelectedBomber = -1;
		}
		else if(content_background.sprite == g.bm.sprite_prefab_scroll_content[0]) {
			/* wiki - 계정생성-튜토리얼 */
			if(g.gl != null && g.gl.TutorialOn) {
				// During the tutorial, selecting works only at step 27, and it moves the tutorial
				// to step 28.
				if(g.gl.TutorialIdx != 27)
					return;

				g.gl.TutorialIdx = 28;
				g.tutorial.updateView();
			}
			/*e wiki*/
			g.bm.PastSelectedBomber = g.bm.SelectedBomber;
			content_background.sprite = g.bm.sprite_prefab_scroll_content[1];

			rt.localScale = Vector3.one; 
			rt.DOKill();
			rt.DOPunchScale(Vector3.one / 10.0f, 0.2f, 10, 1);

			if(g.gl != null) {
				// The GameObject name is the card's position. With g.gl set it maps through
				// SortedBomberIndex, so name "2" with SortedBomberIndex[2] = 5 selects bomber 5.
				// int.Parse throws on a non-numeric name.
				g.bm.SelectedBomber = (g.bm.SortedBomberIndex[int.Parse(gameObject.name)]);
			}
			else {
				g.bm.SelectedBomber = int.Parse(gameObject.name);
			}
					
			// A negative GetPrefabIndex result means no card was found, and nothing is reset.
			if(g.bm.SelectedBomber != g.bm.PastSelectedBomber && g.bm.PastSelectedBomber >= 0) {
				int index = g.bm.GetPrefabIndex(g.bm.PastSelectedBomber);

				if(index >= 0)
				    g.bm.unit_list[index].content_background.sprite = g.bm.sprite_prefab_scroll_content[0];
			}
		}
	}

	/// <summary>
	/// Only alpha changes. bomber_image, image_tech, image_model_bomb and bomber_level are not
	/// touched.
	/// </summary>
	public void EnableUI(bool is_enable) {
		if(is_enable) {
			content_background.sprite = g.bm.sprite_prefab_scroll_content[0];

			content_background.color = new Color(content_background.color.r, content_background.color.g, content_background.color.b, 1.0f);
			bomber_background.color = new Color(bomber_background.color.r, bomber_background.color.g, bomber_background.color.b, 1.0f);
			level_background.color = new Color(level_background.color.r, level_background.color.g, level_background.color.b, 1.0f);

			for (int i = 0;i < symbols.Length;i++)
				symbols[i].color = new Color(symbols[i].color.r, symbols[i].color.g, symbols[i].color.b, 1.0f);

			bomber_name.color = new Color(bomber_name.color.r, bomber_name.color.g, bomber_name.color.b, 1.0f);
			bomb_count.color = new Color(bomb_count.color.r, bomb_count.color.g, bomb_count.color.b, 1.0f);
			attack.color = new Color(attack.color.r, attack.color.g, attack.color.b, 1.0f);
			defence.color = new Color(defence.color.r, defence.color.g, defence.color.b, 1.0f);
		}
		else {
			content_background.sprite = g.bm.sprite_prefab_scroll_content[0];

			content_background.color = new Color(content_background.color.r, content_background.color.g, content_background.color.b, TRANSPARENCY);
			bomber_background.color = new Color(bomber_background.color.r, bomber_background.color.g, bomber_background.color.b, TRANSPARENCY);
			level_background.color = new Color(level_background.color.r, level_background.color.g, level_background.color.b, TRANSPARENCY);

			for (int i = 0; i < symbols.Length; i++)
				symbols[i].color = new Color(symbols[i].color.r, symbols[i].color.g, symbols[i].color.b, TRANSPARENCY);

			bomber_name.color = new Color(bomber_name.color.r, bomber_name.color.g, bomber_name.color.b, TRANSPARENCY);
			bomb_count.color = new Color(bomb_count.color.r, bomb_count.color.g, bomb_count.color.b, TRANSPARENCY);
			attack.color = new Color(attack.color.r, attack.color.g, attack.color.b, TRANSPARENCY);
			defence.color = new Color(defence.color.r, defence.color.g, defence.color.b, TRANSPARENCY);
		}

		GetComponent<Button>().enabled = is_enable;
	}
}

/*
 * Represents one entry in a factory's current production queue, showing a bomber model and its
 * count as text such as "X 3". The minus button lowers that count. At zero it either cancels the
 * bomber already in production or removes the entry and closes up the rest of the queue. After
 * each change the whole on-screen queue is compared with the factory's saved order to set the
 * order and instant buttons. Holding the button repeats the decrement through a coroutine until
 * TouchUpMinus stops it. The GameObject's name holds the entry's queue index.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CurrentProduceContentPointer : MonoBehaviour {

	public Image image_bomber;
	public Image image_time_bar_background;
	public Image image_time_bar;
	public Image image_warning;

	public Text text_bomber_count;
	public Text text_remain_time;
	/// <summary>
	/// Bomber model index, used to read stats from g.gl.Bomber and to match against the saved
	/// production_model.
	/// </summary>
	private int model;
	public int Model {
		get { return model; }
		set { model = value; }
	}

	public void OnTouchMinusButton() {
		// 공장 생산 튜토리얼중에는 다른 폭격기를 선택하지 못하도록 막는다.
		if (g.gl != null) {
			if (g.gl.TutorialOn) {
				return;
			}
			g.gl.PlaySound_button_plus_minus ();
		}

		bool is_change = false;
		// The count is read back from the label by stripping the "X " prefix, so "X 3" gives 3 and
		// then 2.
		int bomber_count = int.Parse(text_bomber_count.text.Replace("X ", string.Empty));
		bomber_count--;
		// A press at zero leaves is_change false, so totals are not reduced and the repeat is
		// stopped below.
		if (bomber_count < 0) {
			bomber_count = 0;
		} else {
			is_change = true;
		}

		if (bomber_count == 0) {
			// Index 0 with produce_time above zero is the bomber being built now, so it goes
			// through CancelFirstBomber instead of being removed here.
			if (int.Parse(this.name) == 0 && 
			    g.gl.UserBomberFactory[g.bomber_factory_vc.FactoryArrIdx].produce_time > 0) {
				is_change = false;
				g.bomber_factory_vc.CancelFirstBomber();
			} else {
				g.bomber_factory_vc.current_produce.RemoveAt(int.Parse(this.name));

				// Renaming keeps every name equal to its list index; removing index 1 of three
				// leaves entries at x = 0 and x = 120.
				for (int i = 0; i < g.bomber_factory_vc.current_produce.Count; i++) {
					g.bomber_factory_vc.current_produce[i].name = i.ToString();
					RectTransform instanceRect = g.bomber_factory_vc.current_produce[i].GetComponent<RectTransform>();
					instanceRect.anchoredPosition = Vector2.zero;
					instanceRect.anchoredPosition = new Vector2(instanceRect.anchoredPosition.x + (120f * i), instanceRect.anchoredPosition.y);
				}

				// Scroll content width is 120 per remaining entry.
				g.bomber_factory_vc.current_produce_scroll_layer.sizeDelta = 
					new Vector3(120f * g.bomber_factory_vc.current_produce.Count, 
					            g.bomber_factory_vc.current_produce_scroll_layer.rect.height);

				Destroy(this.gameObject);
			}
		} else {
			text_bomber_count.text = string.Format("X {0}", bomber_count);
			Image img_background = this.GetComponent<Image>();

			// 생산목록에는 없지만, 현재생산목록 update시 이미지색상을 수정하지 전에
			// production_count를 계산하면서 arrayIndexOutOfRange 에러가 발생하는 문제점 수정
			if (g.gl.UserBomberFactory[g.bomber_factory_vc.FactoryArrIdx].production_count.Count <= int.Parse(this.name)) {
				img_background.sprite = g.bomber_factory_vc.produce_list_sprite[0];
				img_background.color = new Color(img_background.color.r, img_background.color.g, img_background.color.b, 1f);
			} 
			else if (this.Model != g.gl.UserBomberFactory[g.bomber_factory_vc.FactoryArrIdx].production_model[int.Parse(this.name)]) {
				img_background.sprite = g.bomber_factory_vc.produce_list_sprite[0];
				img_background.color = new Color(img_background.color.r, img_background.color.g, img_background.color.b, 1f);
			} 
			else if (bomber_count != g.gl.UserBomberFactory[g.bomber_factory_vc.FactoryArrIdx].production_count[int.Parse(this.name)]) {
				img_background.sprite = g.bomber_factory_vc.produce_list_sprite[0];
				img_background.color = new Color(img_background.color.r, img_background.color.g, img_background.color.b, 1f);
			} 
			else {
				img_background.sprite = g.bomber_factory_vc.produce_list_sprite[2];
				img_background.color = new Color(img_background.color.r, img_background.color.g, img_background.color.b, 0.8f);
			}
		}

		bool is_different_produce = false;
		// Marks the queue as changed when its length, or any entry's model or count, differs from
		// the saved order.
		if (g.gl.UserBomberFactory[g.bomber_factory_vc.FactoryArrIdx].production_count.Count != g.bomber_factory_vc.current_produce.Count) {
			is_different_produce = true;
		} else {
			for(int i = 0; i < g.bomber_factory_vc.current_produce.Count; i++) {
				if(g.bomber_factory_vc.current_produce[i].Model != 
				   g.gl.UserBomberFactory[g.bomber_factory_vc.FactoryArrIdx].production_model[i]) {
					is_different_produce = true;
					break;
				}

				if (int.Parse(g.bomber_factory_vc.current_produce[i].text_bomber_count.text.Replace("X ", string.Empty)) != 
				    g.gl.UserBomberFactory[g.bomber_factory_vc.FactoryArrIdx].production_count[i]) {
					is_different_produce = true;
					break;
				}
			}
		}

		// Order is enabled only for a changed queue. Instant is enabled only when the queue is
		// unchanged and production is running.
		SetGui.SetButton(g.bomber_factory_vc.button_order, is_different_produce);
		if (g.gl.UserBomberFactory[g.bomber_factory_vc.FactoryArrIdx].produce_time > 0) {
			SetGui.SetButton(g.bomber_factory_vc.button_instant, !is_different_produce);
		} else {
			SetGui.SetButton(g.bomber_factory_vc.button_instant, false);
		}

		if(is_change) {
			// Subtracts one bomber's population, time and gold at the player's current level for
			// this model.
			g.bomber_factory_vc.UpdateTotalCapacity(-g.gl.Bomber[this.Model, g.gl.UserBomberLevel[this.Model]].population);
			g.bomber_factory_vc.UpdateTotalTime(-g.gl.Bomber[this.Model, g.gl.UserBomberLevel[this.Model]].producing_time);
			g.bomber_factory_vc.UpdateTotalCost(-g.gl.Bomber[this.Model, g.gl.UserBomberLevel[this.Model]].producing_gold);

			// Only the first press starts the repeat; calls coming from TouchRepeat do not start
			// another one.
			if (is_pressed_button == false) {
				is_pressed_button = true;
				StartCoroutine ("TouchRepeat");
			}
		} else {
			TouchUpMinus();
		}
	}

	private bool is_pressed_button;
	public void TouchUpMinus() {
		is_pressed_button = false;

		StopCoroutine ("TouchRepeat");
	}

	public void Warning() {
		// Restarting makes a new warning begin its fade from zero.
		StopCoroutine ("WarningCoroutine");
		StartCoroutine ("WarningCoroutine");
	}
	// 경고 보여주는 연출
	IEnumerator WarningCoroutine () {

			image_warning.color = new Color(image_warning.color.r, image_warning.color.g, image_warning.color.b, 0f);
			// Alpha rises by 0.1 per frame for ten frames, then falls by the same steps, then is
			// forced back to zero.
			for(int i = 0; i < 10; i++) {
				image_warning.color = new Color(image_warning.color.r, image_warning.color.g, image_warning.color.b, image_warning.color.a + 0.1f);
				yield return null;
			}
			
			for (int i = 0; i < 10; i++) {
				image_warning.color = new Color(image_warning.color.r, image_warning.color.g, image_warning.color.b, image_warning.color.a - 0.1f);
				yield return null;
			}
		image_warning.color = new Color(image_warning.color.r, image_warning.color.g, image_warning.color.b, 0f);
	}

	IEnumerator TouchRepeat() {
		// Waits 0.5 s, then decrements every 0.1 s; it ends only through StopCoroutine.
		yield return new WaitForSeconds(0.5f);
		while (true) {
			OnTouchMinusButton();
			yield return new WaitForSeconds(0.1f);
		}
	}
}

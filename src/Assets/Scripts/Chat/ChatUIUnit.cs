/*
 * One chat entry view that fills its name, message and date texts, sets its anchored position and
 * plays a fade animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatUIUnit : MonoBehaviour {

	public Text textUserName;
	public Text textMessage;
	public Text textDate;
	public Image imageBackground;

	private RectTransform rectTr;
	private Animator animator;

	private bool is_init = false;

	void Awake() {
		rectTr = GetComponent<RectTransform>();
		animator = GetComponent<Animator>();

		is_init = true;
	}

	void OnEnable() {
	}

	public void updateView(string username, string message, string date) {
		textUserName.text = username;
		textMessage.text = message;
		textDate.text = date;
	}

	public void SetAnchoredPosition(float x, float y) {
		rectTr.anchoredPosition = new Vector2(x, y);
	}

	public void Fade() {
		// Runs only after Awake has cached the Animator. Resetting first clears any unconsumed
		// Fade trigger before setting it again.
		if (is_init) {
			animator.ResetTrigger("Fade");
			animator.SetTrigger("Fade");
		}
	}
}

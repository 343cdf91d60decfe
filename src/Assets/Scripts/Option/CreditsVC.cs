/*
 * Shows the localized credits text when the panel starts and destroys its own object when closed.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsVC : MonoBehaviour {
	public Text textCredits;

	void Start() {
		textCredits.text = g.sub_lang.getString("credits_message");
	}

	public void OnTouchClose() {
		Destroy(gameObject);
	}
}

/*
 * Fills the tutorial offer's three texts from the language table; start turns the tutorial on at
 * step 0, skip only marks it done, and either then refreshes the tutorial view and removes this
 * offer.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialVC : MonoBehaviour
{
	public Text textMessage;
	public Text textStart;
	public Text textSkip;

	void Start()
	{
		textMessage.text = g.sub_lang.getString("tutorial_message");
		textStart.text = g.sub_lang.getString("tutorial_start");
		textSkip.text = g.sub_lang.getString("tutorial_skip");
	}

	public void OnTouchStart()
	{
		g.gl.PlaySound_menu_select_ok();
		g.gl.TutorialOn = true;
		g.gl.TutorialIdx = 0;
		g.tutorial.updateView();
		Destroy(gameObject);
	}

	public void OnTouchSkip()
	{
		g.gl.PlaySound_menu_close_cancel();
		g.gl.TutorialDone = 1;
		g.tutorial.updateView();
		Destroy(gameObject);
	}
}

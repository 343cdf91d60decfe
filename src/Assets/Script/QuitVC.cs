/*
 * A quit-confirmation dialog: Start fills its three labels with localized strings, OnTouchQuit
 * calls Application.Quit, and OnTouchClose destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuitVC : MonoBehaviour {
    public Text textMessage;
    public Text textCancel;
    public Text textQuit;

	// Use this for initialization
	void Start ()
    {
        textMessage.text = g.sub_lang.getString("quit_message");
       textCancel.text = g.sub_lang.getString("cancel");
       textQuit.text = g.sub_lang.getString("quit");
	}

    public void OnTouchQuit() {
        Application.Quit();
    }

    public void OnTouchClose() {
        Destroy(gameObject);
    }
}

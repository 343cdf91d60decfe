/*
 * Handles app-level events. Escape toggles a quit dialog made from a prefab. Pausing schedules a
 * local notification, and resuming cancels it and refreshes the clipboard. Music is paused or
 * resumed only in the listed scenes.
 */
using UnityEngine;

public class AppDelegateListener : MonoBehaviour {
	private GameObject quit_vc_prefab;
	private GameObject quit_vc;

	void Start() {
		quit_vc_prefab = Resources.Load<GameObject> ("Prefabs/Misc/QuitVC");
	}

	void Update () {
		if (quit_vc_prefab == null)
			return;

		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (quit_vc == null) {
				quit_vc = Instantiate(quit_vc_prefab);
			} else {
				Destroy (quit_vc);
			}
		}
	}

	void OnApplicationPause(bool value) {
		if (g.gl == null)
			return;
		// Pauses during an in-app purchase are ignored, so the purchase flow triggers no
		// notification, clipboard or music change.
		if (g.gl.IsInAppPurchase)
			return;
		if (value) {
			if (Application.loadedLevelName.Equals("GameMain")
			    || Application.loadedLevelName.Equals("Battle")) {
				Debug.Log ("ADD NOTI");
				NotificationManager.addLocalNotification ();
			}
		} else if (!value) {
			NotificationManager.cancelLocalNotification ();
			ClipboardManager.updateClipboard ();
		} 
		if (value) {
			if(Application.loadedLevelName.Equals("Title")
				|| Application.loadedLevelName.Equals("GameMain")
				|| Application.loadedLevelName.Equals("Battle")) {
				g.gl.PauseMusic();
			}
		} else if (!value) {
			if(Application.loadedLevelName.Equals("Title")
				|| Application.loadedLevelName.Equals("GameMain")
			   || Application.loadedLevelName.Equals("Battle")) {
				g.gl.PlayMusic();
			}
		}
	}
}

/*
 * Asks the activity's Java methods to read or write the clipboard, and keeps the text passed to
 * unitySetClipboard in a static field that the getter returns.
 */
using UnityEngine;

public class ClipboardManager : MonoBehaviour {
	public static string _clipboard = null;

	void Start() {
		updateClipboard ();
	}

	public static void updateClipboard() {
		AndroidManager.curActivity.Call("javaGetClipboard");
	}

	public static  string clipboard {
		get {
			AndroidManager.curActivity.Call("javaGetClipboard");
			return _clipboard;
		}
		set {
			AndroidManager.curActivity.Call("javaSetClipboard", value);
			AndroidManager.curActivity.Call("javaGetClipboard");
		}
	}

	public void unitySetClipboard(string str) {
		_clipboard = str; 
	}
}

/*
 * Shows a short-lived toast whose text comes either from a string or from an index into
 * g.gl.MessageContent. UpdateView tints and sizes the frame to fit the text, then starts a
 * coroutine that fades the canvas group in, holds, fades out and destroys the object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SetToastBox : MonoBehaviour {
    public Text toastMessage;
    public Image frameImage;
    public RectTransform frameRect;
    public CanvasGroup cg;

    Color red_color = new Color(0.7f, 0.15f, 0.15f);
    Color blue_color = new Color(0f, 0.4f, 0.7f);
    /// <summary>
    /// A value of 0 gives the blue frame and any other value gives red; the string overload leaves
    /// the previous value in place.
    /// </summary>
    int toast_type;

    /// <summary>
    /// Seconds to hold at full opacity; the three-argument overload overwrites it.
    /// </summary>
    float toastTime = 0.5f;
	// Use this for initialization
	void Start () {
	
	}

	public void showToastBox(string toastMsg) {
        toastMessage.text = toastMsg;
        UpdateView();
    }

    public void showToastBox(int toastType, int toastIdx) {
        toast_type = toastType;
        toastMessage.text = g.gl.MessageContent[toastIdx];
        UpdateView();
    }

    public void showToastBox(int toastType, int toastIdx, float toastTime) {
        toast_type = toastType;
        toastMessage.text = g.gl.MessageContent[toastIdx];
        this.toastTime = toastTime;
        UpdateView();
    }

    public void UpdateView() {
        if (toast_type == 0) {
            frameImage.color = blue_color;
        } else {
            frameImage.color = red_color;
        }
        // The width is fixed and the height follows the text plus 40 units of padding, e.g. a
        // preferredHeight of 60 gives 100.
        frameRect.sizeDelta = new Vector2(360.0f, toastMessage.preferredHeight + 40.0f);
        StartCoroutine("startToast");
    }

    public void closeMessage() {
        Destroy(gameObject);
        StopCoroutine("startToast");
    }

    protected IEnumerator startToast() {
        // Ten 0.01 s waits raise alpha 0.1, 0.2 … 1.0.
        for (int i = 0; i < 10; i++) {
            yield return new WaitForSeconds(0.01f);
            cg.alpha = (i + 1) * 0.1f;
        }
        yield return new WaitForSeconds(toastTime);
        for (int i = 0; i < 10; i++) {
            yield return new WaitForSeconds(0.01f);
            // Alpha steps 1.0, 0.9 … 0.1, then closeMessage destroys the toast.
            cg.alpha = 1f - (i / 10f);
        }
        closeMessage();
    }
}

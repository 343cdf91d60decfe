/*
 * Runs a tutorial overlay. Two blocking panels fade to alpha 100/255 (about 0.39) over one second,
 * while a finger image repeats a press-and-swipe gesture for as long as the object exists.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class TutorialBattleBlockingVC : MonoBehaviour
{
	public Image[] image_blocking_panel;
	public Image image_finger_point;
	public Sprite[] sprite_finger_point;

	// Use this for initialization
	void Start ()
	{
		StartCoroutine (Init ());
		StartCoroutine (FingerAnimation ());
	}

	IEnumerator Init ()
	{
		yield return new AsyncOperation ();
		// Both panels are fading at the same time. The fade needs at least two panels in
		// image_blocking_panel.
		image_blocking_panel [0].DOFade (100f / 255f, 1f).SetEase (Ease.Linear);
		image_blocking_panel [1].DOFade (100f / 255f, 1f).SetEase (Ease.Linear);
	}

	IEnumerator FingerAnimation ()
	{
		// Each cycle shows sprite 0 at y -285 for 0.4 s, then sprite 1 for 0.2 s, then slides to y
		// 235 over 1 s. The wait matches the tween, so the next cycle snaps back only after the
		// finger arrives.
		while (true) {
			yield return null;

			image_finger_point.sprite = sprite_finger_point [0];
			image_finger_point.rectTransform.anchoredPosition = new Vector2 (image_finger_point.rectTransform.anchoredPosition.x, -285f);
			yield return new WaitForSeconds (0.4f);
			image_finger_point.sprite = sprite_finger_point [1];
			yield return new WaitForSeconds (0.2f);
			image_finger_point.rectTransform.DOAnchorPos (new Vector2 (image_finger_point.rectTransform.anchoredPosition.x, 235f), 1f).SetEase (Ease.Linear);
			yield return new WaitForSeconds (1f);
		}
	}
 }

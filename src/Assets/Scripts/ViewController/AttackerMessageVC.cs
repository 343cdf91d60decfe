/*
 * Opens a popup showing a stored message and nickname from g.gl with a scale, move and fade tween,
 * then closes it the same way and destroys it. OpenVC and OnTouchClose each adjust g.vc_count and
 * refresh g.gmui, so they must be paired.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class AttackerMessageVC : MonoBehaviour {

	public RectTransform frame;
	public CanvasGroup canvas;
	public Text textAttackerMessage;
	public Text textAttackerNickname;

	public Vector2 cc_pos;

	public string nickName_value = string.Empty;
	public string message_value = string.Empty;

	private float tween_time = 0.3f;

	public void OpenVC()
	{
		g.vc_count++;
		g.gmui.updateDirectionLight();
		cc_pos = Vector2.zero;
		
		frame.localPosition = cc_pos;
		frame.localEulerAngles = Vector3.zero;
		frame.localScale = Vector3.zero;
		canvas.alpha = 0.0f;
		
		UpdateView();
		
		// Scale takes 1.5 times tween_time, 0.45 seconds, while move and fade take 0.3.
		frame.DOScale(Vector3.one, tween_time*1.5f).SetEase(Ease.InQuart);
		frame.DOLocalMove(Vector2.zero, tween_time).SetEase(Ease.InQuart);
		DOTween.To(()=>canvas.alpha, x=>canvas.alpha = x, 1.0f, tween_time).SetEase(Ease.InQuart);
	}

	public void UpdateView()
	{
		textAttackerMessage.text = g.gl.AttackerMessage;
		textAttackerNickname.text = string.Format("From. {0}", g.gl.AttackerNickname);
	}

	public void OnTouchClose()
	{
		g.gl.AttackerNickname = null;
		g.gl.AttackerMessage = null;

		g.vc_count--;
		g.gmui.updateDirectionLight();
				
		// Input is cut off at once so the popup takes no touches during the 0.3-second close.
		canvas.interactable = false;
		canvas.blocksRaycasts = false;
		frame.DOScale(Vector3.zero, tween_time).SetEase(Ease.OutQuart);
		frame.DOLocalMove(cc_pos, tween_time).SetEase(Ease.OutQuart);
		DOTween.To(()=>canvas.alpha, x=>canvas.alpha = x, 0.0f, tween_time).SetEase(Ease.OutQuart).OnComplete(destroyAttackerMessage);
	}

	private void destroyAttackerMessage()
	{
		Destroy(gameObject);
	}
}

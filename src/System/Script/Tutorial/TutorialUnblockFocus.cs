/*
 * Highlights a tutorial target by reparenting the rt_Point marker onto a button or RectTransform
 * and starting three looping coroutines. One toggles the finger sprite and position, one turns the
 * focus ring a little each step, and one pulses the ring's scale. Each loop checks whether
 * rt_Point is active on every step. While it is inactive, the loops reset the finger position,
 * ring rotation and ring scale instead of animating, so hiding the marker pauses the effect. The
 * coroutines are started by name, and each start call adds another set of three.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class TutorialUnblockFocus : MonoBehaviour
{
	public RectTransform rt_Point;
	public RectTransform rt_Focus;
	public RectTransform rt_Finger;
	public Image imageFinger;
	public Sprite[] spriteFinger;
	public Vector2[] vectorFinger;

	/// <summary>
	/// Step length for the finger and rotation loops. The scale loop uses three times this value,
	/// 1.2 s.
	/// </summary>
	float tutorial_tween_time = 0.4f;

	public void startFocusAnimation (Button _btn)
	{
		initFocus (_btn);
        StartCoroutine("fingerTouchAnimation");
        StartCoroutine("focusRotateAnimation");
        StartCoroutine("focusScaleAnimation");
	}

    public void startBuildingFocusAnimation(RectTransform _rt)
    {
        initFocus(_rt);
        // The marker starts at scale zero in initFocus and grows to full size with an OutBack
        // ease.
        rt_Point.DOScale(Vector3.one, g.gmm.bldg_tween_time).SetEase(Ease.OutBack);
        StartCoroutine("fingerTouchAnimation");
        StartCoroutine("focusRotateAnimation");
        StartCoroutine("focusScaleAnimation");
    }

    /// <summary>
    /// Centres the marker on the button at 2.5 times the button's size. For example, a 100x40
    /// button gives a 250x100 marker.
    /// </summary>
    void initFocus (Button _btn)
	{
		rt_Point.transform.SetParent (_btn.transform);
        rt_Point.anchoredPosition = Vector2.zero;
		rt_Point.transform.localScale = Vector3.one;
        rt_Point.transform.localEulerAngles = Vector3.zero;
		Vector2 _size = _btn.GetComponent<RectTransform>().sizeDelta;
		rt_Point.sizeDelta = new Vector2(_size.x*2.5f, _size.y*2.5f);
        rt_Point.gameObject.SetActive(true);
    }

    /// <summary>
    /// Unlike the button version, this sets anchoredPosition to (1, 1), scale zero and a fixed
    /// 280x280 size. The marker stays invisible until it is scaled up.
    /// </summary>
    void initFocus(RectTransform _rt)
    {
        rt_Point.transform.SetParent(_rt.transform);
        rt_Point.anchoredPosition = Vector2.one;
        rt_Point.transform.localScale = Vector3.zero;
        rt_Point.transform.localEulerAngles = Vector3.zero;
		rt_Point.sizeDelta = new Vector2(280.0f, 280.0f);
        rt_Point.gameObject.SetActive(true);
    }

    /// <summary>
    /// The sprite is set before the counter advances, and the tween goes to the new index. Counter
    /// 0 shows sprite 0 and moves to vectorFinger[1], then counter 1 shows sprite 1 and moves to
    /// vectorFinger[0]. spriteFinger and vectorFinger each need at least two entries.
    /// </summary>
    IEnumerator fingerTouchAnimation()
    {
        int finger_cnt = 0;
        while (this.gameObject != null)
        {
            if (rt_Point.gameObject.activeSelf == true)
            {
                imageFinger.sprite = spriteFinger[finger_cnt];
                finger_cnt++;
                finger_cnt %= 2;
                if (finger_cnt == 0)
                {
                    rt_Finger.DOAnchorPos(vectorFinger[finger_cnt], tutorial_tween_time).SetEase(Ease.InOutSine);
                }
                else
                {
                    rt_Finger.DOAnchorPos(vectorFinger[finger_cnt], tutorial_tween_time).SetEase(Ease.InOutSine);
                }
            }else
            {
                finger_cnt = 0;
                rt_Finger.anchoredPosition = vectorFinger[finger_cnt];
            }
            yield return new WaitForSeconds(tutorial_tween_time);
        }
    }

    /// <summary>
    /// Each step adds 4 degrees to the ring's current z angle over 0.4 s, about 10 degrees per
    /// second, so the rotation keeps adding up.
    /// </summary>
    IEnumerator focusRotateAnimation()
    {
        float rot_z = 4;
        while (this.gameObject != null)
        {
            if (rt_Point.gameObject.activeSelf == true)
            {
                Vector3 rot = new Vector3(0.0f, 0.0f, rt_Focus.transform.localEulerAngles.z + rot_z);
                rt_Focus.DOLocalRotate(rot, tutorial_tween_time).SetEase(Ease.Linear);
	        }else
            {
                rt_Focus.transform.localEulerAngles = Vector3.zero;
            }
            yield return new WaitForSeconds(tutorial_tween_time);
        }
    }

    /// <summary>
    /// The ring pulses between scale 1.05 and 1 every 1.2 s. This loop also sets imageFinger.sprite
    /// from its own counter, so at those ticks both it and fingerTouchAnimation write the finger
    /// sprite.
    /// </summary>
    IEnumerator focusScaleAnimation()
    {
        int finger_cnt = 0;
        while(this.gameObject != null)
        {
            if(rt_Point.gameObject.activeSelf == true)
            {
                imageFinger.sprite = spriteFinger[finger_cnt];
                finger_cnt++;
                finger_cnt %= 2;
                if (finger_cnt == 0)
                {
                    rt_Focus.DOScale(Vector3.one, tutorial_tween_time * 3.0f).SetEase(Ease.InOutSine);
                }
                else
                {
                    rt_Focus.DOScale(new Vector3(1.05f, 1.05f, 1.05f), tutorial_tween_time * 3.0f).SetEase(Ease.InOutSine);
                }
            }else
            {
                finger_cnt = 0;
                rt_Focus.transform.localScale = Vector3.one;
            }
            yield return new WaitForSeconds(tutorial_tween_time * 3.0f);
        }
    }
}

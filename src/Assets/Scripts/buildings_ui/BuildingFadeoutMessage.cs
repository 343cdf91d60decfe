/*
 * Shows floating text that rises and fades above a building, then destroys itself. Either setText
 * (plain colour) or setResources (coloured "+ amount") is called after creation. Each sets the
 * text, fits the rect to it and starts a two-second move and fade, with destruction hooked to the
 * move tween.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BuildingFadeoutMessage : MonoBehaviour
{
	public RectTransform			_buildingFadeoutMessageRect;
	public Building					bldg;
	public CanvasGroup				canvas;
	public Text						textMessage;
	private float					rect_scale;

	public Color					color_text				= Color.white;
	/// <summary>
	/// These colours are chosen by setResources: type 0 medal, 1 gold, 2 iron, 3 doctor. Any other
	/// type falls back to color_text.
	/// </summary>
	public Color					color_medal				= new Color(60/255f, 180/255f, 250/255f);
	public Color					color_gold				= new Color(255/255f, 236/255f, 29/255f);
	public Color					color_iron				= new Color(200/255f, 200/255f, 200/255f);
	public Color					color_doctor			= new Color(245/255f, 180/255f, 255/255f);

	private float					msg_tween_time			= 2.0f;

	// Use this for initialization
	void Awake()
	{
	}

	void Start()
	{
		_buildingFadeoutMessageRect.anchoredPosition		= new Vector2(0.0f, 15.0f);
		_buildingFadeoutMessageRect.localEulerAngles		= Vector3.zero;
		_buildingFadeoutMessageRect.localScale				= Vector3.one;
	}

	public void setText(string value)
	{
		textMessage.color = color_text;

		textMessage.text = value;

		textMessage.rectTransform.sizeDelta 				= new Vector2(textMessage.preferredWidth, textMessage.rectTransform.sizeDelta.y);
		// The move targets local y 20 as an absolute position, not an offset from the current
		// position.
		textMessage.rectTransform.DOLocalMoveY(20.0f, msg_tween_time).OnComplete(destroyMessage);
		textMessage.DOFade(0.0f, msg_tween_time).SetEase(Ease.InQuart);
	}

	public void setResources(int type, int amount)
	{
		switch (type)
		{
		case 0:
			textMessage.color										= color_medal;
			break;
		case 1:
			textMessage.color										= color_gold;
			break;
		case 2:
			textMessage.color										= color_iron;
			break;
		case 3:
			textMessage.color										= color_doctor;
			break;
		default:
			textMessage.color										= color_text;
			break;
		}

		textMessage.text											= string.Format("+ {0}", Currency.currency(amount));

		// Resizing to preferredWidth after the text is set keeps the rect tight to the new string.
		textMessage.rectTransform.sizeDelta 						= new Vector2(textMessage.preferredWidth, textMessage.rectTransform.sizeDelta.y);
		textMessage.rectTransform.DOLocalMoveY(20.0f, msg_tween_time).OnComplete(destroyMessage);
		textMessage.DOFade(0.0f, msg_tween_time).SetEase(Ease.InQuart);
	}

	//////////////////////////////////////////////////////////////////////
	// etc
	//////////////////////////////////////////////////////////////////////
	void destroyMessage()
	{
		Destroy(gameObject);
	}
}

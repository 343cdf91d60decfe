/*
 * Builds a popup message box from the message index and group it reads from g.gl when Start runs.
 * It picks the sound, the visible buttons, the text area size, the text colour and the character
 * icon by group: 1 normal, 2 reject, 3 confirm, 4 medal. For group 4 it also fills the medal-cost
 * label, and for some indices a resource-amount label, from the g globals or the open in-app
 * screen. Callers then attach handlers with setFunction, setCloseFunction and setCancelFunction.
 * closeMessage destroys the box, sets g.DisplayMedalTimer to -1 so updateMedalValue stops changing
 * anything, and clears the g.gmui.msgBox registration that Start made.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public partial class MessageMgr : BaseObject {
    public RectTransform frame;
    public Text textMessage;
    public Button buttonMessage;
    public Button buttonOk;
    public Text textOk;
    public Button buttonCancel;
    public Text textCancel;
    public Button[] buttonClose;
    public Button buttonMedal;
    public Text textButtonMedal;
    public Image imageButtonMedal;
    public Text textLackOfResources;
    public Image imageLackOfResources;
    public RectTransform rectTextMessage1;
    public RectTransform rectTextMessage2;
    public Sprite[] spriteResources;
    public Sprite[] spriteCharacter;
    public Sprite spritePlane;
    public Sprite spriteSlot;
    public Sprite spriteAirport;
    public Image imageIcon;
    public Image imageIconIcbm;

    /// <summary>
    /// Cached copies of g.gl.MessageIndex and g.gl.MessageGroup, set at the top of updateView and
    /// used for every branch below.
    /// </summary>
    private int messageIdx = 0;
    private int messageType = 0;
    /// <summary>
    /// Both colours are fully opaque, since 255/255f is 1: a pale tone for normal text and orange
    /// for reject warnings.
    /// </summary>
    Color normal_color = new Color(224f/255f, 218f/255f, 168f/255f, 255/255f);
    Color warning_color = new Color(255f/255f, 134f/255f, 0/255f, 255/255f);

    /// <summary>
    /// If g.gl is null the box keeps its prefab state and is not registered with g.gmui.
    /// Registering in msgBox lets closeMessage clear the reference later.
    /// </summary>
    private void Start(){
        if (g.gl == null)
            return;

        if (g.gmui != null)
            g.gmui.msgBox = this;
        updateView();
    }

    /// <summary>
    /// Group selection comes first, then the icon, then the message text. Any group other than 1 to
    /// 4 changes no buttons or icon but still sets the text.
    /// </summary>
    void updateView(){
        messageIdx = g.gl.MessageIndex;
        messageType = g.gl.MessageGroup;

        textOk.text = g.sub_lang.getString("ok");
        textCancel.text = g.sub_lang.getString("cancel");

        if(messageType == 1) {//NORMAL
			g.gl.PlaySound_notice_message ();
            buttonMessage.gameObject.SetActive(true);
            buttonOk.gameObject.SetActive(false);
            buttonCancel.gameObject.SetActive(false);
            buttonMedal.gameObject.SetActive(false);
            textLackOfResources.gameObject.SetActive(false);
            // Single-button layouts (groups 1 and 2) use the rectTextMessage1 size. Two-button
            // layouts (groups 3 and 4) use rectTextMessage2.
            textMessage.rectTransform.sizeDelta = rectTextMessage1.sizeDelta;
            textMessage.color = normal_color;
        }else if(messageType == 2) {//REJECT
			g.gl.PlaySound_warning_sorry_reject_pop_up();
            buttonMessage.gameObject.SetActive(true);
            buttonOk.gameObject.SetActive(false);
            buttonCancel.gameObject.SetActive(false);
            buttonMedal.gameObject.SetActive(false);
            textLackOfResources.gameObject.SetActive(false);
            textMessage.rectTransform.sizeDelta = rectTextMessage1.sizeDelta;
            textMessage.color = warning_color;
        }else if(messageType == 3) {//CONFIRM
			g.gl.PlaySound_confirm_message ();
            buttonMessage.gameObject.SetActive(false);
            buttonOk.gameObject.SetActive(true);
            buttonCancel.gameObject.SetActive(true);
            buttonMedal.gameObject.SetActive(false);
            textLackOfResources.gameObject.SetActive(false);
            textMessage.rectTransform.sizeDelta = rectTextMessage2.sizeDelta;
            textMessage.color = normal_color;
        }else if(messageType == 4) {//MEDAL
			g.gl.PlaySound_confirm_message ();
            // Default medal-button position. The branches that also show the lack-of-resources
            // label move it to (200, 55) so both fit.
            buttonMedal.GetComponent<RectTransform>().anchoredPosition = new Vector2(90f, 55f);
            buttonMessage.gameObject.SetActive(false);
            buttonOk.gameObject.SetActive(false);
            buttonCancel.gameObject.SetActive(false);
            buttonMedal.gameObject.SetActive(true);
            textLackOfResources.gameObject.SetActive(false);
			textMessage.rectTransform.sizeDelta = rectTextMessage2.sizeDelta;
            textMessage.color = normal_color;

            if (messageIdx == 43) {
                buttonMedal.GetComponent<RectTransform>().anchoredPosition = new Vector2(200f, 55f);
                textLackOfResources.gameObject.SetActive(true);
                // Gold is checked before iron, so only one shortage is shown. If both are zero,
                // the label is shown but keeps its previous text and sprite.
                if(g.LackGold > 0) {
                    textLackOfResources.text = Currency.currency(g.LackGold);
                    // Setting the width to preferredWidth makes the rect fit the formatted number.
                    // The same pattern follows every text change below.
                    textLackOfResources.rectTransform.sizeDelta = new Vector2(textLackOfResources.preferredWidth, textLackOfResources.rectTransform.sizeDelta.y);
                    imageLackOfResources.sprite = spriteResources[1];
                }else if(g.LackIron > 0) {
                    textLackOfResources.text = Currency.currency(g.LackIron);
                    textLackOfResources.rectTransform.sizeDelta = new Vector2(textLackOfResources.preferredWidth, textLackOfResources.rectTransform.sizeDelta.y);
                    imageLackOfResources.sprite = spriteResources[2];
                }
                textButtonMedal.text = Currency.currency(g.RequiredMedal);
                textButtonMedal.rectTransform.sizeDelta = new Vector2(textButtonMedal.preferredWidth, textButtonMedal.rectTransform.sizeDelta.y);
                // The cost turns red when the first user's medal count is below the required
                // amount, for example 30 medals against 50 required.
                if(g.gl.User[0].medal < g.RequiredMedal) {
                    textButtonMedal.color = Color.red;
                }else {
                    textButtonMedal.color = Color.white;
                }
            }else if(messageIdx == 59 || messageIdx == 60 || messageIdx == 61) {
                buttonMedal.GetComponent<RectTransform>().anchoredPosition = new Vector2(200f, 55f);
                textLackOfResources.gameObject.SetActive(true);
                // inapp_vc is checked before inappBuilder_vc. If both are null, the label is
                // activated with no new text.
                if (g.inapp_vc != null) {
                    // Kind 0 shows a text cost from textCost, looked up by the item's count. It
                    // hides the medal image, centres the text and always uses white, so no medal
                    // check is made.
                    if (g.inapp_vc.inapp_items[g.inapp_vc.select_idx].kind == 0) {
                        textLackOfResources.text = Currency.currency(g.inapp_vc.inapp_items[g.inapp_vc.select_idx].amount);
                        textLackOfResources.rectTransform.sizeDelta = new Vector2(textLackOfResources.preferredWidth, textLackOfResources.rectTransform.sizeDelta.y);
                        imageLackOfResources.sprite = spriteResources[0];
                        textButtonMedal.text = g.inapp_vc.textCost[g.inapp_vc.inapp_items[g.inapp_vc.select_idx].count];
						textButtonMedal.rectTransform.sizeDelta = new Vector2(textButtonMedal.preferredWidth, textButtonMedal.rectTransform.sizeDelta.y);
                        textButtonMedal.rectTransform.anchoredPosition = Vector2.zero;
                        imageButtonMedal.gameObject.SetActive(false);
						textButtonMedal.color = Color.white;
                    } else if (g.inapp_vc.inapp_items[g.inapp_vc.select_idx].kind == 1) {
                        textLackOfResources.text = Currency.currency(g.inapp_vc.inapp_items[g.inapp_vc.select_idx].amount);
                        textLackOfResources.rectTransform.sizeDelta = new Vector2(textLackOfResources.preferredWidth, textLackOfResources.rectTransform.sizeDelta.y);
                        imageLackOfResources.sprite = spriteResources[1];
                        textButtonMedal.text = Currency.currency(g.inapp_vc.inapp_items[g.inapp_vc.select_idx].cost);
						textButtonMedal.rectTransform.sizeDelta = new Vector2(textButtonMedal.preferredWidth, textButtonMedal.rectTransform.sizeDelta.y);
                        if (g.gl.User[0].medal < g.DisplayMedal) {
                            textButtonMedal.color = Color.red;
                        } else {
                            textButtonMedal.color = Color.white;
                        }
                    } else if (g.inapp_vc.inapp_items[g.inapp_vc.select_idx].kind == 2) {
                        textLackOfResources.text = Currency.currency(g.inapp_vc.inapp_items[g.inapp_vc.select_idx].amount);
                        textLackOfResources.rectTransform.sizeDelta = new Vector2(textLackOfResources.preferredWidth, textLackOfResources.rectTransform.sizeDelta.y);
                        imageLackOfResources.sprite = spriteResources[2];
                        textButtonMedal.text = Currency.currency(g.inapp_vc.inapp_items[g.inapp_vc.select_idx].cost);
						textButtonMedal.rectTransform.sizeDelta = new Vector2(textButtonMedal.preferredWidth, textButtonMedal.rectTransform.sizeDelta.y);
						if (g.gl.User[0].medal < g.DisplayMedal) {
                            textButtonMedal.color = Color.red;
                        } else {
                            textButtonMedal.color = Color.white;
                        }
                    } else if (g.inapp_vc.inapp_items[g.inapp_vc.select_idx].kind == 3) {
                        textLackOfResources.text = Currency.currency(g.inapp_vc.inapp_items[g.inapp_vc.select_idx].amount);
                        textLackOfResources.rectTransform.sizeDelta = new Vector2(textLackOfResources.preferredWidth, textLackOfResources.rectTransform.sizeDelta.y);
                        imageLackOfResources.sprite = spriteResources[3];
                        textButtonMedal.text = Currency.currency(g.inapp_vc.inapp_items[g.inapp_vc.select_idx].cost);
						textButtonMedal.rectTransform.sizeDelta = new Vector2(textButtonMedal.preferredWidth, textButtonMedal.rectTransform.sizeDelta.y);
						if (g.gl.User[0].medal < g.DisplayMedal) {
                            textButtonMedal.color = Color.red;
                        } else {
                            textButtonMedal.color = Color.white;
                        }
                    }
                } else if (g.inappBuilder_vc != null) {
                    // Builder items of kind 4 always show "+1" with sprite 4. Any other kind
                    // leaves the labels untouched.
                    if (g.inappBuilder_vc.inapp_items[g.inappBuilder_vc.select_idx].kind == 4) {
                        textLackOfResources.text = "+1";
                        textLackOfResources.rectTransform.sizeDelta = new Vector2(textLackOfResources.preferredWidth, textLackOfResources.rectTransform.sizeDelta.y);
                        imageLackOfResources.sprite = spriteResources[4];
                        textButtonMedal.text = Currency.currency(g.inappBuilder_vc.inapp_items[g.inappBuilder_vc.select_idx].cost);
						textButtonMedal.rectTransform.sizeDelta = new Vector2(textButtonMedal.preferredWidth, textButtonMedal.rectTransform.sizeDelta.y);
						if (g.gl.User[0].medal < g.DisplayMedal) {
                            textButtonMedal.color = Color.red;
                        } else {
                            textButtonMedal.color = Color.white;
                        }
                    }
                }
            }else if(messageIdx == 57 || messageIdx == 64 || messageIdx == 65 || messageIdx == 117) { // medal value refreshing
                // The label is set directly here. updateMedalValue then repeats the same
                // formatting only while g.DisplayMedalTimer is not negative.
                textButtonMedal.text = Currency.currency(g.DisplayMedal);
                textButtonMedal.rectTransform.sizeDelta = new Vector2(textButtonMedal.preferredWidth, textButtonMedal.rectTransform.sizeDelta.y);
                if (g.gl.User[0].medal < g.DisplayMedal) {
                    textButtonMedal.color = Color.red;
                } else {
                    textButtonMedal.color = Color.white;
                }
                    updateMedalValue();
            }
        }

        // Groups 1, 3 and 4 use character sprite 0 by default. Reject index 65 uses sprite 3, and
        // medal index 64 uses sprite 2.
        if (messageType == 1)
            imageIcon.sprite = spriteCharacter[0];
        else if (messageType == 2)
        {
            imageIcon.sprite = spriteCharacter[1];
            if (messageIdx == 65)
                imageIcon.sprite = spriteCharacter[3];
        }
        else if (messageType == 3)
            imageIcon.sprite = spriteCharacter[0];
        else if (messageType == 4)
        {
            imageIcon.sprite = spriteCharacter[0];
            if (messageIdx == 64)
                imageIcon.sprite = spriteCharacter[2];
        }
        // For these indices the content is a format string filled with g.gl.MessageAdd. For
        // example, content "Need {0}" with MessageAdd "5" gives "Need 5".
        if (messageIdx == 14 || messageIdx == 28 || messageIdx == 43 || messageIdx == 96 || messageIdx == 166)
        {
            textMessage.text = string.Format(g.gl.MessageContent[messageIdx], g.gl.MessageAdd);
        }
        else if (messageIdx == 95)
        {
            // Index 95 swaps the character icon for the Icbm image and shows the content
            // unchanged.
            imageIcon.gameObject.SetActive(false);
            imageIconIcbm.gameObject.SetActive(true);
            textMessage.text = g.gl.MessageContent[messageIdx];
        }
        else if (messageIdx == 8 || messageIdx == 15)
        {
            // Indices 8 and 15 append MessageAdd on a new line under the content, with no format
            // placeholders.
            textMessage.text = string.Format("{0}\n{1}", g.gl.MessageContent[messageIdx], g.gl.MessageAdd);
        }
        else
            textMessage.text = g.gl.MessageContent[messageIdx];
    }

    /// <summary>
    /// Public so the medal label can be redrawn after g.DisplayMedal changes. A negative
    /// DisplayMedalTimer, as set by closeMessage, makes the call do nothing.
    /// </summary>
    public void updateMedalValue() {
        if (g.DisplayMedalTimer < 0)
            return;

        textButtonMedal.text = Currency.currency(g.DisplayMedal);
        textButtonMedal.rectTransform.sizeDelta = new Vector2(textButtonMedal.preferredWidth, textButtonMedal.rectTransform.sizeDelta.y);
        if (g.gl.User[0].medal < g.DisplayMedal) {
            textButtonMedal.color = Color.red;
        } else {
            textButtonMedal.color = Color.white;
        }
    }

    public void closeMessage() {
        // Unity's Destroy waits until the end of the frame, so the lines below still run on this
        // live component.
        Destroy(gameObject);
        g.DisplayMedalTimer = -1;
        if(g.gmui != null) g.gmui.msgBox = null;
    }

    public void setFunction(UnityEngine.Events.UnityAction _func) {
        // Reads g.gl.MessageGroup when called, not the cached messageType. Groups 3 and 4 bind OK
        // or the medal button, and other groups ignore the handler.
        if(g.gl.MessageGroup == 3) {
            // RemoveAllListeners drops earlier runtime listeners, so repeated calls leave only the
            // latest handler. Listeners set in the Inspector are kept.
            buttonOk.onClick.RemoveAllListeners();
            buttonOk.onClick.AddListener(_func);
        }else if(g.gl.MessageGroup == 4) {
            buttonMedal.onClick.RemoveAllListeners();
            buttonMedal.onClick.AddListener(_func);
        }
    }

    public void setCloseFunction(UnityEngine.Events.UnityAction _func) {
        // The same close handler is bound to the message button and to every close button.
        buttonMessage.onClick.RemoveAllListeners();
        buttonMessage.onClick.AddListener(_func);

        for (int i = 0; i < buttonClose.Length; i++)
        {
            buttonClose[i].onClick.RemoveAllListeners();
            buttonClose[i].onClick.AddListener(_func);
        }
    }
    public void setCancelFunction(UnityEngine.Events.UnityAction _func) {
        buttonCancel.onClick.RemoveAllListeners();
        buttonCancel.onClick.AddListener(_func);
    }
}

/*
 * Holds one laboratory tech entry's numbers, message text and UI references as public fields, with
 * no methods of its own. Other code fills these values, sets the texts and shows or hides the
 * images to reflect the entry's state.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class LaboratoryTechItem : MonoBehaviour {
    public RectTransform rt;
    public int idx;
    public int sort_idx;
    public int lab_lv;
    public int dev_doctor;
    public int dev_gold;
    public int dev_time;
    public int duration;
    public int count;
    public int type;
    public string msg;
    public CanvasGroup group;

    public Button btnItem;
    public Image imageUnAvailable;
    public Image imageAvailable;
    public Image imageAvailableMask;
    public Image imageDevelopingMask;
    public Image imageDevelopingBackground;
    public Image imageDevelopingFrame;
    public Image imageUsingFrame;
    public Image imageSelectedFrame;

    public Text textTopValue;
    public Text textBottomValue;
    public Text textRequiredLevelMsg;
}

/*
 * Unity component with no methods that holds values and UI references for one slot entry; other
 * code must fill and read these public fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameMainTechSlotItem : MonoBehaviour
{
    public RectTransform rt;

    public int idx;
    public int lab_lv;
    public int dev_doctor;
    public int dev_gold;
    public int dev_time;
    public int duration;
    public int count;
    public int type;
    public string msg;

    public Button btnItem;
    public Image imageAvailable;
    public Image imageDevelopingMask;
    public Image imageDevelopingBackground;
    public Image imageUsingFrame;
    public Text textTopValue;
    public Text textBottomValue;
}

/*
 * Holds one tech slot's state as public fields: its slot index, the tech value it carries, an
 * enabled flag that starts false, and button, image and text references that other code updates.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class LaboratoryTechSlotItem : MonoBehaviour {
    public RectTransform rt;
    public int slot_idx;
    public int tech;
    public bool enabled = false;

    public Button btnItem;
    public Image imageAvailableIcon;
    public Image imageDevelopingMask;
    public Image imageDevelopingBackground;
    public Image imageDevelopingFrame;
    public Image imageUsingFrame;

    public Text textTopValue;
    public Text textBottomValue;
}

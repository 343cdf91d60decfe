/*
 * Holds the UI references for one building upgrade unlock entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingUpgradeUnlockItem : MonoBehaviour {

    public Image imageLevel;
    public Text textLevel;
    public Image imageBackground;
    public Image imageIcon;
    public Text textItemCount;

}

/*
 * Holds a map panel's RectTransform and its campaign entry buttons.
 */
using UnityEngine;

public class AttackListMapContent : MonoBehaviour {
	public RectTransform rt;
	public AttackListCampaignContent[] buttons;
}

using System.Collections.Generic;
using UnityEngine;

public class InAppVC : NetworkObject
{
    public const int MEDAL = 0;
    public const int GOLD = 1;
    public const int IRON = 2;
    public const int DOCTOR = 3;
    public const int BUILDER = 4;

    public const int first = 0;
    public const int second = 1;
    public const int third = 2;
    public const int fourth = 3;
    public const int fifth = 4;

    public List<InAppScrollItem> inapp_items;
    public int select_idx = -1;
    public string[] textCost;
    public float[] credit_num;
    public int bonus_credit_percent;

    public Sprite[] spriteMedalItem;
    public Sprite[] spriteGoldItem;
    public Sprite[] spriteIronItem;
    public Sprite[] spriteDoctorItem;

    public void OpenVC()
    {
        g.inapp_vc = this;
        gameObject.SetActive(true);
    }
}

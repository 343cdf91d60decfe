/*
 * Fills one shop row's labels, sprite, amount and medal cost from its kind and count, reading the
 * player's stored resources. kind selects a branch for medal packs, gold, iron, doctor or builder,
 * and count selects the tier within that kind. Medal, gold, iron and doctor rows take their
 * sprites and pack data from inAppVC, while builder rows take theirs from inAppBuilderVC. The
 * matching reference must therefore be set before updateItem runs. InAppBuilderVC compares the
 * cost written here against the player's medals when the row is tapped.
 */
using UnityEngine;
using UnityEngine.UI;

public class InAppScrollItem : MonoBehaviour
{
    public InAppVC inAppVC;
    public InAppBuilderVC inAppBuilderVC;

    public RectTransform rect;
    public int kind;
    public int count;

    public string countName;
    public string packageName;
    public int bonusPercent;
    /// <summary>
    /// Quantity the row grants, recomputed on each updateItem call.
    /// </summary>
    public int amount;
    /// <summary>
    /// Price in medals; updateItem computes it for gold, iron and doctor rows, and for builder rows
    /// only when max_builder is 1 to 3.
    /// </summary>
    public int cost;


    public Button btnBuy;
    public Text textItemCountName;
    public Text textItemPackageName;
    public Image imageItem;
    public Image imageBonusAmount;
    public Text textBonusAmount;

    public Text textResources;

    public Image imageCost;
    public Text textCost;

	/// <summary>
	/// Cleared when the builder row reaches its last tier; while false, it suppresses the red
	/// colour used for an unaffordable price.
	/// </summary>
	public bool is_active = true;

    public void updateItem()
    {
        // Resets the cost label first, so a row refreshed in a different state doesn't keep an
        // earlier colour or hidden price image.
        imageCost.gameObject.SetActive(true);
        textCost.fontSize = 24;
        textCost.color = Color.white;

        if (kind == InAppVC.MEDAL)
        {
            if (count == InAppVC.first)
            {
                // Pack size comes from inAppVC.credit_num for this tier; a count that matches none
                // of the five tiers keeps the previous amount and name.
                amount = (int)inAppVC.credit_num[count];
                countName = g.sub_lang.getString("inapp_small");
            }
            else if (count == InAppVC.second)
            {
                amount = (int)inAppVC.credit_num[count];
                countName = g.sub_lang.getString("inapp_medium");
            }
            else if (count == InAppVC.third)
            {
                amount = (int)inAppVC.credit_num[count];
                countName = g.sub_lang.getString("inapp_large");
            }
            else if (count == InAppVC.fourth)
            {
                amount = (int)inAppVC.credit_num[count];
                countName = g.sub_lang.getString("inapp_huge");
            }
            else if (count == InAppVC.fifth)
            {
                amount = (int)inAppVC.credit_num[count];
                countName = g.sub_lang.getString("inapp_massive");
            }

            packageName = string.Format("{0} {1}", g.sub_lang.getString("medal"), g.sub_lang.getString("inapp_package"));

            textItemCountName.text = countName;
            textItemCountName.alignment = TextAnchor.MiddleCenter;

            textItemPackageName.text = packageName;

            imageItem.sprite = inAppVC.spriteMedalItem[count];
            imageItem.SetNativeSize();

            if (count == InAppVC.first ||
                    count == InAppVC.second)
            {
                imageItem.rectTransform.localPosition = new Vector2(0, 25f);
            }
            else if (count == InAppVC.third)
            {
                imageItem.rectTransform.localPosition = new Vector2(0, 35f);
            }
            else if (count == InAppVC.fourth ||
                     count == InAppVC.fifth)
            {
                imageItem.rectTransform.localPosition = new Vector2(0, 15f);
            }

            if (inAppVC.bonus_credit_percent > 0)
            {
                imageBonusAmount.gameObject.SetActive(true);
                // The bonus is amount times percent, rounded half up by adding 0.5 before
                // truncating: 1000 at 10% gives 100.5 and shows +100, while 155 at 10% gives 16.
                textBonusAmount.text = string.Format("+{0}", Currency.currency((int)((float)this.amount * (float)(inAppVC.bonus_credit_percent) * 0.01f + 0.5f)));
            }
            else
            {
                imageBonusAmount.gameObject.SetActive(false);
            }

            textResources.text = string.Format("{0} +{1}", g.sub_lang.getString("medal"), Currency.currency(amount));
            textResources.rectTransform.sizeDelta = new Vector2(textResources.preferredWidth, textResources.rectTransform.sizeDelta.y);

            // Medal packs hide the medal price image and centre the cost label.
            imageCost.gameObject.SetActive(false);
            textCost.rectTransform.anchoredPosition = Vector2.zero;
        }
        else if (kind == InAppVC.GOLD)
        {
            if (count == 0)
            {
                // The half tier is half the capacity and the full tier is the room left, so
                // max_gold 10000 and gold 3000 give 5000 and 7000.
                amount = g.gl.User[0].max_gold / 2;
                countName = g.sub_lang.getString("inapp_half");
            }
            else if (count == 1)
            {
                amount = g.gl.User[0].max_gold - g.gl.User[0].gold;
                countName = g.sub_lang.getString("inapp_full");
            }

            //if there is no gold to buy, buy max gold
            if (btnBuy.interactable == false && count == InAppVC.second)
            {
                amount = g.gl.User[0].max_gold;
            }
            // GoldToMedal converts the amount to a medal price; IronToMedal plays the same part in
            // the iron branch.
            cost = g.GoldToMedal(amount);

            packageName = string.Format("{0} {1}", g.sub_lang.getString("gold"), g.sub_lang.getString("inapp_package"));

            textItemCountName.text = countName;
            textItemCountName.alignment = TextAnchor.MiddleCenter;

            textItemPackageName.text = packageName;
            imageItem.sprite = inAppVC.spriteGoldItem[count];
            imageItem.SetNativeSize();
            imageItem.rectTransform.localPosition = new Vector2(0, 15f);

            imageBonusAmount.gameObject.SetActive(false);

            textResources.text = string.Format("{0} +{1}", g.sub_lang.getString("gold"), Currency.currency(amount));

            textCost.text = Currency.currency(cost);

            //medal not enough
            if (!btnBuy.interactable)
            {
                textCost.color = new Color(0.65f, 0.65f, 0.65f);
                if (this.cost > g.gl.User[0].medal)
                {
                    textCost.color = new Color(0.65f, 0f, 0f);
                }
            }
            else if (cost > g.gl.User[0].medal)
            {
                textCost.color = Color.red;
            }
            // The label is resized to its preferred width so it fits the new value.
            textCost.rectTransform.sizeDelta = new Vector2(textCost.preferredWidth, textCost.rectTransform.sizeDelta.y);
        }
        else if (kind == InAppVC.IRON)
        {
            if (count == 0)
            {
                amount = g.gl.User[0].max_iron / 2;
                countName = g.sub_lang.getString("inapp_half");
            }
            else if (count == 1)
            {
                amount = g.gl.User[0].max_iron - g.gl.User[0].iron;
                countName = g.sub_lang.getString("inapp_full");
            }

            //if there is no iorn to buy, buy max iron
            if (!btnBuy.interactable && count == InAppVC.second)
            {
                amount = g.gl.User[0].max_iron;
            }
            // The price follows the amount chosen above, including the full-capacity case for a
            // disabled second tier.
            cost = g.IronToMedal(amount);

            packageName = string.Format("{0} {1}", g.sub_lang.getString("iron"), g.sub_lang.getString("inapp_package"));

            textItemCountName.text = countName;
            textItemCountName.alignment = TextAnchor.MiddleCenter;

            textItemPackageName.text = packageName;

            imageItem.sprite = inAppVC.spriteIronItem[count];
            imageItem.SetNativeSize();

            imageItem.rectTransform.localPosition = new Vector2(0, 15f);

            imageBonusAmount.gameObject.SetActive(false);

            textResources.text = string.Format("{0} +{1}", g.sub_lang.getString("iron"), Currency.currency(amount));
            textResources.rectTransform.sizeDelta = new Vector2(textResources.preferredWidth, textResources.rectTransform.sizeDelta.y);


            textCost.text = Currency.currency(cost);

            // medal not enough
            if (!btnBuy.interactable)
            {
                textCost.color = new Color(0.65f, 0.65f, 0.65f);
                if (cost > g.gl.User[0].medal)
                {
                    textCost.color = new Color(0.65f, 0f, 0f);
                }
            }
            else if (cost > g.gl.User[0].medal)
            {
                textCost.color = Color.red;
            }
            textCost.rectTransform.sizeDelta = new Vector2(textCost.preferredWidth, textCost.rectTransform.sizeDelta.y);
        }
        else if (kind == InAppVC.DOCTOR)
        {
            // With no doctor capacity the row hides itself and skips the rest of the update.
            if (g.gl.User[0].max_doctor <= 0)
            {
                gameObject.SetActive(false);
                return;
            }

            if (count == 0)
            {
                amount = g.gl.User[0].max_doctor / 2;
                countName = g.sub_lang.getString("inapp_half");
            }

            // Doctor rows have a fixed price of 700 medals, whatever the amount.
            cost = 700;

            packageName = string.Format("{0} {1}", g.sub_lang.getString("doctor"), g.sub_lang.getString("inapp_package"));

            textItemCountName.text = countName;
            textItemCountName.alignment = TextAnchor.MiddleCenter;

            textItemPackageName.text = packageName;

            imageItem.sprite = inAppVC.spriteDoctorItem[count];
            // Doctor sprites get a fixed 180 by 180 size instead of their native size.
            imageItem.rectTransform.sizeDelta = new Vector2(180f, 180f);
            imageItem.rectTransform.localPosition = new Vector2(0, 15f);

            imageBonusAmount.gameObject.SetActive(false);

            textResources.text = string.Format("{0} +{1}", g.sub_lang.getString("doctor"), Currency.currency(amount));
            textResources.rectTransform.sizeDelta = new Vector2(textResources.preferredWidth, textResources.rectTransform.sizeDelta.y);

            textCost.text = Currency.currency(cost);
            
            // medal not enough
            if (!btnBuy.interactable)
            {
                textCost.color = new Color(0.65f, 0.65f, 0.65f);
                if (cost > g.gl.User[0].medal)
                {
                    textCost.color = new Color(0.65f, 0.00f, 0.00f);
                }
            }
            else if (cost > g.gl.User[0].medal)
            {
                textCost.color = Color.red;
            }
            textCost.rectTransform.sizeDelta = new Vector2(textCost.preferredWidth, textCost.rectTransform.sizeDelta.y);
        }
        else if (kind == InAppVC.BUILDER)
        {
            if (count == 0)
            {
                // The price depends on how many builders the player already has: 1 costs 300, 2
                // costs 500, and at 3 the row is disabled; any other count keeps the previous
                // cost. After a successful purchase, InAppBuilderVC raises max_builder and runs
                // this again, so the price steps from 300 to 500 and then to disabled.
                if (g.gl.User[0].max_builder == 1)
                {
                    cost = 300;
                }
                else if (g.gl.User[0].max_builder == 2)
                {
                    cost = 500;
                }
                else if (g.gl.User[0].max_builder == 3)
                {
                    cost = 500;
                    is_active = false;
                    SetGui.SetButtonDisable(btnBuy);
                }

                countName = g.sub_lang.getString("engineer");
            }

            // A builder purchase always grants exactly one.
            amount = 1;

            packageName = string.Empty;

            textItemCountName.text = countName;
            textItemCountName.alignment = TextAnchor.MiddleLeft;

            textItemPackageName.text = packageName;

            // Builder sprites come from inAppBuilderVC rather than inAppVC, so that reference must
            // be set on builder rows.
            imageItem.sprite = inAppBuilderVC.spriteBuilderItem[count];
            imageItem.SetNativeSize();

            imageItem.rectTransform.localPosition = new Vector2(0, 20f);

            imageBonusAmount.gameObject.SetActive(false);

            textResources.text = string.Format("{0} +{1}", g.sub_lang.getString("engineer"), Currency.currency(amount));
            textResources.rectTransform.sizeDelta = new Vector2(textResources.preferredWidth, textResources.rectTransform.sizeDelta.y);


            textCost.text = Currency.currency(cost);

            //medal not enough
            if (cost > g.gl.User[0].medal 
				&& is_active )
            {
                textCost.color = Color.red;
            }
            textCost.rectTransform.sizeDelta = new Vector2(textCost.preferredWidth, textCost.rectTransform.sizeDelta.y);
        }
    }
}

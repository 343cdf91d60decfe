/*
 * Shows a scrollable list of items priced in medals and buys them through server requests. OpenVC
 * registers the view in global state, then builds rows in initView and lays them out in
 * updateView. A tapped row is found by parsing its button name and confirmed through a message
 * box, and closeMessageYes then posts the request. ResponseFromServer uses request_idx to tell
 * which request answered, updates local user data and refreshes the view. CloseVC undoes OpenVC's
 * registration and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public partial class InAppBuilderVC : NetworkObject
{
    public GameObject prefab_item;
    public List<InAppScrollItem> inapp_items;
    public string prefab_name = "item_";

    public Text title;

    public RectTransform panel_1;
    public RectTransform scrollLayer_1;

    float item_width;

	public int Case;
    /// <summary>
    /// Number of rows to create per kind, indexed by the MEDAL to BUILDER constants; sized to Kind
    /// in initView.
    /// </summary>
    int[] item_cnt;
    int Kind = 5;
    /// <summary>
    /// Index into inapp_items of the last tapped row; it is read again when the add-builder reply
    /// arrives, to deduct that row's cost.
    /// </summary>
    public int select_idx = -1;

    public Sprite[] spriteBuilderItem;
    public Image imageBonusPanel;
    public Text textBonus;
    public Text textBonusPercent;

    int cheat_num;
    public Button btnMedalCheat;
    public Button btnDoctorCheat;

    enum REQUEST
    {
        ADD_BUILDER,
        CHEAT_MEDAL_DOCTOR,
    };
    /// <summary>
    /// Records which request is in flight so ResponseFromServer can interpret the reply; each new
    /// request overwrites it.
    /// </summary>
    REQUEST request_idx;

    public const int MEDAL = 0;
    public const int GOLD = 1;
    public const int IRON = 2;
    public const int DOCTOR = 3;
    public const int BUILDER = 4;

    public const int MEDAL_PLUS = 0;
    public const int BUILDER_PLUS = 1;

    const string StringInvisible = "Invisible";
    const int item_num = 5;

    public void Awake()
    {
        gameObject.name = "InAppBuilderVC";
    }

    void OnDestroy()
    {
        // Clears the purchase flag even when the object is destroyed without going through
        // CloseVC.
        g.gl.IsInAppPurchase = false;
    }

    public void OpenVC()
    {
        g.inappBuilder_vc = this;
        // Paired with the decrement in CloseVC, so each OpenVC needs a matching CloseVC to keep
        // the count balanced.
        g.vc_count++;
        g.gmui.updateDirectionLight();

        gameObject.SetActive(true);

        initView();
        updateView();
    }

    public void initView()
    {
        // cheat
        btnMedalCheat.gameObject.SetActive(false);
        btnDoctorCheat.gameObject.SetActive(false);

        // Reload
        InAppScrollItem[] inapps = scrollLayer_1.GetComponentsInChildren<InAppScrollItem>();
        // On reopen, rows from an earlier build are destroyed before new ones are made, so they
        // don't pile up under the scroll layer.
        if (inapps.Length > 0)
        {
            for (int i = 0; i < inapps.Length; i++)
                Destroy(inapps[i].gameObject);
            inapp_items.Clear();
        }

        title.text = g.sub_lang.getString("inapp_title_" + 1);

        // Init
        item_width = prefab_item.GetComponent<RectTransform>().sizeDelta.x;

        // Every count starts at zero, so a Case other than TOPBAR creates no rows; TOPBAR creates
        // a single BUILDER row.
        item_cnt = new int[Kind];

        // display
        inapp_items = new List<InAppScrollItem>();

        if (Case == (int)StateIndex.TOPBAR)
        {
            item_cnt[MEDAL] = 0;
            item_cnt[GOLD] = 0;
            item_cnt[IRON] = 0;
            item_cnt[DOCTOR] = 0;
            item_cnt[BUILDER] = 1;
        }


        // Each row records its kind and its ordinal within that kind; InAppScrollItem.updateItem
        // uses both to choose amounts, costs and sprites.
        for (int i = 0; i < Kind; i++)
        {
            for (int j = 0; j < item_cnt[i]; j++)
            {
                GameObject item1 = Instantiate(prefab_item);
                item1.transform.SetParent(scrollLayer_1);
                item1.transform.localScale = Vector3.one;

                InAppScrollItem item_script = item1.GetComponent<InAppScrollItem>();

                item_script.kind = i;
                item_script.count = j;
                item_script.inAppBuilderVC = this;
                item_script.btnBuy.onClick.AddListener(OnTouchItem);
                
                inapp_items.Add(item_script);
            }
        }
        scrollLayer_1.localPosition = Vector3.zero;
    }

    public void updateView()
    {
        // Adjust bonus
        imageBonusPanel.gameObject.SetActive(false);

        // Disable full doctor item
        for (int i = item_num; i < inapp_items.Count; i++)
        {
            // Only rows at index item_num and beyond are checked here; a first-tier DOCTOR row is
            // disabled once the user's doctors are at their maximum.
            if (inapp_items[i].kind == DOCTOR &&
                inapp_items[i].count == 0 && 
                g.gl.User[0].doctor >= g.gl.User[0].max_doctor
                )
                SetGui.SetButtonDisable(inapp_items[i].btnBuy);
        }

        int j = 0;
        for (int i = 0; i < inapp_items.Count; i++)
        {
            // Rows named Invisible get no slot. Every other row is renamed with its list index and
            // placed at item_width times its visible position, so with a width of 200 the third
            // visible row sits at x = 400.
            if (!inapp_items[i].name.Equals(StringInvisible))
            {
                inapp_items[i].gameObject.name = string.Format("{0}{1}", prefab_name, i);
                // The button gets the row's name because OnTouchItem recovers the list index from
                // the name of the selected button.
                inapp_items[i].btnBuy.gameObject.name = string.Format("{0}{1}", prefab_name, i);
                inapp_items[i].rect.anchoredPosition = new Vector2(item_width * j, 0);
                j++;
            }
        }
        // Content width is the number of visible rows times the row width, so the scroll range
        // covers exactly the placed rows.
        scrollLayer_1.sizeDelta = new Vector2(item_width * j, scrollLayer_1.sizeDelta.y);

        // update in inapp_items
        for (int i = 0; i < inapp_items.Count; i++)
        {
            inapp_items[i].updateItem();
        }
    }

    public void OnTouchItem()
    {
        // Strips the prefix from the selected button's name, so item_0 gives index 0; this depends
        // on updateView having named the button.
        select_idx = int.Parse(EventSystem.current.currentSelectedGameObject.name.Replace(prefab_name, string.Empty));

        // The cost compared here is the value updateItem last computed for this row.
        if (inapp_items[select_idx].cost > g.gl.User[0].medal)
        {
            Debug.Log("메달 부족");
            showMessageBox(MessageBoxType.OK_CANCEL, MessageMgr.MessageText.FULL_USER_MEDAL);
            return;
        }

        if (inapp_items[select_idx].kind == BUILDER)
        {
            Debug.Log("OnTouchItem BUILDER, cost=" + inapp_items[select_idx].cost);
            g.DisplayMedal = inapp_items[select_idx].cost;
            // The confirmation uses message index 61, which closeMessageYes recognizes as the
            // signal to send the add-builder request.
            showMessageBox(4, 61);
        }
    }

    public void OnTouchMedalPlus()
    {
        cheat_num = MEDAL_PLUS;

        string sData;
        // Request fields are joined with a backtick and a space, the same separator Regex.Split
        // uses on the reply.
        sData = string.Format("{0}` {1}` {2}"
            , cheat_num
            , g.gl.UserID
            , g.gl.Passwd);

        request_idx = REQUEST.CHEAT_MEDAL_DOCTOR;
        RequestToServer("develop/cheat_medal_doctor.php", sData);
    }

    public void OnTouchDoctorPlus()
    {
        cheat_num = 1;

        string sData;
        sData = string.Format("{0}` {1}` {2}"
            , cheat_num
            , g.gl.UserID
            , g.gl.Passwd);

        request_idx = REQUEST.CHEAT_MEDAL_DOCTOR;
        RequestToServer("develop/cheat_medal_doctor.php", sData);
    }

    protected override void closeMessageYes()
    {
        base.closeMessageYes();

        // When medals are short and the view was opened from the top bar, confirming closes this
        // view and opens the main in-app view instead.
        if (g.gl.MessageIndex == MessageMgr.MessageText.FULL_USER_MEDAL)
        {
            if (Case == (int)StateIndex.TOPBAR)
            {
                CloseVC();

                LoadInAppVC();
            }
        }
        else
        {
            if (g.gl.MessageIndex == 61)
            {
                string sData;
                sData = string.Format("{0}` {1}"
                , g.gl.UserID
                , g.gl.Passwd);

                request_idx = REQUEST.ADD_BUILDER;
                RequestToServer("in_app/add_builder.php", sData);
            }
        }
    }

    public void CloseVC()
    {
        g.gl.IsInAppPurchase = false;
        g.inappBuilder_vc = null;
        g.vc_count--;
        g.gmui.updateDirectionLight();

        Destroy(gameObject);
    }

    public void OnTouchClose()
    {
        if (g.gl != null)
            g.gl.PlaySound_menu_close_cancel();
        CloseVC();
    }

    protected override void ResponseFromServer(string content)
    {
        switch (request_idx)
        {
            // add_builder
            case REQUEST.ADD_BUILDER:
                {
                    // Only the last field of the reply is compared against the success token; any
                    // other reply is shown as a network error.
                    string[] split_result = Regex.Split(content, "` ");

                    if (split_result[split_result.Length - 1].Equals("add_builder_ok"))
                    {
                        g.gl.PlaySound_reward_collect();

                        g.gl.User[0].max_builder++;
                        // Local data is changed to match the server without refetching, so
                        // select_idx must still point at the purchased row.
                        g.gl.User[0].medal -= inapp_items[select_idx].cost;

                        // Re-running updateView recalculates the builder cost from the new
                        // max_builder.
                        updateView();
                        g.moneyVC.updateMoneyVC();
                    }
                    else
                    {
                        ShowNetworkErrorMsg(content);
                    }
                }
                break;

            case REQUEST.CHEAT_MEDAL_DOCTOR:
                {
                    string[] split_result = Regex.Split(content, "` ");

                    if (split_result[split_result.Length - 1].Equals("cheat_medal_doctor_ok"))
                    {
                        // cheat_num still holds the value set by the button that sent this
                        // request: 0 adds 10000 medals, and 1 fills doctors to their maximum.
                        if (cheat_num == MEDAL_PLUS)
                        {
                            g.gl.User[0].medal += 10000;
                        }
                        else if (cheat_num == 1)
                        {
                            g.gl.User[0].doctor = g.gl.User[0].max_doctor;
                        }

                        updateView();
                        g.moneyVC.updateMoneyVC();
                    }
                    else
                    {
                        ShowNetworkErrorMsg(content);
                    }
                }
                break;
        }
    }
}

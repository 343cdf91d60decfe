/*
 * Sells medal packs through the platform store and spends medals on gold, iron and doctor packs
 * through the game server. OpenVC registers the screen globally, starts the store's price query
 * and builds the scroll items. Each buy button calls OnTouchItem, which picks a confirmation box,
 * and the confirmed box's closeMessageYes either starts a store purchase or sends buy_item. The
 * store plugins call back by method name, and ResponseFromServer applies the server's answer to
 * g.gl.User[0] according to request_idx, then refreshes the buttons and the money bar.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using InAppPlugin.Android;
using InAppPlugin.iOS;

public class InAppVC : NetworkObject
{
    /// <summary>
    /// Values of InAppScrollItem.kind: initView sets kind to the index into item_cnt, so medal is 0
    /// and doctor is 3.
    /// </summary>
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

    public GameObject prefab_item;
    public List<InAppScrollItem> inapp_items;
    public string prefab_name = "item_";

    public Text title;
    public RectTransform scrollLayer_1;

    /// <summary>
    /// Index into inapp_items of the last touched pack, parsed from the button's name; it is -1
    /// before any touch.
    /// </summary>
    public int select_idx = -1;
    /// <summary>
    /// Store prices, one per medal pack; they stay null until updatePrice arrives, which keeps the
    /// medal buttons disabled.
    /// </summary>
    public string[] textCost;
    public float[] credit_num;
    public int bonus_credit_percent;

    public Sprite[] spriteMedalItem;
    public Sprite[] spriteGoldItem;
    public Sprite[] spriteIronItem;
    public Sprite[] spriteDoctorItem;

    // medal, gold (half, full), iron (half, full), doctor (half)
    int[] item_cnt = { 5, 2, 2, 1 };

    enum REQUEST
    {
        BUY_ITEM,
        BUY_MEDAL,
    };
    /// <summary>
    /// Which request the next ResponseFromServer answer is read against; only the last one set is
    /// kept.
    /// </summary>
    REQUEST request_idx;

    void Awake()
    {
        gameObject.name = "InAppVC";
    }

    /// <summary>
    /// Lowers the purchase flag so it does not stay raised after the screen is gone.
    /// </summary>
    void OnDestroy()
    {
        g.gl.IsInAppPurchase = false;
    }

    public void OpenVC()
    {
        // g.vc_count goes up here and down in CloseVC, so the two calls must stay paired;
        // updateDirectionLight follows each change.
        g.inapp_vc = this;
        g.vc_count++;
        if (g.gmui != null)
            g.gmui.updateDirectionLight();

        // On Android, the AndroidInApp component added below stays on this object, and
        // closeMessageYes later fetches it with GetComponent.
        gameObject.SetActive(true);

        // price query: the plugin answers with updatePrice or localFailedInAppInit / localTimerFired
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            iOSInApp.GetInstance().InAppInit();
        else
            gameObject.AddComponent<AndroidInApp>();

        // initView must run first, because updateView walks the inapp_items list that initView
        // creates.
        initView();
        updateView();
    }

    void initView()
    {
        title.text = g.sub_lang.getString("inapp_title_0");

        float item_width = prefab_item.GetComponent<RectTransform>().sizeDelta.x;
        inapp_items = new List<InAppScrollItem>();

        // item_cnt {5,2,2,1} yields ten items: kind is the outer index and count is the position
        // within that kind.
        for (int i = 0; i < item_cnt.Length; i++)
        {
            for (int j = 0; j < item_cnt[i]; j++)
            {
                GameObject item1 = (GameObject)Instantiate(prefab_item);
                item1.transform.SetParent(scrollLayer_1);
                item1.transform.localScale = Vector3.one;

                InAppScrollItem item_script = item1.GetComponent<InAppScrollItem>();

                item_script.kind = i;
                item_script.count = j;
                item_script.inAppVC = this;
                item_script.btnBuy.onClick.AddListener(OnTouchItem);
                // The name carries the item's list index (item_0 to item_9). OnTouchItem reads the
                // index back from the touched button's name, so button names and list order must
                // match.
                item_script.gameObject.name = string.Format("{0}{1}", prefab_name, inapp_items.Count);
                item_script.btnBuy.gameObject.name = item_script.gameObject.name;
                // Items sit side by side: with a width of 200, the sixth item (index 5) is at x =
                // 1000.
                item_script.rect.anchoredPosition = new Vector2(item_width * inapp_items.Count, 0);

                inapp_items.Add(item_script);
            }
        }
        // The scroll content spans all ten item widths and is reset to the origin.
        scrollLayer_1.sizeDelta = new Vector2(item_width * inapp_items.Count, scrollLayer_1.sizeDelta.y);
        scrollLayer_1.localPosition = Vector3.zero;
    }

    public void updateView()
    {
        for (int i = 0; i < inapp_items.Count; i++)
        {
            InAppScrollItem item = inapp_items[i];

            // no medal pack before the store's prices; no pack of a full storage
            if (item.kind == MEDAL)
                SetGui.SetButton(item.btnBuy, textCost != null);
            else if (item.kind == GOLD)
                SetGui.SetButton(item.btnBuy, g.gl.User[0].gold < g.gl.User[0].max_gold);
            else if (item.kind == IRON)
                SetGui.SetButton(item.btnBuy, g.gl.User[0].iron < g.gl.User[0].max_iron);
            else if (item.kind == DOCTOR)
                SetGui.SetButton(item.btnBuy, g.gl.User[0].doctor < g.gl.User[0].max_doctor);

            item.updateItem();

            // textCost is indexed by the pack's count, so prices must come in pack order:
            // "a;b;c;d;e" gives pack 2 the price "c".
            if (item.kind == MEDAL && textCost != null)
                item.textCost.text = textCost[item.count];
        }
    }

    public void OnTouchItem()
    {
        // The touched button's name, for example "item_6", minus prefab_name leaves "6", the list
        // index.
        select_idx = int.Parse(EventSystem.current.currentSelectedGameObject.name.Replace(prefab_name, string.Empty));

        // Medal packs are bought in the store: they go straight to its confirmation box, whose yes
        // is handled in closeMessageYes.
        if (inapp_items[select_idx].kind == MEDAL)
        {
            showMessageBox(4, 59);
            return;
        }

        // Resource packs are paid in medals; with too few medals, the purchase stops at an
        // information box.
        if (inapp_items[select_idx].cost > g.gl.User[0].medal)
        {
            showMessageBox(3, 58);
            return;
        }

        // The price shown in the confirmation box.
        g.DisplayMedal = inapp_items[select_idx].cost;
        showMessageBox(4, 60);
    }

    protected override void closeMessageYes()
    {
        base.closeMessageYes();

        // BaseObject's callback has written back the confirmed box's index, so it tells which box
        // was accepted: 59 is the store purchase and 60 is the medal-paid pack.
        if (g.gl.MessageIndex == 59)
        {
            // Raised while the store purchase is pending; localFailedTransaction and
            // saveTryToBuyAndroid lower it.
            g.gl.IsInAppPurchase = true;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
                iOSInApp.GetInstance().BuyItem(inapp_items[select_idx].count);
            else
                GetComponent<AndroidInApp>().BuyItem(inapp_items[select_idx].count);
        }
        else if (g.gl.MessageIndex == 60)
        {
            string sData;
            // Fields are joined by "` ", the same separator the reply is split by; kind 1 and
            // count 0 give "1` 0` id` passwd".
            sData = string.Format("{0}` {1}` {2}` {3}"
                , inapp_items[select_idx].kind
                , inapp_items[select_idx].count
                , g.gl.UserID
                , g.gl.Passwd);

            request_idx = REQUEST.BUY_ITEM;
            RequestToServer("in_app/buy_item.php", sData);
        }
    }

    // from the purchase plugins
    void updatePrice(string price)
    {
        // One price per medal pack, so "a;b" becomes two entries; updateView then enables the
        // medal buttons.
        textCost = price.Split(';');
        updateView();
    }

    void localFailedInAppInit()
    {
        g.gl.MessageAdd = string.Empty;
        showMessageBox(2, 15);
    }

    void localTimerFired()
    {
        // A store query that times out is handled like a failed one.
        localFailedInAppInit();
    }

    void localFailedTransaction()
    {
        g.gl.IsInAppPurchase = false;
    }

    void saveTryToBuy(string jsonReceipt)
    {
        saveTryToBuyAndroid(jsonReceipt);
    }

    void saveTryToBuyAndroid(string data)
    {
        // The store's receipt goes with the login to buy_medal.php, whose reply credits the
        // medals.
        g.gl.IsInAppPurchase = false;

        string sData;
        sData = string.Format("{0}` {1}` {2}"
            , data
            , g.gl.UserID
            , g.gl.Passwd);

        request_idx = REQUEST.BUY_MEDAL;
        RequestToServer("in_app/buy_medal.php", sData);
    }

    public void CloseVC()
    {
        g.inapp_vc = null;
        g.vc_count--;
        if (g.gmui != null)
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
        // The reply's last token is the status word; the tokens before it are data.
        string[] split_result = Regex.Split(content, "` ");

        if (request_idx == REQUEST.BUY_ITEM && split_result[split_result.Length - 1].Equals("buy_item_ok"))
        {
            InAppScrollItem item = inapp_items[select_idx];
            // Each pack is clamped to storage: gold 900 with a max of 1000 plus an amount of 500
            // gives 1000.
            if (item.kind == GOLD)
                g.gl.User[0].gold = Mathf.Clamp(g.gl.User[0].gold + item.amount, 0, g.gl.User[0].max_gold);
            else if (item.kind == IRON)
                g.gl.User[0].iron = Mathf.Clamp(g.gl.User[0].iron + item.amount, 0, g.gl.User[0].max_iron);
            else if (item.kind == DOCTOR)
                g.gl.User[0].doctor = Mathf.Clamp(g.gl.User[0].doctor + item.amount, 0, g.gl.User[0].max_doctor);
            // The full medal cost is taken even when the clamp cut the amount.
            g.gl.User[0].medal -= item.cost;

            g.gl.PlaySound_reward_collect();
            updateView();
            g.moneyVC.updateMoneyVC();
        }
        else if (request_idx == REQUEST.BUY_MEDAL && split_result[split_result.Length - 1].Equals("buy_medal_ok"))
        {
            // The first token is the medal count: "500` buy_medal_ok" adds 500, which the box then
            // reports.
            int medal = int.Parse(split_result[0]);
            g.gl.User[0].medal += medal;

            g.gl.PlaySound_reward_collect();
            updateView();
            g.moneyVC.updateMoneyVC();
            g.gl.MessageAdd = string.Format("{0} {1}", Currency.currency(medal), g.sub_lang.getString("medal"));
            showMessageBox(1, 14);
        }
        else
        {
            // Any other reply, including a status meant for the other request, is shown as a
            // network error.
            ShowNetworkErrorMsg(content);
        }
    }
}

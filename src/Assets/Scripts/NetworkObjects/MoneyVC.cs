/*
 * Drives the main-screen HUD: it shows animated resource counters, the technology slot bar,
 * new-item marks, the chat button and the shield timer, and it uses a technology when its slot is
 * tapped. Awake registers the instance in g.moneyVC and blanks the counters, then Start parks
 * every panel at its off point and fills the counters from g.gl for the base in view. Other code
 * calls updateMoneyVC, updateTechSlot and the other update methods after g.gl changes, and each
 * reads its values straight from g.gl. Tapping a slot goes through onTouchTechSlotItem and
 * useTechSlotItem to UseTech, which posts a server request; ResponseFromServer then updates g.gl
 * and redraws the slots. For one technology type, a free 3-cell spot is found by a spiral search
 * instead, and a building is added there and placed in move mode.
 */
using DG.Tweening;
using DG.Tweening.Core;
using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The on/off point pairs hold the local positions that onSubVC and offSubVC slide each group of
/// panels to. Only their x coordinate is used, except for the wings pair, where only y is used.
/// </summary>
public class MoneyVC : NetworkObject
{
    public RectTransform wingsOnPoint;
    public RectTransform wingsOffPoint;
    public RectTransform[] wingsPanel;
    public RectTransform topOnPoint;
    public RectTransform topOffPoint;
    public RectTransform[] topBtns;
    public RectTransform leftOnPoint;
    public RectTransform leftOffPoint;
    public RectTransform[] leftBtns;
    public RectTransform slotOnPoint;
    public RectTransform slotOffPoint;
    public RectTransform[] slotBtns;
    /// <summary>
    /// Filled by initTechSlot from the slot buttons' parent, and indexed with the same slot number
    /// as slotBtns and g.gl.UserLaboratory.
    /// </summary>
    public GameMainTechSlotItem[] slot_items;
    public RectTransform rightOnPoint;
    public RectTransform rightOffPoint;
    public RectTransform[] rightBtns;
    public Image imageController;
    public Sprite[] spriteController;
    public CanvasGroup[] canvasNewMark;
    public Image newMarkChat;
    public Text newMarkChatCount;
    public Image newMarkBattleLog;
    public Image newMarkAchievement;
    public Image newMarkMessage;
    public Button btnChat;
    public RectTransform[] OtherUserInvisibleRects;
    public Button btnBack;
    public Button[] btnPlus;
    public Text textChat;
    public Text textBattleLog;
    public Text textAttack;
    public Text textStore;
    public Text textAcievement;
    public Text textCommandCenter;
    public Text textBack;
    public Text textNickname;
    public Text textGoldValue;
    public Slider sliderGoldValue;
    public Text textIronValue;
    public Slider sliderIronValue;
    public Text textDoctorValue;
    public Slider sliderDoctorValue;
    public Text textBuilderValue;
    public Text textMedalValue;
    public Text textGoldWingValue;
    public Text textSilverWingValue;
    public RectTransform panelShieldTime;
    public Text textShieldTime;
    /// <summary>
    /// Prefix removed from a tapped slot's GameObject name to leave its slot number.
    /// </summary>
    private string slot_pref_name = "GameMainTechSlotItem";
    /// <summary>
    /// The past* fields hold the latest target value read from g.gl. updateMoneyVC compares them
    /// with g.gl to decide whether a counter needs a new tween.
    /// </summary>
    private int pastGoldValue;
    private int pastMaxGoldValue;
    private int pastIronValue;
    private int pastMaxIronValue;
    private int pastDoctorValue;
    private int pastMaxDoctorValue;
    private int pastBuilderValue;
    private int pastMaxBuilderValue;
    private int pastMedalValue;
    private int pastGoldWingValue;
    private int pastSilverWingValue;
    /// <summary>
    /// The cur* fields hold the value shown on screen right now. DOTween moves each one toward its
    /// past* target, and the update* callbacks redraw from it.
    /// </summary>
    private int curGoldValue;
    private int curMaxGoldValue;
    private int curIronValue;
    private int curMaxIronValue;
    private int curDoctorValue;
    private int curMaxDoctorValue;
    private int curBuilderValue;
    private int curMaxBuilderValue;
    private int curMedalValue;
    private int curGoldWingValue;
    private int curSilverWingValue;
    /// <summary>
    /// Scratch values that updateTechSlotItem overwrites for each slot it visits; their values
    /// carry nothing from one slot to the next.
    /// </summary>
    private int update_tech_idx = -1, update_tech_max_time;
    public bool etc_btn_opened;
    enum REQUEST { USE_TECH = 0 }
    /// <summary>
    /// Records which request was sent last, so ResponseFromServer knows how to read the reply.
    /// </summary>
    private REQUEST request_idx;
    
    // 기술 사용 슬롯 넘버
    public int select_slot = -1;

    // 기술 사용시 선택된 기술 넘버
    public int select_tech = -1;

    /// <summary>
    /// Shared between snailChecker and snailOverlapCheck. snailChecker sets the footprint size and
    /// holds the latest overlap result, which decides when the spiral stops.
    /// </summary>
    private int add_bldg_size;
    private bool add_bldg_overlap;

    /// <summary>
    /// Length in seconds of the counter tweens and of the panel slides. NewMarkScaleAnimation uses
    /// its own local value of 0.5 instead.
    /// </summary>
    private float tween_time = .6f;

    void Awake()
    {
        // Registered first, because later code, including this class, reaches the HUD through
        // g.moneyVC.
        g.moneyVC = this;

        // Every cur* field is still 0 here, so all counters start at zero until updateMoneyVC
        // tweens them up to the real amounts.
        textGoldValue.text = curGoldValue.ToString();
        sliderGoldValue.value = 0;

        textIronValue.text = curIronValue.ToString();
        sliderIronValue.value = 0;

        textDoctorValue.text = string.Format("{0}/{1}", curDoctorValue, curMaxDoctorValue);
        sliderDoctorValue.value = 0;

        textBuilderValue.text = string.Format("{0}/{1}", curBuilderValue, curMaxBuilderValue);

        textMedalValue.text = curMedalValue.ToString();

        textGoldWingValue.text = curGoldWingValue.ToString();
        textSilverWingValue.text = curSilverWingValue.ToString();

        newMarkChat.gameObject.SetActive(false);
        newMarkChatCount.text = string.Empty;
    }

    void Start()
    {
        updateNickName();
        updateGameMainLanguage();

        panelShieldTime.gameObject.SetActive(false);

        // Parks each panel at its off position so that onSubVC can slide it in. Wings move on y
        // and the button columns on x; slotBtns are not moved here.
        for (int i = 0; i < wingsPanel.Length; i++)
            wingsPanel[i].localPosition = new Vector3(wingsPanel[i].localPosition.x, wingsOffPoint.localPosition.y, wingsPanel[i].localPosition.z);
        
        for (int i = 0; i < topBtns.Length; i++)
            topBtns[i].localPosition = new Vector3(topOffPoint.localPosition.x, topBtns[i].localPosition.y, topBtns[i].localPosition.z);

        for (int i = 0; i < leftBtns.Length; i++)
            leftBtns[i].localPosition = new Vector3(leftOffPoint.localPosition.x, leftBtns[i].localPosition.y, leftBtns[i].localPosition.z);

        for (int i = 0; i < rightBtns.Length; i++)
            rightBtns[i].localPosition = new Vector3(rightOffPoint.localPosition.x, rightBtns[i].localPosition.y, rightBtns[i].localPosition.z);

        // The max values are seeded before the first updateMoneyVC. For gold and iron the past max
        // already matches g.gl, so only the current amount tweens up from 0.
        pastMaxGoldValue = curMaxGoldValue = g.gl.User[g.gl.BaseIndex].max_gold;
        pastMaxIronValue = curMaxIronValue = g.gl.User[g.gl.BaseIndex].max_iron;
        curMaxDoctorValue = g.gl.User[g.gl.BaseIndex].max_doctor;
        // The builder counter starts at its max, and pastBuilderValue stays 0. Any nonzero builder
        // count in g.gl therefore starts a tween down from max toward that count.
        curMaxBuilderValue = curBuilderValue = g.gl.User[g.gl.BaseIndex].max_builder;

        // The shield belongs to User[0], so its panel is only shown when the player's own base is
        // in view.
        if(g.gl.BaseIndex == 0)
        {
            if(g.gl.User[0].shield > 0)
            {
                initShieldTime();
            }
        }
        
        updateMoneyVC();

        // BaseIndex 0 is the player's own base, which gets tech slots, new marks and chat. Any
        // other base hides OtherUserInvisibleRects and shows the back button.
        if (g.gl.BaseIndex == 0)
        {
            initTechSlot();

            updateNewMark();
            updateChatButton();
        }
        else
        {
            for (int i = 0; i < OtherUserInvisibleRects.Length; i++)
                OtherUserInvisibleRects[i].gameObject.SetActive(false);

            btnBack.gameObject.SetActive(true);
        }

        // Started by method name, so it runs as a Unity coroutine for the life of this object.
        StartCoroutine("NewMarkScaleAnimation");
    }
    public void updateNickName()
    {
        if (g.gl == null)
            return;

        textNickname.text = g.gl.User[g.gl.BaseIndex].nick_name;
    }
    /// <summary>
    /// A new_message of -1 leaves the chat mark as it is, 0 hides it, and a positive count shows it
    /// with the number. The button is visible only while User[0] has an alliance_id above 0.
    /// </summary>
    public void updateChatButton(int new_message)
    {
        if (g.gl == null)
            return;

        if (g.gl.User[0].alliance_id > 0)
        {
            if (!btnChat.gameObject.activeSelf)
                btnChat.gameObject.SetActive(true);

            if(new_message > -1)
            {
                if(new_message > 0)
                {
                    if(!newMarkChat.gameObject.activeSelf)
                        newMarkChat.gameObject.SetActive(true);

                    newMarkChatCount.text = new_message.ToString();
                }
                else
                {
                    if (newMarkChat.gameObject.activeSelf)
                        newMarkChat.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            btnChat.gameObject.SetActive(false);
        }
    }

    public void updateChatButton()
    {
        updateChatButton(-1);
    }

    /// <summary>
    /// Switches every plus button on or off together through SetGui.
    /// </summary>
    public void plusButtonEnable(bool enable)
    {
        if(enable == true)
        {
            for (int i = 0; i < btnPlus.Length; i++)
                SetGui.SetButtonEnable(btnPlus[i]);
        }
        else
        {
            for (int i = 0; i < btnPlus.Length; i++)
                SetGui.SetButtonDisable(btnPlus[i]);
        }
    }

    /// <summary>
    /// For each resource, a tween starts only when g.gl differs from the stored target, so repeated
    /// calls with unchanged data start nothing. A value that changes again mid-tween starts a fresh
    /// tween from wherever the counter has reached.
    /// </summary>
    public void updateMoneyVC()
    {
        //GOLD
        if (pastGoldValue != g.gl.User[g.gl.BaseIndex].gold || pastMaxGoldValue != g.gl.User[g.gl.BaseIndex].max_gold)
        {
            pastGoldValue = g.gl.User[g.gl.BaseIndex].gold;
            pastMaxGoldValue = g.gl.User[g.gl.BaseIndex].max_gold;

            // The value tween redraws the label and slider on each step. The max tween next to it
            // has no callback, so it shows up only through these redraws.
            DOTween.To(()=> curGoldValue, x=> curGoldValue = x, pastGoldValue, tween_time).OnUpdate(updateGold);
            DOTween.To(() => curMaxGoldValue, x => curMaxGoldValue = x, pastMaxGoldValue, tween_time);
        }
        
        //IRON
        if (pastIronValue != g.gl.User[g.gl.BaseIndex].iron || pastMaxIronValue != g.gl.User[g.gl.BaseIndex].max_iron)
        {
            pastIronValue = g.gl.User[g.gl.BaseIndex].iron;
            pastMaxIronValue = g.gl.User[g.gl.BaseIndex].max_iron;

            DOTween.To(() => curIronValue, x => curIronValue = x, pastIronValue, tween_time).OnUpdate(updateIron);
            DOTween.To(() => curMaxIronValue, x => curMaxIronValue = x, pastMaxIronValue, tween_time);
        }

        //Dcotor
        if (pastDoctorValue != g.gl.User[g.gl.BaseIndex].doctor || pastMaxDoctorValue != g.gl.User[g.gl.BaseIndex].max_doctor)
        {
            pastDoctorValue = g.gl.User[g.gl.BaseIndex].doctor;
            pastMaxDoctorValue = g.gl.User[g.gl.BaseIndex].max_doctor;

            DOTween.To(() => curDoctorValue, x => curDoctorValue = x, pastDoctorValue, tween_time).OnUpdate(updateDoctor);
            DOTween.To(() => curMaxDoctorValue, x => curMaxDoctorValue = x, pastMaxDoctorValue, tween_time);
        }
        
        //Builder
        if (pastBuilderValue != g.gl.User[g.gl.BaseIndex].builder || pastMaxBuilderValue != g.gl.User[g.gl.BaseIndex].max_builder)
        {
            pastBuilderValue = g.gl.User[g.gl.BaseIndex].builder;
            pastMaxBuilderValue = g.gl.User[g.gl.BaseIndex].max_builder;

            DOTween.To(() => curBuilderValue, x => curBuilderValue = x, pastBuilderValue, tween_time).OnUpdate(updateBuilder);
            DOTween.To(() => curMaxBuilderValue, x => curMaxBuilderValue = x, pastMaxBuilderValue, tween_time);
        }
        //Medal
        if (pastMedalValue != g.gl.User[g.gl.BaseIndex].medal)
        {
            pastMedalValue = g.gl.User[g.gl.BaseIndex].medal;

            DOTween.To(() => curMedalValue, x => curMedalValue = x, pastMedalValue, tween_time).OnUpdate(updateMedal);
        }

        //GoldWing
        if (pastGoldWingValue != g.gl.User[g.gl.BaseIndex].wings / 100)
        {
            pastGoldWingValue = g.gl.User[g.gl.BaseIndex].wings / 100;
            DOTween.To(() => curGoldWingValue, x => curGoldWingValue = x, pastGoldWingValue, tween_time).OnUpdate(updateGoldWing);
        }

        //SilverWing
        if (pastSilverWingValue != g.gl.User[g.gl.BaseIndex].wings % 100)
        {
            pastSilverWingValue = g.gl.User[g.gl.BaseIndex].wings % 100;
            DOTween.To(() => curSilverWingValue, x => curSilverWingValue = x, pastSilverWingValue, tween_time).OnUpdate(updateSilverWing);
        }

        updateResourcesBalloons();
    }
    /// <summary>
    /// Runs only on the player's own base and only once g.bdm exists. It asks each mine building
    /// with a b_idx above -1, and the academy, to refresh its produced-resource display.
    /// </summary>
    public void updateResourcesBalloons()
    {
        if (g.bdm == null || g.gl.BaseIndex != 0)
            return;

        for (int i = 0; i < g.gl.UserMineNum; i++)
        {
            if (g.gl.UserMine[i].b_idx > -1 && g.bdm.building_list[g.gl.UserMine[i].b_idx] != null)
            {
                g.bdm.building_list[g.gl.UserMine[i].b_idx].updateProductResources();
            }
        }
        if (g.gl.UserAcademyIdx > -1 && g.bdm.building_list[g.gl.UserAcademyIdx] != null)
        {
            g.bdm.building_list[g.gl.UserAcademyIdx].updateProductResources();
        }
    }
    public void updateGameMainLanguage()
    {
        textChat.text = g.sub_lang.getString("chat");
        textAttack.text = g.sub_lang.getString("attack");
        textBattleLog.text = g.sub_lang.getString("battlelog");
        textStore.text = g.sub_lang.getString("inapp_title_0");
        textAcievement.text = g.sub_lang.getString("achievement_title");
        textCommandCenter.text = g.sub_lang.getString("cc");
        textBack.text = g.sub_lang.getString("back");
    }

    /// <summary>
    /// The slider shows the fill ratio: 500 gold with a max of 2000 gives 0.25. A zero or negative
    /// amount pins it to 0.
    /// </summary>
    void updateGold()
    {
        textGoldValue.text = Currency.currency(curGoldValue);
        
        if (curGoldValue <= 0)
        sliderGoldValue.value = 0;
        else
        sliderGoldValue.value = (float)curGoldValue / (float)curMaxGoldValue;
    }
    void updateIron()
    {
        textIronValue.text = Currency.currency(curIronValue);
        
        if(curIronValue <= 0)
        sliderIronValue.value = 0;
        else
        sliderIronValue.value = (float)curIronValue / (float)curMaxIronValue;
    }
    void updateDoctor()
    {
        textDoctorValue.text = string.Format("{0}/{1}", curDoctorValue, curMaxDoctorValue);
        
        if (curDoctorValue <= 0)
        sliderDoctorValue.value = 0;
        else
        sliderDoctorValue.value = (float)curDoctorValue / (float)curMaxDoctorValue;
    }
    /// <summary>
    /// The label shows max minus the animated value over max. With a max of 5 and a value of 2, it
    /// reads "3/5".
    /// </summary>
    void updateBuilder()
    {
        textBuilderValue.text = string.Format("{0}/{1}", curMaxBuilderValue - curBuilderValue, curMaxBuilderValue);
    }
    void updateMedal()
    {
        textMedalValue.text = Currency.currency(curMedalValue);
    }
    void updateGoldWing()
    {
        textGoldWingValue.text = Currency.currency(curGoldWingValue);
    }
    void updateSilverWing()
    {
        textSilverWingValue.text = Currency.currency(curSilverWingValue);
    }

    /// <summary>
    /// Turns the shield panel on if it is hidden, then writes the remaining shield time.
    /// </summary>
    public void initShieldTime()
    {
        if (!panelShieldTime.gameObject.activeSelf)
            panelShieldTime.gameObject.SetActive(true);

        updateShieldTime();
    }

    /// <summary>
    /// The shield value is formatted as an hour timer.
    /// </summary>
    public void updateShieldTime()
    {
        textShieldTime.text = get_timer.getHourTimer((long)g.gl.User[0].shield);
    }

    /// <summary>
    /// Gathers the GameMainTechSlotItem components under the slot buttons' parent. Each item is
    /// then paired with slotBtns[i] by index, so both must come in the same order and slot_items
    /// must be at least as long.
    /// </summary>
    public void initTechSlot()
    {
        slot_items = slotBtns[0].transform.parent.GetComponentsInChildren<GameMainTechSlotItem>();

        for (int i = 0; i < slotBtns.Length; i++)
        {
            // Each item reports its tap through onTouchTechSlotItem, which reads the slot number
            // from the tapped object's name.
            slot_items[i].btnItem.onClick.AddListener(onTouchTechSlotItem);
            slotBtns[i].gameObject.SetActive(false);
        }

        updateTechSlot();
    }

    /// <summary>
    /// Draws each slot from g.gl.UserLaboratory. Slots past UserLaboratoryNum are hidden, and an
    /// empty slot (technology -1) hides its item. Otherwise the first true case sets the style:
    /// developing, then active, then charges left.
    /// </summary>
    public void updateTechSlot()
    {
        for(int i = 0; i < slotBtns.Length; i++)
        {
            // Everything is switched on first, and the branches below switch off what a slot
            // doesn't use, so a redraw never leaves a slot hidden from an earlier state.
            slotBtns[i].gameObject.SetActive(true);
            slot_items[i].gameObject.SetActive(true);
            slot_items[i].enabled = true;

            if (i >= g.gl.UserLaboratoryNum)
            {
                if (slotBtns[i].gameObject.activeSelf)
                    slotBtns[i].gameObject.SetActive(false);

                slot_items[i].enabled = false;
            }
            else
            {
                if (g.gl.UserLaboratory[i].technology == -1)
                {
                    if (slot_items[i].gameObject.activeSelf)
                        slot_items[i].gameObject.SetActive(false);

                    slot_items[i].enabled = false;
                }
                else
                {
                    int tech_idx = g.gl.UserLaboratory[i].technology;

                    // The icon path is built from the technology index, so a sprite must exist
                    // under Resources for each index in use.
                    slot_items[i].imageAvailable.sprite = Resources.Load<Sprite>("Sprite/Laboratory/lab_icon" + g.gl.UserLaboratory[i].technology + "_on");

                    // Developing state: white text, the developing background on, and the using
                    // frame off.
                    if (g.gl.UserLaboratory[i].develope_time > 0)
                    {
                        slot_items[i].textTopValue.color = Color.white;
                        slot_items[i].textBottomValue.color = Color.white;
                        slot_items[i].textTopValue.gameObject.SetActive(true);
                        slot_items[i].textBottomValue.gameObject.SetActive(true);
                        slot_items[i].imageDevelopingBackground.enabled = true;
                        slot_items[i].imageUsingFrame.enabled = false;

                        if (g.gl.Technology[tech_idx].duration > 0)
                            slot_items[i].textBottomValue.text = string.Format("{0} {1}", g.gl.Technology[tech_idx].duration / (60 * 60), g.sub_lang.getString("h"));
                        else if (g.gl.Technology[tech_idx].count > 0)
                            slot_items[i].textBottomValue.text = string.Format("x{0}", g.gl.Technology[tech_idx].count);
                    }
                    else if (g.gl.UserLaboratory[i].active_time > 0)
                    {
                        slot_items[i].textTopValue.color = new Color(0.9f, 1.0f, 0.0f, 1.0f);
                        slot_items[i].textBottomValue.color = new Color(0.9f, 1.0f, 0.0f, 1.0f);
                        slot_items[i].textTopValue.gameObject.SetActive(true);
                        slot_items[i].textBottomValue.gameObject.SetActive(true);
                        slot_items[i].imageDevelopingBackground.enabled = false;
                        slot_items[i].imageUsingFrame.enabled = true;

                        if (g.gl.Technology[tech_idx].duration > 0)
                            slot_items[i].textBottomValue.text = string.Format("{0} {1}", g.gl.Technology[tech_idx].duration / (60 * 60), g.sub_lang.getString("h"));
                        else if (g.gl.Technology[tech_idx].count > 0)
                            slot_items[i].textBottomValue.text = string.Format("x{0}", g.gl.Technology[tech_idx].count);
                    }
                    else if (g.gl.UserLaboratory[i].active_count > 0)
                    {
                        slot_items[i].textTopValue.color = Color.cyan;
                        slot_items[i].textBottomValue.color = Color.cyan;
                        slot_items[i].textTopValue.gameObject.SetActive(false);
                        slot_items[i].textBottomValue.gameObject.SetActive(true);
                        slot_items[i].imageDevelopingBackground.enabled = false;
                        slot_items[i].imageUsingFrame.enabled = false;

                        if (g.gl.Technology[tech_idx].duration > 0)
                            slot_items[i].textBottomValue.text = string.Format("{0} {1}", g.gl.Technology[tech_idx].duration / (60 * 60), g.sub_lang.getString("h"));
                        else if (g.gl.Technology[tech_idx].count > 0)
                            slot_items[i].textBottomValue.text = string.Format("{0} / {1}", g.gl.UserLaboratory[i].active_count, g.gl.Technology[tech_idx].count);
                    }

                    updateTechSlotItem();
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the top-line timers of all slots that are developing or active. Developing slots
    /// also get a mask fill of remaining over total develop time: 300 of 1200 seconds gives 0.25.
    /// </summary>
    public void updateTechSlotItem()
    {
        for (int i = 0; i < g.gl.UserLaboratoryNum; i++)
        {
            if (g.gl.UserLaboratory[i].develope_time > 0)
            {
                update_tech_idx = g.gl.UserLaboratory[i].technology;
                update_tech_max_time = g.gl.Technology[update_tech_idx].develop_time;

                slot_items[i].textTopValue.text = get_timer.getHourTimer((long)g.gl.UserLaboratory[i].develope_time);
                slot_items[i].imageDevelopingMask.fillAmount = (float)g.gl.UserLaboratory[i].develope_time / (float)update_tech_max_time;

                if (g.gl.Technology[update_tech_idx].duration > 0)
                    slot_items[i].textBottomValue.text = string.Format("{0} {1}", g.gl.Technology[update_tech_idx].duration / (60 * 60), g.sub_lang.getString("h"));
                else if (g.gl.Technology[update_tech_idx].count > 0)
                    slot_items[i].textBottomValue.text = string.Format("x{0}", g.gl.Technology[update_tech_idx].count);
            }
            else if (g.gl.UserLaboratory[i].active_time > 0)
            {
                update_tech_idx = g.gl.UserLaboratory[i].technology;
                update_tech_max_time = g.gl.Technology[update_tech_idx].duration;

                slot_items[i].textTopValue.text = get_timer.getHourTimer((long)g.gl.UserLaboratory[i].active_time);

                if (g.gl.Technology[update_tech_idx].duration > 0)
                    slot_items[i].textBottomValue.text = string.Format("{0} {1}", g.gl.Technology[update_tech_idx].duration / (60 * 60), g.sub_lang.getString("h"));
                else if (g.gl.Technology[update_tech_idx].count > 0)
                    slot_items[i].textBottomValue.text = string.Format("x{0}", g.gl.Technology[update_tech_idx].count);
            }
        }
    }

    /// <summary>
    /// The slot number comes from the name of the tapped object: "GameMainTechSlotItem2" gives 2. A
    /// name that leaves anything other than a number makes int.Parse throw.
    /// </summary>
    public void onTouchTechSlotItem()
    {
        select_slot = int.Parse(EventSystem.current.currentSelectedGameObject.name.Replace(slot_pref_name, string.Empty));
        useTechSlotItem();
    }

    /// <summary>
    /// Slots that are already active or still developing are ignored. The rest go through checks by
    /// technology type before anything is sent to the server.
    /// </summary>
    public void useTechSlotItem()
    {
        select_tech = g.gl.UserLaboratory[select_slot].technology;

        // Using, develope check
        if (g.gl.UserLaboratory[select_slot].active_time > 0)
        {
            Debug.Log("사용중");
            return;
        }
        else if (g.gl.UserLaboratory[select_slot].develope_time > 0)
        {
            Debug.Log("개발중");
            return;
        }

        // Shield check
        if(g.gl.Technology[select_tech].type == 5)
        {
            if (g.gl.User[0].shield > 0)
            {
                showMessageBox(MessageBoxType.OK_CANCEL, 116);
                return;
            }
        }

        // This type does not go to the server here. It finds a free spot and adds a building there
        // for the player to place.
        if(g.gl.Technology[select_tech].type == 1)
        {
            if (g.gmm.add_mode)
                return;

            // CC Fake check
            if(g.bdm.fake_cc_idx > -1)
            {
                showMessageBox(MessageBoxType.OK, 115);
                return;
            }

            if(g.gmm.select_object != null)
            {
                g.gmm.unSelectObject(g.gmm.select_object);
                g.gmm.select_object = null;
            }

            // Searches for a free 3-cell spot. A result of 9999 on either axis means no spot was
            // found.
            Vector2 new_bldg_pos = snailChecker(3);
            if (new_bldg_pos.x >= 9999 || new_bldg_pos.y >= 9999)
            {
                Debug.Log("공간없음");
                showMessageBox(MessageBoxType.OK, 183);
                return;
            }
            else
            {
                g.gmm._mainCamera.orthographicSize = 15f;
                g.gmm._mainCamera.transform.localPosition = Vector3.zero;
                g.gmm.add_mode = true;

                int new_bldg_build_time = 0;
                // The new building id is one more than the idx of the last building object.
                // building_list_idx maps that id to the list position the building will take,
                // which is the dictionary count before the add.
                int new_bldg_b_idx = g.bdm.building_obj_list[g.bdm.building_obj_list.Count - 1].GetComponent<Building>().idx;
                // Health comes from the Building table for the INVISIBLE index, at the command
                // center's current level.
                int new_bldg_hp = g.gl.Building[(int)GlobalValue.DEFENCE_BUILDING_INDEX.INVISIBLE, g.bdm.building_list[g.bdm.cc_idx].level].health;

                g.bdm.building_list_idx.Add(new_bldg_b_idx + 1, g.bdm.building_list_idx.Count);

                g.bdm.addBuilding(g.gl.UserBuildingNum[0], new_bldg_b_idx + 1, (int)GlobalValue.DEFENCE_BUILDING_INDEX.INVISIBLE, g.bdm.building_list[g.bdm.cc_idx].level, (int)new_bldg_pos.x, (int)new_bldg_pos.y, new_bldg_build_time, new_bldg_hp);

                // Selection waits a frame in SelectDelay before it uses the newest building
                // object.
                StartCoroutine("SelectDelay");
            }
        }
        else if (g.gl.Technology[select_tech].type == 3)
        {
            // Returns without using the technology if any lab slot already has an active
            // technology of this type.
            for (int i = 0; i < g.gl.UserLaboratoryNum; i++)
            {
                if (g.gl.UserLaboratory[i].technology > -1 && g.gl.Technology[g.gl.UserLaboratory[i].technology].type == 3 && g.gl.UserLaboratory[i].active_time > 0)
                {
                    Debug.Log("아이언,스텔스 사용할때 연구소에서 아이언 사용중이면 덮을꺼냐고 물어보고 아니면 리턴");
                    return;
                }
            }
            UseTech();
        }
        else
            UseTech();
    }

    /// <summary>
    /// Sends a request only when the slot still has charges and the technology is timed.
    /// request_idx is set before the call so that the reply is read as a USE_TECH result.
    /// </summary>
    private void UseTech()
    {
        if (g.gl.UserLaboratory[select_slot].active_count > 0 && g.gl.Technology[select_tech].duration > 0)
        {
            // Fields are joined with "` ", the same separator ResponseFromServer splits replies
            // on.
            string param = string.Format("{0}` {1}` {2}` {3}", select_slot, "0", g.gl.UserID, g.gl.Passwd);

            request_idx = REQUEST.USE_TECH;
            RequestToServer("building/use_tech.php", param);
        }
    }

    /// <summary>
    /// Walks a square spiral outward from the base centre (right, up, left, down) and returns the
    /// first cell whose footprint plus margin is free. curve is the current ring radius, and
    /// max_lot is half the lot size. The centre cell itself is never tested.
    /// </summary>
    public Vector2 snailChecker(int size)
    {
        int step = 0; //right, top, left, bottom
        int max_lot = g.gl.User[0].lot_size / 2;
        int x = 0;
        int y = 0;
        int curve = 1;

        add_bldg_overlap = false;
        add_bldg_size = size;

        // The loop ends once the ring radius passes max_lot, which leads to the (9999, 9999)
        // result.
        while (curve <= max_lot)
        {
            switch (step)
            {
                case 0: // right
                    x++;

                    // The positive edges stop at max_lot - size + 1 so that the footprint fits:
                    // with a lot size of 40 and size 3, x stops at 18. On a turn no cell is
                    // tested, and the flag keeps its last value, which is true, so the loop goes
                    // on.
                    if (x > curve || x > max_lot - size + 1)
                    {
                        x--;
                        step = (step + 1) % 4;
                    }
                    else
                        add_bldg_overlap = snailOverlapCheck(x, y);
                    break;

                case 1: // top
                    y++;

                    if (y > curve || y > max_lot - size + 1)
                    {
                        y--;
                        step = (step + 1) % 4;
                    }
                    else
                        add_bldg_overlap = snailOverlapCheck(x, y);
                    break;

                case 2: // left
                    x--;

                    if (x < curve * -1 || x < max_lot * -1)
                    {
                        x++;
                        step = (step + 1) % 4;
                    }
                    else
                        add_bldg_overlap = snailOverlapCheck(x, y);
                    break;

                case 3: // bottom
                    y--;

                    // Here the turn steps right one cell and widens the ring, and that cell is
                    // tested at once. With curve 1 the walk runs (1,0), (1,1), (0,1), (-1,1),
                    // (-1,0), (-1,-1), then moves to (0,-1) with curve 2.
                    if (y < curve * -1 || y < max_lot * -1)
                    {
                        y++;
                        x++;
                        step = (step + 1) % 4;
                        curve++;
                    }
                    add_bldg_overlap = snailOverlapCheck(x, y);

                    break;
            }

            if (add_bldg_overlap == false)
                return new Vector2(x, y);
        }

        return new Vector2(9999, 9999);
    }

    /// <summary>
    /// Tests the anchor's footprint and a one-cell margin around it: a square of (size + 2) cells
    /// per side starting at (x-1, y-1). Any in-bounds cell above BASE counts as taken, except BOMB
    /// cells on the margin ring.
    /// </summary>
    private bool snailOverlapCheck(int x, int y)
    {
        int real_pos_x, real_pos_y;

        for (int row = 0; row < add_bldg_size + 2; row++)
        {
            for (int col = 0; col < add_bldg_size + 2; col++)
            {
                real_pos_y = y - 1 + row;
                real_pos_x = x - 1 + col;

                // Cells beyond ±lot_size/2 are skipped rather than treated as blocked.
                if (real_pos_y < g.gl.User[0].lot_size / 2 * -1 || real_pos_y > g.gl.User[0].lot_size / 2)
                    continue;
                
                if (real_pos_x < g.gl.User[0].lot_size / 2 * -1 || real_pos_x > g.gl.User[0].lot_size / 2)
                    continue;

                if ((row == 0 || row == add_bldg_size + 1) || (col == 0 || col == add_bldg_size + 1))
                {
                    // AvailableCell is indexed [row, column] with the grid centred by half the lot
                    // size. With half 20, the cell (x=-20, y=5) reads [25, 0].
                    if (g.gl.AvailableCell[real_pos_y + g.gl.User[0].lot_size / 2, real_pos_x + g.gl.User[0].lot_size / 2] == (int)GlobalValue.CELL_VALUE.BOMB)
                        continue;
                }

                if (g.gl.AvailableCell[real_pos_y + g.gl.User[0].lot_size / 2, real_pos_x + g.gl.User[0].lot_size / 2] > (int)GlobalValue.CELL_VALUE.BASE)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Pulses the new marks between 1.4 and 1 times their size, one direction every 0.5 seconds. A
    /// mark is scaled only if it is active at that step.
    /// </summary>
    IEnumerator NewMarkScaleAnimation()
    {
        int state = 0;
        float targetScale = 0.0f;
        float tween_time = .5f;

        while (true)
        {
            if (state == 0)
                targetScale = 1.4f;
            else
                targetScale = 1f;

            if (newMarkBattleLog.gameObject.activeSelf)
                newMarkBattleLog.rectTransform.DOScale(targetScale, tween_time).SetEase(Ease.InOutSine);

            if (newMarkAchievement.gameObject.activeSelf)
                newMarkAchievement.rectTransform.DOScale(targetScale, tween_time).SetEase(Ease.InOutSine);

            if (newMarkMessage.gameObject.activeSelf)
                newMarkMessage.rectTransform.DOScale(targetScale, tween_time).SetEase(Ease.InOutSine);

            state++;

            state %= 2;

            yield return new WaitForSeconds(tween_time);
        }
    }

    /// <summary>
    /// Waits one frame, then treats the newest building object as the hit object and runs the
    /// normal selection. It then puts the selected building into move mode and moves it to its own
    /// cell, which runs its placement checks.
    /// </summary>
    IEnumerator SelectDelay()
    {
        yield return null;

        g.gmm.hit_obj = g.bdm.building_obj_list[g.bdm.building_obj_list.Count - 1];
        g.gmm.add_mode = true;

        g.gmm.objectSelectChecker();

        Building add_bldg = g.gmm.select_object.GetComponent<Building>();
        add_bldg.setMoveMode();
        add_bldg.areaCheck();
        add_bldg.moveBuilding(new Vector2(add_bldg.cell_pos.x, add_bldg.cell_pos.y));
    }

    /// <summary>
    /// Slides each panel group to its on point, with each panel starting 0.1 seconds after the one
    /// before it, so the third panel starts 0.2 seconds late. It also fades the new marks in and
    /// sets the controller sprite to index 0.
    /// </summary>
    public void onSubVC()
    {
        for (int i = 0; i < wingsPanel.Length; i++)
            wingsPanel[i].DOLocalMoveY(wingsOnPoint.localPosition.y, tween_time).SetDelay(.1f * i);

        for (int i = 0; i < topBtns.Length; i++)
            topBtns[i].DOLocalMoveX(topOnPoint.localPosition.x, tween_time).SetDelay(.1f * i);

        for (int i = 0; i < canvasNewMark.Length; i++)
            canvasNewMark[i].DOFade(1.0f, tween_time);

        imageController.sprite = g.moneyVC.spriteController[0];
        etc_btn_opened = false;

        for (int i = 0; i < leftBtns.Length; i++)
            leftBtns[i].DOLocalMoveX(leftOnPoint.localPosition.x, tween_time).SetDelay(.1f * i);

        for (int i = 0; i < slotBtns.Length; i++)
            slotBtns[i].DOLocalMoveX(slotOnPoint.localPosition.x, tween_time).SetDelay(.1f * i);

        for (int i = 0; i < rightBtns.Length; i++)
            rightBtns[i].DOLocalMoveX(rightOnPoint.localPosition.x, tween_time).SetDelay(.1f * i);
    }

    /// <summary>
    /// The exact reverse of onSubVC: panels go to their off points, the marks fade out, and the
    /// controller sprite is set to index 1. Both methods reset etc_btn_opened to false.
    /// </summary>
    public void offSubVC()
    {
        for (int i = 0; i < wingsPanel.Length; i++)
            wingsPanel[i].DOLocalMoveY(wingsOffPoint.localPosition.y, tween_time).SetDelay(.1f * i);

        for (int i = 0; i < topBtns.Length; i++)
            topBtns[i].DOLocalMoveX(topOffPoint.localPosition.x, tween_time).SetDelay(.1f * i);

        for (int i = 0; i < canvasNewMark.Length; i++)
            canvasNewMark[i].DOFade(0.0f, tween_time);

        imageController.sprite = g.moneyVC.spriteController[1];
        etc_btn_opened = false;

        for (int i = 0; i < leftBtns.Length; i++)
            leftBtns[i].DOLocalMoveX(leftOffPoint.localPosition.x, tween_time).SetDelay(.1f * i);

        for (int i = 0; i < slotBtns.Length; i++)
            slotBtns[i].DOLocalMoveX(slotOffPoint.localPosition.x, tween_time).SetDelay(.1f * i);

        for (int i = 0; i < rightBtns.Length; i++)
            rightBtns[i].DOLocalMoveX(rightOffPoint.localPosition.x, tween_time).SetDelay(.1f * i);
    }

    public void updateNewMark()
    {
        if (g.gl.IsNewAchievement)
        {
            newMarkAchievement.gameObject.SetActive(true);
        }
        else
        {
            newMarkAchievement.gameObject.SetActive(false);
        }

        if (g.gl.IsNewBattleLog)
        {
            newMarkBattleLog.gameObject.SetActive(true);
        }
        else
        {
            newMarkBattleLog.gameObject.SetActive(false);
        }

        // The message mark is shown if there is either a new message or a new announcement.
        if (g.gl.IsNewMessage || g.gl.IsNewAnnounce)
        {
            newMarkMessage.gameObject.SetActive(true);
        }
        else
        {
            newMarkMessage.gameObject.SetActive(false);
        }
    }

    void imageScaleReset()
    {
        imageController.rectTransform.localScale = Vector3.one;
    }

    //Touch
    public void OnTouchBack()
    {
        // Leaves the other player's base by loading the GameMain scene.
        g.LoadLevel("GameMain");
    }

    /// <summary>
    /// Message 116 is the shield question from useTechSlotItem. Confirming it goes straight to
    /// UseTech.
    /// </summary>
    protected override void closeMessageYes()
    {
        base.closeMessageYes();
        if(g.gl.MessageIndex == 116)
        {
            UseTech();
        }
    }

    /// <summary>
    /// A reply counts as a success only when its last "` "-separated field equals "use_tech_ok".
    /// Any other reply is passed to ShowNetworkErrorMsg.
    /// </summary>
    protected override void ResponseFromServer(string content)
    {
        if (request_idx == REQUEST.USE_TECH)
        {
            string[] result = Regex.Split(content, "` ");

            if (result[result.Length - 1].Equals("use_tech_ok"))
            {
                // 슬롯 사용 횟수 차감
                g.gl.UserLaboratory[select_slot].active_count -= 1;

                // 기간제일 경우
                if (g.gl.Technology[select_tech].duration > 0)
                {
                    g.gl.UserLaboratory[select_slot].active_time = g.gl.Technology[select_tech].duration;

                    if (g.gl.Technology[select_tech].type == 3)
                    {
                        // For type 3, the command center building redraws its model.
                        g.bdm.building_list[g.bdm.cc_idx].setBuildingModel();
                    }
                    else if (g.gl.Technology[select_tech].type == 5)
                    {
                        // For type 5, the shield runs for the technology's duration, and the
                        // shield panel is shown.
                        g.gl.User[0].shield = g.gl.UserLaboratory[select_slot].active_time;
                        g.moneyVC.initShieldTime();
                    }
                }
                g.moneyVC.updateTechSlot();
            }
            else
                ShowNetworkErrorMsg(content);
        }
    }

}

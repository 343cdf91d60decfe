/*
 * Shows the attack screen, with two tabs: a horizontally recycled list of campaign stages, and a
 * match against another player. ResetScrollList sets up the list and UpdateScrollView fills each
 * button. While the player drags, scrollViewDidScroll compares the layer's offset with its
 * position at Start and calls UpdateScrollList to move an item from one end of the list to the
 * other. Choosing a stage or a match sets request_idx and sends a request. ResponseFromServer then
 * uses request_idx to parse the reply into the opponent slot (index 1) of the shared g.gl data and
 * loads the "Battle" scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using DG.Tweening;

public class AttackListVC : NetworkObject, IBeginDragHandler
{
    public Sprite[] sprite_star;
    
    public List<AttackListMapContent> map;
    public RectTransform pvc_scrolling_layer, rect_star_group, rect_reward_group, target;
    public Image[] image_campaign_star;
    public Button button_pvc_attack;
    public Text text_campaign_name, text_campaign_gold, text_campaign_iron, text_campaign_doctor;

    private Vector3 begin_drag_position;
    /// <summary>
    /// total_item_num is the number of logical pages, and max_display_scroll_num is the number of
    /// physical items that are reused to show them. start_main_idx is the page number held in the
    /// name of the leftmost item. scroll_item_distance is the width of one page in layer units.
    /// </summary>
    private int start_main_idx, total_item_num = 4, max_display_scroll_num = 3, scroll_item_distance = 512;

    private void ResetScrollList()
    {
        // The layer is sized to hold every logical page, so 4 pages of 512 give a width of 2048.
        pvc_scrolling_layer.sizeDelta = new Vector2(total_item_num * scroll_item_distance, 504);
        pvc_scrolling_layer.anchoredPosition = Vector2.zero;

        for(int i = 0; i < map.Count; ++i)
        {
            // Each item's GameObject name is its page number. UpdateScrollView and the scroll code
            // parse it back with int.Parse, so it must always stay a plain integer.
            map[i].name = i.ToString();
        }
        
        start_main_idx = 0;
        // Clears any stage selection left over, so no campaign counts as chosen until a button is
        // touched.
        g.gl.SelectedCampaignNum = -1;

        UpdateScrollView();
    }

    private void UpdateScrollView()
    {
        for(int i = 0; i < map.Count; ++i)
        {
            for(int j = 0; j < map[i].buttons.Length; ++j)
            {
                // The stage number comes from the page number and the button's position on the
                // page. For example, button 4 on page 2 gives 2 * 13 + 4 = 30. Stage numbers above
                // 50 fall into the blank branch at the bottom.
                int num = int.Parse(map[i].name) * 13 + j;
                
                if(num <= 50)
                {
                    AttackListCampaignContent acc = map[i].buttons[j];
                    
                    // Stage 0 keeps its slot but gets no number, no stars and no interaction.
                    if(num > 0)
                    {
                        acc.button_campaign.interactable = true;
                        
                        acc.image_star[0].enabled = true;
                        acc.image_star[1].enabled = true;
                        acc.image_star[2].enabled = true;
                        
                        acc.campaign_num.text = num.ToString();
                    }
                    else
                    {
                        acc.button_campaign.interactable = false;
                        
                        acc.image_star[0].enabled = false;
                        acc.image_star[1].enabled = false;
                        acc.image_star[2].enabled = false;
                        
                        acc.campaign_num.text = string.Empty;
                    }
    
                    // Without game data, only the number and the enabled state can be set, so the
                    // lock and star updates are skipped.
                    if(g.gl == null)
                    {
                        continue;
                    }
                    
                    acc.campaign_name.text = string.Empty;
                    acc.campaign_name.fontSize = 20;
                    
                    // A stage is unlocked when it is stage 0 or 1, or when the stage before it has
                    // at least one star. For example, stage 7 opens once Campaign[6].star is 1 or
                    // more. TouchCampaignContentButton uses the same rule for the attack button.
                    if(num == 0 || num == 1 || g.gl.Campaign[num - 1].star > 0)
                    {
                        acc.campaign_num.enabled = true;
                        acc.image_lock.enabled = false;

                        for(int k = 0; k < 3; ++k)
                        {
                            // Stars are filled up to the stage's star count, so a count of 2 gives
                            // filled, filled, empty. sprite_star[1] is the filled image and
                            // sprite_star[0] the empty one.
                            if(k < g.gl.Campaign[num].star)
                            {
                                acc.image_star[k].sprite = sprite_star[1];
                            }
                            else
                            {
                                acc.image_star[k].sprite = sprite_star[0];
                            }
                        }
                    }
                    else
                    {
                        acc.campaign_num.enabled = false;
                        acc.image_lock.enabled = true;
                        
                        acc.image_star[0].enabled = false;
                        acc.image_star[1].enabled = false;
                        acc.image_star[2].enabled = false;
                    }
                }
                else
                {   
                    map[i].buttons[j].image_lock.enabled = false;                 
                    map[i].buttons[j].button_campaign.interactable = false;
                    
                    map[i].buttons[j].campaign_num.text = string.Empty;
                    map[i].buttons[j].campaign_name.text = string.Empty;
                    
                    map[i].buttons[j].image_star[0].enabled = false;
                    map[i].buttons[j].image_star[1].enabled = false;
                    map[i].buttons[j].image_star[2].enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Reuses the item at first_idx by placing it one page width past the item at last_idx. When
    /// first_idx &lt; last_idx it moves right and to the end of the list; otherwise it moves left
    /// and to the front. With items named 0, 1, 2, calling (0, 2) puts item "0" 512 units to the
    /// right of item "2" and renames it "3". The list becomes 1, 2, 3.
    /// </summary>
    private void UpdateScrollList(int first_idx, int last_idx)
    {
        int dir;
        
        if(first_idx < last_idx)
        {
            dir = 1;
        }
        else if(first_idx > last_idx)
        {
            dir = -1;
        }
        else
        {
            // Equal indices give no direction, so nothing is moved.
            return;
        }
        
        Vector3 last_pos = map[last_idx].rt.localPosition;

        map[first_idx].rt.localPosition = new Vector3(last_pos.x + dir * scroll_item_distance, last_pos.y, 0);

        int num = int.Parse(map[first_idx].transform.name);
        // The item jumps over all the displayed items, so its page number changes by
        // max_display_scroll_num, not by 1.
        int update_num = num + dir * max_display_scroll_num;
        map[first_idx].transform.name = update_num.ToString();

        GameObject go_sel = map[first_idx].gameObject;

        // The list order must match the on-screen order, because map[0] is always read as the
        // leftmost page.
        map.RemoveAt(first_idx);
        
        if(first_idx < last_idx)
        {
            map.Add(go_sel.GetComponent<AttackListMapContent>());
        }
        else
        {
            map.Insert(0, go_sel.GetComponent<AttackListMapContent>());
        }
        
        // The renamed item now stands for a different page, so every button label and lock is
        // computed again.
        UpdateScrollView();
    }
    
    public void OnBeginDrag(PointerEventData ev)
    {
        // When every page fits in the physical items, no recycling is needed, and start_main_idx
        // keeps its value.
        if(total_item_num <= max_display_scroll_num)
        {
            return;
        }
        
        start_main_idx = int.Parse(map[0].transform.name);
    }

    /// <summary>
    /// Converts the layer's horizontal offset from its starting position into a fractional page
    /// count and recycles items to keep up with it.
    /// </summary>
    public void scrollViewDidScroll()
    {
        if(scroll_item_distance == 0)
        {
            // Guards the division below against a zero page width.
            return;
        }
        
        Vector3 sl_cur_pos = pvc_scrolling_layer.localPosition;

        // Dragging left makes this positive. For example, a start x of 0 and a current x of -1100
        // give 1100 / 512 ≈ 2.15 pages.
        float now_check_num = (begin_drag_position.x - sl_cur_pos.x) / scroll_item_distance;

        if(start_main_idx + max_display_scroll_num < total_item_num &&
            now_check_num > start_main_idx + 1)
        {
            // Continuing the example with start_main_idx 0, plus_num is 2. After the first move,
            // start_main_idx becomes 1. Then 1 + 3 >= 4 ends the loop, because the last page is
            // already loaded.
            int plus_num = (int)now_check_num - start_main_idx;
            
            for(int i = 0; i < plus_num; ++i)
            {
                // Recycling always moves the leftmost item to the right end. start_main_idx is
                // read back from the new leftmost item after each move.
                UpdateScrollList(0, max_display_scroll_num - 1);

                start_main_idx = int.Parse(map[0].gameObject.transform.name);
                
                if(start_main_idx + max_display_scroll_num >= total_item_num)
                {
                    break;
                }
            }
        }
        else if(start_main_idx > 0 && now_check_num < start_main_idx)
        {
            // When dragging back, for example to x = -400, 400 / 512 ≈ 0.78 is below
            // start_main_idx 1. minus_num is then 1, so one item moves from the right end to the
            // front.
            int minus_num = start_main_idx - (int)now_check_num;

            for(int i = 0; i < minus_num; ++i)
            {
                UpdateScrollList(max_display_scroll_num - 1, 0);

                start_main_idx = int.Parse(map[0].gameObject.transform.name);

                // Stops at page 0, so no negative page numbers are created.
                if(start_main_idx <= 0)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Selects a stage and fills in the detail panel. The attack request later reads
    /// g.gl.SelectedCampaignNum, which is set here.
    /// </summary>
    public void TouchCampaignContentButton(RectTransform rt, int campaign_num)
    {
        if(g.gl == null)
        {
            return;
        }
        
        g.gl.SelectedCampaignNum = campaign_num;
        
        target.gameObject.SetActive(true);
        target.transform.position = rt.transform.position;
        // The target marker is moved to the touched button's world position, and then shifted 3
        // units right in anchored space.
        target.anchoredPosition = new Vector2(target.anchoredPosition.x + 3, target.anchoredPosition.y);

        button_pvc_attack.gameObject.SetActive(true);
        
        // The attack button is still shown for a locked stage, but disabled. This uses the same
        // unlock rule as UpdateScrollView.
        if(campaign_num == 0 || campaign_num == 1 || g.gl.Campaign[campaign_num - 1].star > 0)
        {
            SetGui.SetButtonEnable(button_pvc_attack);
        }
        else
        {
            SetGui.SetButtonDisable(button_pvc_attack);
        }

        text_campaign_name.text = string.Format("{0}_{1}", campaign_num, g.gl.Campaign[campaign_num].name);

        // Language 3 gets a smaller title font than the other languages.
        if(g.gl.Language == 3)
        {
            text_campaign_name.fontSize = 26;
        }
        else
        {
            text_campaign_name.fontSize = 30;
        }

        text_campaign_gold.text = Currency.currency(g.gl.Campaign[campaign_num].remain_gold);
        text_campaign_iron.text = Currency.currency(g.gl.Campaign[campaign_num].remain_iron);
        text_campaign_doctor.text = g.gl.Campaign[campaign_num].remain_doctor.ToString();

        rect_reward_group.gameObject.SetActive(true);

        rect_star_group.gameObject.SetActive(true);

        for(int i = 0; i < 3; ++i)
        {
            if(i < g.gl.Campaign[campaign_num].star)
            {
                image_campaign_star[i].sprite = sprite_star[1];
            }
            else
            {
                image_campaign_star[i].sprite = sprite_star[0];
            }
        }
        
        // The star group is placed 10 units after the end of the title text, so it follows names
        // of any length.
        rect_star_group.anchoredPosition = new Vector2(text_campaign_name.rectTransform.anchoredPosition.x + text_campaign_name.preferredWidth + 10, rect_star_group.anchoredPosition.y);
    }

    public void OnTouchAttack()
    {
        // request_idx must be set before sending, because ResponseFromServer picks the reply
        // parser from it.
        request_idx = REQUEST.GET_CAMPAIGN_DATA;

        // The fields are joined with "` ", the same separator that ResponseFromServer splits
        // replies on.
        string sendQueryString = string.Format("{0}` {1}` {2}", g.gl.SelectedCampaignNum, g.gl.UserID, g.gl.Passwd);
		
		RequestToServer("battle/get_campaign_data.php", sendQueryString);
    }
    
    void Start()
    {
        // Counts this screen as open. OnTouchClose decrements it again, and the direction light is
        // refreshed on both sides.
        g.vc_count++;

        if(g.gmui != null)
        {
            g.gmui.updateDirectionLight();
        }
        
        // 스크롤뷰
        begin_drag_position = pvc_scrolling_layer.localPosition;
        
        // Rocks the marker 20 degrees back and forth forever. OnTouchClose kills the tween before
        // the object is destroyed.
        target.DOBlendableRotateBy(new Vector3(0, 0, 20), 1.0f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);

        if(g.gl == null)
        {
            return;
        }

        if(g.gl.TutorialOn)
        {
            text_match_cost.text = "0";
        }
        else
        {
            // The match cost is indexed by the level of building [0, 0], the player's first
            // building. OnTouchMatch and the match reply use the same lookup.
            text_match_cost.text = Currency.currency(g.gl.MatchCost[g.gl.UserBuilding[0, 0].level]);
        }

        InitLanguage();
        ResetScrollList();
        
        // Players whose building [0, 0] is at level 2 or below start on tab 1; all others start on
        // tab 0.
        if(g.gl.UserBuilding[0, 0].level <= 2)
        {
            OnTouchTab(1);
        }
        else
        {
            OnTouchTab(0);
        }
    }

    private void InitLanguage()
    {
        if(g.sub_lang == null)
        {
            return;
        }

        text_language[0].text = g.sub_lang.getString("attack_list_message_0");
        text_language[1].text = g.sub_lang.getString("attack_list_message_1");
        text_language[2].text = g.sub_lang.getString("attack_list_message_2");
        text_language[3].text = g.sub_lang.getString("attack_list_message_3");
    }
    
    public void OnTouchTab(int mode)
    {
        // A fully opaque tab counts as the selected one, so touching it again does nothing. Only
        // mode and 1 - mode are touched, so mode must be 0 or 1.
        if(tab[mode].image.color.a == 1)
        {
            return;
        }

        if(g.gl != null)
        {
            if(g.gl.TutorialOn)
            {
                // During the tutorial, tabs cannot be switched. This also blocks the tab choice
                // made in Start.
                return;
            }
            
            g.gl.PlaySound_menu_select_ok();
        }

        tab[mode].image.color = new Color(1, 1, 1, 1);
        tab[1 - mode].image.color = new Color(1, 1, 1, 0.4f);
        
        group[mode].gameObject.SetActive(true);
        group[1 - mode].gameObject.SetActive(false);
    }

    /// <summary>
    /// Records which request is in flight, so the reply can be parsed with the matching field
    /// layout.
    /// </summary>
    private REQUEST request_idx;
    public Button[] tab;
    public RectTransform[] group;
    public Text[] text_language;
    public Text text_match_cost;
    private enum REQUEST
    {
        GET_OTHER_DETAIL,
        GET_CAMPAIGN_DATA
    }
    
    public void OnTouchMatch()
    {
        // The tutorial skips both the gold check and the shield check, and its cost is shown as 0.
        if(g.gl.TutorialOn)
        {
            RequestAttack();
        }
        else if(g.gl.User[0].gold < g.gl.MatchCost[g.gl.UserBuilding[0, 0].level])
        {
            showMessageBox(2, 40);
        }
        else if(g.gl.User[0].shield > 0)
        {
            // A player with an active shield must confirm first. closeMessageYes resumes with
            // RequestAttack when message 41 is accepted, and a successful match sets the shield to
            // 0.
            showMessageBox(MessageBoxType.OK_CANCEL, 41);
        }
        else
        {
            RequestAttack();
        }
    }
    
    public void OnTouchClose()
    {
        // The screen cannot be closed during the tutorial.
        if(g.gl.TutorialOn)
        {
            return;
        }

        g.gl.PlaySound_menu_close_cancel();
        
        target.DOKill(false);

        g.vc_count--;

        if(g.gmui != null)
        {
            g.gmui.updateDirectionLight();
        }

        Destroy(gameObject);
    }
    
    private void RequestAttack()
    {
        request_idx = REQUEST.GET_OTHER_DETAIL;
        
        // A 0 is sent in the first field where the campaign request sends the stage number.
        string sendQueryString = string.Format("{0}` {1}` {2}", 0, g.gl.UserID, g.gl.Passwd);
		
		RequestToServer("battle/get_battle_user_detail_1.php", sendQueryString);
    }

    protected override void closeMessageYes()
    {
        base.closeMessageYes();
        
        if(g.gl.MessageIndex == 41)
        {
            RequestAttack();
        }
    }

    /// <summary>
    /// Splits the reply on "` ". The last token is the status word, and the fields before it are
    /// read in order by the running index idx, so the read order here must match the reply exactly.
    /// </summary>
    protected override void ResponseFromServer(string content)
    {
        if(request_idx == REQUEST.GET_OTHER_DETAIL)
        {
            int idx = 0;
            string[] word = Regex.Split(content, "` ");

            if(word[word.Length - 1].Equals("get_battle_user_detail_ok"))
            {
                if(!g.gl.TutorialOn)
                {
                    // The match cost is deducted on the client only after the server confirms, and
                    // not in the tutorial.
                    g.gl.User[0].gold -= g.gl.MatchCost[g.gl.UserBuilding[0, 0].level];
                }
                
                g.moneyVC.updateMoneyVC();
                
                g.gl.UserIdx[1] = int.Parse(word[idx++]);
                g.gl.User[1].gold = int.Parse(word[idx++]);
                g.gl.User[1].iron = int.Parse(word[idx++]);
                g.gl.User[1].doctor = int.Parse(word[idx++]);
                g.gl.User[1].wings = int.Parse(word[idx++]);

                g.gl.User[1].nick_name = word[idx++];
                g.gl.User[1].lot_size = int.Parse(word[idx++]);
                g.gl.UserUnitLevel[1, 0] = int.Parse(word[idx++]);
                
                g.gl.User[1].map_style = int.Parse(word[idx++]);
                g.gl.User[1].thaad_num = int.Parse(word[idx++]);
                
                // The building count is clamped to the capacity of the UserBuilding array, so the
                // loop below cannot write past it.
                g.gl.UserBuildingNum[1] = Mathf.Clamp(int.Parse(word[idx++]), 0, g.gl.UserBuilding.GetLength(1));

                for(int i = 0; i < g.gl.UserBuildingNum[1]; ++i)
                {
                    g.gl.UserBuilding[1, i].idx = int.Parse(word[idx++]);
                    g.gl.UserBuilding[1, i].model = int.Parse(word[idx++]);
                    g.gl.UserBuilding[1, i].level = int.Parse(word[idx++]);
                    g.gl.UserBuilding[1, i].cell_x = int.Parse(word[idx++]);
                    g.gl.UserBuilding[1, i].cell_y = int.Parse(word[idx++]);

                    // Only whether building is still going on is kept: any positive time is stored
                    // as 1, and zero or below as 0.
                    long build_time = long.Parse(word[idx++]);

                    if(build_time > 0)
                    {
                        g.gl.UserBuilding[1, i].build_time = 1;
                    }
                    else
                    {
                        g.gl.UserBuilding[1, i].build_time = 0;
                    }
                }

                g.gl.UserUnitNum[1] = Mathf.Clamp(int.Parse(word[idx++]), 0, g.gl.UserUnit.GetLength(1));
                
                for(int i = 0; i < g.gl.UserUnitNum[1]; ++i)
                {
                    g.gl.UserUnit[1, i].idx = int.Parse(word[idx++]);
                    g.gl.UserUnit[1, i].model = int.Parse(word[idx++]);
                    g.gl.UserUnit[1, i].cell_x = int.Parse(word[idx++]);
                    g.gl.UserUnit[1, i].cell_y = int.Parse(word[idx++]);
                }

                g.gl.OtherUserTech = new int[3];
                
                // All tech values sent are read, so the fields stay aligned, but only the first
                // three are kept.
                int tech_num = int.Parse(word[idx++]);
                
                for(var t = 0; t < tech_num; ++t)
                {
                    int tech = int.Parse(word[idx++]);

                    if(t < g.gl.OtherUserTech.Length)
                    {
                        g.gl.OtherUserTech[t] = tech;
                    }
                }

                // Starting an attack sets the player's own shield to 0.
                g.gl.User[0].shield = 0;
                
                for(var i = 0; i < g.gl.UserLaboratoryNum; ++i)
                {
                    // Laboratory slots running a technology of type 5 with time left are reset to
                    // empty (-1) with no active time.
                    if(g.gl.UserLaboratory[i].technology > -1 &&
                        g.gl.Technology[g.gl.UserLaboratory[i].technology].type == 5 &&
                        g.gl.UserLaboratory[i].active_time > 0)
                    {
                        g.gl.UserLaboratory[i].technology = -1;
                        g.gl.UserLaboratory[i].active_time = 0;
                    }
                }
                
                g.is_revenge = false;
                g.is_campaign = false;

                // Slot 1 in the user arrays holds the opponent, so the battle is set to use base
                // 1.
                g.gl.BaseIndex = 1;

                g.LoadLevel("Battle");
            }
            else
            {
                ShowNetworkErrorMsg(content);
            }
        }
        else if(request_idx == REQUEST.GET_CAMPAIGN_DATA)
        {
            int idx = 0;
            string[] word = Regex.Split(content, "` ");

            if(word[word.Length - 1].Equals("get_campaign_data_ok"))
            {
                // The campaign reply carries no name, so the opponent's name comes from the local
                // Campaign table.
                g.gl.User[1].nick_name = g.gl.Campaign[g.gl.SelectedCampaignNum].name;
                
                g.gl.User[1].lot_size = int.Parse(word[idx++]);
                g.gl.User[1].gold = int.Parse(word[idx++]);
                g.gl.User[1].iron = int.Parse(word[idx++]);
                g.gl.User[1].doctor = int.Parse(word[idx++]);

                g.gl.UserUnitLevel[1, 0] = int.Parse(word[idx++]);

                g.gl.User[1].map_style = int.Parse(word[idx++]);
                g.gl.User[1].thaad_num = 0;

                int building_count = 0, unit_count = 0;

                int building_and_unit_num = int.Parse(word[idx++]);
                
                for(int i = 0; i < building_and_unit_num; ++i)
                {
                    // Each entry starts with a type: 0 is a building, and anything else is a unit.
                    // Both kinds carry five more fields.
                    int building_and_unit_type = int.Parse(word[idx++]);

                    if(building_and_unit_type == 0)    // building
                    {
                        if(building_count >= g.gl.UserBuilding.GetLength(1))
                        {
                            // When the array is full, the entry's five fields are skipped, so the
                            // following entries and the reward fields stay aligned.
                            idx += 5;
                            continue;
                        }

                        g.gl.UserBuilding[1, building_count].idx = int.Parse(word[idx++]);
                        g.gl.UserBuilding[1, building_count].model = int.Parse(word[idx++]);
                        g.gl.UserBuilding[1, building_count].level = int.Parse(word[idx++]);
                        g.gl.UserBuilding[1, building_count].cell_x = int.Parse(word[idx++]);
                        g.gl.UserBuilding[1, building_count].cell_y = int.Parse(word[idx++]);
                        g.gl.UserBuilding[1, building_count].build_time = 0;

                        // A building whose model is 15 sets thaad_num to 1.
                        if(g.gl.UserBuilding[1, building_count].model == 15)
                        {
                            g.gl.User[1].thaad_num = 1;
                        }
                        
                        building_count++;
                    }
                    else
                    {
                        if(unit_count >= g.gl.UserUnit.GetLength(1))
                        {
                            idx += 5;
                            continue;
                        }

                        g.gl.UserUnit[1, unit_count].idx = int.Parse(word[idx++]);
                        g.gl.UserUnit[1, unit_count].model = int.Parse(word[idx++]);
                        // The third unit field is skipped, because units keep no level here.
                        idx++;
                        g.gl.UserUnit[1, unit_count].cell_x = int.Parse(word[idx++]);
                        g.gl.UserUnit[1, unit_count].cell_y = int.Parse(word[idx++]);
                        
                        unit_count++;
                    }
                }

                g.gl.UserBuildingNum[1] = building_count;
                g.gl.UserUnitNum[1] = unit_count;
                
                // Campaign opponents get all three tech slots set to -1.
                g.gl.OtherUserTech = new int[3];

                for(var i = 0; i < g.gl.OtherUserTech.Length; ++i)
                {
                    g.gl.OtherUserTech[i] = -1;
                }
                
                // When the reward flag is positive, the gold, iron and doctor values read earlier
                // are replaced by the three values that follow.
                int getReward = int.Parse(word[idx++]);

                if(getReward > 0)
                {
                    g.gl.User[1].gold = int.Parse(word[idx++]);
                    g.gl.User[1].iron = int.Parse(word[idx++]);
                    g.gl.User[1].doctor = int.Parse(word[idx++]);
                }

                g.is_revenge = false;
                g.is_campaign = true;

                g.gl.BaseIndex = 1;

                g.LoadLevel("Battle");
            }
            else
            {
                ShowNetworkErrorMsg(content);
            }
        }
    }
}

/*
 * Holds one row of the battle log list, including the log index it shows and which page of lost
 * bombers is visible. Its buttons call the BattleLogVC found five parents up from rt, so they
 * depend on that exact hierarchy depth. OnTouchArrow pages through the lost bomber types with
 * non-zero counts and refreshes the slot widgets and both arrow buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleLogContent : MonoBehaviour
{
    public RectTransform rt, lost_bomber_group;
    public RectTransform[] group, wing_and_time_group;
    public Image result_background, result, defence_result_background, defence_result, defence_reward_background, defence_reward_wing;
    public Image[] result_star, image_defence_penalty;
    public Button[] button_arrow;
    public Button button_revenge, button_request_revenge;
    public Text text_enemy_name, text_enemy_gold_wing, text_enemy_silver_wing, text_time, plunder_wing, plunder_gold, plunder_iron, plunder_doctor, text_destruction_ratio, text_defence_got_or_lost, text_defence_reward_wing;
    public Text[] text_defence_penalty, text_language;
    public LostBomberContentPointer[] lcp;

    /// <summary>
    /// Set-only, through BattleLogIdx. It is the index passed to the revenge requests.
    /// </summary>
    private long battle_log_idx;
    private int lost_bomber_page;
    
    public long BattleLogIdx
    {
        set { battle_log_idx = value; }
    }

    public int LostBomberPage
    {
        get { return lost_bomber_page; }
        set { lost_bomber_page = value; }
    }
    
    public void OnTouchReplay()
    {
        Debug.Log("Replay!!!");
    }

    public void OnTouchRevenge()
    {
        if(g.gl != null)
        {
            g.gl.PlaySound_menu_select_ok();
        }
        
        rt.parent.parent.parent.parent.parent.GetComponent<BattleLogVC>().Revenge(battle_log_idx);
    }

    public void OnTouchRequestRevenge()
    {
        if(g.gl != null)
        {
            g.gl.PlaySound_menu_select_ok();
        }
        
        rt.parent.parent.parent.parent.parent.GetComponent<BattleLogVC>().RequestAllianceRevenge(battle_log_idx);
    }

    public void OnTouchArrow(int turn_page)
    {
        if(g.gl != null)
        {
            g.gl.PlaySound_button_plus_minus();
        }

        // The page is clamped to 0 to 2, so extra presses at either end only redraw the same page.
        lost_bomber_page = Mathf.Clamp(lost_bomber_page + turn_page, 0, 2);
        
        // The row's GameObject name is its index in the log list of the selected tab.
        int idx = int.Parse(name);
        int num, accNum;
        num = accNum = 0;
        
        int log_idx = rt.parent.parent.parent.parent.parent.GetComponent<BattleLogVC>().SelectedTab;
        
        // Each array position is a bomber type, and only types with a non-zero count use a slot.
        // For example, with 5 slots on page 1, the first 5 such types are counted but skipped, and
        // the next up to 5 are shown.
        for(int i = 0; i < g.gl.BattleLog[log_idx][idx].lost_bomber_num.Length; ++i)
        {
            if(g.gl.BattleLog[log_idx][idx].lost_bomber_num[i] <= 0)
            {
                // When the last type has no losses, the loop stops there and every unused slot is
                // hidden.
                if(i >= (g.gl.BattleLog[log_idx][idx].lost_bomber_num.Length - 1))
                {
                    SetGui.SetButtonDisable(button_arrow[(int)Global.bdl_left_right.LEFT]);
                    SetGui.SetButtonDisable(button_arrow[(int)Global.bdl_left_right.RIGHT]);
                    
                    for(int w = num; w < lcp.Length; ++w)
                    {
                        lcp[w].gameObject.SetActive(false);
                    }
                    break;
                }
                continue;
            }
            
            if(accNum >= (lost_bomber_page * lcp.Length) && num < lcp.Length)
            {
                lcp[num].gameObject.SetActive(true);
                
                // The sprite path is built from the type index and the bomber level recorded in
                // the log.
                lcp[num].img.sprite = Resources.Load<Sprite>(string.Format("Sprite/Airplane/airplane_{0}_{1}", i, g.gl.BattleLog[log_idx][idx].bomber_level[i]));
                
                lcp[num].count.text = string.Format("X{0}", g.gl.BattleLog[log_idx][idx].lost_bomber_num[i]);
                
                num++;
            }
            
            accNum++;
        }

        for(int w = num; w < lcp.Length; ++w)
        {
            lcp[w].gameObject.SetActive(false);
        }

        // With 5 slots, 14 / 5 = 2 and 14 % 5 = 4. So on page 2, once at least 3 slots are filled,
        // slot 4 onward is hidden.
        if(lost_bomber_page == (14 / lcp.Length) && num >= (14 % lcp.Length - 1))
        {
            for(int i = (14 % lcp.Length); i < lcp.Length; ++i)
            {
                lcp[i].gameObject.SetActive(false);
            }
        }

        if(lost_bomber_page <= 0)
        {
            SetGui.SetButtonDisable(button_arrow[(int)Global.bdl_left_right.LEFT]);
        }
        else
        {
            SetGui.SetButtonEnable(button_arrow[(int)Global.bdl_left_right.LEFT]);
        }
        
        // The right arrow is enabled only when more types were counted than the pages up to this
        // one can hold. For example, 11 types with 5 slots on page 1 gives 11 > 10.
        if(accNum > ((lost_bomber_page + 1) * lcp.Length))
        {
            SetGui.SetButtonEnable(button_arrow[(int)Global.bdl_left_right.RIGHT]);
        }
        else
        {
            SetGui.SetButtonDisable(button_arrow[(int)Global.bdl_left_right.RIGHT]);
        }
    }
}

/*
 * Tracks one battle unit's or building's health and sizes its bar to match. The object's name is
 * parsed as an index into the global user unit or building tables, so it must be numeric. Init
 * sets starting and maximum health; each UpdateHealthBar call then subtracts damage, resizes the
 * bar and destroys the object at zero.
 */
using UnityEngine;

public class BattleHealthBarContentPointer : MonoBehaviour
{
    public RectTransform tr, health_bar;

    private float max_health, health;
    private bool is_unit;
    
    public float Health
    {
        get { return health; }
    }

    public float MaxHealth
    {
        get { return max_health; }
    }
    
    public void Init(bool is_this_unit)
    {
        is_unit = is_this_unit;

        // Uses 30 health when no global state exists, and 1 during the tutorial.
        if(g.gl == null)
        {
            health = 30;
        }
        else if(g.gl.TutorialOn)
        {
            health = 1;
        }
        else if(is_unit)
        {
            int m = g.gl.UserUnit[1, int.Parse(this.name)].model;
            
            health = g.gl.Unit[m, g.gl.UserUnitLevel[1, m]].health;
        }
        else
        {
            int m = g.gl.UserBuilding[1, int.Parse(this.name)].model;
            int l = g.gl.UserBuilding[1, int.Parse(this.name)].level;

            if(l < 1)
            {
                l = 1;
            }
            
            // Models 0 and 16 get a bonus from the enemy curtain state: above 3 gives 1.5x, 0 to 3
            // gives 1.3x, negative gives none. For example, base 1000 with state 2 becomes 1300.
            if(m == 0 || m == 16)
            {
                int curtainState = g.IsEnemyUseIronCurtain();
                
                if(curtainState > 3)
                {
                    health = g.gl.Building[m, l].health * 1.5f;
                }
                else if(curtainState >= 0)
                {
                    health = g.gl.Building[m, l].health * 1.3f;
                }
                else
                {
                    health = g.gl.Building[m, l].health;
                }
            }
            else
            {
                health = g.gl.Building[m, l].health;
            }
        }
        
        max_health = health;
    }
    
    public void UpdateHealthBar(float damage)
    {
        int model = is_unit ? -1 : g.gl.UserBuilding[1, int.Parse(this.name)].model;
        
        // The upper bound is the current health, so negative damage cannot raise it.
        health = Mathf.Clamp(health - damage, 0, health);

        float width = 0;
        
        if(model == 16)
        {
            float diff = Mathf.Abs(g.gl.Building[0, g.gl.UserBuilding[1, 0].level].health - max_health);
            // Adds the same gap to both parts. For example, max 500, diff 500 and health 250 give
            // 750/1000 = 0.75 rather than 0.5.
            width = (health + diff) / (max_health + diff);
        }
        else
        {
            width = health / max_health;
        }
        
        health_bar.sizeDelta = new Vector2(tr.rect.width * width, 5);
        
        if(health <= 0)
        {
            if(is_unit)
            {
                g.bm.DestroyUnit(int.Parse(name));
            }
            else
            {
                g.bm.DestroyBuilding(int.Parse(name));
            }
        }
    }
}

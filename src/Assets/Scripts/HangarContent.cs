/*
 * Handles a tap on a hangar entry: unless a tutorial is running, it plays a select sound, bounces
 * the entry and passes the index parsed from its name to the hangar view.
 */
using UnityEngine;
using UnityEngine.UI;
using TGem;

using DG.Tweening;
using MKGlowSystem;

public class HangarContent : MonoBehaviour
{
    public RectTransform rt;
    public Image background;
    public Image image_bomber;
    public Image image_repair;
    public Image image_tech;
    public Text bomber_level;
    public Text bomber_defence_ratio;
    public Text bomber_repair_time;
    public RectTransform graph_background;
    public RectTransform graph_bar;


    public void OnTouchButton()
    {
        if (g.gl != null)
        {
            if (g.gl.TutorialOn)
                return;

            g.gl.PlaySound_menu_select_ok();
        }

        // The object's name must be a plain integer, or int.Parse throws and nothing gets
        // selected.
        int value = int.Parse(rt.name);

        // Killing running tweens and resetting the scale first stops rapid taps from stacking
        // punches and leaving the scale off one.
        rt.DOKill();
        rt.localScale = Vector3.one;
        rt.DOPunchScale(Vector3.one * 0.05f, 0.2f, 10, 1f);

        g.hangar_vc.SelectBomber(background, value);
    }
}

/*
 * Fills the unit info panel from the global tables for the unit set on it, shows it, and hides it
 * again. Opening and closing move the shared open-panel count g.vc_count up and down, and the main
 * UI then refreshes its directional light.
 */
using UnityEngine;
using UnityEngine.UI;
using Etc.Classes.Lang;

public class UnitInfoVC : NetworkObject {

    [HideInInspector]
    public Unit unit;
    public Text textUnitTitleName;
    public Text textLevel;
    public Text textUnitName;
    public Text textUnitDescription;
    public Text textHp;
    public Text textAttack;
    public Text textReload;
    public Text textAttackRange;

    public void OpenVC() {
        // With no unit set, nothing opens and the count doesn't change.
        if(this.unit == null) return;

        this.gameObject.SetActive(true);

        Global.unit_data data = g.gl.Unit[this.unit.model, this.unit.level];
        this.textUnitTitleName.text = g.sub_lang.getString("infomation");
        this.textUnitName.text = g.gl.UnitName[this.unit.model];
        // A new Lang table for the current language is built on each opening to read the
        // description.
        this.textUnitDescription.text = new Lang("Data/unit_name", string.Format("unit_{0}", g.gl.Language)).getString(string.Format("unit_description_{0}", this.unit.model));
        this.textLevel.text = this.unit.level.ToString();
        // Health gets thousands separators; the other stats are shown as plain numbers.
        this.textHp.text = Currency.currency(data.health);
        this.textAttack.text = string.Format("{0}", data.attack);
        this.textReload.text = string.Format("{0}", data.reload);
        this.textAttackRange.text = string.Format("{0}", data.attack_range);

        g.vc_count++;
        g.gmui.updateDirectionLight();
    }

    public void OnTouchClose() {
        if(g.gl != null) g.gl.PlaySound_menu_close_cancel();

        g.vc_count--;
        g.gmui.updateDirectionLight();
        this.gameObject.SetActive(false);
    }
}

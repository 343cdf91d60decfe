/*
 * Shows an information panel for one building: a 3D model preview plus name, description, level,
 * health and up to three icon-and-value slots, all looked up from the g.gl tables by the
 * building's model number and level. A caller assigns bldg and then calls OpenVC. OpenVC clamps
 * the level, activates the panel, builds the preview through setBuildingModel and fills the text
 * through setBuildingInfo. For some models it also shows a resource fill panel, which
 * updateResourcesAmount refreshes. CloseVC undoes the open: it decrements the shared g.vc_count,
 * destroys the preview and, if the fill panel was shown, resets g.gmui.mineInfoVCIndex to -1.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Open and close should come in pairs, because each call adjusts the shared g.vc_count and calls
/// g.gmui.updateDirectionLight.
/// </summary>
public class BuildingInfoVC : NetworkObject {

    /// <summary>
    /// Must be assigned before OpenVC. Its model, level, size, build_time and
    /// collection_balloon_timer_idx decide everything the panel shows.
    /// </summary>
    public Building bldg;
    public Transform model_parent;
    /// <summary>
    /// Holds the preview instance on screen. It is destroyed and replaced on every open and
    /// destroyed again on close.
    /// </summary>
    public GameObject building_model;
    /// <summary>
    /// Level used for every table lookup and for the level label. It is bldg.level raised to at
    /// least 1, so a building at level 0 displays and loads data as level 1.
    /// </summary>
    private int model_level;
    /// <summary>
    /// Uniform local scale for the preview, chosen from bldg.size in setBuildingModel.
    /// </summary>
    private float model_scale;
    public Text textBuildingTitleName;
    public Text textLevel;
    public Text textBuildingName;
    public Text textBuildingDescription;
    public Text textHp;
    public Image imageInfo1;
    public Text textInfo1;
    public Image imageInfo2;
    public Text textInfo2;
    public Image imageInfo3;
    public Text textInfo3;

    public RectTransform panelResourcesCapacity;
    public Text textResourcesCapacity;
    public Slider sliderResourcesCapacity;

    public Button btnResourcesCollect;

    /// <summary>
    /// Icons swapped into the three info slots, depending on which model is shown.
    /// </summary>
    public Sprite spriteFind;
    public Sprite spriteAttackCnt;
    public Sprite spriteLotSize;
    public Sprite spriteGold;
    public Sprite spriteIron;
    public Sprite spriteStinger;
    public Sprite spritePerson;
    public Sprite spriteDoctor;
    public Sprite spriteProdHour;
    public Sprite spriteAttack;
    public Sprite spriteAttackRange;
    public Sprite spriteReload;

    /// <summary>
    /// True only while the resource fill panel is shown. CloseVC checks it to decide whether to
    /// reset g.gmui.mineInfoVCIndex.
    /// </summary>
    bool is_mine;
    /// <summary>
    /// Loop condition for ModelRotate. Clearing it in CloseVC ends the rotation.
    /// </summary>
    bool is_opened;

    public void OpenVC() {
        if(this.bldg == null) return;

        // For example, bldg.level 0 gives model_level 1, and bldg.level 6 stays 6.
        if(this.bldg.level < 1) this.model_level = 1;
        else this.model_level = this.bldg.level;

        this.gameObject.SetActive(true);

        // Both calls read model_level, so it must be set before them. setBuildingInfo may set
        // is_mine, which CloseVC relies on later.
        this.setBuildingModel();
        this.setBuildingInfo();

        this.is_opened = true;

        // Balanced by the decrement in CloseVC.
        g.vc_count++;
        g.gmui.updateDirectionLight();
    }

    void setBuildingModel() {
        // A size other than 1, 2 or 3 leaves model_scale as it was, which is 0 before the first
        // match.
        switch(this.bldg.size) {
            case 1:
                this.model_scale = 120f;
                break;
            case 2:
                this.model_scale = 75f;
                break;
            case 3:
                this.model_scale = 50f;
                break;
        }

        // Removes the previous preview first, so opening the panel again does not stack models
        // under model_parent.
        if(this.building_model != null) {
            Destroy(this.building_model);
            this.building_model = null;
        }
        // Builds the prefab path from model and level. Models 7 and 8 always add "_1", giving
        // "building_7_3_1" at level 3. Model 14 adds g.gl.User[0].silo_num and model 15 adds
        // g.gl.User[0].thaad_num. Every other model uses only two parts, such as "building_5_2".
        if(this.bldg.model == 7 || this.bldg.model == 8) this.building_model = Instantiate(Resources.Load("Prefabs/Building/building_"+this.bldg.model+"_"+this.model_level+"_"+1)) as GameObject;
        else if(this.bldg.model == 14) this.building_model = Instantiate(Resources.Load("Prefabs/Building/building_"+this.bldg.model+"_"+this.model_level+"_"+g.gl.User[0].silo_num)) as GameObject;
        else if(this.bldg.model == 15) this.building_model = Instantiate(Resources.Load("Prefabs/Building/building_"+this.bldg.model+"_"+this.model_level+"_"+g.gl.User[0].thaad_num)) as GameObject;
        else this.building_model = Instantiate(Resources.Load("Prefabs/Building/building_"+this.bldg.model+"_"+this.model_level)) as GameObject;

        // Placement runs only when an instance exists.
        if(this.building_model != null) {
            this.building_model.transform.SetParent(this.model_parent);
            this.building_model.transform.localScale = new Vector3(this.model_scale, this.model_scale, this.model_scale);
            // Fixed 135° yaw, centred on model_parent. ModelRotate starts its spin from this yaw.
            this.building_model.transform.localEulerAngles = new Vector3(0f, 135f, 0f);
            this.building_model.transform.localPosition = Vector3.zero;

            // Moves the instance onto the layer named "UI" through g.gl.SetLayer.
            g.gl.SetLayer(this.building_model, "UI");
        }
    }

    void setBuildingInfo() {
        this.textBuildingTitleName.text = g.sub_lang.getString("infomation");

        this.textBuildingName.text = g.gl.BuildingName[this.bldg.model];
        this.textBuildingDescription.text = g.gl.BuildingDescription[this.bldg.model];

        this.textLevel.text = this.model_level.ToString();
        // Health comes from the Building table indexed [model, model_level]. Most of the stats
        // below use the same index pair.
        this.textHp.text = Currency.currency(g.gl.Building[this.bldg.model,this.model_level].health);

        // Every slot and the fill panel are hidden first. Each branch then re-enables only what it
        // fills, so values from a previously shown building cannot remain visible.
        this.imageInfo1.gameObject.SetActive(false);
        this.textInfo1.gameObject.SetActive(false);
        this.imageInfo2.gameObject.SetActive(false);
        this.textInfo2.gameObject.SetActive(false);
        this.imageInfo3.gameObject.SetActive(false);
        this.textInfo3.gameObject.SetActive(false);

        this.panelResourcesCapacity.gameObject.SetActive(false);

        // Reset here so that only the resource branches below can mark the panel as showing the
        // fill bar.
        this.is_mine = false;

        // Models above 16 are handled here and then return. 17–22 show attack, reload and range;
        // 23 shows only range, through Currency.currency; 24 and 25 show attack and range. Any
        // other model above 16 shows only name, level and health.
        if(this.bldg.model > 16) {
            if(this.bldg.model == 17 || this.bldg.model == 18 || this.bldg.model == 19 || this.bldg.model == 20 || this.bldg.model == 21 || this.bldg.model == 22) {
                this.imageInfo1.gameObject.SetActive(true);
                this.imageInfo1.sprite = this.spriteAttack;
                this.imageInfo1.rectTransform.sizeDelta = new Vector2(56f, 56f);
                this.textInfo1.gameObject.SetActive(true);
                this.textInfo1.text = string.Format("{0}", g.gl.Building[this.bldg.model,this.model_level].attack);

                this.imageInfo2.gameObject.SetActive(true);
                this.imageInfo2.sprite = this.spriteReload;
                this.imageInfo2.rectTransform.sizeDelta = new Vector2(56f, 56f);
                this.textInfo2.gameObject.SetActive(true);
                this.textInfo2.text = string.Format("{0}", g.gl.Building[this.bldg.model,this.model_level].reload);

                this.imageInfo3.gameObject.SetActive(true);
                this.imageInfo3.sprite = this.spriteAttackRange;
                this.imageInfo3.rectTransform.sizeDelta = new Vector2(56f, 56f);
                this.textInfo3.gameObject.SetActive(true);
                this.textInfo3.text = string.Format("{0}", g.gl.Building[this.bldg.model,this.model_level].range);
            }
            else if(this.bldg.model == 23) {
                this.imageInfo1.gameObject.SetActive(true);
                this.imageInfo1.sprite = this.spriteAttackRange;
                this.imageInfo1.rectTransform.sizeDelta = new Vector2(56f, 56f);
                this.textInfo1.gameObject.SetActive(true);
                this.textInfo1.text = string.Format("{0}", Currency.currency(g.gl.Building[this.bldg.model,this.model_level].range));
            }
            else if(this.bldg.model == 24 || this.bldg.model == 25) {
                this.imageInfo1.gameObject.SetActive(true);
                this.imageInfo1.sprite = this.spriteAttack;
                this.imageInfo1.rectTransform.sizeDelta = new Vector2(56f, 56f);
                this.textInfo1.gameObject.SetActive(true);
                this.textInfo1.text = string.Format("{0}", g.gl.Building[this.bldg.model,this.model_level].attack);

                this.imageInfo2.gameObject.SetActive(true);
                this.imageInfo2.sprite = this.spriteAttackRange;
                this.imageInfo2.rectTransform.sizeDelta = new Vector2(56f, 56f);
                this.textInfo2.gameObject.SetActive(true);
                this.textInfo2.text = string.Format("{0}", g.gl.Building[this.bldg.model,this.model_level].range);
            }

            return;
        }
        // Models 3, 5, 10, 11 and 12, and any model not listed, show no info slot.
        switch(this.bldg.model) {
            case 0:
                this.imageInfo1.gameObject.SetActive(true);
                this.imageInfo1.sprite = this.spriteFind;
                this.imageInfo1.rectTransform.sizeDelta = new Vector2(58f, 58f);
                this.textInfo1.gameObject.SetActive(true);
                this.textInfo1.text = string.Format("{0}", g.gl.ExplorationNum[this.model_level]);

                this.imageInfo2.gameObject.SetActive(true);
                this.imageInfo2.sprite = this.spriteAttackCnt;
                this.imageInfo2.rectTransform.sizeDelta = new Vector2(52f, 52f);
                this.textInfo2.gameObject.SetActive(true);
                this.textInfo2.text = string.Format("{0}", g.gl.BomberAttackNum[this.model_level]);

                this.imageInfo3.gameObject.SetActive(true);
                this.imageInfo3.sprite = this.spriteLotSize;
                this.imageInfo3.rectTransform.sizeDelta = new Vector2(52f, 52f);
                this.textInfo3.gameObject.SetActive(true);
                // Lot size is read from User[g.gl.BaseIndex] rather than from the building, and
                // shown square, e.g. 5 becomes "5x5".
                this.textInfo3.text = string.Format("{0}x{1}", g.gl.User[g.gl.BaseIndex].lot_size, g.gl.User[g.gl.BaseIndex].lot_size);
                break;
            case 1:
                this.imageInfo1.gameObject.SetActive(true);
                this.imageInfo1.sprite = this.spriteGold;
                this.imageInfo1.rectTransform.sizeDelta = new Vector2(58f, 58f);
                this.textInfo1.gameObject.SetActive(true);
                // Hourly production, with "/h" appended after Currency.currency formatting.
                this.textInfo1.text = string.Format("{0}/h", Currency.currency(g.gl.Building[this.bldg.model,this.model_level].production));

                // Only the text of slot 2 is shown; its icon stays hidden.
                this.textInfo2.gameObject.SetActive(true);
                this.textInfo2.text = string.Format("{0} : {1}", g.sub_lang.getString("max"), Currency.currency(g.gl.Building[this.bldg.model,this.model_level].max_storage));

                // The fill panel appears only when g.gl.BaseIndex is 0 and build_time has reached
                // zero or less. Otherwise is_mine stays false.
                if(g.gl.BaseIndex == 0 && this.bldg.build_time <= 0) {
                    this.panelResourcesCapacity.gameObject.SetActive(true);
                    this.is_mine = true;
                    this.updateResourcesAmount();
                }
                break;
            case 2:
                this.imageInfo1.gameObject.SetActive(true);
                this.imageInfo1.sprite = this.spriteIron;
                this.imageInfo1.rectTransform.sizeDelta = new Vector2(58f, 58f);
                this.textInfo1.gameObject.SetActive(true);
                this.textInfo1.text = string.Format("{0}/h", Currency.currency(g.gl.Building[this.bldg.model,this.model_level].production));

                this.textInfo2.gameObject.SetActive(true);
                this.textInfo2.text = string.Format("{0} : {1}", g.sub_lang.getString("max"), Currency.currency(g.gl.Building[this.bldg.model,this.model_level].max_storage));

                // Same rule as the model 1 branch, applied to the iron-icon model.
                if(g.gl.BaseIndex == 0 && this.bldg.build_time <= 0) {
                    this.panelResourcesCapacity.gameObject.SetActive(true);
                    this.is_mine = true;
                    this.updateResourcesAmount();
                }
                break;
            case 3:
                break;
            case 4:
                this.imageInfo1.gameObject.SetActive(true);
                this.imageInfo1.sprite = this.spriteStinger;
                this.imageInfo1.rectTransform.sizeDelta = new Vector2(52f, 52f);
                this.textInfo1.gameObject.SetActive(true);
                this.textInfo1.text = string.Format("{0}", Currency.currency(g.gl.UnitUnlock[this.model_level,0]));
                break;
            case 5:
                break;
            case 6:
                this.imageInfo1.gameObject.SetActive(true);
                this.imageInfo1.sprite = this.spriteDoctor;
                this.imageInfo1.rectTransform.sizeDelta = new Vector2(38f, 38f);
                this.textInfo1.gameObject.SetActive(true);
                // Capacity value shown beside the doctor icon. Slot 2 below shows production
                // followed by the localized "h" string.
                this.textInfo1.text = string.Format("{0}", Currency.currency(g.gl.Building[this.bldg.model,this.model_level].max_storage));

                this.imageInfo2.gameObject.SetActive(true);
                this.imageInfo2.sprite = this.spriteProdHour;
                this.imageInfo2.rectTransform.sizeDelta = new Vector2(58f, 58f);
                this.textInfo2.gameObject.SetActive(true);
                this.textInfo2.text = string.Format("{0} {1}", Currency.currency(g.gl.Building[this.bldg.model,this.model_level].production), g.sub_lang.getString("h"));
                break;
            case 7:
                this.imageInfo1.gameObject.SetActive(true);
                this.imageInfo1.sprite = this.spriteGold;
                this.imageInfo1.rectTransform.sizeDelta = new Vector2(58f, 58f);
                this.textInfo1.gameObject.SetActive(true);
                this.textInfo1.text = string.Format("{0}", Currency.currency(g.gl.Building[this.bldg.model,this.model_level].max_storage));
                break;
            case 8:
                this.imageInfo1.gameObject.SetActive(true);
                this.imageInfo1.sprite = this.spriteIron;
                this.imageInfo1.rectTransform.sizeDelta = new Vector2(58f, 58f);
                this.textInfo1.gameObject.SetActive(true);
                this.textInfo1.text = string.Format("{0}", Currency.currency(g.gl.Building[this.bldg.model,this.model_level].max_storage));
                break;
            case 9:
                this.imageInfo1.gameObject.SetActive(true);
                this.imageInfo1.sprite = this.spritePerson;
                this.imageInfo1.rectTransform.sizeDelta = new Vector2(56f, 56f);
                this.textInfo1.gameObject.SetActive(true);
                this.textInfo1.text = string.Format("{0}", Currency.currency(g.gl.Building[this.bldg.model,this.model_level].max_storage));
                break;
            case 10:
                break;
            case 11:
                break;
            case 12:
                break;
            case 13:
                this.imageInfo1.gameObject.SetActive(true);
                this.imageInfo1.sprite = this.spriteStinger;
                this.imageInfo1.rectTransform.sizeDelta = new Vector2(52f, 52f);
                this.textInfo1.gameObject.SetActive(true);
                // Levels below 5 show "+level"; level 5 and higher are capped, e.g. level 7 shows
                // "+4".
                if(this.model_level < 5) this.textInfo1.text = string.Format("+{0}", this.model_level);
                else this.textInfo1.text = string.Format("+{0}", 4);
                break;
        }
    }

    /// <summary>
    /// Public so it can be called again while the panel is open. It reads the UserMine entry chosen
    /// by bldg.collection_balloon_timer_idx and floors its amount. Label and slider both use
    /// max_storage at model_level, so OpenVC must have run first. Example: amount 1234.7 with
    /// max_storage 5000 gives 1234 over 5000 and a slider value of 0.2468.
    /// </summary>
    public void updateResourcesAmount() {
        this.textResourcesCapacity.text = string.Format("{0} / {1}", Currency.currency(Mathf.FloorToInt(g.gl.UserMine[this.bldg.collection_balloon_timer_idx].amount)), Currency.currency(g.gl.Building[this.bldg.model,this.model_level].max_storage));
        this.sliderResourcesCapacity.value = (float)Mathf.FloorToInt(g.gl.UserMine[this.bldg.collection_balloon_timer_idx].amount)/(float)g.gl.Building[this.bldg.model,this.model_level].max_storage;
    }

    /// <summary>
    /// The preview is destroyed before the object is deactivated, and is_opened is cleared first,
    /// so ModelRotate stops on its next check.
    /// </summary>
    public void CloseVC() {
        this.is_opened = false;

        g.vc_count--;
        g.gmui.updateDirectionLight();

        if(this.building_model != null) {
            Destroy(this.building_model);
            this.building_model = null;
        }

        // Hands back the -1 value in g.gmui.mineInfoVCIndex only when this panel had shown the
        // fill bar.
        if(this.is_mine) {
            this.is_mine = false;
            g.gmui.mineInfoVCIndex = -1;
        }

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// The close sound plays only when g.gl exists; CloseVC runs either way.
    /// </summary>
    public void OnTouchClose() {
        if(g.gl != null) g.gl.PlaySound_menu_close_cancel();
        this.CloseVC();
    }

    /// <summary>
    /// Spins the preview about its vertical axis from its current yaw, adding 0.5° per step. Each
    /// step waits WaitForSeconds(0.01f), which lasts at least one frame, so the real speed depends
    /// on frame rate. It needs building_model to be non-null and exits once is_opened turns false.
    /// </summary>
    IEnumerator ModelRotate() {
        float rot_y = this.building_model.transform.localEulerAngles.y;
        float rot_value = 0.5f;
        
        while(this.is_opened) {
            rot_y += rot_value;
            this.building_model.transform.localEulerAngles = new Vector3(0f, rot_y, 0f);

            yield return new WaitForSeconds(0.01f);
        }
    }
}

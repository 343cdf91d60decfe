/*
 * Drives one placeable unit on a square grid lot: it builds the unit's model, shows selection
 * effects, lets the player drag the unit from cell to cell, checks the target cells, and commits a
 * finished move to shared grid state and to a server. Start calls setUnitModel to load the model,
 * then initUnitData to cache the floor and arrow sprites and the arrows' rest positions.
 * selectUnit turns on the highlight, the range area and the arrow loop. setMoveMode clears the
 * unit's cells in g.gl.AvailableCell and starts the floor pulse, moveUnit and areaCheck follow the
 * drag and recolour the floor, and unsetMoveMode writes the cells back and sends the new position.
 * Shared state lives in g.gl (AvailableCell, User, UserUnit), g.unm (label canvases) and g.gmm
 * (grid, tween time, add_mode), and every grid index is offset by half the lot size so centred
 * cell coordinates land in the array.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Uses RequestToServer and ResponseFromServer from NetworkObject; in this class the move request
/// is the only request sent.
/// </summary>
public class Unit : NetworkObject {

    public Transform unit;
    public Transform labelManagerRect;
    public Transform labelTopRect;
    public GameObject unit_model;
    public GameObject particle_dust;
    public Transform floor;
    public Transform arrow;
    public Transform area;
    public Material area_mat;

    /// <summary>
    /// Euler angles in degrees; moveUnit chooses one from the drag direction, and selectUnit and
    /// unsetMoveMode turn the model back to FRONT.
    /// </summary>
    public Vector3 FRONT = new Vector3(0, 0, 0);
    public Vector3 LEFT = new Vector3(0, 90, 0);
    public Vector3 RIGHT = new Vector3(0, 270, 0);
    public Vector3 BACK = new Vector3(0, 180, 0);

    //Unit Mesh
    public List<Material> unit_mat = new List<Material>();

    //Unit Info
    public Vector3 unit_pos;
    /// <summary>
    /// World position of the floor; moveUnit raises it by 0.3 while the unit is lifted for moving.
    /// </summary>
    public Vector3 unit_center;

    public BoxCollider unit_coll;
    public int mesh_count;
    public MeshRenderer[] unit_mesh;
    public SpriteRenderer[] sprite_floor, sprite_arrow;
    /// <summary>
    /// Rest local positions of the arrow sprites, captured in initUnitData; arrowPing and arrowPong
    /// tween between these and 1.5 times them.
    /// </summary>
    private Vector2[] arrow_pos;

    //rm` idx` model` level` hp diploid| size` f_size`| pos.x` pos.y` is_selected
    public int idx;
    public int model;
    public int level;
    public int hp;
    /// <summary>
    /// Side length of the square footprint in cells; the footprint runs from cell_pos upward in x
    /// and y, so size 2 at (3,-1) covers x 3..4 and y -1..0.
    /// </summary>
    public int size;
    public int floor_size;
    public Vector2 cell_pos;    //original unit pos
    public Vector2 move_cell_pos;   //changed unit pos when it's moving
    public bool is_moving;
    public bool is_selected;

    /// <summary>
    /// Any value above zero turns the floor red and makes unsetMoveMode refuse to drop the unit.
    /// </summary>
    public int overlab_cnt;
    public bool impossible_area;    //Is it deployment outside the area

    //Unit Info Log
    public string name = "bldg";
    /// <summary>
    /// Indexes g.gl.UserUnit and the label canvas list, so it must be assigned before selectUnit or
    /// unsetMoveMode run.
    /// </summary>
    public int user_unit_idx = -1;

    //Floor
    Color green_color = new Color(0.2f, 1f, 0.4f, 0.4f);
    Color red_color = new Color(1f, 0.2f, 0.2f, 0.4f);

    /// <summary>
    /// request_idx records which request is outstanding so ResponseFromServer knows how to read the
    /// reply.
    /// </summary>
    enum REQUEST
    {
        MOVE_UNIT,
    }
    REQUEST request_idx;

	void Start () {
        if (area != null)
        {
            // Renderer.material returns a per-renderer instance, so fading this area does not
            // affect other units; alpha 0 keeps it hidden until selectUnit.
            area_mat = area.GetComponent<MeshRenderer>().material;
            area_mat.color = new Color(1, 1, 1, 0);
        }
        setUnitModel();
        initUnitData();
	}

    /// <summary>
    /// Replaces any current model with the prefab "Prefabs/Unit/Unit_" plus model (model 3 loads
    /// Unit_3), then gathers materials into unit_mat, with the skinned mesh first and each
    /// MeshRenderer's materials after it, all reset to white.
    /// </summary>
    public void setUnitModel()
    {
        // Without g.gl the layer calls below cannot run, so nothing is built.
        if (g.gl == null)
        {
            return;
        }

        if (unit_model != null)
        {
            // Destroy only takes effect at the end of the frame; deactivating first keeps
            // GetComponentsInChildren below from picking up the old model's renderers.
            unit_model.SetActive(false);
            Destroy(unit_model);
            unit_model = null;
        }
        unit_model = (GameObject)Instantiate(Resources.Load("Prefabs/Unit/Unit_" + model));
        if (unit_model != null)
        {
            unit_model.transform.SetParent(unit);
            unit_model.transform.localPosition = Vector3.zero;
            unit_model.transform.localEulerAngles = FRONT;
        }

        if (is_selected)
        {
            g.gl.SetLayer(this.gameObject, "Building");
        }
        else
        {
            g.gl.SetLayer(this.gameObject, "GameMain");
        }

        //setting for Unit Mesh
        unit_mat.Clear();
        unit_mesh = unit.gameObject.GetComponentsInChildren<MeshRenderer>();

        // Expects a SkinnedMeshRenderer somewhere under unit; its material becomes unit_mat[0].
        Material tmp_mat = unit.gameObject.GetComponentInChildren<SkinnedMeshRenderer>().material;
        tmp_mat.color = Color.white;
        unit_mat.Add(tmp_mat);

        for (int i = 0; i < unit_mesh.Length; i++)
        {
            Material[] tmp = unit_mesh[i].materials;
            for (int j = 0; j < tmp.Length; j++)
            {
                tmp[j].color = Color.white;
                unit_mat.Add(tmp[j]);
            }
        }
    }

    void initUnitData()
    {
        unit_pos = unit.localPosition;
        unit_center = floor.position;
        // Cell coordinates come from the root's local x and z; height is ignored.
        cell_pos = move_cell_pos = new Vector2(this.transform.localPosition.x, this.transform.localPosition.z);
        unit_coll.isTrigger = true;

        //setting for Unit FloorArea
        floor.gameObject.SetActive(true);
        sprite_floor = floor.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < sprite_floor.Length; i++)
        {
            sprite_floor[i].color = green_color;
            // The last floor sprite is black and the rest green; updateFloorColor keeps this
            // split.
            if (i == sprite_floor.Length - 1)
            {
                sprite_floor[i].color = Color.black;
            }
        }
        floor.gameObject.SetActive(false);

        //setting for Unit Arrow
        arrow.gameObject.SetActive(true);
        sprite_arrow = arrow.GetComponentsInChildren<SpriteRenderer>();
        arrow_pos = new Vector2[sprite_arrow.Length];
        for (int i = 0; i < sprite_arrow.Length; i++)
        {
            // Arrows start fully transparent; arrowPingPong fades them in.
            sprite_arrow[i].color = new Color(1, 1, 1, 0);
            arrow_pos[i] = new Vector2(sprite_arrow[i].transform.localPosition.x, sprite_arrow[i].transform.localPosition.y);
        }
        arrow.gameObject.SetActive(false);
    }

    /// <summary>
    /// set_pos is (x, z). Facing is tested in priority order, so any step toward lower z shows
    /// FRONT: from (0,0), a move to (1,-1) gives FRONT, (1,1) gives RIGHT, (0,1) gives BACK, and no
    /// move leaves the rotation as it is.
    /// </summary>
    public void moveUnit(Vector2 set_pos)
    {
        //Unit Movement.
        //Unit rotation up, back, left, right
        if (set_pos.y < this.transform.localPosition.z)
        {
            unit_model.transform.DOLocalRotate(FRONT, 0.1f); //FRONT
        }
        else if (set_pos.x < this.transform.localPosition.x)
        {
            unit_model.transform.DOLocalRotate(LEFT, 0.1f); //LEFT;
        }
        else if (set_pos.x > this.transform.localPosition.x)
        {
            unit_model.transform.DOLocalRotate(RIGHT, 0.1f); //RIGHT
        }
        else if (set_pos.y > this.transform.localPosition.z)
        {
            unit_model.transform.DOLocalRotate(BACK, 0.1f); //BACK
        }

        //new position
        this.transform.localPosition = new Vector3(set_pos.x, 0, set_pos.y);
        unit_pos = unit.localPosition;

        //Unit pos at point of unit selection
        if (is_moving)
        {
            // Ends any selection jump so it does not keep rewriting the scale and position of a
            // unit that is lifted for moving.
            DOTween.Kill("sizeUpUnit");
            unit.localScale = Vector3.one;
            // The 0.3 matches the lift applied in setMoveMode.
            unit_center = new Vector3(floor.position.x, floor.position.y + 0.3f, floor.position.z);
        }
        else
        {
            unit_center = floor.position;
        }
        move_cell_pos = new Vector2(this.transform.localPosition.x, this.transform.localPosition.z);
    }

    /// <summary>
    /// Does nothing unless selected. Bounds use integer half-lot: with lot_size 20 the half is 10,
    /// so both the corner and corner+size-1 must lie in -10..10; size 3 at x=9 reaches 11 and is
    /// rejected.
    /// </summary>
    public void areaCheck()
    {
        if (!is_selected)
        {
            return;
        }

        //Unit change floor color when the unit is moved to outside the build area
        if (move_cell_pos.x < (g.gl.User[0].lot_size/2) * -1 || move_cell_pos.x + size-1 > (g.gl.User[0].lot_size / 2) 
         || move_cell_pos.y < (g.gl.User[0].lot_size / 2) * -1 || move_cell_pos.y + size-1 > (g.gl.User[0].lot_size / 2))
        {
            impossible_area = true;
            updateFloorColor();
        }
        else if (overlapCheck((int)move_cell_pos.x, (int)move_cell_pos.y))
        {
            //Unit change floor color when the unit has overab with other unit
            impossible_area = true;
            updateFloorColor();
        }
        else
        {
            impossible_area = false;
            updateFloorColor();
        }
    }

    /// <summary>
    /// Scans the size-by-size footprint, skips cells off the lot, and returns true at the first
    /// cell whose AvailableCell value is above zero. Row is y+half and column x+half, so with
    /// lot_size 20 cell (-10,-10) maps to [0,0].
    /// </summary>
    public bool overlapCheck(int x, int y)
    {
        for(int i=0; i<size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                if(y + i < (g.gl.User[0].lot_size / 2) * -1 || y + i > (g.gl.User[0].lot_size / 2))
                {
                    continue;
                }
                if(x + j < (g.gl.User[0].lot_size / 2) * -1 || x + j > (g.gl.User[0].lot_size / 2))
                {
                    continue;
                }

                if (g.gl.AvailableCell[y + (g.gl.User[0].lot_size / 2) + i, x + (g.gl.User[0].lot_size / 2) + j] > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void setMoveMode()
    {
        // Move mode is only available when BaseIndex is 0.
        if (g.gl.BaseIndex != 0)
        {
            return;
        }

        //set move mode unit
        if (!is_moving)
        {
            is_moving = true;
            //Unit Label Fade Out
            g.unm.unit_canvas_obj_list[g.unm.unit_list_idx[idx]].GetComponent<UnitLabelManager>().unitMovingFadeOut();

            //set format cell when unit was moving
            availableCellEdit(0);
            // Stopping before starting keeps a single floorGradient loop running.
            StopCoroutine("floorGradient");
            StartCoroutine("floorGradient");
            g.gmm.fadeInMapGrid();
        }
        unit.localPosition = new Vector3(unit.localPosition.x, 0.3f, unit.localPosition.z);
    }

    /// <summary>
    /// While the floor would show red this returns early, leaving is_moving true and the unit in
    /// the air.
    /// </summary>
    public void unsetMoveMode()
    {
        if (overlab_cnt > 0 || impossible_area)
        {
            return;
        }

        if (is_moving)
        {
            if (g.gl != null)
                g.gl.PlaySound_building_replacement();

            unit_center = floor.position;
            //new idx
            bool is_original = false;
            // Compared before cell_pos is overwritten; a drop on the starting cell skips the
            // server request.
            if (cell_pos == new Vector2(this.transform.localPosition.x, this.transform.localPosition.z))
            {
                is_original = true;
            }
            cell_pos = move_cell_pos = new Vector2(this.transform.localPosition.x, this.transform.localPosition.z);

            unit_model.transform.DOLocalRotate(FRONT, 0.1f); //회전 값 초기화

            // Killing the previous tween lets a new drop restart the bounce from the current
            // height.
            DOTween.Kill("FALL");
            unit.DOLocalMoveY(0, 0.2f).SetEase(Ease.OutBounce).SetId("FALL");

            g.gmm.fadeOutMapGrid();
            // Must follow the cell_pos update so the new footprint, not the old one, is marked.
            availableCellEdit(2);

            //변경된 유닛 정보를 저장
            g.gl.UserUnit[0, user_unit_idx].cell_x = (int)cell_pos.x;
            g.gl.UserUnit[0, user_unit_idx].cell_y = (int)cell_pos.y;

            if (!is_original)
            {
                // Fields are joined with a backquote and a space, the same separator
                // ResponseFromServer splits on.
                string sent = string.Format("{0}` {1}` {2}` {3}` {4}", idx, cell_pos.x, cell_pos.y, g.gl.UserID, g.gl.Passwd);
                request_idx = REQUEST.MOVE_UNIT;
                RequestToServer("building/move_unit.php", sent);
            }

            Instantiate(particle_dust, unit_model.transform.position, Quaternion.Euler(new Vector3(-90, 0, 0)));
            //Unit Label Fade In
            g.unm.unit_canvas_obj_list[g.unm.unit_list_idx[idx]].GetComponent<UnitLabelManager>().unitMovingFadeIn();
        }
        // Runs even when not moving, but not after the early return above.
        is_moving = false;
    }

    /// <summary>
    /// Writes value into each footprint cell starting at cell_pos. The bounds test looks only at
    /// the corner and not at i or j, so either every cell of the footprint is written or none is.
    /// </summary>
    public void availableCellEdit(int value)
    {
        //Edit AvailableCell Using Unit idx (1.building/2.base/3.environment)
        for (int i = 0; i < size; i++)
        {
            for(int j = 0; j < size; j++)
            {
                if (Mathf.Abs((int)cell_pos.x) > (g.gl.User[g.gl.BaseIndex].lot_size / 2) || Mathf.Abs((int)cell_pos.y) > (g.gl.User[g.gl.BaseIndex].lot_size / 2))
                {
                    continue;
                }

                g.gl.AvailableCell[(int)cell_pos.y + (g.gl.User[0].lot_size / 2) + i, (int)cell_pos.x + (g.gl.User[0].lot_size / 2) + j] = value;
            }
        }
    }

    public void resetPosition()
    {
        // Ignored while g.gmm.add_mode is set.
        if (g.gmm.add_mode)
            return;

        // Clearing the block flags first lets unsetMoveMode go through; because the unit snaps
        // back to cell_pos, is_original is true and no request is sent.
        overlab_cnt = 0;
        impossible_area = false;
        this.transform.localPosition = new Vector3(cell_pos.x, 0, cell_pos.y);
        unsetMoveMode();
        updateFloorColor();
    }

    #region <Select Obj>
    public void selectUnit()
    {
        // The collider stops being a trigger and grows by 2 in x and z; unSelectUnit undoes both,
        // so the two calls must stay paired.
        unit_coll.isTrigger = false;
        is_selected = true;

        unit_coll.size = new Vector3(unit_coll.size.x + 2, unit_coll.size.y, unit_coll.size.z + 2);

        //layer setting
        g.gl.SetLayer(this.gameObject, "Building");
        g.gl.SetLayer(floor.gameObject, "Building");
        g.gl.SetLayer(arrow.gameObject, "Building");

        if (area != null)
        {
            g.gl.SetLayer(area.gameObject, "GameMain");
            // Looked up by model and level; a range of 5 scales the area to (5,5,5). Its loop
            // animation stops when the tween starts and resumes when it completes.
            int att_range = g.gl.Unit[model, level].attack_range;
            area.DOScale(new Vector3(att_range, att_range, att_range), g.gmm.bldg_tween_time).SetEase(Ease.OutQuint).OnStart(() => offAreaAnimation()).OnComplete(() => onAreaAnimation());
            // Killing tweens on the material keeps an earlier fade-out from fighting this fade-in.
            DOTween.Kill(area_mat);
            area_mat.DOFade(1, g.gmm.bldg_tween_time).SetEase(Ease.OutQuint); ;
        }

        g.unm.unit_canvas_obj_list[user_unit_idx].layer = LayerMask.NameToLayer("Building");
        // SetParent appends the object as the last child, so moving it out and back puts this
        // label after its siblings in the canvas.
        g.unm.unit_canvas_obj_list[user_unit_idx].transform.SetParent(g.unm._unit_canvas.parent);  //for layer problem
        g.unm.unit_canvas_obj_list[user_unit_idx].transform.SetParent(g.unm._unit_canvas);
        // SetParent keeps the world transform by default, which can change local scale, so it is
        // reset here.
        g.unm.unit_canvas_obj_list[user_unit_idx].transform.localScale = Vector3.one;
        unit_model.transform.DOLocalRotate(FRONT, 0.1f); //회전 값 초기화

        //add_mode 유닛, 건물 스케일로 설정값 다르기
        if (g.gmm.add_mode)
        {
            // In add mode the unit is lifted straight away instead of getting the selection jump.
            unit.localPosition = new Vector3(unit.localPosition.x, 0.3f, unit.localPosition.z);
        }
        else
        {
            sizeUpUnit();
        }

        if (g.gl.BaseIndex == 0)
        {
            // Both coroutines are stopped before the restart so only one arrow loop runs.
            StopCoroutine("arrowFadeOut");
            StopCoroutine("arrowPingPong");
            StartCoroutine("arrowPingPong");
        }

        switch (model)
        {
            // Only this model plays the selection sound.
            case (int)BUILD_TYPE.CAPITOL:
                g.gl.PlaySound_stinger_select();
                break;
        }
    }

    public void unSelectUnit()
    {
        if (!is_selected)
        {
            return;
        }

        // Tries to drop the unit first; if the drop is blocked the unit becomes unselected while
        // still lifted, and floorGradient ends because it checks is_selected.
        unsetMoveMode();
        unit_coll.isTrigger = true;
        is_selected = false;

        unit_coll.size = new Vector3(unit_coll.size.x - 2, unit_coll.size.y, unit_coll.size.z - 2);

        //layer setting
        g.gl.SetLayer(this.gameObject, "GameMain");
        g.gl.SetLayer(floor.gameObject, "GameMain");
        g.gl.SetLayer(arrow.gameObject, "GameMain");

        if (area != null)
        {
            g.gl.SetLayer(area.gameObject, "GameMain");
            area.DOScale(Vector3.zero, g.gmm.bldg_tween_time).SetEase(Ease.OutQuint).OnStart(() => offAreaAnimation());
            DOTween.Kill(area_mat);
            area_mat.DOFade(0, g.gmm.bldg_tween_time).SetEase(Ease.OutQuint);
        }
        g.unm.unit_canvas_obj_list[user_unit_idx].layer = LayerMask.NameToLayer("GameMain");

        if (g.gl.BaseIndex == 0)
        {
            StartCoroutine("arrowFadeOut");
        }
    }

    public void onAreaAnimation()
    {
        // The area tween can finish after the unit is unselected, so the loop animation starts
        // only if it is still selected.
        if (!is_selected)
        {
            return;
        }
        area.GetComponent<BuildingAreaAnimation>().onAnimation();
    }

    public void offAreaAnimation()
    {
        area.GetComponent<BuildingAreaAnimation>().offAnimation();
    }
    #endregion

    protected override void ResponseFromServer(string content)
    {
        switch (request_idx)
        {
            case REQUEST.MOVE_UNIT:
                // The move succeeds only when the last field is move_unit_ok; otherwise the whole
                // reply is shown as an error. On success nothing more is done because UserUnit was
                // already updated locally.
                string[] result_msg = Regex.Split(content, "` ");
                if (result_msg[result_msg.Length - 1].Equals("move_unit_ok"))
                {
                }
                else
                {
                    ShowNetworkErrorMsg(content);
                }
                break;
        }
    }

    /// <summary>
    /// One jump of height 0.2 back to the same position; updateUnitJumpScale sets the scale to 1
    /// plus the current height, so it peaks near 1.2. The id lets moveUnit cancel it.
    /// </summary>
    public void sizeUpUnit()
    {
        DOTween.Kill("sizeUpUnit");
        unit.localPosition = new Vector3(unit.localPosition.x, 0, unit.localPosition.z);
        unit.localScale = Vector3.one;
        unit.DOLocalJump(unit.localPosition, 0.2f, 1, g.gmm.bldg_tween_time).SetId("sizeUpUnit").OnUpdate(() => updateUnitJumpScale());
    }

    private void updateUnitJumpScale()
    {
        unit.localScale = new Vector3(1f + unit.localPosition.y, 1f + unit.localPosition.y, 1f + unit.localPosition.y);
    }

    #region <animation>
    /// <summary>
    /// With fall_cnt 2: at i=0 the remainder is even and y becomes 0.04; at i=1 it is odd and y
    /// returns to 0, with 0.01 s between steps.
    /// </summary>
    private IEnumerator fallUnit()
    {
        unit.localScale = Vector3.one;
        int fall_cnt = 2;
        for (int i = 0; i < fall_cnt; i++)
        {
            yield return new WaitForSeconds(0.01f);

            if ((fall_cnt - i) % 2 == 0)
            {
                unit.localPosition = new Vector3(unit.localPosition.x, (fall_cnt - i) * (fall_cnt - i) * 0.01f, unit.localPosition.z);
            }
            else
            {
                unit.localPosition = new Vector3(unit.localPosition.x, 0, unit.localPosition.z);
            }
        }
    }

    /// <summary>
    /// Only RGB changes so the alpha pulse of floorGradient is not disturbed; the last sprite stays
    /// black in both branches.
    /// </summary>
    private void updateFloorColor()
    {
        if (overlab_cnt > 0 || impossible_area)
        {
            for (int i = 0; i < sprite_floor.Length; i++)
            {
                sprite_floor[i].color = new Color(red_color.r, red_color.g, red_color.b, sprite_floor[i].color.a);
                if (i == sprite_floor.Length - 1)
                {
                    sprite_floor[i].color = new Color(0, 0, 0, sprite_floor[i].color.a);
                }
            }
        }
        else
        {
            for (int i = 0; i < sprite_floor.Length; i++)
            {
                sprite_floor[i].color = new Color(green_color.r, green_color.g, green_color.b, sprite_floor[i].color.a);
                if (i == sprite_floor.Length - 1)
                {
                    sprite_floor[i].color = new Color(0, 0, 0, sprite_floor[i].color.a);
                }
            }
        }
    }

    #region <arrow animation>
    /// <summary>
    /// Resets each arrow to its rest pose and starts the outward tween, then raises alpha by 0.1
    /// every 0.02 s until the first arrow reaches 1.
    /// </summary>
    private IEnumerator arrowPingPong()
    {
        arrow.gameObject.SetActive(true);
        for (int i = 0; i < sprite_arrow.Length; i++)
        {
            sprite_arrow[i].transform.localScale = new Vector3(1f, 1f, 1f);
            sprite_arrow[i].transform.localPosition = new Vector3(arrow_pos[i].x, arrow_pos[i].y, 0);
            sprite_arrow[i].color = new Color(1, 1, 1, 0);

            arrowPing();
        }

        //face in
        float fade_in_value = 0.1f; //The speed at which you fade (higher is faster)
        while (sprite_arrow[0].color.a < 1f)
        {
            for (int i = 0; i < sprite_arrow.Length; i++)
            {
                sprite_arrow[i].color = new Color(1, 1, 1, sprite_arrow[i].color.a + fade_in_value);
            }

            yield return new WaitForSeconds(0.02f);
        }
    }

    /// <summary>
    /// Moves each arrow out to 1.5 times its rest position and shrinks it to 0.5 over 0.3 s. Only
    /// the first arrow's tween calls arrowPong by name when it ends, so ping and pong keep
    /// alternating until is_selected is false.
    /// </summary>
    private void arrowPing()
    {
        if (!is_selected)
        {
            return;
        }

        //move
        for (int i = 0; i < sprite_arrow.Length; i++)
        {
            if (i == 0)
            {
                iTween.MoveTo(sprite_arrow[i].gameObject, iTween.Hash("x", arrow_pos[i].x * 1.5f, "y", arrow_pos[i].y * 1.5f, "islocal", true, "easetype", iTween.EaseType.easeInCubic, "time", 0.3f, "oncomplete", "arrowPong", "oncompletetarget", gameObject));
            }
            else
            {
                iTween.MoveTo(sprite_arrow[i].gameObject, iTween.Hash("x", arrow_pos[i].x * 1.5f, "y", arrow_pos[i].y * 1.5f, "islocal", true, "easetype", iTween.EaseType.easeInCubic, "time", 0.3f));
            }
            iTween.ScaleTo(sprite_arrow[i].gameObject, iTween.Hash("x", 0.5f, "y", 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInCubic, "time", 0.3f));
        }
    }

    /// <summary>
    /// The opposite half of the loop: it returns arrows to rest position and scale, and the first
    /// arrow's tween calls arrowPing.
    /// </summary>
    private void arrowPong()
    {
        if (!is_selected)
        {
            return;
        }

        for (int i = 0; i < sprite_arrow.Length; i++)
        {
            if (i == 0)
            {
                iTween.MoveTo(sprite_arrow[i].gameObject, iTween.Hash("x", arrow_pos[i].x, "y", arrow_pos[i].y, "islocal", true, "easetype", iTween.EaseType.easeOutCubic, "time", 0.3f, "oncomplete", "arrowPing", "oncompletetarget", gameObject));
            }
            else
            {
                iTween.MoveTo(sprite_arrow[i].gameObject, iTween.Hash("x", arrow_pos[i].x, "y", arrow_pos[i].y, "islocal", true, "easetype", iTween.EaseType.easeOutCubic, "time", 0.3f));
            }
            iTween.ScaleTo(sprite_arrow[i].gameObject, iTween.Hash("x", 1f, "y", 1f, "islocal", true, "easetype", iTween.EaseType.easeOutCubic, "time", 0.3f));
        }
    }

    //fade out
    private IEnumerator arrowFadeOut()
    {
        StopCoroutine("arrowPingPong");
        // Lowers alpha by 0.1 every 0.01 s until the first arrow is at or below zero, then hides
        // the arrows.
        float fade_out_value = -0.1f; //The speed at which you fade (higher is faster)
        while (sprite_arrow[0].color.a > 0f)
        {
            for (int i = 0; i < sprite_arrow.Length; i++)
            {
                sprite_arrow[i].color = new Color(1, 1, 1, sprite_arrow[i].color.a + fade_out_value);
            }

            yield return new WaitForSeconds(0.01f);
        }

        arrow.gameObject.SetActive(false);
    }
    #endregion

    #region <floor animation>
    /// <summary>
    /// Runs in three phases: a quick rise from 0 to 0.2, then a pulse between 0.2 and 0.8 for as
    /// long as the unit is both selected and moving, then a fade to 0 before the floor is hidden.
    /// </summary>
    IEnumerator floorGradient()
    {
        for (int i = 0; i < sprite_floor.Length; i++)
        {
            sprite_floor[i].color = new Color(sprite_floor[i].color.r, sprite_floor[i].color.g, sprite_floor[i].color.b, 0);
        }
        floor.gameObject.SetActive(true);

        float gradient_value = 0.05f; //The speed at which you fade (higher is faster)
        // Ending either selection or move mode ends this rise and the pulse below, so the
        // coroutine stops on its own.
        while (is_selected && is_moving && sprite_floor[0].color.a < 0.2f)
        {
            for (int i = 0; i < sprite_floor.Length; i++)
            {
                sprite_floor[i].color = new Color(sprite_floor[i].color.r, sprite_floor[i].color.g, sprite_floor[i].color.b, sprite_floor[i].color.a + gradient_value);
            }

            yield return new WaitForSeconds(0.01f);
        }


        gradient_value = 0.02f; //The speed at which you fade (higher is faster)
        while (is_selected && is_moving)
        {
            for (int i = 0; i < sprite_floor.Length; i++)
            {
                sprite_floor[i].color = new Color(sprite_floor[i].color.r, sprite_floor[i].color.g, sprite_floor[i].color.b, sprite_floor[i].color.a + gradient_value);
            }
            yield return new WaitForSeconds(0.03f);

            // Alpha is clamped at the bound and the step is reversed, which makes the pulse bounce
            // between 0.2 and 0.8.
            if (sprite_floor[0].color.a > 0.8f)
            {
                for (int i = 0; i < sprite_floor.Length; i++)
                {
                    sprite_floor[i].color = new Color(sprite_floor[i].color.r, sprite_floor[i].color.g, sprite_floor[i].color.b, 0.8f);
                }
                gradient_value *= -1;
            }
            else if (sprite_floor[0].color.a < 0.2f)
            {
                for (int i = 0; i < sprite_floor.Length; i++)
                {
                    sprite_floor[i].color = new Color(sprite_floor[i].color.r, sprite_floor[i].color.g, sprite_floor[i].color.b, 0.2f);
                }
                gradient_value *= -1;
            }
        }

        // Ten equal steps down to zero: an alpha of 0.5 gives a step of -0.05.
        gradient_value = -(sprite_floor[0].color.a / 10);
        for (int j = 0; j < 10; j++)
        {
            for (int i = 0; i < sprite_floor.Length; i++)
            {
                sprite_floor[i].color = new Color(sprite_floor[i].color.r, sprite_floor[i].color.g, sprite_floor[i].color.b, sprite_floor[i].color.a + gradient_value);
            }
            yield return new WaitForSeconds(0.01f);
        }

        floor.gameObject.SetActive(false);
    }
    #endregion
    #endregion
}

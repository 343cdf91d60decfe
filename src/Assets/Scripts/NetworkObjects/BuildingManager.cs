/*
 * Builds and tracks the buildings of the current base together with their floating UI.
 * initBuilding resets the occupancy grid, per-model counts and hangar slots from the global game
 * state, then calls addBuilding for each stored building. addBuilding picks a prefab by model,
 * marks occupied cells and calls addBuildingLabelManager, which creates the label canvas and
 * attaches gauges or balloons according to model, timers and health. building_obj_list and
 * building_canvas_obj_list grow in step, and building_list_idx maps a building idx to their shared
 * position, which removeBuilding, selectBuilding and unSelectBuilding depend on.
 * beforeSelectBuildingChecker gates taps and may send the command center repair request that
 * ResponseFromServer completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class BuildingManager : NetworkObject {

    public Transform _building_parent;
    public Transform _building_canvas;

    public GameObject _building_prefab3;
    public GameObject _building_prefab2;
    public GameObject _building_prefab1;
    public GameObject _building_label_manager;
    public GameObject _building_label;
    public GameObject _building_button;
    public GameObject _building_green_label;
    public GameObject _building_add_button;
    public GameObject _building_collection_balloon;
    public GameObject _building_produce_guage;
    public GameObject _building_storage_guage;
    public GameObject _building_holding_plane;
    public GameObject _building_etc_label;
    public GameObject _building_build_guage;
    public GameObject _building_repair_guage;
    public GameObject _building_fadeout_message;

    public GameObject[] particle_dust;
    public GameObject[] particle_collect;

    /// <summary>
    /// Indexed directly by building idx, not by list position, so an idx of 200 or more throws in
    /// addBuilding.
    /// </summary>
    public Building[] building_list = new Building[200];
    /// <summary>
    /// Maps building idx to its position in building_obj_list and building_canvas_obj_list;
    /// Dictionary.Add throws if the same idx is added twice.
    /// </summary>
    public Dictionary<int, int> building_list_idx = new Dictionary<int, int>();

    /// <summary>
    /// Entry n here and entry n of building_canvas_obj_list belong to the same building, since one
    /// addBuilding call appends exactly one object to each.
    /// </summary>
    public List<GameObject> building_obj_list;
    public List<GameObject> building_canvas_obj_list;

    /// <summary>
    /// Set to the idx of a model 16 building outside add mode; initBuilding resets it to -1.
    /// </summary>
    public int fake_cc_idx = -1;

    /// <summary>
    /// Idx of the model 0 building, set in addBuilding; initBuilding resets it to -1.
    /// </summary>
    public int cc_idx = -1;

    /// <summary>
    /// Object of the model 0 building; ResponseFromServer reads its Building component.
    /// </summary>
    public GameObject cc_obj;

    /// <summary>
    /// Scratch fields shared by addBuilding and addBuildingLabelManager; they hold only the most
    /// recently added building.
    /// </summary>
    GameObject obj;
    Building bldg;

    GameObject obj_label_manager;
    BuildingLabelManager bldg_label_manager;

    /// <summary>
    /// Remembers which request is outstanding so ResponseFromServer can tell replies apart.
    /// </summary>
    REQUEST request_idx;

    void Awake() {
        // Registers this instance as g.bdm, which this class's own methods also go through.
        g.bdm = this;
    }

    void Start () {
        // Without the global game state there is nothing to load, so no buildings are created.
        if (g.gl == null)
            return;
        initBuilding ();
    }

    public void initBuilding() {

        cc_idx = -1;
        fake_cc_idx = -1;

        // Per-model counts are rebuilt only for base 0, matching addBuilding, which increments
        // them only there.
        if (g.gl.BaseIndex == 0) {
            for (int i=0; i<g.gl.UserBuildingCount.Length; i++) {
                g.gl.UserBuildingCount[i] = 0;
            }
        }

        // Clears the lot_size by lot_size occupancy grid; addBuilding sets cells back to 1 for
        // each placed building.
        for (int i=0; i<g.gl.User[g.gl.BaseIndex].lot_size; i++) {
            for (int j=0; j<g.gl.User[g.gl.BaseIndex].lot_size; j++) {
                g.gl.AvailableCell[i,j] = 0;
            }
        }

        // Hangar slots are refilled by addBuilding in load order, one per levelled model 9
        // building; four slots are cleared here.
        g.gl.UserHangarNum = 0;
        for (int i=0; i<4; i++) {
            g.gl.UserHangar[i].b_idx = -1;
        }

        // i is passed as user_building_idx and recorded as the list position, relying on
        // addBuilding appending one object to each list per call.
        for (int i=0; i<g.gl.UserBuildingNum[g.gl.BaseIndex]; i++) {
            addBuilding (
                i,
                g.gl.UserBuilding[g.gl.BaseIndex,i].idx,
                g.gl.UserBuilding[g.gl.BaseIndex,i].model,
                g.gl.UserBuilding[g.gl.BaseIndex,i].level,
                g.gl.UserBuilding[g.gl.BaseIndex,i].cell_x,
                g.gl.UserBuilding[g.gl.BaseIndex,i].cell_y,
                g.gl.UserBuilding[g.gl.BaseIndex,i].build_time,
                g.gl.UserBuilding[g.gl.BaseIndex,i].health
            );
            building_list_idx.Add (g.gl.UserBuilding[g.gl.BaseIndex,i].idx, i);
        }
    }

    /// <summary>
    /// Creates one building object, places it, registers it and builds its label. In add mode the
    /// object floats at height 0.3 and claims no grid cells, and for base 0 the stored building
    /// count is increased.
    /// </summary>
    public void addBuilding(int user_building_idx, int b_idx, int model, int level, int cell_x, int cell_y, int build_time, int health) {

        if (g.gl.BaseIndex == 0 && g.gmm.add_mode)
            g.gl.UserBuildingNum[0]++;

        obj = null;
        bldg = null;

        // Type is read from the level 1 row of the Building table whatever the given level is.
        int type = g.gl.Building[model,1].type;

        // Model chooses the footprint: 0 and 16 use the 3-cell prefab, 1 to 15 the 2-cell prefab,
        // and anything above 16 the 1-cell prefab.
        if (model == 0) {
            cc_obj = obj = Instantiate(_building_prefab3);
            bldg = obj.GetComponent<Building> ();
            bldg.size = 3;
            cc_idx = b_idx;
        } else if (model == 16) {
            obj = Instantiate(_building_prefab3);
            bldg = obj.GetComponent<Building> ();
            bldg.size = 3;
        } else if (model <= 15) {
            obj = Instantiate(_building_prefab2);
            bldg = obj.GetComponent<Building> ();
            bldg.size = 2;
        } else {
            obj = Instantiate(_building_prefab1);
            bldg = obj.GetComponent<Building> ();
            bldg.size = 1;
        }

        // size is 1 to 3, so particle_dust needs at least three entries.
        bldg.particle_dust = particle_dust[bldg.size-1];

        bldg.user_building_idx = user_building_idx;
        bldg.idx = b_idx;
        bldg.type = type;
        bldg.model = model;

        if (g.gl.BaseIndex == 0)
            g.gl.UserBuildingCount[bldg.model]++;

        bldg.level = level;
        bldg.name = g.gl.BuildingName[model];
        bldg.hp = health;
        bldg.build_time = build_time;

        bldg.cell_pos = bldg.move_cell_pos = new Vector2 (cell_x, cell_y);

        // For example, idx 12 gives a name of "[12] " followed by the building name.
        obj.name = "[" + bldg.idx + "] " + bldg.name;
        obj.transform.parent = _building_parent;
        if (!g.gmm.add_mode) {
            obj.transform.localPosition = new Vector3 (bldg.cell_pos.x, 0, bldg.cell_pos.y);
            // Cell coordinates are centred on the lot, so half the lot size is added to get array
            // indices, and the array is indexed [y, x]; with lot_size 40, a size 2 building at
            // (-3, 5) marks rows 25 to 26 and columns 17 to 18.
            for (int i = 0; i < bldg.size; i++) {
                for (int j = 0; j < bldg.size; j++) {
                    g.gl.AvailableCell[(int)bldg.cell_pos.y + g.gl.User[g.gl.BaseIndex].lot_size/2 + i,
                                       (int)bldg.cell_pos.x + g.gl.User[g.gl.BaseIndex].lot_size/2 + j] = 1;
                }
            }
        } else {
            obj.transform.localPosition = new Vector3 (bldg.cell_pos.x, 0.3f, bldg.cell_pos.y);
        }

        // Stores the component by idx for direct lookup.
        building_list[bldg.idx] = bldg;
        building_obj_list.Add (obj);

        addBuildingLabelManager(bldg);
    }

    /// <summary>
    /// Creates the building's label canvas and links it both ways with the building, then adds a
    /// gauge or balloon per model and a build or repair gauge when builder slots or health call for
    /// it.
    /// </summary>
    public void addBuildingLabelManager(Building bldg) {

        obj_label_manager = null;
        obj_label_manager = Instantiate(_building_label_manager);
        obj_label_manager.transform.SetParent(_building_canvas);

        obj_label_manager.name = "[" + bldg.idx + "] " + bldg.name;
        bldg_label_manager = obj_label_manager.GetComponent<BuildingLabelManager>();
        bldg.labelManagerRect = bldg_label_manager._buildingLabelManagerRect;
        bldg.labelTopRect = bldg_label_manager._topRect;
        bldg_label_manager.bldg = bldg;

        building_canvas_obj_list.Add (obj_label_manager);

        // Top label height grows with footprint; any other size leaves the prefab's value.
        switch(bldg.size){
            case 3:
                bldg_label_manager._topLabelheight = 120;
                break;
            case 2:
                bldg_label_manager._topLabelheight = 80;
                break;
            case 1:
                bldg_label_manager._topLabelheight = 45;
                break;
        }

        // For base 1 only the label is created and the sub view turned on; no gauges, balloons,
        // build state or global indexes are set.
        if (g.gl.BaseIndex == 1) {
            g.moneyVC.onSubVC();
            return;
        }

        // Models 1 and 2 get a collection balloon only when placed and levelled; its timer index
        // is the last UserMine entry whose b_idx matches, and keeps its prior value if none does.
        if (bldg.model == 1 || bldg.model == 2) {
            if (!g.gmm.add_mode && bldg.level > 0) {
                GameObject obj = Instantiate(_building_collection_balloon);
                obj.transform.SetParent (bldg.labelTopRect);

                bldg_label_manager.canvas_collectionBallon = obj.GetComponent<CanvasGroup>();
                bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_collectionBallon);

                BuildingCollectionBalloon _building_balloon = obj.GetComponent<BuildingCollectionBalloon> ();

                bldg.collection_balloon = _building_balloon;

                _building_balloon.bldg = bldg;
                _building_balloon.setImage ();

                for (int i = 0; i < g.gl.UserMineNum; i++) {
                    if (g.gl.UserMine [i].b_idx == bldg.idx) {
                        bldg.collection_balloon_timer_idx = i;
                    }
                }

                // particle_collect is indexed by model, so it needs entries up to model 6, the
                // highest model that reads it.
                bldg.particle_collect = particle_collect[bldg.model];

                bldg.updateProductResources();
            }
        } else if (bldg.model == 3) {
            if (!g.gmm.add_mode) {
                // Each bomber factory entry with this building idx and a nonempty production queue
                // adds its own gauge; with several matches, produce_guage ends up as the last one.
                for (int i = 0; i < g.gl.UserBomberFactoryNum; i++) {
                    if (g.gl.UserBomberFactory [i].building_idx == bldg.idx && g.gl.UserBomberFactory [i].production_model.Count > 0) {
                        GameObject obj = Instantiate (_building_produce_guage);

                        obj.transform.SetParent (bldg.labelTopRect);

                        bldg_label_manager.canvas_produceGuage = obj.GetComponent<CanvasGroup> ();
                        bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_produceGuage);

                        BuildingProduceGuage _produce_guage = obj.GetComponent<BuildingProduceGuage> ();

                        bldg.produce_guage = _produce_guage;

                        _produce_guage.bldg = bldg;
                        _produce_guage.setImage ();
                        _produce_guage.setTime ();
                    }
                }
            }
        } else if (bldg.model == 4) {
            if (!g.gmm.add_mode) {
                // The idx is recorded whether or not production is running.
                g.gl.UserBarrackIdx = bldg.idx;

                if (g.gl.UserBarrack.production_num > 0) {
                    GameObject obj = Instantiate (_building_produce_guage);

                    obj.transform.SetParent (bldg.labelTopRect);

                    bldg_label_manager.canvas_produceGuage = obj.GetComponent<CanvasGroup> ();
                    bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_produceGuage);

                    BuildingProduceGuage _produce_guage = obj.GetComponent<BuildingProduceGuage> ();

                    bldg.produce_guage = _produce_guage;

                    _produce_guage.bldg = bldg;
                    _produce_guage.setImage ();
                    _produce_guage.setTime ();
                }
            }
        } else if (bldg.model == 5) {
            if (!g.gmm.add_mode) {
                g.gl.UserArmoryIdx = bldg.idx;

                // An end time with time remaining shows a progress gauge, an end time with no time
                // remaining shows a balloon for collecting the output, and no end time shows
                // neither.
                if (g.gl.UserArmory.production_end_time > 0 && g.gl.UserArmory.production_time > 0) {
                    GameObject obj = Instantiate (_building_produce_guage);

                    obj.transform.SetParent (bldg.labelTopRect);

                    bldg_label_manager.canvas_produceGuage = obj.GetComponent<CanvasGroup> ();
                    bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_produceGuage);

                    BuildingProduceGuage _produce_guage = obj.GetComponent<BuildingProduceGuage> ();

                    bldg.produce_guage = _produce_guage;

                    _produce_guage.bldg = bldg;
                    _produce_guage.setImage ();
                    _produce_guage.setTime ();
                } else if (g.gl.UserArmory.production_end_time > 0 && g.gl.UserArmory.production_time <= 0) {
                    GameObject obj = Instantiate (g.bdm._building_collection_balloon);
                    obj.transform.SetParent (bldg.labelTopRect);

                    bldg_label_manager.canvas_collectionBallon = obj.GetComponent<CanvasGroup>();
                    bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_collectionBallon);

                    BuildingCollectionBalloon _building_balloon = obj.GetComponent<BuildingCollectionBalloon> ();

                    _building_balloon.bldg = bldg;
                    _building_balloon.setImage ();

                    bldg.collection_balloon = _building_balloon;
                    bldg.particle_collect = particle_collect[bldg.model];
                }
            }
        } else if (bldg.model == 6) {
            if (!g.gmm.add_mode) {
                g.gl.UserAcademyIdx = bldg.idx;
                // particle_collect is set before the checks, so it is assigned even when neither
                // gauge nor balloon appears.
                bldg.particle_collect = particle_collect[bldg.model];

                // Same split as model 5, driven by User[0].doctor_end_time and DoctorEduSecond.
                if (g.gl.User[0].doctor_end_time > 0 && g.gl.DoctorEduSecond > 0) {
                    GameObject obj = Instantiate (_building_produce_guage);

                    obj.transform.SetParent (bldg.labelTopRect);

                    bldg_label_manager.canvas_produceGuage = obj.GetComponent<CanvasGroup> ();
                    bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_produceGuage);

                    BuildingProduceGuage _produce_guage = obj.GetComponent<BuildingProduceGuage> ();

                    bldg.produce_guage = _produce_guage;

                    _produce_guage.bldg = bldg;
                    _produce_guage.setImage ();
                    _produce_guage.setTime ();
                } else if (g.gl.User[0].doctor_end_time > 0 && g.gl.DoctorEduSecond <= 0) {
                    GameObject obj = Instantiate (g.bdm._building_collection_balloon);
                    obj.transform.SetParent (bldg.labelTopRect);

                    bldg_label_manager.canvas_collectionBallon = obj.GetComponent<CanvasGroup>();
                    bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_collectionBallon);

                    BuildingCollectionBalloon _building_balloon = obj.GetComponent<BuildingCollectionBalloon> ();
                    _building_balloon.bldg = bldg;
                    _building_balloon.setImage ();

                    bldg.collection_balloon = _building_balloon;
                    bldg.particle_collect = particle_collect[bldg.model];
                }
            }
        } else if (bldg.model == 9) {
            // Each placed, levelled model 9 building takes the next hangar slot in load order.
            if (!g.gmm.add_mode && bldg.level > 0) {
                g.gl.UserHangar[g.gl.UserHangarNum].b_idx = bldg.idx;
                g.gl.UserHangarNum++;
            }
        } else if (bldg.model == 10) {
            if (!g.gmm.add_mode) {
                g.gl.UserTechCenterIdx = bldg.idx;
                // A gauge appears only when a model is set (above -1) and upgrade time remains.
                if (g.gl.UserTechCenter.model > -1 && g.gl.UserTechCenter.upgrade_time > 0) {
                    GameObject obj = Instantiate (_building_produce_guage);

                    obj.transform.SetParent (bldg.labelTopRect);

                    bldg_label_manager.canvas_produceGuage = obj.GetComponent<CanvasGroup> ();
                    bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_produceGuage);

                    BuildingProduceGuage _produce_guage = obj.GetComponent<BuildingProduceGuage> ();
                    bldg.produce_guage = _produce_guage;

                    _produce_guage.bldg = bldg;
                    _produce_guage.setImage ();
                    _produce_guage.setTime ();
                }
            }
        } else if (bldg.model == 11) {
            if (!g.gmm.add_mode) {
                g.gl.UserLaboratoryIdx = bldg.idx;
            }
        } else if (bldg.model == 14) {
            if (!g.gmm.add_mode) {
                g.gl.SiloOrderBuildingIndex = bldg.idx;

                // Applies only while silo_num is 0: time left shows a gauge, no time left shows a
                // balloon whose canvas ignores raycasts.
                if (g.gl.User[0].silo_num == 0 && g.gl.SiloOrderSecond > 0) {
                    GameObject obj = Instantiate (_building_produce_guage);

                    obj.transform.SetParent (bldg.labelTopRect);

                    bldg_label_manager.canvas_produceGuage = obj.GetComponent<CanvasGroup> ();
                    bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_produceGuage);

                    BuildingProduceGuage _produce_guage = obj.GetComponent<BuildingProduceGuage> ();
                    bldg.produce_guage = _produce_guage;

                    _produce_guage.bldg = bldg;
                    _produce_guage.setImage ();
                    _produce_guage.setTime ();
                } else if(g.gl.User[0].silo_num == 0 && g.gl.SiloOrderSecond <= 0) {
                    GameObject obj = Instantiate (g.bdm._building_collection_balloon);
                    obj.transform.SetParent (bldg.labelTopRect);
                    bldg_label_manager.canvas_collectionBallon = obj.GetComponent<CanvasGroup>();
                    bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_collectionBallon);
                    BuildingCollectionBalloon _building_balloon = obj.GetComponent<BuildingCollectionBalloon> ();
                    _building_balloon.bldg = bldg;
                    _building_balloon.setImage ();

                    bldg.collection_balloon = _building_balloon;
                    bldg.collection_balloon.canvas.blocksRaycasts = false;
                }
            }
        } else if (bldg.model == 15) {
            if (!g.gmm.add_mode) {
                g.gl.ThaadOrderBuildingIndex = bldg.idx;

                // Same rule as model 14, using thaad_num and ThaadOrderSecond.
                if (g.gl.User[0].thaad_num == 0 && g.gl.ThaadOrderSecond > 0) {
                    GameObject obj = Instantiate (_building_produce_guage);

                    obj.transform.SetParent (bldg.labelTopRect);

                    bldg_label_manager.canvas_produceGuage = obj.GetComponent<CanvasGroup> ();
                    bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_produceGuage);

                    BuildingProduceGuage _produce_guage = obj.GetComponent<BuildingProduceGuage> ();
                    bldg.produce_guage = _produce_guage;

                    _produce_guage.bldg = bldg;
                    _produce_guage.setImage ();
                    _produce_guage.setTime ();
                } else if(g.gl.User[0].thaad_num == 0 && g.gl.ThaadOrderSecond <= 0) {
                    GameObject obj = Instantiate (g.bdm._building_collection_balloon);
                    obj.transform.SetParent (bldg.labelTopRect);
                    bldg_label_manager.canvas_collectionBallon = obj.GetComponent<CanvasGroup>();
                    bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_collectionBallon);
                    BuildingCollectionBalloon _building_balloon = obj.GetComponent<BuildingCollectionBalloon> ();
                    _building_balloon.bldg = bldg;
                    _building_balloon.setImage ();

                    bldg.collection_balloon = _building_balloon;
                    bldg.collection_balloon.canvas.blocksRaycasts = false;
                }
            }
        } else if(bldg.model == 16) {
            if (!g.gmm.add_mode) {
                g.bdm.fake_cc_idx = bldg.idx;
            }
        }
        // Each builder slot up to max_builder whose b_idx matches puts the building in build mode,
        // and the builder's remaining seconds replace the build_time passed into addBuilding.
        for (int i=0; i < g.gl.User[0].max_builder; i++) {
            if (g.gl.UserBuilder[i].b_idx == bldg.idx) {
                GameObject obj = Instantiate (this._building_build_guage);

                obj.transform.SetParent (bldg.labelTopRect);

                bldg_label_manager.canvas_buildGuage = obj.GetComponent<CanvasGroup> ();
                bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_buildGuage);

                BuildingBuildGuage _building_build_guage = obj.GetComponent<BuildingBuildGuage> ();
                bldg.build_guage = _building_build_guage;
                bldg.is_build_mode = true;
                bldg.build_guage_timer_idx = i;
                bldg.build_time = g.gl.UserBuilder[i].second;

                _building_build_guage.bldg = bldg;
                _building_build_guage.setTime(bldg.build_guage_timer_idx);
                bldg.setBuildingModel();
            }
        }

        // Add-mode buildings and model 16 get no repair check and no building mode.
        if (!g.gmm.add_mode && bldg.model != 16) {
            // Health below the table value for this model and level means damage. A model 0
            // building at 0 hp sets cc_broken and hides the sub view; any other damaged building
            // has its stored health set back to full while its object keeps the lower hp and gets
            // a repair gauge.
            if (bldg.hp < g.gl.Building [bldg.model, bldg.level].health) {
                if (bldg.model == 0 && bldg.hp == 0) {
                    g.gmm.cc_broken = true;
                    g.moneyVC.offSubVC();
                    Debug.Log("OFF");
                } else {
                    g.gl.UserBuilding [0, bldg.user_building_idx].health = g.gl.Building [bldg.model, bldg.level].health;
                }

                GameObject obj = Instantiate (this._building_repair_guage);

                obj.transform.SetParent (bldg.labelTopRect);

                bldg_label_manager.canvas_repairGuage = obj.GetComponent<CanvasGroup> ();
                bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_repairGuage);

                BuildingRepairGuage _building_repair_guage = obj.GetComponent<BuildingRepairGuage> ();
                bldg.repair_guage = _building_repair_guage;
                bldg.is_repair_mode = true;

                _building_repair_guage.bldg = bldg;
            } else if (g.gmm.cc_broken) {
                GameObject obj = Instantiate (this._building_repair_guage);

                obj.transform.SetParent (bldg.labelTopRect);

                bldg_label_manager.canvas_repairGuage = obj.GetComponent<CanvasGroup> ();
                bldg_label_manager.otherCanvasGroup.Add (bldg_label_manager.canvas_repairGuage);

                BuildingRepairGuage _building_repair_guage = obj.GetComponent<BuildingRepairGuage> ();
                bldg.repair_guage = _building_repair_guage;
                bldg.is_repair_mode = true;

                _building_repair_guage.bldg = bldg;
            }
            bldg_label_manager.setBuildingMode();
        }
        // The sub view stays hidden while cc_broken is set.
        if (!g.gmm.cc_broken)
            g.moneyVC.onSubVC();
    }
    /// <summary>
    /// Removes the objects at the building's list position and shifts every later position down by
    /// one so the map stays in step with both lists; removing position 2 turns stored positions 3
    /// and 4 into 2 and 3. Throws KeyNotFoundException for an unknown idx.
    /// </summary>
    public void removeBuilding(int b_idx) {
        int remove_idx = building_list_idx [b_idx];
        building_list_idx.Remove (b_idx);
        // Keys are copied first because the dictionary is written inside the loop.
        foreach (int key in new List<int> (building_list_idx.Keys)) {
            if (building_list_idx [key] > remove_idx)
                building_list_idx [key]--;
        }
        Destroy (building_canvas_obj_list [remove_idx]);
        building_canvas_obj_list.RemoveAt (remove_idx);
        Destroy (building_obj_list [remove_idx]);
        building_obj_list.RemoveAt (remove_idx);

        // Always decrements base 0's count.
        g.gl.UserBuildingNum[0]--;
    }

    /// <summary>
    /// Decides whether a tap may go on to select the building. Checks run in order: broken command
    /// center, tutorial, cc_open, then an active balloon, which may be collected on the spot.
    /// </summary>
    public bool beforeSelectBuildingChecker(GameObject obj) {
        Building _building = obj.GetComponent<Building> ();

        if (g.gmm.cc_broken) {
            if (_building.model == 0) {
                CommandCenterMissileDestroy _com_missile_destory = _building.building_model.GetComponent<CommandCenterMissileDestroy> ();

                // Only when the model 0 building's missile is active does the tap send a repair
                // request; its fields are joined with a backtick and a space, the same separator
                // the reply is split on.
                if (_com_missile_destory != null && _com_missile_destory.missile.activeSelf) {
                    string data = string.Format ("{0}` {1}", g.gl.UserID, g.gl.Passwd );
                    request_idx = REQUEST.REPAIR_COMMAND_CENTER;
                    RequestToServer ("building/repair_command_center.php", data);
                }
            }
            // While cc_broken is set every tap is allowed, whatever the model.
            return true;
        } else if (g.gl.TutorialOn) {
            // During the tutorial, steps 7, 11, 15, 18, 19 and 40 each refuse one model; every
            // other step and model is allowed.
            if (g.gl.TutorialIdx == 7 && _building.model == 1) {
                return false;
            } else if (g.gl.TutorialIdx == 11 && _building.model == 2) {
                return false;
            } else if (g.gl.TutorialIdx == 15 && _building.model == 9) {
                return false;
            } else if (g.gl.TutorialIdx == 18 && _building.model == 3) {
                return false;
            } else if (g.gl.TutorialIdx == 19 && _building.model == 3) {
                return false;
            } else if (g.gl.TutorialIdx == 40 && _building.model == 9) {
                return false;
            } else {
                return true;
            }
        } else if (g.gmm.cc_open) {
            return false;
        } else if (_building.collection_balloon != null && _building.collection_balloon.is_active && _building.collection_balloon.is_enabled) {
            if (_building.model == 1 || _building.model == 2) {
                _building.collectResources (true);
            } else if (_building.model == 5) {
                _building.collectProduction();
            } else if (_building.model == 6) {
                _building.collectProduction();
            } else if (_building.model == 14 || _building.model == 15) {
                return false;
            }
            return true;
        } else {
            return false;
        }
    }

    public void selectBuilding(GameObject obj) {
        Building _building = obj.GetComponent<Building> ();
        // Finds the label canvas through building_list_idx; throws if the idx is not registered.
        BuildingLabelManager _labelManger = g.bdm.building_canvas_obj_list [g.bdm.building_list_idx [_building.idx]].gameObject.GetComponent<BuildingLabelManager> ();

        // 1. 커맨드 센터일때
        if (g.gmm.cc_open) {
            // In this branch no selectBuilding message reaches the building.
            GameObject obj_label = Instantiate(this._building_green_label);
            obj_label.transform.SetParent(_labelManger._topRect.transform);

            _labelManger.canvas_greenLabel = obj_label.GetComponent<CanvasGroup>();
            BuildingGreenLabel _building_green_label = obj_label.GetComponent<BuildingGreenLabel>();
            _building_green_label.bldg = _building;
            _building_green_label.OpenLabel();
        }
        // 2. 건물 추가 모드일때
        else if (g.gmm.add_mode) {
            GameObject obj_label = Instantiate(this._building_label);
            obj_label.transform.SetParent(_labelManger._topRect.transform);

            _labelManger.canvas_label = obj_label.GetComponent<CanvasGroup>();
            GameObject obj_add_button = Instantiate(this._building_add_button);
            obj_add_button.transform.SetParent(_labelManger.transform);

            _labelManger.canvas_addButton = obj_add_button.GetComponent<CanvasGroup>();
            BuildingLabel _building_label = obj_label.GetComponent<BuildingLabel>();
            _building_label.bldg = _building;
            _building_label.OpenLabel();

            BuildingAddButton _building_add_button = obj_add_button.GetComponent<BuildingAddButton>();
            _building_add_button.bldg = _building;
            _building_add_button.OpenLabel();

            // SendMessage calls every selectBuilding method on the building's components.
            _building.gameObject.SendMessage("selectBuilding");
        }
        // 3. 그냥 평범한 라벨 (건물 명, 레벨, 설명, 버튼 오픈 등)
        else {
            GameObject obj_label = Instantiate(this._building_label);
            obj_label.transform.SetParent(_labelManger._topRect.transform);

            _labelManger.canvas_label = obj_label.GetComponent<CanvasGroup>();
            GameObject obj_button = Instantiate(this._building_button);
            obj_button.transform.SetParent(_labelManger.transform);

            _labelManger.canvas_button = obj_button.GetComponent<CanvasGroup>();
            BuildingLabel _building_label = obj_label.GetComponent<BuildingLabel>();
            _building_label.bldg = _building;
            _building_label.OpenLabel();

            BuildingButton _building_button = obj_button.GetComponent<BuildingButton>();
            _building_button.bldg = _building;
            _building_button.OpenLabel();

            // The tutorial focus is removed on the same steps beforeSelectBuildingChecker singles
            // out, and unSelectBuilding adds it back.
            if (g.gl.TutorialOn) {
                if (g.gl.TutorialIdx == 7) {
                    _building.destroyTutorialBuildingFocus();
                } else if (g.gl.TutorialIdx == 11) {
                    _building.destroyTutorialBuildingFocus();
                } else if (g.gl.TutorialIdx == 15) {
                    _building.destroyTutorialBuildingFocus();
                } else if (g.gl.TutorialIdx == 18) {
                    _building.destroyTutorialBuildingFocus();
                } else if (g.gl.TutorialIdx == 19) {
                    _building.destroyTutorialBuildingFocus();
                } else if (g.gl.TutorialIdx == 40) {
                    _building.destroyTutorialBuildingFocus();
                }
            }

            _building.gameObject.SendMessage("selectBuilding");
        }
    }

    /// <summary>
    /// Reverses selectBuilding: closes the widgets the current mode opened, snaps back a building
    /// left in an invalid spot, leaves add mode, and finally notifies the building.
    /// </summary>
    public void unSelectBuilding(GameObject obj) {
        Building _building = obj.GetComponent<Building> ();
        BuildingLabelManager _labelManger = g.bdm.building_canvas_obj_list [g.bdm.building_list_idx [_building.idx]].gameObject.GetComponent<BuildingLabelManager> ();

        // With cc_open only the green label is closed and the building is not notified.
        if (g.gmm.cc_open) {
            _labelManger.SendMessage ("CloseLabel", _labelManger.canvas_greenLabel);

            return;
        }

        // A building flagged impossible or overlapping others returns to its earlier position only
        // if it is moving, and the manager's moved flag is cleared.
        if (_building.impossible_area || _building.overlab_cnt > 0) {
            if (_building.is_moving) {
                g.gmm.is_moved = false;

                _building.SendMessage ("resetPosition");
            }
        }

        // add_mode is always false after this call.
        if (g.gmm.add_mode) {
            g.gmm.add_mode = false;
            _labelManger.SendMessage ("CloseLabel", _labelManger.canvas_label);
            _labelManger.SendMessage ("CloseLabel", _labelManger.canvas_addButton);
        } else {
            // Normal labels are closed only for a building that is still selected.
            if (_building.is_selected) {
                _labelManger.SendMessage ("CloseLabel", _labelManger.canvas_label);
                _labelManger.SendMessage ("CloseLabel", _labelManger.canvas_button);

                if (g.gl.TutorialOn) {
                    if (g.gl.TutorialIdx == 7) {
                        _building.addTutorialBuildingFocus();
                    } else if (g.gl.TutorialIdx == 11) {
                        _building.addTutorialBuildingFocus();
                    } else if (g.gl.TutorialIdx == 15) {
                        _building.addTutorialBuildingFocus();
                    } else if (g.gl.TutorialIdx == 18) {
                        _building.addTutorialBuildingFocus();
                    } else if (g.gl.TutorialIdx == 19) {
                        _building.addTutorialBuildingFocus();
                    } else if (g.gl.TutorialIdx == 40) {
                        _building.addTutorialBuildingFocus();
                    }
                }
            }
        }

        _building.gameObject.SendMessage("unSelectBuilding");
    }

    private enum REQUEST{ REPAIR_COMMAND_CENTER };

    /// <summary>
    /// Handles the repair reply: on success it clears the missile, starts the command center's
    /// repair gauge, shows the attacker message when both fields exist, and restores stored health
    /// to the table value; any other reply shows a network error.
    /// </summary>
    protected override void ResponseFromServer (string content) {
        if (request_idx == REQUEST.REPAIR_COMMAND_CENTER) {
            // The reply is split on backtick-space and only its last field is compared with the
            // success word.
            string[] token = Regex.Split (content, "` ");
            if (token [token.Length - 1].Equals ("repair_command_center_ok")) {

                Building cc_bldg = g.bdm.cc_obj.GetComponent<Building> ();
                CommandCenterMissileDestroy _com_missile_destroy = cc_bldg.building_model.GetComponent<CommandCenterMissileDestroy> ();
                _com_missile_destroy.destroyMissile();
                BuildingLabelManager _labelManager = g.bdm.building_canvas_obj_list [g.bdm.building_list_idx [cc_bldg.idx]].GetComponent<BuildingLabelManager> ();
                // Relies on addBuildingLabelManager having made a repair gauge, which it does for
                // a model 0 building at 0 hp.
                _labelManager.canvas_repairGuage.gameObject.GetComponent<BuildingRepairGuage>().startRepair();

                if (g.gl.AttackerNickname != null && g.gl.AttackerMessage != null) {
                    GameObject obj1 = Instantiate(Resources.Load<GameObject>("Prefabs/SubView/CommandCenter/AttackerMessageVC"));
                    AttackerMessageVC _att_vc = obj1.GetComponent<AttackerMessageVC>();
                    // The message view opens at the last click position.
                    _att_vc.cc_pos = g.gmm.click_pos;
                    _att_vc.OpenVC();
                    g.gl.PlaySound_bomb_in_cc ();

                }
                g.gl.UserBuilding [0, cc_bldg.user_building_idx].health = g.gl.Building [cc_bldg.model, cc_bldg.level].health;
            } else {
                ShowNetworkErrorMsg (content);
            }
        }
    }
}

/*
 * Drives the main game screen. It takes taps on buildings, units, the top bar and the menu, then
 * either opens the matching view controller or prefab or sends a building request to the server.
 * Requests go out in a fixed order: a handler stores a tag in request_idx, then calls
 * RequestToServer, and ResponseFromServer reads that tag to decide how to parse the reply and
 * update the local game state. Confirmations from message boxes come back through closeMessageYes,
 * which branches on g.gl.MessageIndex. Shared state (build_bldg, selected_bldg, the view index
 * fields and request_idx) links the tap handlers to those callbacks.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using UnityEngine.EventSystems;
using DG.Tweening;
using TG;

public class GameMainUI : NetworkObject
{

    /// <summary>
    /// Tags the request in flight. ResponseFromServer branches on the stored value, so the tag must
    /// be assigned before RequestToServer is called.
    /// </summary>
    private enum REQUEST{
        BUILD_BUILDING = 0,
        BUILD_BUILDING_1,
        DEPLOY_ARMORY_UNIT,
        ADD_BUILDER,
        BUILD_BUILDING_DONE_1
    }

    public Camera _UICamera;
    public Light _DirectionLight;

    public BuildingInside _buildingInside;

    /// <summary>
    /// Each of these objects carries a view controller component. A handler fetches it with
    /// GetComponent, sets its building, then calls OpenVC.
    /// </summary>
    public GameObject _CommandCenterVC;
    public GameObject _BomberFactoryFuncVC;
    public GameObject _BarracksFuncVC;
    public GameObject _ArmoryFuncVC;
    public GameObject _AcademyFuncVC;
    public GameObject _HangarFuncVC;
    public GameObject _LaboratoryFuncVC;
    public GameObject _TechCenterFuncVC;
    public GameObject _AllianceVC;
    public GameObject _SiloThaadFuncVC;

    public GameObject _BuildingInfoVC;
    public GameObject _BuildingUpgradeVC;
    public GameObject _BuildingUpgradeUnlockVC;
    public GameObject _UnitInfoVC;
    
    public MessageMgr msgBox;

    public Building build_bldg;
    public Building selected_bldg;

    /// <summary>
    /// A value of -1 means the matching view is not open. Opening that view stores the building idx
    /// here. While academyFuncVCIndex holds anything other than -1, onClickDoctorPlus returns at
    /// once.
    /// </summary>
    public int mineInfoVCIndex = -1;
    public int academyFuncVCIndex = -1;
    public int laboratoryFuncVCIndex = -1;
    public int laboratoryTechInfoIndex = -1;

    public int siloThaadFuncVCIndex = -1;
    
    public SocketManager socket_manager;

    /// <summary>
    /// Only one request is tracked at a time. If a second request is sent before the first reply
    /// arrives, the first reply is parsed under the second tag.
    /// </summary>
    REQUEST request_idx;

    public Text textTest;

    void Awake()
    {
        // Registers this instance as g.gmui. Awake runs before any Start, so other objects can
        // reach it from their own Start.
        g.gmui = this;
    }

    void Start()
    {
        // The chat view is created at startup only when chat is connected and the user's
        // alliance_id is above zero.
        if(g.gl.IsChatConnected && g.gl.User[0].alliance_id > 0) { loadChatVC(); }
    }


    // 빌딩이나 부대 UI(INFO, UPGRADE, FUNC, ADD) 가 호출될때 이 메서드로 라이트와 터치옵션을 조절한다.
    public void updateDirectionLight() {

        // Clears the event system's selected object, so no UI element stays highlighted.
        EventSystem.current.SetSelectedGameObject(null);

        // A positive g.vc_count turns shadows off and disables multi-touch. Any other value,
        // including a negative count, is reset to 0 and restores hard shadows and multi-touch. For
        // example, a count of -1 becomes 0.
        if(g.vc_count > 0)
        {
            _DirectionLight.shadows = LightShadows.None;
            Input.multiTouchEnabled = false;
        }
        else
        {
            g.vc_count = 0;
            _DirectionLight.shadows = LightShadows.Hard;
            Input.multiTouchEnabled = true;
        }
    }



    public void OnClickBuildingInfo(Building bldg)
    {
        // Ignores the tap when more than one touch is active. Most handlers below start with the
        // same guard.
        if (Input.touchCount > 1){ return; }

        if (g.gl != null) { g.gl.PlaySound_menu_select_ok(); }

        BuildingInfoVC vc = _BuildingInfoVC.GetComponent<BuildingInfoVC>();
        vc.bldg = bldg;

        // For models 1 and 2, the building idx is also recorded in mineInfoVCIndex.
        if (bldg.model == 1 || bldg.model == 2) { mineInfoVCIndex = bldg.idx; }

        vc.OpenVC();
    }

    public void OnClickUnitInfo(Unit unit)
    {
        if (Input.touchCount > 1) { return; }

        if (g.gl != null) { g.gl.PlaySound_menu_select_ok(); }

        UnitInfoVC vc = _UnitInfoVC.GetComponent<UnitInfoVC>();
        vc.unit = unit;
        vc.OpenVC();
    }



    public void OnClickBuildingUpgrade(Building bldg)
    {
        if (Input.touchCount > 1) { return; }

        // A building still under construction (build_time above zero) gets no upgrade view.
        // Instead it offers to finish now for medals. selected_bldg and g.DisplayMedal are stored
        // first because closeMessageYes reads them in its BUILDING_DONE branch.
        if (bldg.build_time > 0)
        {
            selected_bldg = bldg;
            g.DisplayMedalTimer = bldg.build_time;
            g.DisplayMedal = g.SecondToMedal(g.DisplayMedalTimer);
            showMessageBox(4, MessageMgr.MessageText.BUILDING_DONE);
            return;
        }

        if (g.gl != null) { g.gl.PlaySound_menu_select_ok(); }

        // Refuses the upgrade while the building is busy with production, training, repair,
        // research or its own upgrade.
        switch (bldg.model)
        {
            case (int)g.GENERAL_INFO_INDEX.BOMBERFACTORY:
                // idx starts at 0, so when no factory entry matches bldg.idx, the queue of entry 0
                // is the one checked.
                int idx = 0;
                for (int i = 0; i < g.gl.UserBomberFactory.Length; i++)
                {
                    if (g.gl.UserBomberFactory[i].building_idx == bldg.idx)
                    {
                        idx = i;
                        break;
                    }
                }
                if (g.gl.UserBomberFactory[idx].production_model.Count > 0)
                {
                    showMessageBox(MessageMgr.MessageType.OK, MessageMgr.MessageText.BUILDING_CANT_UPGRADE);
                    return;
                }
                break;
            case (int)g.GENERAL_INFO_INDEX.BARRACKS:
                if (g.gl.UserBarrack.production_num > 0)
                {
                    showMessageBox(MessageMgr.MessageType.OK, MessageMgr.MessageText.BUILDING_CANT_UPGRADE);
                    return;
                }
                break;
            case (int)g.GENERAL_INFO_INDEX.ARMORY:
                if (g.gl.UserArmory.production_end_time > 0)
                {
                    showMessageBox(MessageMgr.MessageType.OK, MessageMgr.MessageText.BUILDING_CANT_UPGRADE);
                    return;
                }
                break;
            case (int)g.GENERAL_INFO_INDEX.ACADEMY:     // 의무대
                if (g.gl.DoctorEduSecond > 0)
                {
                    showMessageBox(MessageMgr.MessageType.OK, MessageMgr.MessageText.BUILDING_CANT_UPGRADE);
                    return;
                }
                break;
            case (int)g.GENERAL_INFO_INDEX.HANGAR:
                // The hangar is blocked if any of the first UserBomberNum bombers has repair_time
                // above zero.
                for (int i = 0; i < g.gl.UserBomberNum; i++)
                {
                    if (g.gl.UserBomber[i].repair_time > 0)
                    {
                        showMessageBox(MessageMgr.MessageType.OK, MessageMgr.MessageText.BUILDING_CANT_UPGRADE);
                        return;
                    }
                }
                break;
            case (int)g.GENERAL_INFO_INDEX.TECH_CENTER:
                if (g.gl.UserTechCenter.upgrade_time > 0)
                {
                    showMessageBox(MessageMgr.MessageType.OK, MessageMgr.MessageText.BUILDING_CANT_UPGRADE);
                    return;
                }
                break;
            case (int)g.GENERAL_INFO_INDEX.LABORATORY:
                // The laboratory is blocked if any of the first UserLaboratoryNum slots still has
                // develope_time running.
                for (int i = 0; i < g.gl.UserLaboratoryNum; i++)
                {
                    if (g.gl.UserLaboratory[i].develope_time > 0)
                    {
                        showMessageBox(MessageMgr.MessageType.OK, MessageMgr.MessageText.BUILDING_CANT_UPGRADE);
                        return;
                    }
                }
                break;
            default:
                break;
        }

        // Picks the upgrade view by model. Plain upgrades use BuildingUpgradeVC and unlocking
        // upgrades use BuildingUpgradeUnlockVC. Silo and THAAD open nothing. Models above OVER,
        // which covers armory units, fall back to BuildingUpgradeVC.
        if (bldg.model == (int)g.GENERAL_INFO_INDEX.FACTORY || bldg.model == (int)g.GENERAL_INFO_INDEX.TRAINING_CENTER
            || bldg.model == (int)g.GENERAL_INFO_INDEX.BARRACKS || bldg.model == (int)g.GENERAL_INFO_INDEX.ACADEMY
            || bldg.model == (int)g.GENERAL_INFO_INDEX.STORAGE || bldg.model == (int)g.GENERAL_INFO_INDEX.WALL
            || bldg.model == (int)g.GENERAL_INFO_INDEX.HANGAR || bldg.model == (int)g.GENERAL_INFO_INDEX.ALLIANCE_HALL)
        {
            BuildingUpgradeVC vc = _BuildingUpgradeVC.GetComponent<BuildingUpgradeVC>();
            vc.bldg = bldg;
            vc.OpenVC();
        } else if (bldg.model == (int)g.GENERAL_INFO_INDEX.COMMAND_CENTER || bldg.model == (int)g.GENERAL_INFO_INDEX.BOMBERFACTORY
            || bldg.model == (int)g.GENERAL_INFO_INDEX.ARMORY || bldg.model == (int)g.GENERAL_INFO_INDEX.TECH_CENTER
            || bldg.model == (int)g.GENERAL_INFO_INDEX.LABORATORY)
        {
            BuildingUpgradeUnlockVC vc = _BuildingUpgradeUnlockVC.GetComponent<BuildingUpgradeUnlockVC>();
            vc.bldg = bldg;
            vc.OpenVC();
        } else if (bldg.model == (int)g.GENERAL_INFO_INDEX.SILO || bldg.model == (int)g.GENERAL_INFO_INDEX.THAAD)
        {
            // Silo and THAAD get no upgrade view; only a debug line is logged.
            Debug.Log("레벨 한개밖에 음슴");
        }
        else if(bldg.model > (int)g.GENERAL_INFO_INDEX.OVER)
        {
            BuildingUpgradeVC vc = _BuildingUpgradeVC.GetComponent<BuildingUpgradeVC>();
            vc.bldg = bldg;
            vc.OpenVC();
        }
    }

    public void OnClickBuildingFunc(Building bldg)
    {
        if (Input.touchCount > 1){ return; }
        
        // The select sound is skipped for the command center and the hangar.
        if (g.gl != null && bldg.model != (int)g.GENERAL_INFO_INDEX.COMMAND_CENTER && bldg.model != (int)g.GENERAL_INFO_INDEX.HANGAR)
        {
            g.gl.PlaySound_menu_select_ok();
        }

        switch (bldg.model)
        {
            case (int)g.GENERAL_INFO_INDEX.COMMAND_CENTER:
                CommandCenterVC vc_cc = _CommandCenterVC.GetComponent<CommandCenterVC>();
                vc_cc.bldg = bldg;
                vc_cc.OpenVC();
                break;
            case (int)g.GENERAL_INFO_INDEX.FACTORY:
                // Tapping a factory or training center collects its resources instead of opening a
                // view.
                bldg.collectResources(false);
                break;
            case (int)g.GENERAL_INFO_INDEX.TRAINING_CENTER:
                bldg.collectResources(false);
                break;
            case (int)g.GENERAL_INFO_INDEX.BOMBERFACTORY:
                BomberFactoryFuncVC vc_bomber = _BomberFactoryFuncVC.GetComponent<BomberFactoryFuncVC>();
                vc_bomber.bldg = bldg;
                vc_bomber.OpenVC();
                break;
            case (int)g.GENERAL_INFO_INDEX.BARRACKS:
                BarracksFuncVC vc_barracks = _BarracksFuncVC.GetComponent<BarracksFuncVC>();
                vc_barracks.bldg = bldg;
                vc_barracks.OpenVC();
                break;
            case (int)g.GENERAL_INFO_INDEX.ARMORY:
                ArmoryFuncVC vc_armory = _ArmoryFuncVC.GetComponent<ArmoryFuncVC>();
                vc_armory.bldg = bldg;
                vc_armory.OpenVC();
                break;
            case (int)g.GENERAL_INFO_INDEX.ACADEMY:	// 의무대
                AcademyFuncVC vc_academy = _AcademyFuncVC.GetComponent<AcademyFuncVC>();
                vc_academy.bldg = bldg;
                academyFuncVCIndex = bldg.idx;
                vc_academy.OpenVC();
                break;
            // Storage and wall have no function view, so the tap ends here.
            case (int)g.GENERAL_INFO_INDEX.STORAGE:
                return;
            case (int)g.GENERAL_INFO_INDEX.WALL:
                return;
            case (int)g.GENERAL_INFO_INDEX.HANGAR:
                // With no bombers, the hangar asks a yes/no question instead. A yes is handled in
                // the BOMBERFACTORY_SELECT branch of closeMessageYes, which opens a finished
                // bomber factory.
                if (g.gl.UserBomberNum < 1 )
                {
                    showMessageBox(MessageMgr.MessageType.YES_NO, MessageMgr.MessageText.BOMBERFACTORY_SELECT);
                    return;
                }

                HangarFuncVC vc_hangar = _HangarFuncVC.GetComponent<HangarFuncVC>();
                vc_hangar.bldg = bldg;
                // The hangar view also gets the shared interior object.
                vc_hangar.bldgInside = _buildingInside;
                vc_hangar.OpenVC();
                break;
            case (int)g.GENERAL_INFO_INDEX.TECH_CENTER:
                TechCenterFuncVC vc_tech_center = _TechCenterFuncVC.GetComponent<TechCenterFuncVC>();
                vc_tech_center.bldg = bldg;
                vc_tech_center.OpenVC();
                break;
            case (int)g.GENERAL_INFO_INDEX.LABORATORY:
                LaboratoryFuncVC vc_laboratory = _LaboratoryFuncVC.GetComponent<LaboratoryFuncVC>();
                vc_laboratory.bldg = bldg;
                laboratoryFuncVCIndex = bldg.idx;
                vc_laboratory.OpenVC();
                break;
            case (int)g.GENERAL_INFO_INDEX.ALLIANCE_HALL:

                AllianceVC vc_ally = _AllianceVC.GetComponent<AllianceVC>();
                vc_ally.bldg = bldg;

                // Users without an alliance (alliance_id 0) land on the info tab; members land on
                // the chat tab.
                if (g.gl.User[0].alliance_id == 0) { vc_ally.OpenVC((int)AllianceVC.Index_Tab.INFO); }
                else { vc_ally.OpenVC((int)AllianceVC.Index_Tab.CHAT); }

                break;
            case (int)g.GENERAL_INFO_INDEX.SILO:
                // Silo and THAAD share one view and one index field. Only bldg tells them apart.
                SiloThaadFuncVC vc_silo = _SiloThaadFuncVC.GetComponent<SiloThaadFuncVC>();
                vc_silo.bldg = bldg;
                siloThaadFuncVCIndex = bldg.idx;
                vc_silo.OpenVC();
                break;
            case (int)g.GENERAL_INFO_INDEX.THAAD:
                SiloThaadFuncVC vc_thaad = _SiloThaadFuncVC.GetComponent<SiloThaadFuncVC>();
                vc_thaad.bldg = bldg;
                siloThaadFuncVCIndex = bldg.idx;
                vc_thaad.OpenVC();
                break;
            default:
                break;
        }
    }

    public void OnClickAddBuildingOk(Building bldg)
    {
        if (Input.touchCount > 1) { return; }

        // Models up to OVER are ordinary buildings paid for from resources. Models above OVER are
        // armory units placed with a deploy request.
        if (bldg.model <= (int)g.GENERAL_INFO_INDEX.OVER)
        {
            build_bldg = bldg;

            //건물을 금으로 지어야 하는 경우
            if (build_bldg.model == (int)g.GENERAL_INFO_INDEX.TRAINING_CENTER || build_bldg.model == 8)
            {
                // Gold-paid case. The shortfall is the cost minus current gold, and the cost is
                // read from build_iron at level 1. For example, a cost of 500 with 300 gold passes
                // 200. When IfLackOfResources returns false, the build request is sent at once.
                if (!IfLackOfResources(g.gl.Building[bldg.model, 1].build_iron - g.gl.User[0].gold, 0, 0))
                {
                    BuildBuildingOk();
                }
            }
            else
            {
                // Iron-paid case. The shortfall is build_iron minus current iron, passed in the
                // second position.
                if (!IfLackOfResources(0, g.gl.Building[bldg.model, 1].build_iron - g.gl.User[0].iron, 0))
                {
                    BuildBuildingOk();
                }
            }
        }
        else if (bldg.model > (int)g.GENERAL_INFO_INDEX.OVER)
        {
            // Fields are joined with the "` " separator: cell x, cell y, user id and password.
            string val = string.Format("{0}` {1}` {2}` {3}", bldg.move_cell_pos.x, bldg.move_cell_pos.y, g.gl.UserID, g.gl.Passwd);
            request_idx = REQUEST.DEPLOY_ARMORY_UNIT;
            RequestToServer("building/deploy_armory_unit.php", val);
        }
    }

    /// <summary>
    /// Expects build_bldg to be set, either by OnClickAddBuildingOk or before the BUILDING_START
    /// confirmation reaches closeMessageYes. Seven fields are sent: model, cell x and y,
    /// g.RequiredMedal, the gold or iron shortfall, user id and password.
    /// </summary>
    public void BuildBuildingOk()
    {
        if (Input.touchCount > 1) { return; }

        string _str = string.Empty;
        //건물을 금으로 지어야 하는 경우
        if (build_bldg.model == 2 || build_bldg.model == 8)
        {
            _str = string.Format("{0}` {1}` {2}` {3}` {4}` {5}` {6}", build_bldg.model, build_bldg.move_cell_pos.x, build_bldg.move_cell_pos.y, g.RequiredMedal, g.LackGold, g.gl.UserID, g.gl.Passwd);
        }
        else
        {
            _str = string.Format("{0}` {1}` {2}` {3}` {4}` {5}` {6}", build_bldg.model, build_bldg.move_cell_pos.x, build_bldg.move_cell_pos.y, g.RequiredMedal, g.LackIron, g.gl.UserID, g.gl.Passwd);

        }
        // The server reply for this request is handled in the BUILD_BUILDING_1 branch of
        // ResponseFromServer.
        request_idx = REQUEST.BUILD_BUILDING_1;
        RequestToServer("building/build_building_2.php", _str);
    }

    public void OnClickAddBuildingCancel(Building bldg)
    {
        if (Input.touchCount > 1) { return; }

        // Undoes a placement that was not confirmed. It lowers the per-model building count,
        // removes the building from the map, clears the selection and leaves add mode.
        g.gl.UserBuildingCount[bldg.model]--;
        g.bdm.removeBuilding(bldg.idx);
        g.gmm.select_object = null;
        g.gmm.add_mode = false;
        g.gmm.fadeOutMapGrid();

        // For an armory unit, the collect balloon is put back on the armory building.
        if (bldg.model > (int)g.GENERAL_INFO_INDEX.OVER)
        {
            g.bdm.building_list[g.gl.UserArmoryIdx].addCollectBalloon();
        }
    }

    //재화 플러스 버튼 눌렀을 때
    public void onClickGoldPlus()
    {
        Debug.Log("onClickGoldPlus");
        // The gold button shows the money sub view, while the iron button below hides it.
        g.moneyVC.onSubVC();
    }

    public void onClickIronPlus()
    {
        Debug.Log("onClickIronPlus");
        g.moneyVC.offSubVC();
    }

    public void onClickDoctorPlus()
    {
        Debug.Log("onClickDoctorPlus");
        // Does nothing while the academy view is already open. Otherwise it opens the view for the
        // user's academy and records that index.
        if (academyFuncVCIndex != -1) { return; }
        AcademyFuncVC vc_academy = _AcademyFuncVC.GetComponent<AcademyFuncVC>();
        vc_academy.bldg = g.bdm.building_list[g.gl.UserAcademyIdx];
        academyFuncVCIndex = g.gl.UserAcademyIdx;
        vc_academy.OpenVC();
    }

    public void onClickBuilderPlus()
    {
        if (Input.touchCount > 1) { return; }

        g.gl.PlaySound_menu_select_ok();

        // Once max_builder reaches 3, only a message is shown. Below that, the in-app builder view
        // opens in its top-bar mode.
        if (g.gl.User[0].max_builder >= 3) { showMessageBox(MessageMgr.MessageType.OK, MessageMgr.MessageText.MAX_BUILDER); return; }
        GameObject _AddBuilderVC = Instantiate(Resources.Load<GameObject>("Prefabs/SubView/InApp/InAppBuilderVC"));
        InAppBuilderVC vc = _AddBuilderVC.GetComponent<InAppBuilderVC>();
        vc.Case = (int)InAppBuilderVC.StateIndex.TOPBAR;
        vc.OpenVC();
    }

    public void onClickMedalPlus()
    {
        if (Input.touchCount > 1) { return; }

        g.gl.PrintAvailableCell();
        g.gl.PlaySound_menu_select_ok();
        LoadInAppVC();
    }

    #region _MENU
    public void onClickRank()
    {
        if (Input.touchCount > 1) { return; }

        if (g.gl != null) { g.gl.PlaySound_menu_select_ok(); }
        GameObject rankVC = Instantiate(Resources.Load<GameObject>("Prefabs/SubView/Rank/RankVC"));
    }

    public void onClickMessage()
    {
        if (Input.touchCount > 1) { return; }

        if (g.gl != null) { g.gl.PlaySound_menu_select_ok(); }
        GameObject msg_vc = Instantiate(Resources.Load<GameObject>("Prefabs/SubView/Message/MessageVC"));
        MessageVC vc = msg_vc.GetComponent<MessageVC>();
        vc.OpenVC();
    }

    public void onClickOption()
    {
        if (Input.touchCount > 1) { return; }

        if (g.gl != null) { g.gl.PlaySound_menu_select_ok(); }
        GameObject optionVC = Instantiate(Resources.Load<GameObject>("Prefabs/SubView/Option/OptionVC"));
    }

    public void onClickExit()
    {
        if (Input.touchCount > 1) { return; }

        showMessageBox(MessageMgr.MessageType.YES_NO, MessageMgr.MessageText.GAME_END);
    }

    public void onClickChat()
    {
        if (Input.touchCount > 1) { return; }

        if (g.gl == null) { return; }
        g.gl.PlaySound_menu_select_ok();

        // Chat opens only when the chat flag is set, a socket manager exists and its socket
        // reports connected. In any other case the CHAT_FAIL message is shown.
        if (g.gl.IsChatConnected && socket_manager != null && socket_manager.socket.IsConnected)
        {
            socket_manager.ShowChatUI(true);
        }
        else
        {
            showMessageBox(MessageMgr.MessageType.OK, MessageMgr.MessageText.CHAT_FAIL);
        }
    }

    public void onClickBattleLog()
    {
        if (Input.touchCount > 1) { return; }

        if (g.gl != null) {
            g.gl.PlaySound_menu_select_ok();

            // During the tutorial, opening the battle log moves the tutorial to step 44.
            if (g.gl.TutorialOn) {
                g.gl.TutorialIdx = 44;
                g.tutorial.updateView();
            }
        }

        GameObject battle_log = Instantiate(Resources.Load<GameObject>("Prefabs/Battle/BattleLogVC"));
    }

    public void onClickAttack()
    {
        if (Input.touchCount > 1) { return; }

        // During the tutorial, the attack button works only at step 24, and pressing it advances
        // the tutorial to step 25.
        if (g.gl.TutorialOn) {
            if (g.gl.TutorialIdx != 24) {
                return;
            }

            g.gl.TutorialIdx = 25;
            g.tutorial.updateView();
        }


        // Counts bombers that are not under repair. For example, 3 bombers with 2 repairing leaves
        // 1, and the attack list opens. With no bombers, or all of them repairing, the count is 0
        // and the player is asked to go to a bomber factory.
        int repairing_bomber_num = g.gl.UserBomberNum;

        for(int i=0; i<g.gl.UserBomberNum; i++) {
            if(g.gl.UserBomber[i].repair_time > 0) {
                repairing_bomber_num--;
            }
        }

        if(repairing_bomber_num <= 0 ) {
            showMessageBox(MessageMgr.MessageType.YES_NO, MessageMgr.MessageText.BOMBERFACTORY_SELECT);
            return;
        }

        if (g.gl != null) { g.gl.PlaySound_menu_select_ok(); }
        GameObject attack_list = Instantiate(Resources.Load<GameObject>("Prefabs/Battle/AttackListVC"));
    }

    public void onClickStore()
    {
        if (Input.touchCount > 1) { return; }

        if (g.gl != null) { g.gl.PlaySound_menu_select_ok(); }

        LoadInAppVC();

    }

    public void onClickAchievement()
    {
        if (Input.touchCount > 1) { return; }

        if (g.gl != null) { g.gl.PlaySound_menu_select_ok(); }
        GameObject achievement_vc = Instantiate(Resources.Load<GameObject>("Prefabs/SubView/Achievement/AchievementVC"));
    }

    #endregion

    public void onClickCommandCenter()
    {
        if (Input.touchCount > 1) { return; }

        // A pending placement is cancelled first, so the command center view never opens over a
        // building that is still being placed.
        if (g.gmm.add_mode) OnClickAddBuildingCancel(g.gmm.select_object.GetComponent<Building>());

        // Tutorial steps 5, 9, 13 and 16 each advance by one here. The reply handler for a build
        // then advances steps 6, 10, 14 and 17.
        if (g.gl.TutorialOn) {
            if (g.gl.TutorialIdx == 5) {
                g.gl.TutorialIdx = 6;
                g.tutorial.updateView();
            } else if (g.gl.TutorialIdx == 9) {
                g.gl.TutorialIdx = 10;
                g.tutorial.updateView();
            } else if (g.gl.TutorialIdx == 13) {
                g.gl.TutorialIdx = 14;
                g.tutorial.updateView();
            } else if (g.gl.TutorialIdx == 16) {
                g.gl.TutorialIdx = 17;
                g.tutorial.updateView();
            }
        }
        Building bldg = g.bdm.cc_obj.GetComponent<Building>();
        CommandCenterVC vc = _CommandCenterVC.GetComponent<CommandCenterVC>();
        vc.bldg = bldg;
        vc.OpenVC();
    }

    public void loadChatVC()
    {
        // The chat prefab is created only once, and its SocketManager is kept. closeChatVC
        // destroys it and nulls the field so this method can create it again.
        if (socket_manager == null) {
            GameObject chat_vc = Instantiate(Resources.Load<GameObject>("Prefabs/SubView/Chat/ChatVC"));
            socket_manager = chat_vc.GetComponent<SocketManager>();
        }
    }

    public void closeChatVC()
    {
        if (socket_manager != null) {
            GameObject.Destroy(socket_manager.gameObject);
            socket_manager = null;
        }
    }
  

    #region _virtual

    /// <summary>
    /// Branches on which message box the user just confirmed, as stored in g.gl.MessageIndex.
    /// </summary>
    protected override void closeMessageYes()
    {
        base.closeMessageYes();
        

        if ( g.gl.MessageIndex == MessageMgr.MessageText.BUILDING_START )
        {
            //건설 할 메달이 부족한 경우
            if (g.gl.User[0].medal < g.RequiredMedal) { showMessageBox(MessageMgr.MessageType.YES_NO, MessageMgr.MessageText.FULL_USER_MEDAL);  return; }
            // Runs only after the medal check above passes, using the build_bldg stored when the
            // placement was confirmed.
            BuildBuildingOk();
           

        }
        else if (g.gl.MessageIndex == MessageMgr.MessageText.BUILDING_DONE)
        {
            //메달이 부족한 경우
            if (g.gl.User[0].medal < g.DisplayMedal) { showMessageBox(MessageMgr.MessageType.YES_NO, MessageMgr.MessageText.FULL_USER_MEDAL); return; }
            // Sends the building idx and the medal price worked out when the message was shown by
            // OnClickBuildingUpgrade.
            string _str = string.Format("{0}` {1}` {2}` {3}", selected_bldg.idx, g.DisplayMedal, g.gl.UserID, g.gl.Passwd);
            request_idx = REQUEST.BUILD_BUILDING_DONE_1;
            RequestToServer("building/build_building_done_1.php", _str);
        }
        else if (g.gl.MessageIndex == MessageMgr.MessageText.FULL_USER_MEDAL)
        {
            LoadInAppVC();
        }
        else if (g.gl.MessageIndex == MessageMgr.MessageText.BOMBERFACTORY_SELECT)
        {
            if (g.bdm == null || g.gmui == null) { return; } 

            // Opens the first of at most two bomber factories whose construction is finished. If
            // neither is finished, BUILDING_CANT_UPGRADE is shown. With no factory at all, nothing
            // happens.
            if (g.gl.UserBomberFactoryNum >= 1 )
            {
                if (g.bdm.building_list[g.gl.UserBomberFactory[0].building_idx].build_time <= 0)
                {
                    BomberFactoryFuncVC vc = g.gmui._BomberFactoryFuncVC.GetComponent<BomberFactoryFuncVC>();
                    vc.bldg = g.bdm.building_list[g.gl.UserBomberFactory[0].building_idx];
                    vc.OpenVC();

                } else if (g.gl.UserBomberFactoryNum >= 2 && g.bdm.building_list[g.gl.UserBomberFactory[1].building_idx].build_time <= 0)
                {
                    BomberFactoryFuncVC vc = g.gmui._BomberFactoryFuncVC.GetComponent<BomberFactoryFuncVC>();
                    vc.bldg = g.bdm.building_list[g.gl.UserBomberFactory[1].building_idx];
                    vc.OpenVC();

                } else
                {
                    showMessageBox(MessageMgr.MessageType.OK, MessageMgr.MessageText.BUILDING_CANT_UPGRADE);
                }
            }
        }
        else if (g.gl.MessageIndex == MessageMgr.MessageText.GAME_END)
        {
            // Confirming the exit message logs out from the main screen.
            g.game_mgr.logOut(GameManager.LOGOUT.FROM_GAMEMAIN);
        }
    }

    protected override void ResponseFromServer(string content)
    {
        if (request_idx == REQUEST.BUILD_BUILDING_1)
        {
            // Replies are split on "` ", and only the last token is compared with the success
            // code. Any other reply is passed to ShowNetworkErrorMsg.
            string[] token = Regex.Split(content, "` ");
            if (token[token.Length - 1].Equals(MessageMgr.MessageText.BUILDING_START_OK))
            {
                g.gl.PlaySound_build_upgrade();
                // On success, the shortfalls are added to the local gold and iron, and the medal
                // price is subtracted.
                g.gl.User[0].gold += g.LackGold;
                g.gl.User[0].iron += g.LackIron;
                g.gl.User[0].medal -= g.RequiredMedal;

                // The building is taken from the current map selection, not from build_bldg, so
                // that selection must still be the placed building when the reply arrives.
                Building bldg = g.gmm.select_object.GetComponent<Building>();
                bldg.buildBuilding();

                // For model 16, one use of the selected laboratory slot is consumed. When
                // active_count drops to 0 or below, the slot's technology is cleared to -1 and the
                // slot display is refreshed.
                if (bldg.model == 16)
                {
                    g.gl.UserLaboratory[g.moneyVC.select_slot].active_count--;
                    if (g.gl.UserLaboratory[g.moneyVC.select_slot].active_count <= 0) g.gl.UserLaboratory[g.moneyVC.select_slot].technology = -1;
                    g.moneyVC.updateTechSlot();
                }
				

                #region _TUTO

                // Moves the tutorial from step 6, 10, 14 or 17 to the next step and highlights the
                // new building.
                if (g.gl.TutorialOn) {
                    if (g.gl.TutorialIdx == 6) {
                        g.gl.TutorialIdx = 7;
                        g.tutorial.updateView();
                        bldg.addTutorialBuildingFocus();
                    } else if (g.gl.TutorialIdx == 10) {
                        g.gl.TutorialIdx = 11;
                        g.tutorial.updateView();
                        bldg.addTutorialBuildingFocus();
                    } else if (g.gl.TutorialIdx == 14) {
                        g.gl.TutorialIdx = 15;
                        g.tutorial.updateView();
                        bldg.addTutorialBuildingFocus();
                    } else if (g.gl.TutorialIdx == 17) {
                        g.gl.TutorialIdx = 18;
                        g.tutorial.updateView();
                        bldg.addTutorialBuildingFocus();
                    }
                }

                #endregion

            } else{
                ShowNetworkErrorMsg(content);
            }
        } else if (request_idx == REQUEST.DEPLOY_ARMORY_UNIT)
        {
            string[] token = Regex.Split(content, "` ");
            if (token[token.Length - 1].Equals(MessageMgr.MessageText.DEPLOY_ARMORY_UNIT_OK))
            {
                // As with a build, the unit placed is read from the current map selection.
                Building bldg = g.gmm.select_object.GetComponent<Building>(); 
                bldg.buildBuilding();

                //UI상 군수시설 생산 정보 전무함
                g.gl.UserArmory.production_model = 0;
                // Both armory production fields are reset to 0 once a unit is deployed.
                g.gl.UserArmory.production_end_time = 0;
            }else{
                ShowNetworkErrorMsg(content);
            }
        } else if (request_idx == REQUEST.BUILD_BUILDING_DONE_1) {
            string[] token = Regex.Split(content, "` ");
            if (token[token.Length - 1].Equals(MessageMgr.MessageText.BUILDING_DONE_OK))
            {
                g.gl.PlaySound_build_upgrade();

                int i;
                int bldr_idx = -1;
                // Finds the builder slot working on selected_bldg, keeping the last match. If no
                // slot matches, the method returns without completing the building or charging
                // medals locally.
                for (i = 0; i < g.gl.User[0].max_builder; i++)
                {
                    if (g.gl.UserBuilder[i].b_idx == selected_bldg.idx)
                    {
                        bldr_idx = i;
                    }
                }
                if (bldr_idx < 0) { return; }

                g.bdm.building_list[g.gl.UserBuilder[bldr_idx].b_idx].completeBuildBuilding();

                // Frees the builder slot: the timer, level, model (-1) and building idx (-1) are
                // reset, one builder is released and the medal price is charged.
                g.gl.UserBuilder[bldr_idx].second = 0;
                g.gl.UserBuilder[bldr_idx].b_level = 0;
                g.gl.UserBuilder[bldr_idx].b_model = -1;
                g.gl.UserBuilder[bldr_idx].b_idx = -1;
                g.gl.User[0].builder--;
                g.gl.User[0].medal -= g.DisplayMedal;

                // DisplayMedal is cleared before the top bar is refreshed, so the old price is not
                // shown again.
                g.DisplayMedal = 0;
                g.moneyVC.updateMoneyVC();

                // The second achievement is checked only if the first shows no new progress.
                // Either way, at most one new mark is raised per completion.
                if (g.AchievementProgressCheck((int)ACHIEVEMENT.사령관) > g.gl.Achievement[(int)ACHIEVEMENT.사령관].progress)
                {
                    g.gl.IsNewAchievement = true;
                    if (g.moneyVC != null) { g.moneyVC.updateNewMark(); }
                }
                else if (g.AchievementProgressCheck((int)ACHIEVEMENT.개척자) > g.gl.Achievement[(int)ACHIEVEMENT.개척자].progress)
                {
                    g.gl.IsNewAchievement = true;
                    if (g.moneyVC != null) { g.moneyVC.updateNewMark(); }
                }

            } else {
                ShowNetworkErrorMsg(content);
            }
        }
    }

    #endregion  
}

using UnityEngine;
using Etc.Classes.Lang;
using TG;

public static class g
{
	public enum GENERAL_INFO_INDEX
	{
		COMMAND_CENTER = 0,
		FACTORY = 1,
		TRAINING_CENTER = 2,
		BOMBERFACTORY = 3,
		BARRACKS = 4,
		ARMORY = 5,
		ACADEMY = 6,
		STORAGE = 7,
		WALL = 8,
		HANGAR = 9,
		TECH_CENTER = 10,
		LABORATORY = 11,
		ALLIANCE_HALL = 12,
		SILO = 14,
		THAAD = 15,
		OVER = 16
	}

	public static Global gl;
	public static GameManager game_mgr;
	public static Lang sub_lang;

	public static GameMainUI gmui;
	public static GameMainManager gmm;
	public static MoneyVC moneyVC;
	public static BuildingManager bdm;
	public static UnitManager unm;
	public static BattleManager bm;
	public static TutorialManager tutorial;
	public static SocketManager socket_mgr;

	public static CommandCenterVC cc;
	public static BomberFactoryFuncVC bomber_factory_vc;
	public static BarracksFuncVC barrack_vc;
	public static ArmoryFuncVC armory_vc;
	public static TechCenterFuncVC tech_center_vc;
	public static HangarFuncVC hangar_vc;
	public static InAppVC inapp_vc;
	public static InAppBuilderVC inappBuilder_vc;

	public static int vc_count;
	public static int DisplayMedal;
	public static int DisplayMedalTimer = -1;
	public static int RequiredMedal;
	public static int LackGold;
	public static int LackIron;
	public static bool is_campaign;
	public static bool is_revenge;
	public static Vector2 original_screen_size;

	// medal prices: a medal for each minute begun, for each 100 gold or iron begun (every instant price and lack rests on them)
	public static int SecondToMedal(int second)
	{
		return second > 0 ? Mathf.CeilToInt(second / 60f) : 0;
	}

	public static int GoldToMedal(int gold)
	{
		return gold > 0 ? Mathf.CeilToInt(gold / 100f) : 0;
	}

	public static int IronToMedal(int iron)
	{
		return iron > 0 ? Mathf.CeilToInt(iron / 100f) : 0;
	}

	static int loaded_base;	// the base the current scene was loaded to show

	public static void LoadLevel(string scene)
	{
		vc_count = 0;
		if (gl.BaseIndex == loaded_base)	// the caller picked no other base (MoneyVC.OnTouchBack, the end of a battle): one's own
			gl.BaseIndex = 0;
		loaded_base = gl.BaseIndex;
		Application.LoadLevel(scene);
	}

	public static int AchievementProgressCheck(int idx)
	{
		int value = gl.Achievement[idx].value;
		if (idx == (int)ACHIEVEMENT.사령관) {
			value = gl.UserBuilding[0, 0].level;
		} else if (idx == (int)ACHIEVEMENT.개척자) {
			value = 0;
			for (int i = 0; i < gl.UserBuildingNum[0]; i++)
				if (gl.UserBuilding[0, i].model == (int)BUILDINGMODEL.GFC && gl.UserBuilding[0, i].level >= 2)
					value++;
		} else if (idx == (int)ACHIEVEMENT.정복자) {
			value = 0;
			for (int i = 1; i < gl.Campaign.Length; i++)
				value += gl.Campaign[i].star;
		}

		int[] condition = gl.AchievementClearCondition[idx] ?? new int[0];	// none until the achievement table is loaded
		int progress = 0;
		while (progress < condition.Length && value >= (idx == (int)ACHIEVEMENT.정복자 ? (int)(150f * (condition[progress] / 100f)) : condition[progress]))
			progress++;
		return progress;
	}

	// an achievement has a reward to claim (the new mark)
	public static bool IsAchievementClaimable()
	{
		for (int i = 0; i < gl.Achievement.Length; i++)
			if (AchievementProgressCheck(i) > gl.Achievement[i].progress)
				return true;
		return false;
	}

	public static int FindStealthLaboratorySlot()
	{
		for (int i = 0; i < gl.UserLaboratoryNum; i++)
			if (gl.UserLaboratory[i].technology >= 0 && gl.Technology[gl.UserLaboratory[i].technology].type == 2)
				return i;
		return -1;
	}

	public static bool IsThisBomberUseStealth(int bomber)
	{
		int slot = FindStealthLaboratorySlot();
		return slot >= 0 && System.Array.IndexOf(gl.UserLaboratory[slot].bomber_idx, gl.UserBomber[bomber].idx) >= 0;
	}

	// the Flying Wing (model 11) is stealthy by itself: "a small radar profile" (Data/bomber_name)
	public static bool IsAutoStealthBomber(int bomber)
	{
		return gl.UserBomber[bomber].model == 11;
	}

	public static int IsEnemyUseIronCurtain()
	{
		for (int i = 0; i < gl.OtherUserTech.Length; i++)
			if (gl.OtherUserTech[i] >= 0 && gl.Technology[gl.OtherUserTech[i]].type == 3)
				return gl.OtherUserTech[i];
		return -1;
	}

	public static void SetLongestRepairTimeFromRepairingBombers()
	{
		int longest = 0;
		gl.UserHangarRepairBomberIdx = -1;
		for (int i = 0; i < gl.UserBomberNum; i++) {
			if (gl.UserBomber[i].repair_time > longest) {
				longest = gl.UserBomber[i].repair_time;
				gl.UserHangarRepairBomberIdx = gl.UserBomber[i].idx;
			}
		}
	}

	public static void CopyUserBomberData(int dst, int src)
	{
		gl.UserBomber[dst].idx = gl.UserBomber[src].idx;
		gl.UserBomber[dst].model = gl.UserBomber[src].model;
		gl.UserBomber[dst].health = gl.UserBomber[src].health;
		gl.UserBomber[dst].repair_time = gl.UserBomber[src].repair_time;
	}

	public static void ResetUserBomberData(int idx)
	{
		gl.UserBomber[idx] = new Global.user_bomber();
	}

	public static float GetBomberFBXScaleRatio(int model)
	{
		return 1f;
	}

	// the tank produced in UserUnit[0, UserUnitNum[0]] (idx and model set) takes the first free cell around the barracks,
	// scanned as the server stand-in does, and joins the own base on the map
	public static void InstantiateProducedUnitPrefab()
	{
		Global.user_unit u = gl.UserUnit[0, gl.UserUnitNum[0]];
		Global.user_building bk = gl.UserBuilding[0, 0];
		for (int i = 0; i < gl.UserBuildingNum[0]; i++)
			if (gl.UserBuilding[0, i].model == (int)GENERAL_INFO_INDEX.BARRACKS)
				bk = gl.UserBuilding[0, i];
		int half = gl.User[0].lot_size / 2;
		for (int r = 1, found = 0; r <= 2 * half && found == 0; r++)
			for (int y = bk.cell_y - r; y <= bk.cell_y + r && found == 0; y++)
				for (int x = bk.cell_x - r; x <= bk.cell_x + r && found == 0; x++)
					if (Mathf.Abs(x) <= half && Mathf.Abs(y) <= half && !Taken(x, y)) {
						u.cell_x = x;
						u.cell_y = y;
						found = 1;
					}
		u.health = gl.Unit[u.model, gl.UserUnitLevel[0, u.model]].health;
		gl.UserUnitNum[0]++;
		if (gl.BaseIndex == 0 && unm != null)
			unm.addUnit(gl.UserUnitNum[0] - 1);
	}

	// the side of a building model in cells: the command center and its decoy 3, the other buildings 2, defence units 1
	public static int BuildingSize(int model)
	{
		return (model == 0 || model == 16) ? 3 : (model < 16 ? 2 : 1);
	}

	static bool Taken(int x, int y)
	{
		for (int i = 0; i < gl.UserUnitNum[0]; i++)
			if (gl.UserUnit[0, i].cell_x == x && gl.UserUnit[0, i].cell_y == y)
				return true;
		for (int i = 0; i < gl.UserBuildingNum[0]; i++) {
			Global.user_building b = gl.UserBuilding[0, i];
			int size = BuildingSize(b.model);
			if (x >= b.cell_x && x < b.cell_x + size && y >= b.cell_y && y < b.cell_y + size)
				return true;
		}
		return false;
	}
}

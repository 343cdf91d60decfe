/*
 * Holds the game's shared state in one Unity component that persists across scenes. Awake keeps
 * the first instance, registers it in g.gl, restores the audio and option settings from
 * PlayerPrefs, then loads localized names and the tab-separated balance tables from Resources.
 * LoadUserData later fills the player's data from a flat string array, read strictly in order.
 * Two-element arrays keep one slot per base, selected by BaseIndex. UpdateAvailableCell marks that
 * base's buildings and units on an occupancy grid, and the audio helpers play music and effects
 * only while the options allow.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Etc.Classes.Lang;

public class Global : MonoBehaviour
{
	public enum battle_log_type { ATTACK = 0, DEFENCE = 1 }
	public enum VICTORY_OR_DEFEAT { VICTORY = 0, DEFEAT = 1 }
	public enum bdl_left_right { LEFT = 0, RIGHT = 1 }
	public enum BUILD_TYPE { HEADQUARTERS = 0 }
	public enum UNIT_TYPE { HQ_SMALL = 0 }

	/// <summary>
	/// lost_bomber_num and bomber_level are sized by LoadUserData to UserBomberLevel.Length, giving
	/// one pair for each bomber model.
	/// </summary>
	public class battle_log
	{
		public long idx;
		public int star, gain_wing, gold, iron, doctor_num, destruction_ratio, state, user_idx, opponent_wing;
		public long battle_time;
		public string nickname;
		public int[] lost_bomber_num, bomber_level;
	}

	public class user_info
	{
		public int gold, iron, doctor, medal, wings, max_gold, max_iron, max_doctor, builder, max_builder, lot_size, shield;
		public int silo_num, thaad_num, map_style, alliance_id, hangar_capacity, rank, victory, defeat;
		public string nick_name = "";
		public long doctor_end_time;
	}

	public class user_building { public int idx, model, level, cell_x, cell_y, health, build_time; }
	public class user_unit { public int idx, model, cell_x, cell_y, health; }
	/// <summary>
	/// -1 in b_idx and b_model marks a slot that the reply did not fill, because LoadUserData
	/// resets every builder before reading.
	/// </summary>
	public class user_builder { public int b_idx = -1, b_level, b_model = -1, second; }
	public class user_bomber { public int idx, model, health, repair_time; }
	public class user_hangar { public int b_idx = -1; }

	/// <summary>
	/// production_model and production_count are parallel lists filled in pairs, so index k of both
	/// describes the same entry.
	/// </summary>
	public class user_bomber_factory
	{
		public int building_idx = -1, produce_time;
		public List<int> production_model = new List<int>();
		public List<int> production_count = new List<int>();
	}

	public class user_laboratory
	{
		public int idx, technology = -1, develope_time, active_time, active_count;
		public int[] bomber_idx = new int[2];
	}

	/// <summary>
	/// prod_per_second comes from the building table's production divided by 3600; for example,
	/// production 360 gives 0.1 per second.
	/// </summary>
	public class user_mine
	{
		public int b_idx = -1, max_storage;
		public float amount, prod_per_second;
	}

	public class user_tech_center { public int model = -1, unit_type = -1, upgrade_time; }
	public class user_armory { public int production_model, production_time; public long production_end_time; }
	public class user_barrack { public int production_model = -1, production_num, production_time; }

	/// <summary>
	/// Filled by field name from the header of Data/building through Record. Columns without a
	/// matching field are ignored, and fields without a column keep their default.
	/// </summary>
	public class building_data { public int build_iron, build_time, defense_upgrade_time, health, max_storage, production, range, attack, cc_lv, type, upgrade_doctor; public float reload; }
	public class bomber_data { public int attack, bomb_num, factory_level, health, population, producing_gold, producing_time, techcenter_level, type, upgrade_doctor, upgrade_gold, upgrade_time; }
	public class unit_data { public int attack, attack_range, health, produce_gold, produce_time, techcenter_level, upgrade_gold, upgrade_time; public float reload; }
	public class technology_data { public int type, count, duration, develop_time, develop_gold, develop_medal, doctor, laboratory_level; }

	public class achievement_data { public int progress, value; }
	public class campaign_data { public string name; public int star, remain_gold, remain_iron, remain_doctor; }
	public class ranking_data { public int user_idx, victory, defeat, wings; public string nickname, alliance_name; }
	public class alliance_ranking { public int alliance_id, logo, member, wing; public string name, master_name; }
	public class alliance_member { public int user_idx; public string nickname; }
	public class announce_data { public string title, content; public long time; }

	public string UserID = "";
	public string Passwd = "";
	public string SocialID = "";
	public int Language;
	public int MusicOn = 1;
	public int SoundOn = 1;
	public int NotificationOn = 1;
	public int BaseIndex;
	public bool TutorialOn;
	public int TutorialIdx;
	public int TutorialDone;
	public long CurrentTime;
	public long BattleLogCheckTime;
	public int DisconnectedTime;
	public int DeveloperLogin;
	public int ChannelNum;
	public GameManager.LOGOUT LogoutReason;
	public bool IsChatConnected, IsInAppPurchase, IsNewAchievement, IsNewAnnounce, IsNewBattleLog, IsNewMessage;

	public int MessageIndex;
	public int MessageGroup;
	/// <summary>
	/// Filled by LanguageDataReInit under the keys "0" to "199". A missing key stores the key text
	/// itself.
	/// </summary>
	public string[] MessageContent = new string[200];
	public string MessageAdd = "";

	public int DoctorEduSecond, SiloOrderSecond, ThaadOrderSecond;
	public int SiloOrderBuildingIndex = -1, ThaadOrderBuildingIndex = -1;
	public int UserAcademyIdx = -1, UserArmoryIdx = -1, UserBarrackIdx = -1, UserLaboratoryIdx = -1, UserTechCenterIdx = -1;
	public int UserHangarRepairBomberIdx = -1;
	public int UserMineNum, UserHangarNum, UserBomberNum, UserBomberFactoryNum, UserLaboratoryNum;
	public int SelectedCampaignNum = -1;
	public string MyAllianceName = "";
	public int MyAllianceLogo = -1, MyAllianceMasterIdx;
	public int AllianceMemberNum, RankingNum, AllianceRankingNum;
	public string AttackerNickname, AttackerMessage;
	public int[] OtherUserTech = new int[3];

	/// <summary>
	/// Arrays of length 2 like these are indexed by base, with BaseIndex choosing the slot.
	/// </summary>
	public int[] UserIdx = new int[2];
	public int[] UserBuildingNum = new int[2];
	public int[] UserUnitNum = new int[2];
	public int[] UserBuildingCount = new int[26];
	public int[] UserBomberLevel = new int[14];
	/// <summary>
	/// The level of each unit model for each base. LoadUserData writes only [0, 0].
	/// </summary>
	public int[,] UserUnitLevel = new int[2, 1];
	/// <summary>
	/// Indexed [y + half, x + half], with half being half the lot size. 0 means free, 1 a building
	/// cell and 2 a unit cell.
	/// </summary>
	public int[,] AvailableCell = new int[40, 40];
	public string[] BuildingName = new string[26];
	public string[] BuildingDescription = new string[26];
	public string[] BomberName = new string[14];
	public string[] UnitName = new string[1];
	public int[] MatchCost = new int[11];
	public int[] ExplorationNum = new int[12];
	public int[] BomberAttackNum = new int[12];
	/// <summary>
	/// Filled by Grid from Data/building_unlock. The row index comes from each row's first column
	/// and the column index from the header's numbers.
	/// </summary>
	public int[,] BuildingUnlock = new int[11, 26];
	public int[,] UnitUnlock = new int[12, 1];
	/// <summary>
	/// Each entry is built by LoadTables from the achievement rows whose first column equals its
	/// index.
	/// </summary>
	public int[][] AchievementClearCondition = new int[10][];

	/// <summary>
	/// New builds every element up front, so LoadUserData can assign fields in place without null
	/// checks.
	/// </summary>
	public user_info[] User = New<user_info>(2);
	public user_building[,] UserBuilding = New<user_building>(2, 200);
	public user_unit[,] UserUnit = New<user_unit>(2, 100);
	public user_builder[] UserBuilder = New<user_builder>(3);
	public user_bomber_factory[] UserBomberFactory = New<user_bomber_factory>(3);
	public user_bomber[] UserBomber = New<user_bomber>(30);
	public user_laboratory[] UserLaboratory = New<user_laboratory>(3);
	public user_mine[] UserMine = New<user_mine>(20);
	public user_hangar[] UserHangar = New<user_hangar>(4);
	public user_tech_center UserTechCenter = new user_tech_center();
	public user_armory UserArmory = new user_armory();
	public user_barrack UserBarrack = new user_barrack();
	public achievement_data[] Achievement = New<achievement_data>(10);
	public campaign_data[] Campaign = New<campaign_data>(51);
	public ranking_data[] Ranking = New<ranking_data>(100);
	public alliance_ranking[] AllianceRanking = New<alliance_ranking>(100);
	public alliance_member[] AllianceMember = New<alliance_member>(30);
	public List<announce_data> Announce = new List<announce_data>();
	public List<battle_log>[] BattleLog = { new List<battle_log>(), new List<battle_log>() };

	/// <summary>
	/// Indexed [model, level]. Entries stay null unless a table row supplies them, except level 0,
	/// which LoadTables fills for every model.
	/// </summary>
	public building_data[,] Building = new building_data[26, 12];
	public bomber_data[,] Bomber = new bomber_data[14, 12];
	public unit_data[,] Unit = new unit_data[1, 7];
	public technology_data[] Technology = new technology_data[16];

	AudioSource sound;
	AudioSource music;

	/// <summary>
	/// Allocates the array and constructs each element with the parameterless constructor.
	/// </summary>
	static T[] New<T>(int n) where T : new()
	{
		T[] a = new T[n];
		for (int i = 0; i < n; i++) a[i] = new T();
		return a;
	}

	static T[,] New<T>(int n, int m) where T : new()
	{
		T[,] a = new T[n, m];
		for (int i = 0; i < n; i++)
			for (int j = 0; j < m; j++) a[i, j] = new T();
		return a;
	}

	/// <summary>
	/// Order matters here: Language must be read from PlayerPrefs before LanguageDataReInit uses
	/// it, and LoadTables must run before LoadUserData, which reads Building for the mine rates.
	/// </summary>
	void Awake()
	{
		// Any later instance destroys itself, so g.gl keeps the first object and its loaded data.
		if (g.gl != null) {
			Destroy(gameObject);
			return;
		}
		g.gl = this;
		DontDestroyOnLoad(gameObject);
		// The screen size is recorded only once, by the instance that survives.
		g.original_screen_size = new Vector2(Screen.width, Screen.height);

		// Effects and music get separate sources, so one-shot effects don't interrupt the looping
		// music.
		sound = gameObject.AddComponent<AudioSource>();
		music = gameObject.AddComponent<AudioSource>();
		music.clip = Resources.Load<AudioClip>("Sound/bgm");
		music.loop = true;

		// A missing key counts as on (1); Language defaults to 0.
		SoundOn = PlayerPrefs.GetInt("SOUND_ON", 1);
		MusicOn = PlayerPrefs.GetInt("MUSIC_ON", 1);
		NotificationOn = PlayerPrefs.GetInt("NOTIFICATION_ON", 1);
		Language = PlayerPrefs.GetInt("CHECK_LANGUAGE", 0);
		LanguageDataReInit(Language);
		LoadTables();
		PlayMusic();
	}

	// Data/<name>: tab-separated, a header row naming the columns
	static List<string[]> Rows(string path)
	{
		// Lines that are blank or only whitespace are skipped, and the trailing '\r' of CRLF files
		// is removed. Row 0 is the header.
		List<string[]> rows = new List<string[]>();
		foreach (string line in Resources.Load<TextAsset>(path).text.Split('\n'))
			if (line.Trim().Length > 0)
				rows.Add(line.TrimEnd('\r').Split('\t'));
		return rows;
	}

	// a record whose fields are named by the header's columns
	static T Record<T>(string[] header, string[] cells) where T : new()
	{
		T r = new T();
		// Looks up a public field named exactly like each header column and converts the cell text
		// to that field's type with the invariant culture; for example, "1.5" in column "reload"
		// sets a float to 1.5. A row shorter than the header throws IndexOutOfRangeException, and
		// text that doesn't parse throws.
		for (int i = 0; i < header.Length; i++) {
			System.Reflection.FieldInfo f = typeof(T).GetField(header[i]);
			if (f != null)
				f.SetValue(r, System.Convert.ChangeType(cells[i], f.FieldType, CultureInfo.InvariantCulture));
		}
		return r;
	}

	// a grid: rows by the first column, columns by the header's numbers
	static void Grid(int[,] a, string path)
	{
		List<string[]> t = Rows(path);
		// Example: header "k\t4\t7" and row "2\t1\t0" set a[2,4] = 1 and a[2,7] = 0. The header's
		// first cell is never read.
		for (int i = 1; i < t.Count; i++)
			for (int j = 1; j < t[0].Length; j++)
				a[int.Parse(t[i][0]), int.Parse(t[0][j])] = int.Parse(t[i][j]);
	}

	/// <summary>
	/// In the building, bomber and unit tables, the first two columns give the [model, level]
	/// indices. Each whole row still goes through Record, so its other columns must be named like
	/// fields.
	/// </summary>
	void LoadTables()
	{
		List<string[]> t = Rows("Data/building");
		for (int i = 1; i < t.Count; i++)
			Building[int.Parse(t[i][0]), int.Parse(t[i][1])] = Record<building_data>(t[0], t[i]);
		// Covers every model, so lookups at level 0 never return null.
		for (int m = 0; m < Building.GetLength(0); m++)
			if (Building[m, 0] == null)
				Building[m, 0] = new building_data();	// level 0: under construction

		t = Rows("Data/bomber");
		for (int i = 1; i < t.Count; i++)
			Bomber[int.Parse(t[i][0]), int.Parse(t[i][1])] = Record<bomber_data>(t[0], t[i]);
		t = Rows("Data/unit");
		for (int i = 1; i < t.Count; i++)
			Unit[int.Parse(t[i][0]), int.Parse(t[i][1])] = Record<unit_data>(t[0], t[i]);
		t = Rows("Data/technology");
		for (int i = 1; i < t.Count; i++)
			Technology[int.Parse(t[i][0])] = Record<technology_data>(t[0], t[i]);

		Grid(BuildingUnlock, "Data/building_unlock");
		Grid(UnitUnlock, "Data/unit_unlock");
		// The first column is the level, which indexes three per-level arrays fed from columns 1
		// to 3.
		t = Rows("Data/command_center");
		for (int i = 1; i < t.Count; i++) {
			int level = int.Parse(t[i][0]);
			MatchCost[level] = int.Parse(t[i][1]);
			ExplorationNum[level] = int.Parse(t[i][2]);
			BomberAttackNum[level] = int.Parse(t[i][3]);
		}
		t = Rows("Data/campaign");
		for (int i = 1; i < t.Count; i++)
			Campaign[int.Parse(t[i][0])].name = t[i][1];
		t = Rows("Data/achievement");
		// Thresholds are kept in file order. AchievementProgressCheck stops counting at the first
		// threshold not met, so the rows for one achievement must rise.
		for (int a = 0; a < AchievementClearCondition.Length; a++) {
			List<int> condition = new List<int>();
			for (int i = 1; i < t.Count; i++)
				if (int.Parse(t[i][0]) == a)
					condition.Add(int.Parse(t[i][2]));
			AchievementClearCondition[a] = condition.ToArray();
		}
	}

	// the reply of initial_set/login_user.php, in its order (stubs/GameServer/Account.cs)
	public void LoadUserData(string[] t)
	{
		int n = 0;
		System.Func<int> I = () => int.Parse(t[n++]);
		System.Func<long> L = () => long.Parse(t[n++]);

		// 0 selects the player's own base.
		BaseIndex = 0;
		IsChatConnected = true;	// the alliance chat may connect; SocketManager clears it when the link drops
		UserIdx[0] = I();
		user_info u = User[0];
		u.nick_name = t[n++];
		u.gold = I(); u.iron = I(); u.doctor = I(); u.medal = I(); u.wings = I();
		u.max_gold = I(); u.max_iron = I(); u.max_doctor = I(); u.builder = I(); u.max_builder = I();
		u.lot_size = I(); u.shield = I(); u.silo_num = I(); u.thaad_num = I(); u.map_style = I();
		u.hangar_capacity = I(); u.rank = I(); u.victory = I(); u.defeat = I(); u.doctor_end_time = L();
		u.alliance_id = I(); MyAllianceName = t[n++]; MyAllianceLogo = I(); MyAllianceMasterIdx = I(); AllianceMemberNum = I();
		CurrentTime = L();
		TutorialOn = I() == 1; TutorialIdx = I(); TutorialDone = I();
		IsNewAchievement = I() == 1; IsNewBattleLog = I() == 1; IsNewMessage = I() == 1; IsNewAnnounce = I() == 1;
		DoctorEduSecond = I(); SiloOrderSecond = I(); ThaadOrderSecond = I();

		// Buildings are written into the 200 preallocated slots. A larger count throws
		// IndexOutOfRangeException.
		UserBuildingNum[0] = I();
		for (int i = 0; i < UserBuildingNum[0]; i++) {
			user_building b = UserBuilding[0, i];
			b.idx = I(); b.model = I(); b.level = I(); b.cell_x = I(); b.cell_y = I(); b.health = I(); b.build_time = I();
		}
		// All builders are rebuilt first, so slots beyond the reply's count return to their -1
		// defaults. More than 3 builders throws.
		for (int i = 0; i < UserBuilder.Length; i++)
			UserBuilder[i] = new user_builder();
		for (int i = 0, num = I(); i < num; i++) {
			user_builder b = UserBuilder[i];
			b.b_idx = I(); b.b_model = I(); b.b_level = I(); b.second = I();
		}

		// Only the level of unit model 0 is in the reply.
		UserUnitLevel[0, 0] = I();
		UserUnitNum[0] = I();
		for (int i = 0; i < UserUnitNum[0]; i++) {
			user_unit x = UserUnit[0, i];
			x.idx = I(); x.model = I(); x.cell_x = I(); x.cell_y = I(); x.health = I();
		}

		// The reply gives its own count, at most the 14 slots of UserBomberLevel.
		for (int i = 0, num = I(); i < num; i++)
			UserBomberLevel[i] = I();
		UserBomberNum = I();
		for (int i = 0; i < UserBomberNum; i++) {
			user_bomber x = UserBomber[i];
			x.idx = I(); x.model = I(); x.health = I(); x.repair_time = I();
		}
		// This must follow the bomber loop, because it scans the first UserBomberNum entries just
		// read.
		g.SetLongestRepairTimeFromRepairingBombers();

		UserBomberFactoryNum = I();
		// Factories are recreated so their lists don't keep entries from an earlier call.
		for (int i = 0; i < UserBomberFactory.Length; i++)
			UserBomberFactory[i] = new user_bomber_factory();
		for (int i = 0; i < UserBomberFactoryNum; i++) {
			user_bomber_factory x = UserBomberFactory[i];
			x.building_idx = I(); x.produce_time = I();
			for (int j = 0, num = I(); j < num; j++) {
				x.production_model.Add(I());
				x.production_count.Add(I());
			}
		}

		UserLaboratoryNum = I();
		for (int i = 0; i < UserLaboratoryNum; i++) {
			user_laboratory x = UserLaboratory[i];
			// idx is the slot position, not a value taken from the reply.
			x.idx = i; x.technology = I(); x.develope_time = I(); x.active_time = I(); x.active_count = I();
			x.bomber_idx[0] = I(); x.bomber_idx[1] = I();
		}

		UserMineNum = I();
		for (int i = 0; i < UserMineNum; i++) {
			user_mine x = UserMine[i];
			x.b_idx = I();
			x.amount = float.Parse(t[n++], CultureInfo.InvariantCulture);
			// Rate and capacity come from the building with the mine's b_idx, at its model and
			// level; for example, production 7200 gives 2 per second. If no building matches, the
			// old values stay.
			for (int j = 0; j < UserBuildingNum[0]; j++) {
				if (UserBuilding[0, j].idx == x.b_idx) {
					building_data d = Building[UserBuilding[0, j].model, UserBuilding[0, j].level];
					x.prod_per_second = d.production / 3600.0f;
					x.max_storage = d.max_storage;
				}
			}
		}

		UserBarrack.production_model = I(); UserBarrack.production_num = I(); UserBarrack.production_time = I();
		UserArmory.production_model = I(); UserArmory.production_time = I(); UserArmory.production_end_time = L();
		UserTechCenter.model = I(); UserTechCenter.unit_type = I(); UserTechCenter.upgrade_time = I();
		// An empty string is stored as null, so callers can test for no attacker.
		AttackerNickname = t[n].Length > 0 ? t[n] : null; n++;
		AttackerMessage = t[n].Length > 0 ? t[n] : null; n++;

		// Campaigns are numbered from 1; slot 0 is not written here.
		for (int i = 1, num = I(); i <= num; i++) {
			campaign_data c = Campaign[i];
			c.star = I(); c.remain_gold = I(); c.remain_iron = I(); c.remain_doctor = I();
		}
		// Each of the two tabs is cleared and then refilled, so repeated logins don't duplicate
		// entries.
		for (int tab = 0; tab < BattleLog.Length; tab++) {
			BattleLog[tab].Clear();
			for (int i = 0, num = I(); i < num; i++) {
				battle_log x = new battle_log();
				x.idx = L(); x.star = I(); x.gain_wing = I(); x.gold = I(); x.iron = I(); x.doctor_num = I(); x.destruction_ratio = I(); x.state = I();
				x.battle_time = L(); x.nickname = t[n++]; x.user_idx = I(); x.opponent_wing = I();
				// Each log carries a lost-count and level pair for every bomber model, so the
				// reply holds 14 pairs per log.
				x.lost_bomber_num = new int[UserBomberLevel.Length];
				x.bomber_level = new int[UserBomberLevel.Length];
				for (int j = 0; j < UserBomberLevel.Length; j++) {
					x.lost_bomber_num[j] = I(); x.bomber_level[j] = I();
				}
				BattleLog[tab].Add(x);
			}
		}
		Announce.Clear();
		for (int i = 0, num = I(); i < num; i++)
			Announce.Add(new announce_data { title = t[n++], content = t[n++], time = L() });
		// This replaces the flag read earlier. The first announcement's time is compared with the
		// saved ANNOUNCE_TIME, and with the "0" default any positive time counts as new.
		IsNewAnnounce = Announce.Count > 0 && Announce[0].time > long.Parse(PlayerPrefs.GetString("ANNOUNCE_TIME", "0"));
		RankingNum = I();
		for (int i = 0; i < RankingNum; i++) {
			ranking_data r = Ranking[i];
			r.user_idx = I(); r.nickname = t[n++]; r.alliance_name = t[n++]; r.victory = I(); r.defeat = I(); r.wings = I();
		}
		AllianceRankingNum = I();
		for (int i = 0; i < AllianceRankingNum; i++) {
			alliance_ranking r = AllianceRanking[i];
			r.alliance_id = I(); r.name = t[n++]; r.logo = I(); r.master_name = t[n++]; r.wing = I(); r.member = I();
		}
		for (int i = 0, num = I(); i < num; i++) {
			Achievement[i].progress = I(); Achievement[i].value = I();
		}
		// OR keeps a flag the reply set, and also raises it when the local check finds a reward to
		// claim.
		IsNewAchievement |= g.IsAchievementClaimable();
	}

	public void LanguageDataReInit(int lang)
	{
		// Each Lang reads the column named prefix plus language number, for example "string_2". An
		// empty cell falls back to column "_0".
		g.sub_lang = new Lang("Data/ui_string", "string_" + lang);

		Lang message = new Lang("Data/message", "message_" + lang);
		for (int i = 0; i < MessageContent.Length; i++)
			MessageContent[i] = message.getString(i.ToString());

		Lang building = new Lang("Data/building_name", "building_" + lang);
		for (int i = 0; i < BuildingName.Length; i++) {
			BuildingName[i] = building.getString("building_name_" + i);
			BuildingDescription[i] = building.getString("building_description_" + i);
		}

		// The bomber names use the column prefix "description_", not "bomber_".
		Lang bomber = new Lang("Data/bomber_name", "description_" + lang);
		for (int i = 0; i < BomberName.Length; i++)
			BomberName[i] = bomber.getString("bomber_name_" + i);

		Lang unit = new Lang("Data/unit_name", "unit_" + lang);
		for (int i = 0; i < UnitName.Length; i++)
			UnitName[i] = unit.getString("unit_name_" + i);
	}

	public void PlayMusic()
	{
		// PauseMusic pauses whatever the setting, so resuming goes through PlayMusic's check.
		if (MusicOn == 1)
			music.Play();
	}

	public void PauseMusic()
	{
		music.Pause();
	}

	void PlaySound(string clip)
	{
		// The clip is loaded from Resources on every call.
		if (SoundOn == 1)
			sound.PlayOneShot(Resources.Load<AudioClip>("Sound/" + clip));
	}

	public void PlaySound_bomb_in_cc() { PlaySound("bomb_in_cc"); }
	public void PlaySound_build_upgrade() { PlaySound("build_upgrade"); }
	public void PlaySound_building_academy() { PlaySound("building_academy"); }
	public void PlaySound_building_armory() { PlaySound("building_armory"); }
	public void PlaySound_building_barrack() { PlaySound("building_barrack"); }
	public void PlaySound_building_bomber_factory() { PlaySound("building_bomber_factory"); }
	public void PlaySound_building_cfc() { PlaySound("building_cfc"); }
	public void PlaySound_building_command_center() { PlaySound("building_command_center"); }
	public void PlaySound_building_defensive1() { PlaySound("building_defensive1"); }
	public void PlaySound_building_defensive2() { PlaySound("building_defensive2"); }
	public void PlaySound_building_defensive3() { PlaySound("building_defensive3"); }
	public void PlaySound_building_gold_mine() { PlaySound("building_gold_mine"); }
	public void PlaySound_building_gold_storage() { PlaySound("building_gold_storage"); }
	public void PlaySound_building_hangar() { PlaySound("building_hangar"); }
	public void PlaySound_building_iron_mine() { PlaySound("building_iron_mine"); }
	public void PlaySound_building_iron_storage() { PlaySound("building_iron_storage"); }
	public void PlaySound_building_laboratory() { PlaySound("building_laboratory"); }
	public void PlaySound_building_replacement() { PlaySound("building_replacement"); }
	public void PlaySound_building_shutter() { PlaySound("building_shutter"); }
	public void PlaySound_building_tech_center() { PlaySound("building_tech_center"); }
	public void PlaySound_button_plus_minus() { PlaySound("button_plus_minus"); }
	public void PlaySound_confirm_message() { PlaySound("confirm_message"); }
	public void PlaySound_doctor_collect() { PlaySound("doctor_collect"); }
	public void PlaySound_gold_collect() { PlaySound("gold_collect"); }
	public void PlaySound_iron_collect() { PlaySound("iron_collect"); }
	public void PlaySound_item_select() { PlaySound("item_select"); }
	public void PlaySound_menu_close_cancel() { PlaySound("menu_close_cancel"); }
	public void PlaySound_menu_select_ok() { PlaySound("menu_select_ok"); }
	public void PlaySound_missile_passing_by() { PlaySound("missile_passing_by"); }
	public void PlaySound_notice_message() { PlaySound("notice_message"); }
	public void PlaySound_reward_collect() { PlaySound("reward_collect"); }
	public void PlaySound_stinger_attack() { PlaySound("stinger_attack"); }
	public void PlaySound_stinger_select() { PlaySound("stinger_select"); }
	public void PlaySound_warning_sorry_reject_pop_up() { PlaySound("warning_sorry_reject_pop_up"); }

	public void SetLayer(GameObject obj, string layer_name)
	{
		obj.layer = LayerMask.NameToLayer(layer_name);
		// Recurses through every descendant, not just direct children.
		foreach (Transform child in obj.transform)
			SetLayer(child.gameObject, layer_name);
	}

	public void UpdateAvailableCell()
	{
		int b = BaseIndex;
		// Cell coordinates are centred on the base. With lot_size 30, half is 15, and a size-2
		// building at (-15, -15) marks [0..1, 0..1].
		int half = User[b].lot_size / 2;
		System.Array.Clear(AvailableCell, 0, AvailableCell.Length);
		for (int n = 0; n < UserBuildingNum[b]; n++) {
			user_building bldg = UserBuilding[b, n];
			int size = g.BuildingSize(bldg.model);
			for (int i = 0; i < size; i++)
				for (int j = 0; j < size; j++)
					AvailableCell[bldg.cell_y + half + i, bldg.cell_x + half + j] = 1;
		}
		// Units are marked after buildings, so a unit on a building cell shows as 2.
		for (int n = 0; n < UserUnitNum[b]; n++)
			AvailableCell[UserUnit[b, n].cell_y + half, UserUnit[b, n].cell_x + half] = 2;
	}

	public void PrintAvailableCell()
	{
		int lot = User[BaseIndex].lot_size;
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		// Prints lot_size + 1 rows and columns, with the highest y first so the log reads with
		// north on top.
		for (int i = lot; i >= 0; i--) {
			for (int j = 0; j <= lot; j++)
				sb.Append(AvailableCell[i, j]);
			sb.Append('\n');
		}
		Debug.Log(sb.ToString());
	}
}

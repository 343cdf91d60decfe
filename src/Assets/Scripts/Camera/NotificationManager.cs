/*
 * Schedules local notifications for pending game timers read from the shared g.gl state, and only
 * when NotificationOn is 1. Each notification goes through createLocalNotification, which passes
 * the message and delay to a Java method on AndroidManager.curActivity. Start and
 * cancelLocalNotification clear pending notifications through the activity.
 */
using UnityEngine;

public class NotificationManager : MonoBehaviour {
	public NotificationManager()
	{
		
	}

	/// <summary>
	/// Clears notifications posted earlier when this component starts.
	/// </summary>
	void Start() {
		AndroidManager.curActivity.Call("javaCancelNotification");
	}

	public static void addLocalNotification() {
		if (g.gl.NotificationOn == 1) {
			string msg;

			// Each builder slot with seconds left gets its own notification, formatted with
			// building name, next level and a build or upgrade word; b_level 0 gives 1 > 1 false,
			// so "build", while b_level 2 gives "upgrade".
			for (int i = 0; i < g.gl.User [0].max_builder; i++) {
				if (g.gl.UserBuilder [i].second > 0) {
					if (g.gl.UserBuilder[i].b_level + 1 > 1) {
						msg = g.sub_lang.getString("upgrade");
					} else {
						msg = g.sub_lang.getString("build");
					}
					createLocalNotification (g.gl.UserBuilder [i].second,
						string.Format (g.sub_lang.getString (string.Format ("notification_content_{0}", 0)),
								g.gl.BuildingName [g.gl.UserBuilder [i].b_model], g.gl.UserBuilder [i].b_level + 1, msg));
				}
			}

			// The first queue entry counts produce_time plus one fewer full producing_time, later
			// entries count all units; producing_time 30, count 3, produce_time 10 gives 70, then
			// an entry of 20×2 adds 40 for 110.
			int[] temp_time = new int[g.gl.UserBomberFactoryNum];
			int max_temp = 0;
			for (int n = 0; n < g.gl.UserBomberFactoryNum; n++) {
				for (int i = 0; i < g.gl.UserBomberFactory [n].production_model.Count; i++) {
					int model = g.gl.UserBomberFactory [n].production_model [i];
					if (i == 0) {
						temp_time [n] += g.gl.Bomber [model, g.gl.UserBomberLevel [model]].producing_time * (g.gl.UserBomberFactory [n].production_count [i] - 1) + g.gl.UserBomberFactory [n].produce_time;
					} else {
						temp_time [n] += g.gl.Bomber [model, g.gl.UserBomberLevel [model]].producing_time * g.gl.UserBomberFactory [n].production_count [i];
					}
				}
				// Only the longest factory total is kept, so all factories share one notification.
				if (temp_time [n] > max_temp) {
					max_temp = temp_time [n];
				}
			}
			if (max_temp > 0) {
				createLocalNotification (max_temp, g.sub_lang.getString (string.Format ("notification_content_{0}", 1)));
			}

			if (g.gl.DoctorEduSecond > 0) {
				createLocalNotification(g.gl.DoctorEduSecond, g.sub_lang.getString(string.Format("notification_content_{0}", 2)));
			}

			if (g.gl.UserTechCenter.upgrade_time > 0) {
				// unit_type 0 reads bomber names and levels, 1 reads unit names and row 0 of
				// UserUnitLevel; other values post nothing.
				if (g.gl.UserTechCenter.unit_type == 0) {
					createLocalNotification(g.gl.UserTechCenter.upgrade_time,
						string.Format(g.sub_lang.getString(string.Format("notification_content_{0}", 3)),
								g.sub_lang.getString("bomber"), g.gl.BomberName[g.gl.UserTechCenter.model], g.gl.UserBomberLevel[g.gl.UserTechCenter.model] + 1));
				} else if (g.gl.UserTechCenter.unit_type == 1) {
					createLocalNotification(g.gl.UserTechCenter.upgrade_time,
						string.Format(g.sub_lang.getString(string.Format("notification_content_{0}", 3)),
								g.sub_lang.getString("unit"), g.gl.UnitName[g.gl.UserTechCenter.model], g.gl.UserUnitLevel[0, g.gl.UserTechCenter.model] + 1));
				}
			}
		
			// max_temp is reset and reused so that only the longest laboratory develope_time posts
			// a notification.
			max_temp = 0;
			for (int i = 0; i < g.gl.UserLaboratoryNum; i++) {
				if (g.gl.UserLaboratory[i].develope_time > max_temp) {
					max_temp = g.gl.UserLaboratory[i].develope_time;
				}
			}
			if (max_temp > 0) {
				createLocalNotification(max_temp, g.sub_lang.getString(string.Format("notification_content_{0}", 4)));
			}

			// Silo and THAAD orders share template 5 and differ only in the building name
			// inserted.
			if (g.gl.SiloOrderSecond > 0) {
				createLocalNotification(g.gl.SiloOrderSecond,
					string.Format(g.sub_lang.getString(string.Format("notification_content_{0}", 5)), g.gl.BuildingName[14]));
			}

			if (g.gl.ThaadOrderSecond > 0) {
				createLocalNotification(g.gl.ThaadOrderSecond,
					string.Format(g.sub_lang.getString(string.Format("notification_content_{0}", 5)), g.gl.BuildingName[15]));
			}

			// The delay is the shield beyond 900, so a shield of 3600 posts after 2700.
			if (g.gl.User[0].shield > 900) {
				createLocalNotification(g.gl.User[0].shield - 900, g.sub_lang.getString(string.Format("notification_content_{0}", 6)));
			}
		}
	}

	public static void createLocalNotification(int interval, string message) {
		Debug.Log (interval + "초 후 메시지=" + message);
		// Message and interval are boxed in this order, so the Java method's parameters must take
		// them in the same order.
		AndroidManager.curActivity.Call ("javaPostNotification", new object[]{ message, interval });
	}

	public static void cancelLocalNotification() {
		Debug.Log ("noti cancel");

		AndroidManager.curActivity.Call("javaCancelNotification");
	}

	public static void isEnabledLocalNotification() {

	}

	public static void goToSettingActivity() {
	}
}

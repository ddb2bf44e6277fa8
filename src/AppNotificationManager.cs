using UnityEngine;

public static class AppNotificationManager {
	private const string FullClassName = "com.hippogames.simpleandroidnotifications.Controller";
	private const string MainActivityClassName = "com.unity3d.player.UnityPlayerActivity";

	/// <summary>
	/// Increases on every send, so each notification scheduled in one run gets its own id.
	/// </summary>
	private static int id = 1;
	private const int blueColor = 129;
	
	/// <summary>
	/// Schedules one local notification through the Android plugin, 5 seconds later than asked. For
	/// example, secondsLeft 60 becomes a delay of 65000 ms.
	/// </summary>
	public static void send (string message, int secondsLeft) {
		secondsLeft += 5;
		
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(FullClassName)) {
			androidJavaClass.CallStatic("SetNotification", 
				id++,														// ID
				secondsLeft * 1000L,										// Delay in Millisecs
				message,													// Message
				"Zion Wars",												// Title
				message,													// MessageDetails
				1,															// Badge nr./count
				1,															// SoundName - 1 for default sound, 2 for blank(silent)
				1,															// Vibration enable disable: 1 for Enable 0 for Disable
				"app_icon",													// Icon name
				"anp_app",													// Large icon name
				blueColor,													// NotificationIconColor- set the color for Lollipop devices, set the Alpha to 0 for the transparent part.
				MainActivityClassName
			);
		}
	}
	
	public static void cancelAll () {
		try {
			using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(FullClassName)) {
				androidJavaClass.CallStatic("CancelAllScheduledNotifications");
			}
		} catch {
		}
	}
	
	/// <summary>
	/// Schedules reminders from the current region state. Any exception is swallowed, so scheduling
	/// stops quietly at the first failure.
	/// </summary>
	public static void set () {
		try {
			Region region = Region.instance;
			if (region == null)
				return;
			
			send(Language.get("notification.app.oneWeekReminder"), 60*60*24*7);		// One notification here (one week)
			
			int counter = 0;
			int max = 0;
			
			foreach (Building building in region.getBuildings()) {
				int cfgId = building.getCfgId();
				if (cfgId == Game.ID_ROBOTICS) {
					// The counter starts at the robotics value minus the available robots, and
					// each upgrading building takes one off. For example, value 3, 1 available and
					// one upgrading building leave 1, so one defense or debris notification is
					// sent.
					counter += building.getCurrentValue() - region.getAvailableRobots();
				}
				if (building.isUpgrading()) {
					send(Language.get("notification.app.building", building.getName()), building.getUpgradeLeft());		// One notification here (building upgrade)
					counter--;
				} else if (building.isWorking()) {
					switch (cfgId) {
						case Game.ID_HANGAR_METAL:
						case Game.ID_HANGAR_DIAMOND:
						case Game.ID_HANGAR_ZION:
							// Hangars and the mothership repair share a single notification at the
							// longest time left.
							max = Mathf.Max(max, building.working.getUpgradeLeft());
							break;
						case Game.ID_MOTHER_SHIP:
							if (building.working.GetType() == typeof(WorkingMotherShipRepair)) {
								max = Mathf.Max(max, building.working.getUpgradeLeft());
							} else {
								send(Language.get("notification.app.mothership"), building.working.getUpgradeLeft());		// One notification here (mothership)
							}
							break;
						case Game.ID_LABORATORY:
							send(Language.get("notification.app.technology", Game.instance.getCfgTechnology(building.working.getCfgId()).getName()), building.working.getUpgradeLeft());	// One notification here (technology upgrade)
							break;
					}
				}
			}
			
			if (max > 0) {
				send(Language.get("notification.app.fleet"), max);							// One notification here (fleet upgrade)
			}
			
			// A count of zero or less means no defense or debris notification is scheduled.
			if (counter <= 0) {
				return;
			}
			
			// One notification per upgrading defense, while robots are left
			foreach (Defense defense in region.getDefenses()) {
				if (defense.isUpgrading()) {
					send(Language.get("notification.app.defense", defense.getName()), defense.getUpgradeLeft());
					if ((--counter) <= 0) {
						return;
					}
				}
			}
			
			// One notification per upgrading debris, while robots are left
			foreach (Debris debris in region.getDebris()) {
				if (debris.isUpgrading()) {
					send(Language.get("notification.app.debris"), debris.getUpgradeLeft());
					if ((--counter) <= 0) {
						return;
					}
				}
			}
		} catch {
		}
	}
}

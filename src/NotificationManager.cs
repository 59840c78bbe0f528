/*
 * Schedules three localized come-back reminders as Android local notifications and keeps the ids
 * the scheduler returns in PlayerPrefs, so a later run can cancel them. A lazily created singleton
 * loads the stored ids in its constructor. AddLocalNotifications clears earlier reminders,
 * schedules new ones and saves the list, and ClearLocalNotifications cancels them and saves an
 * empty list. Both do nothing until RegisterRemoteNotification has set the shared DataManager
 * permission flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using Ixtefen;

public class NotificationManager {
	private const string gcmSenderId = "";
	/// <summary>
	/// Base for the fixed ids 4501 to 4503 that each reminder asks the scheduler to cancel before
	/// posting.
	/// </summary>
	private const int defaultNotificationStartIndex = 4500;

	private static NotificationManager _instance = null;
	private static readonly object padlock = new object();

	private string notificationIdsKey = "NotificationIds";
	private List<int> notificationIds;

	public NotificationManager() {
		LoadNotificationIds();
	}

	public static NotificationManager Instance {
		get {
			lock (padlock) {
				if (_instance == null)
					_instance = new NotificationManager();

				return _instance;
			}
		}
	}

	public void RegisterRemoteNotification() {
		GoogleCloudMessaging.register(gcmSenderId);
		GoogleCloudMessaging.checkForNotifications();
		DataManager.Instance.notificationPermissionAsked = true;
	}

	public void UnregisterRemoteNotifications() {
		GoogleCloudMessaging.unRegister();
	}

	/// <summary>
	/// True only on iPhone, before the prompt has been shown and once finished games reach the
	/// configured count; a threshold of 3 passes from the third game on.
	/// </summary>
	public bool ShouldAskForNotificationPermission() {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			DataManager dataManager = DataManager.Instance;
			return (!dataManager.notificationPermissionAsked &&
				(dataManager.basicSettings.askForNotificationRegisterAfterGameCount <= dataManager.userData.gameOverCount));
		}
		return false;
	}

	public void AddLocalNotifications() {
		if (!DataManager.Instance.notificationPermissionAsked)
			return;

		// first clear any existing notifications
		ClearLocalNotifications();

		// Integer Range excludes the maximum, so idx is 0, 1 or 2. The calls below pass idx+1 to
		// idx+3, which modulo 3 use each text once in rotated order; for example, idx 1 gives
		// texts 2, 0, 1.
		int idx = UnityEngine.Random.Range(0, 3);

		AddLocalNotification(RandomNotificationText(idx + 1),
																								DateTime.Now.AddDays(2),
																								defaultNotificationStartIndex + 1);

		AddLocalNotification(RandomNotificationText(idx + 2), // Come back
																								DateTime.Now.AddDays(7),
																								defaultNotificationStartIndex + 2);

		AddLocalNotification(RandomNotificationText(idx + 3), // Come back
																								DateTime.Now.AddMonths(1),
																								defaultNotificationStartIndex + 3);
		SaveNotificationIds();
	}

	public void ClearLocalNotifications() {
		if (!DataManager.Instance.notificationPermissionAsked)
			return;

		// Stored ids are also cancelled one by one, then the list is emptied and saved as an empty
		// string.
		EtceteraAndroid.cancelAllNotifications();
		if (notificationIds != null) {
			for (int i = 0; i < notificationIds.Count; i++) {
				EtceteraAndroid.cancelNotification(notificationIds[i]);
			}
		}
		ClearAllNotificationIds();

		SaveNotificationIds();
	}

	private void AddLocalNotification(string alertBody, DateTime fireDate, int notificationId) {
		// Measured from a fresh DateTime.Now and truncated by the long cast, so a date two days
		// ahead gives about 172800 seconds.
		TimeSpan delay = fireDate.Subtract(DateTime.Now);
		var notification = new AndroidNotificationConfiguration((long)delay.TotalSeconds,
																															BundleInfo.productName,
																															alertBody,
																															BundleInfo.productName);
		notification.cancelsNotificationId = notificationId;
		notification.smallIcon = "notification_icon";
		notification.color = 693462;
		// The id returned by the scheduler, not the requested one, is what gets stored for later
		// cancelling.
		int newNotificationId = EtceteraAndroid.scheduleNotification(notification);
		notificationIds.Add(newNotificationId);
	}

	private void LoadNotificationIds() {
		notificationIds = new List<int>();
		string idList = PlayerPrefs.GetString(notificationIdsKey);
		if (!string.IsNullOrEmpty(idList)) {
			int[] ids = Utils.ConvertToIntArray(idList);
			if (ids != null) {
				for (int i = 0; i < ids.Length; i++) {
					notificationIds.Add(ids[i]);
				}
			}
		}
	}


	private void SaveNotificationIds() {
		string idList = string.Empty;
		if (notificationIds != null && notificationIds.Count > 0) {
			idList = Utils.ConvertToString(notificationIds.ToArray());
		}
		PlayerPrefs.SetString(notificationIdsKey, idList);
	}

	private void ClearAllNotificationIds() {
		if (notificationIds == null)
			return;
		notificationIds.Clear();
	}

	private static string RandomNotificationText(int index) {
		string[] notices = new string[] {
			"NOTIFICATION/COME_BACK_1",
			"NOTIFICATION/COME_BACK_2",
			"NOTIFICATION/COME_BACK_3"
		};

		return I2.Loc.LocalizationManager.GetTermTranslation(notices[index % notices.Length]);
	}
}

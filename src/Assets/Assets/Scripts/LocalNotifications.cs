/*
 * Schedules Android local notifications while the app is paused or quitting and cancels recorded
 * ones when it resumes. Start loads the notifications recorded last session from PlayerPrefs and
 * cancels them, then hooks GameController's pause callback. CreateLocalNotifications cancels
 * everything in AndroidNotificationCenter, then queues an optional one-minute debug notification
 * and up to seven daily-challenge reminders. Notifications made through CreateNotification instead
 * go to LocalNotificationsAndroid with ids from a capped counter. They are kept in
 * pendingNotifications, so a later clear can cancel them with the same fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Unity.Notifications.Android;

public class LocalNotificationsMgr : SingletonMonoBehaviour<LocalNotificationsMgr>
{
	/// <summary>
	/// Hands out each id once per pass over a private copy. That copy goes through
	/// Random_Shuffle.Shuffle before the first pass and before each later one.
	/// </summary>
	public class RandomTextSelector
	{
		string[] textIds;
		int id;
		public RandomTextSelector(string[] pTextIds)
		{
			// Copying keeps the caller's array out of the shuffle; a null pTextIds throws here.
			this.textIds = new string[pTextIds.Length];
			Array.Copy(pTextIds, this.textIds, pTextIds.Length);
			Random_Shuffle.Shuffle(this.textIds);
			id = 0;
		}

		public string GetNextTextId()
		{
			if (textIds.Length == 0) return null;
			// With three ids, calls return entries 0, 1 and 2 of the copy. The fourth call resets
			// id and reshuffles before returning the new first entry.
			if (id >= textIds.Length)
			{
				id = 0;
				Random_Shuffle.Shuffle(textIds);
			}
			return textIds[id++];
		}
		public string GetNextTextLocalised()
		{
			var textId = GetNextTextId();
			if (textId == null) return null;
			return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(textId);
		}
	}

	[System.Serializable]
	class NotificationData
	{
		public int id;
		public int minutes;
		public string body;
		public string title;
		public string sound;

		public NotificationData()
		{
		}

		public NotificationData(int id, int minutes, string body, string title, string sound)
		{
			this.id = id;
			this.minutes = minutes;
			this.body = body;
			this.title = title;
			this.sound = sound;
		}

		public string ToJSON()
		{
			var d = new Dictionary<string, object>();

			d.Add("id", id);
			d.Add("minutes", minutes);
			d.Add("body", body);
			d.Add("title", title);
			d.Add("sound", sound);

			return MiniJSON.Json.Serialize(d);
		}
		public void FromJSON(string json)
		{
            var d = (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
            // Numbers are parsed from their string form, so any numeric type the deserializer
            // returns is accepted. A missing key throws KeyNotFoundException.
            id = int.Parse(d["id"].ToString());
            minutes = int.Parse(d["minutes"].ToString());
			body = (string)d["body"];
			title = (string)d["title"];
			sound = (string)d["sound"];
		}
	}

	[System.Serializable]
	class Notifications
	{
		public List<NotificationData> notifications = new List<NotificationData>();

		public string ToJSON()
		{
			var l = new List<string>();
			// Each entry is first serialized to its own JSON string, so the stored value is a JSON
			// array of strings, each holding one encoded object.
			for (int i = 0; i < notifications.Count; i++) l.Add(notifications[i].ToJSON());
			return MiniJSON.Json.Serialize(l);
		}
		public void FromJSON(string json)
		{
			notifications = new List<NotificationData>();
			// A null or empty string, as for a missing PlayerPrefs key, leaves an empty list.
			if (!string.IsNullOrEmpty(json))
			{
                var l = (IList<object>)MiniJSON.Json.Deserialize(json);
                for (int i = 0; i < l.Count; i++)
                {
                    var n = new NotificationData();
                    // Each element is a string holding one encoded object, which NotificationData
                    // parses a second time.
                    n.FromJSON(l[i].ToString());
                    notifications.Add(n);
                }
            }
        }
	}

	[Header("~ Idle Notification ~")]
	[Tooltip("Days after idle to repeat the idle notification")]
	public int[] idleDays = new int[] { 1, 2, 3, 7, 14, 21 };
	[Tooltip("In 24 hour format")]
	public int idleHour = 8;
	public int idleMinute = 55;
	[Tooltip("When enabled, the app will create an extra local push notification on minimise that will fire in one minute for testing")]
	public bool debugNotification;
	[UILocalisationAttribute(null)]
	[FormerlySerializedAs("notificationTextIds")]
	public string[] idleTextIds;

	[Header("~ Daily Challenge Notification ~")]
	[Tooltip("Days after day 1 of being idel to repeat the daily challenge notification. NOTE it will always do it for day 0 and day 1")]
	public int[] challengeDays = new int[] { 2, 3 };
	[Tooltip("In 24 hour format")]
	public int challengeHour = 20;
	public int challengeMinute = 00;
	[UILocalisationAttribute(null)]
	public string[] dailyChallengeTextIds;


	[SerializeField]
	[Tooltip("For android this mp3 must be in res/raw")]
	private string androidNotificationSound = "push_notification.mp3";
	[SerializeField]
	[Tooltip("For ios this wav must moved to the xcode project by the LocalNotifications.projmods file")]
	private string iosNotificationSound = "push_notification.wav";

	[Header("Internal")]
	[SerializeField]
	Notifications pendingNotifications;

	RandomTextSelector idleTextSelector;
	RandomTextSelector challengeTextSelector;

	/// <summary>
	/// GetNextNotificationId hands out ids 0 to 19; the twenty-first request before a clear throws.
	/// </summary>
	const int kMaxNotifications = 20;
	int randNotificationIndex;
	int nextNotificationId;
	string kPlayerPrefsKey_Notifications = "com.brivaro.localnotifications.notifications";
	bool pendingNotificationsDirty;
    


    void Start()
	{
		// Loading must come first, because ClearLocalNotifications cancels only what
		// pendingNotifications holds. Doing it here lets last session's notifications be
		// cancelled.
		LoadNotifications();
		ClearLocalNotifications();
		SingletonMonoBehaviour<GameController>.Instance.PauseCallback += ApplicationPause;

		idleTextSelector = new RandomTextSelector(idleTextIds);
		challengeTextSelector = new RandomTextSelector(dailyChallengeTextIds);
		MoonBug.AddToggle(17, "Debug Local Notifications", debugNotification, (bool newState) => {
			debugNotification = newState;
		});
	}

	public void OnApplicationQuit()
	{
		// Creates notifications only while nextNotificationId is zero, meaning
		// GetNextNotificationId has handed out no id since the last clear.
		if (!HasCreatedNotitifications())
		{
			CreateLocalNotifications();
		}
	}
	private void ApplicationPause(bool isPaused)
	{
		// Pausing schedules notifications. Resuming cancels the ones recorded in
		// pendingNotifications and resets the id counter.
		if (isPaused)
		{
			CreateLocalNotifications();
		}
		else
		{
			ClearLocalNotifications();
		}
	}

	bool HasCreatedNotitifications()
	{
		return nextNotificationId > 0;
	}

	int GetNextNotificationId()
	{
		if (nextNotificationId < kMaxNotifications)
		{
			// Post-increment returns the current value, so ids run 0, 1, 2 and so on after each
			// clear.
			return nextNotificationId++;
		}
		else
		{
			throw new Exception("Maximum local notification indexes reached. Add more to kMaxNotification or reduce your usage!");
		}
	}

	void ClearLocalNotifications()
	{
        Debug.Log("[LocalNotifications] Clearing all notifications");
        if (pendingNotifications != null)
        {
            for (int i = 0; i < pendingNotifications.notifications.Count; i++)
            {
                var data = pendingNotifications.notifications[i];
                // Cancels with the same fields the notification was scheduled with.
                LocalNotificationsAndroid.CancelNotification(data.id, data.minutes, data.body, data.title, data.sound);
            }
        }
		if (pendingNotifications != null)
		{
            pendingNotifications.notifications.Clear();
        }
        // Resetting the counter lets ids be reused, and saving writes the now empty list to
        // PlayerPrefs.
        nextNotificationId = 0;
		SaveNotifications();
	}
	[ContextMenu("Create notifications")]
	void Test()
	{
		ClearLocalNotifications();
		CreateLocalNotifications();
	}

	void CreateLocalNotifications()
	{
		Debug.Log("[LocalNotifications] Adding notifications");

        // Cancels everything scheduled through AndroidNotificationCenter first, so repeated pauses
        // do not stack duplicate reminders.
        Unity.Notifications.Android.AndroidNotificationCenter.CancelAllNotifications();

        if (debugNotification)
        {

            var debugChannel = new Unity.Notifications.Android.AndroidNotificationChannel()
            {
                Id = "debug",
                Name = "Debug channel",
                Importance = Unity.Notifications.Android.Importance.Default,
                Description = "Debug Notifications",
            };
            Unity.Notifications.Android.AndroidNotificationCenter.RegisterNotificationChannel(debugChannel);

            var debugNotification = new Unity.Notifications.Android.AndroidNotification();
            debugNotification.Title = "1 MINUTE TEST NOTIFICATION!";
            debugNotification.Text = "it is one minute since something happened";
            debugNotification.FireTime = System.DateTime.Now.AddMinutes(1);

            Unity.Notifications.Android.AndroidNotificationCenter.SendNotification(debugNotification, debugChannel.Id);
        }

        var challengeChannel = new Unity.Notifications.Android.AndroidNotificationChannel()
        {
            Id = "daily",
            Name = "Dailychallenge channel",
            Importance = Unity.Notifications.Android.Importance.Default,
            Description = "Daily Notifications",
        };

        Unity.Notifications.Android.AndroidNotificationCenter.RegisterNotificationChannel(challengeChannel);

        if (SingletonMonoBehaviour<LetterPickupManager>.Instance)
        {
            // No daily reminders are scheduled when the word expiry time falls in hour 23.
            // Otherwise one fires at that expiry time on each of the next seven days, i = 0 to 6.
            if (SingletonMonoBehaviour<LetterPickupManager>.Instance.WordExpiryTime.Hour != 23)
            {
                for (int i = 0; i < 7; i++)
                {
                    var dailyNotification = new Unity.Notifications.Android.AndroidNotification();

                    // French text when the current language is "fr"; English otherwise, including
                    // when there is no LocalisationManager.
                    if (SingletonMonoBehaviour<LocalisationManager>.Instance != null && SingletonMonoBehaviour<LocalisationManager>.Instance.CurrentLanguage.Equals("fr"))
                    {
                        dailyNotification.Title = "Les défis quotidiens sont disponibles !";
                        dailyNotification.Text = "Termine le défi du jour et gagne une récompense";
                    }
                    else
                    {
                        dailyNotification.Title = "New Daily Challenge Available!";
                        dailyNotification.Text = "Complete the daily challenge and receive a reward";
                    }
                    dailyNotification.FireTime = SingletonMonoBehaviour<LetterPickupManager>.Instance.WordExpiryTime.AddDays(i);
                    dailyNotification.LargeIcon = "icon_large";
                    dailyNotification.SmallIcon = "icon_small";

                    Unity.Notifications.Android.AndroidNotificationCenter.SendNotification(dailyNotification, challengeChannel.Id);
                }
            }
        }
    }

	void CreateNotification(string message, int dayOffset, int timeHours, int timeMinutes, int notificationId = -1)
	{

		// -1 means no id was given, so one is taken from the counter, which throws once all twenty
		// are used.
		if (notificationId == -1)
		{
			notificationId = GetNextNotificationId();
		}

		// Only the time of day is compared: the target is dayOffset days plus
		// timeHours:timeMinutes from today's midnight. At 10:30:00, day 0 at 8:55 lies 1 h 35 min
		// in the past and is dropped. Day 1 at 8:55 gives 22 h 25 min, which is 1345 minutes.
		var currentTimespan = new TimeSpan(0, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
		var targetDateTime = new TimeSpan(dayOffset, timeHours, timeMinutes, 0);

		var deltaTime = targetDateTime.Subtract(currentTimespan);
		if (deltaTime.TotalMilliseconds < 0)
		{
			Debug.Log("[LocalNotifications] Ignored message as it is in the past:" + dayOffset + "d " + timeHours + "h " + timeMinutes + "m Message:" + message);
			return;
		}

		var fireTime = DateTime.Now + deltaTime;
		Debug.Log(string.Format("[LocalNotifications] Creating local notification ID:{0} for day:{1} hour:{2} minute:{3} will be shown at: {4:H:mm:ss zzz dd/MM/yy } with message: {5} ", notificationId, dayOffset, timeHours, timeMinutes, fireTime, message));

		// Minutes are truncated and raised to at least 1, so a target 30 seconds away is stored as
		// 1 minute; the title is the product name.
		var data = new NotificationData(notificationId, Mathf.Max(1, (int)deltaTime.TotalMinutes), message, Application.productName, GetDefaultSound());

		CreateNotificationNative(data);
	}

	string GetDefaultSound()
	{
		return androidNotificationSound;
	}

	void CreateNotificationNative(NotificationData data)
	{
		// A null sound falls back to the Android sound file. The entry is recorded after
		// scheduling so that ClearLocalNotifications can cancel it later.
		if (data.sound == null) data.sound = androidNotificationSound;
		LocalNotificationsAndroid.ScheduleNotification(data.id, data.minutes, data.body, data.title, data.sound);
		pendingNotifications.notifications.Add(data);
	}
	[ContextMenu("Load Notifications from PlayerPrefs")]
	void LoadNotifications()
	{
		// A missing key returns null, which Notifications.FromJSON turns into an empty list.
		var json = PlayerPrefs.GetString(kPlayerPrefsKey_Notifications, null);
		pendingNotifications = new Notifications();
		pendingNotifications.FromJSON(json);
		Debug.Log("[LocalNotifications] Loaded " + pendingNotifications.notifications.Count + " notifications");
	}

	void SaveNotifications()
	{
		if (pendingNotifications != null)
		{
			var json = pendingNotifications.ToJSON();
			PlayerPrefs.SetString(kPlayerPrefsKey_Notifications, json);
			Debug.Log("[LocalNotifications] Saved " + pendingNotifications.notifications.Count + " notifications");
		}
	}
}

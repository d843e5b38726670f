/*
 * Runs one daily live event at a time. Each bulletin passed to OnBulletin, including the one
 * restored from prefs in Start and the debug ones, is wrapped in a DailyEvent and held as pending.
 * Update ends the current event when it has expired or a newer bulletin forced its end, and then
 * promotes the pending one. A promoted event is saved to prefs, begun, announced through
 * OnEventBegan and the DailyEvent page, and badged if unseen. Nothing changes while the game is in
 * its Result, Null or Loading state. DrawDebugWindow lays out IMGUI controls that fire offset or
 * canned JSON bulletins.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using Random=UnityEngine.Random;
using EvneDor.MiderelTrollRace2.DailyEventBulletins;
using MiniJSON;
using EvneDor;

public class DailyEventManager : SingletonMonoBehaviour<DailyEventManager>
{
	/// <summary>
	/// Canned bulletins: each debugName is a button in the client section of the debug window, and
	/// its json is fed to TriggerDebugBulletin.
	/// </summary>
	public DebugBulletin[] debugBulletins;

	[System.Serializable]
	public class DebugBulletin
	{
		public string debugName;
		[Multiline]
		public string json;
	}
	/// <summary>
	/// The settings are held in one static instance, so they are shared by every manager instance
	/// and survive scene changes.
	/// </summary>
	class DebugWindow
	{
		public int id=0;
		public Rect window;
		public bool show;
		public int selectedBulletin = 0;
		public int dayOfWeek=0;
		public int dayOffset = 0;
		public float expiryTimeMinutes = 5f; //for debugging, how long the event lasts for
		public bool expandClientBulletins = false;
		public bool expandServerBulletins = false;
		public bool expandOffsetBulletins = true;
	}
    static DebugWindow debugWin = new DebugWindow();
	DailyEventPage page;

	public event System.Action<DailyEvent> OnEventBegan;
	public event System.Action<DailyEvent> OnEventEnded;

	public override void Awake()
	{
		base.Awake();
	}

	void Start()
	{
		page = UI.Instance.GetPanel("DailyEvent").GetComponentsInChildren<DailyEventPage>(true)[0];

		GameController.Instance.OnEndlessWillStart +=
		pTheme =>
			{
				// When an endless run starts while a CharacterBonus event is current and its
				// character is the selected one, the session score multiplier is raised by 5.
				if(currentEvent != null && currentEvent.type == eDailyEventType.CharacterBonus)
				{
					var eventBonus = (DailyEventCharacterBonus) currentEvent.bulletin;

					if(CharacterManager.Instance.CharacterIndex == eventBonus.character)
					{
						MiderelController.Instance.IncrementSessionScoreMultiplier(5);
					}
				}
			};

        CheckForInvalidPrefs();

		//attempt to load the last event to be saved to prefs. This prevents double booking of events when the world resets
        string savedEvent;
        // Restoring the saved bulletin through OnBulletin with pFromSave true means a bulletin
        // that arrives later with the same identifier is ignored rather than started twice.
        if (User.Instance.GetSetting("DailyEventManager Event", out savedEvent))
        {
            var bulletin = (DailyEventBulletin)EvneDorTools.ConvertObject(Json.Deserialize(savedEvent));
            if (bulletin != null)
            {
                OnBulletin(bulletin, true);
            }
            else
            {
                Debug.LogError("[DailyEvent] Unable to deserialize stored bulletin:" + savedEvent);
            }
        }
    }

    public void CheckForInvalidPrefs()
    {
        int accountVer = 0;
        User.Instance.GetSetting("AccountVersion", out accountVer);
        // When the stored account version reads as 0, both saved daily-event keys are dropped, so
        // Start finds nothing to restore and the seen badge logic starts fresh.
        if (accountVer == 0) //no account version, we are talking pre-prefs
        {
            User.Instance.ClearSetting("DailyEventManager Event");
            User.Instance.ClearSetting("DailyEventManager Seen");
        }
    }

    public DailyEvent currentEvent
    {
        get;
        private set;
    }

	DailyEvent pendingEvent
	{
		get;
		set;
	}

	public void OnBulletin(DailyEventBulletin pBulletin, bool pFromSave)
	{
		if(pBulletin.Identifier == "debug")
		{
			Debug.Log("[DailyEvent] Received debug bulletin");

			pBulletin.StartTimestamp = FuzzNetTime.DateTimeToEpoch(DateTime.UtcNow);
			// The debug window's minutes are scaled by 60 and 1000, so the default 5 minutes adds
			// 300,000 to the start timestamp.
			pBulletin.EndTimestamp = pBulletin.StartTimestamp + (long)(debugWin.expiryTimeMinutes * kEventEndCheckFrequency * 1000f);
			pBulletin.Identifier = "Test Bulletin:" + UnityEngine.Random.Range(0, int.MaxValue);
		}

		//if the event is still running, don't bother with this bulletin as it has already been processed
		if(currentEvent != null && currentEvent.bulletin.Identifier == pBulletin.Identifier)
		{
			Debug.Log(String.Format("[DailyEvent] Ignored repeat bulletin with identifier:" + pBulletin.Identifier));
			return;
		}

		var newEvent = new DailyEvent();
		if(!newEvent.Initialise(pBulletin, pFromSave))
		{
			return;
		}
		// Only a negative value is rejected, so a bulletin with exactly 0 seconds left is still
		// queued.
		if(newEvent.secondsLeft < 0)
		{
			Debug.Log(String.Format("[DailyEvent] Ignored bulletin of event type: {0} with {1} seconds left", newEvent.type, newEvent.secondsLeft));
			return;
		}

		// Only one pending event is kept; a newer bulletin replaces any that Update has not yet
		// promoted.
		if(pendingEvent != null)
		{
			Debug.LogWarning("[DailyEvent] overwriting pending event that never triggered. Previous:" + pendingEvent.bulletin.Identifier + " " + pendingEvent.bulletin.GetType() + " Next:" + pBulletin.GetType());
		}

		pendingEvent = newEvent;

		// The new event does not start here. This only flags the current one to end, and the next
		// allowed Update ends it and promotes the pending event in the same pass.
		TriggerEndEvent();
	}

	public void MarkBulletinAsSeen( DailyEventBulletin pBulletin)
	{
		User.Instance.SetSetting("DailyEventManager Seen", pBulletin.Identifier);
	}



	void SetCurrentEvent(DailyEvent pEvent)
	{
		// When called from Update the current event is already null; this guard ends an event if
		// the method is reached some other way.
		if(currentEvent != null)
		{
			EndEvent();
		}

		currentEvent = pEvent;
        // The bulletin is saved before the event begins, so a world reset can restore the same
        // event through Start.
        User.Instance.SetSetting("DailyEventManager Event", currentEvent.bulletin.Serialise());
        currentEvent.BeginEvent();

		if(OnEventBegan != null)
			OnEventBegan(currentEvent);

		if(page)
			page.OnEventBegan();

		string seenEventId;
		// A badge is added when no seen identifier is stored or it names a different bulletin.
		// MarkBulletinAsSeen and ResetSeen control this key.
		if(User.Instance.GetSetting("DailyEventManager Seen", out seenEventId) == false || seenEventId != currentEvent.bulletin.Identifier) //not seen the current
		{
			var b = BadgeManager.Instance.AddPath("MainMenu", "DailyEvent", BadgeManager.EBadgeType.BasicBadge);
			b.FinalizePath();
		}

	}

	void Update()
	{
		var s = GameController.Instance.state;
		// Ending and promotion wait until the game leaves these states, for example after a world
		// reset.
		if(s == GameController.State.Result || s == GameController.State.Null || s == GameController.State.Loading)
		{
			//wait until we're back at the start menu to mark events as ended if this was triggered by the world reset
			return;
		}

		if(currentEvent != null)
		{
			//check to see if world expired
			if(currentEvent.secondsLeft < 0)
			{
				EndEvent();
				// New bulletins are requested only after a natural expiry. A forced end already
				// has its replacement pending.
				BulletinManager.Instance.RequestBulletins();
			}
			else if(forceEndEvent)
			{
				EndEvent();
			}
		}

		// This runs after the end checks, so an event ended this frame is replaced in the same
		// frame.
		if(currentEvent == null && pendingEvent != null)
		{
			SetCurrentEvent(pendingEvent);
			pendingEvent = null;
		}
	}

	/// <summary>
	/// Besides its use as a period, it serves as the seconds-per-minute factor when debug expiry
	/// minutes are turned into timestamps.
	/// </summary>
	public const float kEventEndCheckFrequency = 60f; //once per minute

	bool forceEndEvent = false; //triggered by bulletin received with new event - force this event to end immediately

	public void TriggerEndEvent()
	{
		if(currentEvent != null)
			forceEndEvent = true;
	}

	public void ResetSeen () {
		User.Instance.ClearSetting("DailyEventManager Seen");
	}

	/// <summary>
	/// Uses the same two conditions as Update to report whether the current event will end, without
	/// ending it. The debug window uses it to label its end button.
	/// </summary>
	public bool IsEndEventPending()
	{
		if(currentEvent != null)
		{
			//check to see if world expired
			if(currentEvent.secondsLeft < 0)
			{
				return true;
			}
			else if(forceEndEvent)
			{
				return true;
			}
		}
		return false;
	}

	void EndEvent()
	{
		Debug.Log("[DailyEvent] Event ended: " + currentEvent.type);
		currentEvent.EndEvent();
		DailyEvent lastEvent = currentEvent;
		// currentEvent is cleared and the force flag reset before listeners run, so OnEventEnded
		// handlers see no current event and get the ended one as their argument.
		currentEvent = null;
		forceEndEvent = false;

		if(page.gameObject.activeSelf)
			page.OnEventExpired();

		if(OnEventEnded != null)
			OnEventEnded(lastEvent);
	}

	#region Debugging
	public void RequestDebugOffsetBulletin(long pOffsetMilliseconds) {
		ResetSeen();
		BulletinManager.Instance.RequestBulletins(pOffsetMilliseconds);
	}


	public void ToggleDebugWindow()
	{
		debugWin.show = !debugWin.show;
	}

	void DrawDebugWindow(int pWindowId)
	{
		// Draws only for the window id held in debugWin.
		if(debugWin.id == pWindowId)
		{
			GUILayout.BeginHorizontal();
            GUILayout.Label("Daily Event Manager");

            if (GUILayout.Button("Close"))
            {
                debugWin.show = false;
            }

            GUILayout.EndHorizontal();
            GUILayout.Space(2f);

			if (!BulletinManager.Instance.bulletinsEnabled)
			{
				GUILayout.Label("[ BULLETINS DISABLED UNTIL MIDEREL UNLOCKED ]");
			}
			else
			{

				if (currentEvent != null)
				{
					GUILayout.Label("CurrentEvent: " + currentEvent.type);

					GUILayout.Label(string.Format("Expires: {0}:{1}:{2}", currentEvent.expiryTime.Hour, currentEvent.expiryTime.Minute, currentEvent.expiryTime.Second));

					var end = "End Current Event";
					if (IsEndEventPending())
					{
						end = "End Event Pending...";
					}

					if (GUILayout.Button(end))
					{
						ResetSeen();
						TriggerEndEvent();
					}
				}
				else
				{
					GUILayout.Label("No active event");
				}

				GUILayout.Space(2f);

				GUILayout.BeginHorizontal();
				// Each "+" expands its own section and collapses the others. No button collapses
				// the open section.
				if (GUILayout.Button("+"))
				{
					debugWin.expandServerBulletins = false;
					debugWin.expandClientBulletins = false;
					debugWin.expandOffsetBulletins = true;
				}
				GUILayout.Label("Offset bulletins");

				GUILayout.EndHorizontal();
				if (debugWin.expandOffsetBulletins)
				{
					GUILayout.BeginVertical("Box");
					GUILayout.BeginHorizontal();
					GUILayout.Label("Day offset");

					int value;
					if (int.TryParse(GUILayout.TextField(debugWin.dayOffset.ToString()), out value))
					{
						debugWin.dayOffset = value;
					}

					if (GUILayout.Button("-"))
					{
						debugWin.dayOffset--;
					}
					GUILayout.Space(2f);
					if (GUILayout.Button("+"))
					{
						debugWin.dayOffset++;
					}
					GUILayout.EndHorizontal();
					// Previews the date the offset points at. For example, an offset of 2 shows
					// the day after tomorrow in UTC.
					var d = DateTime.UtcNow.AddDays(debugWin.dayOffset);
					GUILayout.Label(d.DayOfWeek + " " + d.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern));

					if (GUILayout.Button("Request Offset Bulletin"))
					{
						// Days become milliseconds: an offset of 2 sends 2 × 86,400,000 =
						// 172,800,000.
						RequestDebugOffsetBulletin(debugWin.dayOffset * 24L * 60L * 60L * 1000L);
					}

					GUILayout.EndVertical();
				}

				GUILayout.Space(2f);

				GUILayout.BeginVertical("Box");
				GUILayout.BeginHorizontal();
				if (GUILayout.Button("+"))
				{
					debugWin.expandServerBulletins = false;
					debugWin.expandClientBulletins = true;
					debugWin.expandOffsetBulletins = false;
				}
				GUILayout.Label("Client debug bulletins");

				GUILayout.EndHorizontal();
				if (debugWin.expandClientBulletins)
				{
					var names = new string[debugBulletins.Length];

					for (var i = 0; i < debugBulletins.Length; i++)
					{
						names[i] = debugBulletins[i].debugName;
					}

					// Lays the bulletin names out two per row and returns the index clicked.
					debugWin.selectedBulletin = GUILayout.SelectionGrid(debugWin.selectedBulletin, names, 2);

					DebugLayoutCommonDetails();

					if (GUILayout.Button("Test Debug Bulletin"))
					{
						TriggerDebugBulletin(debugBulletins[debugWin.selectedBulletin].json, debugWin.expiryTimeMinutes, (DayOfWeek)debugWin.dayOfWeek);
					}
				}

				GUILayout.EndVertical();
			}
			GUI.DragWindow();
		}
	}

	void DebugLayoutCommonDetails()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label("Expiry in minutes");
		float value;
		if (float.TryParse(GUILayout.TextField(debugWin.expiryTimeMinutes.ToString()), out value))
		{
			debugWin.expiryTimeMinutes = value;
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		int dayInt;
		if (int.TryParse(GUILayout.TextField(debugWin.dayOfWeek.ToString()), out dayInt))
		{
			// Values above 6 are capped at 6, the last DayOfWeek value (Saturday), before the cast
			// in the client section.
			debugWin.dayOfWeek = Math.Min(dayInt, 6);
		}

		GUILayout.EndHorizontal();
	}

	public void TriggerDebugBulletin( string pJSON, float pExpiryMinutes, DayOfWeek pDay)
	{
		var bundle = (DailyEventBulletin)EvneDorTools.ConvertObject((Dictionary<string, object>) Json.Deserialize(pJSON));
		// The random identifier is never "debug", so OnBulletin's debug branch does not rewrite
		// these timestamps, and a repeated test is not taken as a duplicate.
		bundle.Identifier = "Test Bulletin:" + Random.Range(0, int.MaxValue);

		// With a start of 0 and an end set from the current time, the event's remaining time comes
		// from the expiry minutes alone.
		bundle.StartTimestamp = 0; //always immediately
		bundle.EventDay = (int) pDay;
		bundle.EndTimestamp = FuzzNetTime.DateTimeToEpoch(DateTime.UtcNow) + (long)(pExpiryMinutes * kEventEndCheckFrequency * 1000f);

		Debug.Log("[DailyEvent] Triggering debug event");
		Instance.OnBulletin(bundle, false);
	}
	#endregion
}

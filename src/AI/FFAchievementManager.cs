/*
 * Wraps Unity's Social API for sign-in, achievements and leaderboards. SignIn starts
 * authentication and stores a one-shot callback. OnAuthCB records the result, saves it as a user
 * setting, starts loading achievements on success and then fires the callback. Achievements and
 * leaderboards are configured in inspector arrays, looked up by m_Name and reported to the
 * platform by m_ID. An Android helper queries play services availability through JNI.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using Leaderboard = EvneDor.MiderelTrollRace2.Leaderboard;
using System.Collections.Generic;

public class FFAchievementManager : SingletonMonoBehaviour<FFAchievementManager>
{
	[Serializable]
	public class FAchievement
	{
		public string m_Name = "";
		public string m_ID = "";
		public string m_LocalisationID = "";
		/// <summary>
		/// m_Count and m_CountScale turn a raw counter into a percentage in
		/// CompleteChallenge(string, int).
		/// </summary>
		public int m_Count;
		public int m_CountScale = 1;
	}
    
	[Serializable]
	public class FLeaderboard
	{
		public string m_Name = "";
		public string m_ID = "";
		public string m_LocalisationID = "";
	}

	public delegate void AchievmentCallback(bool lResult);
	
	public FAchievement[] m_Achievements;
	public FLeaderboard[] m_Leaderboards;
	private bool m_Loggedin = false;
	private bool m_LoggingIn = false;
	private IAchievement[] m_AchievementList;
	private Dictionary<string, IScore[]> m_ScoreList;
	private AchievmentCallback m_Callback;
	/// <summary>
	/// Compared against the int returned by the Android call, which is cast straight to this enum.
	/// </summary>
	private enum PlayGamesInstallState
	{
		INVALID_PLATFORM = -1,          // Something is wrong.
		SUCCESS = 0,                    // Success.
		SERVICE_MISSING = 1,            // The Google Play Services foundation library is not present.
		SERVICE_UPDATE_REQUIRED = 2,
		SERVICE_DISABLED = 3,
		SERVICE_INVALID = 9,
		SERVICE_UPDATING = 18
	}
	public bool LoggedIn
	{
		get{ return m_Loggedin; }
	}
	public bool IsLoggingIn
	{
		get { return m_LoggingIn; }
	}
    
	/// <summary>
	/// Stores the callback for the authentication result and always returns true; m_LoggingIn stays
	/// true until OnAuthCB runs.
	/// </summary>
	public bool SignIn(AchievmentCallback lCallback)
	{
		Debug.LogError("AchievementManager: Try sign in");
		m_Callback = lCallback;
		Social.localUser.Authenticate(OnAuthCB);
		m_LoggingIn = true;
		return true;
	}
    
	public void SignOut()
	{
		// Only clears the local flags.
		m_Loggedin = m_LoggingIn = false;
	}
    
	private void OnAuthCB(bool lResult)
	{
		m_LoggingIn = false;
		// The result is saved as a user setting before the callback runs.
		User.Instance.SetSetting("GameCenter", lResult);
		m_Loggedin = lResult;
		if (m_Loggedin)
		{
			Debug.LogError("AchievementManager: Log in success");
			Social.LoadAchievements(OnLoadAC);
		}
		else
		{
			Debug.LogError("AchievementManager: Log in failed?!?");
		}
		if (m_Callback != null)
		{
			m_Callback(lResult);
			// Cleared after use, so each SignIn's callback fires once.
			m_Callback = null;
		}
		DebugLog(string.Format("Got Login Response: {0}", lResult.ToString()));
	}
    
	public void OnLoadAC(IAchievement[] achievements)
	{
		m_AchievementList = achievements;
		Debug.LogError("AchievementManager: got " + achievements.Length.ToString() + " achievements ");
		DebugLog(string.Format("Loaded Achievements: {0}", achievements.Length.ToString()));
	}
    
	public void OnLoadLB(IScore[] lScoreList)
	{
		if (m_ScoreList == null)
		{
			m_ScoreList = new Dictionary<string, IScore[]>();
		}
		// Defaults to the first configured leaderboard's name, which is kept when the list is null
		// or empty or its leaderboard ID matches no entry; m_Leaderboards must therefore be
		// non-empty.
		string lName = m_Leaderboards[0].m_Name;
		if (lScoreList != null && lScoreList.Length > 0)
		{
			for (int i = 0; i < m_Leaderboards.Length; ++i)
			{
				if (m_Leaderboards[i].m_ID == lScoreList[0].leaderboardID)
				{
					lName = m_Leaderboards[i].m_Name;
					break;
				}
			}
		}
		// A later result for the same name replaces the earlier one.
		m_ScoreList[lName] = lScoreList;
	}
    
	public void CompleteChallenge(string lChallenge)
	{
		// Only checks that the name is configured; the else branch logs "not logged in" also when
		// lChallenge is null or empty.
		if (m_Loggedin && !string.IsNullOrEmpty(lChallenge))
		{
			DebugLog(lChallenge);
			if (GetAchievement(lChallenge) == null)
			{
				Debug.LogError("AchievementManager: Cannot find Achievement " + lChallenge);
				return;
			}
		}
		else
		{
			Debug.LogError("AchievementManager: not logged in");
		}
	}
    
	public void CompleteChallenge(string lChallenge, int lCurrent)
	{
		if (m_Loggedin && !string.IsNullOrEmpty(lChallenge))
		{
			FAchievement tAchi = GetAchievement(lChallenge);
			if (tAchi != null)
			{
				// Percent complete: with m_Count 10, m_CountScale 1 and lCurrent 5, the value is
				// 10 * 5 / 1 = 50.
				double lValue = (100.0f / ((float)tAchi.m_Count)) * ((float)lCurrent) /((float) tAchi.m_CountScale);
				Social.ReportProgress(tAchi.m_ID, lValue, OnUnlockAC);
			}
			else
			{
				Debug.LogError("Connot find Achievement " + lChallenge);
			}
		}
	}
    
	private IAchievement GetIAchievement(string lChallenge)
	{
		// Searches the list stored by OnLoadAC by platform id, so achievements must have loaded
		// first.
		for (int i = 0; i < m_AchievementList.Length; ++i)
		{
			if (m_AchievementList[i].id == lChallenge)
			{
				return m_AchievementList[i];
			}
		}
		return null;
	}
    
	private FAchievement GetAchievement(string lChallenge)
	{
		for (int i = 0; i < m_Achievements.Length; ++i)
		{
			// Matches on the configured friendly name, not on m_ID.
			if (m_Achievements[i].m_Name == lChallenge)
			{
				return m_Achievements[i];
			}
		}
		return null;
	}
    
	public void OnUnlockAC(bool lResult)
	{
		DebugLog(string.Format("OnUnlockAC {0}", lResult.ToString()));
	}
    
	public void ShowAchievements()
	{
		if (m_Loggedin)
		{
			Debug.LogError("AchievementManager : Show achis");
			Social.ShowAchievementsUI();
		}
		else
		{
			Debug.LogError("achimanager: show achi - not logged in");
		}
	}
    
	public void ShowLeaderboards()
	{
		if (m_Loggedin)
		{
			Debug.LogError("AchievementManager: Show leaderboards");
			Social.ShowLeaderboardUI();
		}
		else
		{
			Debug.LogError("AchievementManager: Show leaderboards - Not logged in");
		}
	}
	
	public void UpdateLeaderboard(string lName, int lScore)
	{
		if (m_Loggedin)
		{
			FLeaderboard lLeaderboard = GetLeaderboard(lName);
			if (lLeaderboard == null)
			{
				Debug.LogError("AchievementManager: Show leaderboards - error "+lName);
				return;
			}
		}
	}
    
	private FLeaderboard GetLeaderboard(string lName)
	{
		for (int i = 0; i < m_Leaderboards.Length; ++i)
		{
			if (m_Leaderboards[i].m_Name == lName)
			{
				return m_Leaderboards[i];
			}
		}
		return null;
	}
    
	public string GetName()
	{
		// Returns "Guest" when not signed in.
		if (m_Loggedin)
		{
			return Social.localUser.userName;
		}
		else
		{
			return "Guest";
		}
	}

	public string GetLeaderboardId(Leaderboard.LeaderboardType lLeaderboardType)
	{
		// Compares the enum member's name with m_Name, so each entry must spell its type exactly;
		// returns null and logs an error when none matches.
		string friendlyName = lLeaderboardType.ToString();
		for (int i = 0; i < m_Leaderboards.Length; i++)
		{
			if (m_Leaderboards[i].m_Name == friendlyName)
				return m_Leaderboards[i].m_ID;
		}
		Debug.LogError("[Achievement]Could not find leaderboard with friendly name '" + friendlyName + "'.");
		return null;
	}

	public void DebugLog(string lLog)
	{
		MoonBug.Log(string.Format("[Achievment]{0}", lLog));
	}
    
#region AndroidAchievementManager
    
	private PlayGamesInstallState playServicesInstallState()
	{
		int state = 0;
		AndroidJavaObject mCurrentActivity;
		// Fetches the current activity from the Unity player class and passes it to the static
		// availability check; the using blocks dispose each class wrapper.
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			mCurrentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
		using (AndroidJavaClass jc =
		       new AndroidJavaClass("com.google.android.gms.common.GooglePlayServicesUtil"))
			state = jc.CallStatic<int>("isGooglePlayServicesAvailable", mCurrentActivity);
		return (PlayGamesInstallState)state;
	}
    
#endregion
}

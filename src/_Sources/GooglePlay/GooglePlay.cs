/*
 * Thin static wrappers over Unity's Social API and the Play Games platform. Every call returns
 * without doing anything unless bConnected is true, and bConnected is set only through
 * SetConnectionStatus. IncrementAchievement goes through the static Platform, which must be
 * assigned elsewhere.
 */
using UnityEngine;

public class GooglePlay : MonoBehaviour
{
	public static GooglePlayGames.PlayGamesPlatform Platform;
	private GooglePlayGames.BasicApi.PlayGamesClientConfiguration config;

	private static bool bConnected = false;


	public void Start ()
	{


	}

	public static void OpenAchievements ()
	{
		if (!bConnected)
			return;

		Social.ShowAchievementsUI ();
	}

	public static void OpenLeaderboard ()
	{
		if (!bConnected)
			return;

		Social.ShowLeaderboardUI ();
	}

	public static void CompleteAchievement (string achievement)
	{
		if (!bConnected)
			return;

		// A progress of 100 reports the achievement as fully completed; the result callback is
		// null.
		Social.ReportProgress (achievement, 100.0f, null);
	}

	public static void IncrementAchievement (string achievement, int steps)
	{
		if (!bConnected)
			return;

		// Steps are added to the achievement's current count rather than setting it.
		Platform.IncrementAchievement (achievement, steps, null);

	}

	public static void UpdateLeaderboard (string leaderboard, int value)
	{
		if (!bConnected)
			return;

		Social.ReportScore (value, leaderboard, null);
	}

	public static void PickupCollected (ePickups pickup)
	{
		if (!bConnected)
			return;
	}

	private static void SetConnectionStatus (bool connected)
	{
		bConnected = connected;

	}
}

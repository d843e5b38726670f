/*
 * Counts app runs in PlayerPrefs and calls the supplied prompt once the count reaches
 * runsBeforePrompt, then restarts the count; once UserHasRated stores the rated flag, nothing more
 * is counted or shown.
 */
using UnityEngine;
using System;

public class RateThisApp
{
	private const string COUNTER_NAME = "APP_RUN_COUNT";
	private const string RATED_FLAG_NAME = "HAS_RATED_APP";
	private const string LAST_PROMPT_TICK = "LAST_RATE_PROMPT";

	public static int runsBeforePrompt = 5;

	public static void OpenOrResume(Action ShowRateThisAppPrompt)
	{
		if(PlayerPrefs.GetInt (RATED_FLAG_NAME) != 1)
		{
			int num = Mathf.Max(0, PlayerPrefs.GetInt(COUNTER_NAME));

			Debug.Log( "Run counter = " + num +"  vs threshold = "+ runsBeforePrompt );

			// With a threshold of 5, five calls raise the stored count to 5 and the sixth call
			// shows the prompt.
			if(num >= runsBeforePrompt)
			{
				ShowRateThisAppPrompt();
				num = 0;

				PlayerPrefs.SetInt(COUNTER_NAME, num);
				PlayerPrefs.Save();
				return;
			}

			num++;

			PlayerPrefs.SetInt(COUNTER_NAME, num);
			PlayerPrefs.Save();
		}
	}

	public static void UserHasRated()
	{
		PlayerPrefs.SetInt(RATED_FLAG_NAME, 1);
		PlayerPrefs.Save();
	}
}

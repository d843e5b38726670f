/*
 * Logs a metrics event that buckets the time since the last recorded session, checking once at
 * start and again on each resume. The last time is stored as a tick count in a user setting. It is
 * rewritten only when the gap passes the minimum interval or no value exists yet, so short pauses
 * do not reset the clock. m_LogActive stops a second check from starting while one is still
 * running.
 */
using UnityEngine;
using System.Collections;
using BrivaRo.Metrics;
using System.Collections.Generic;
using System;

public class LastPlayedHelper : SingletonMonoBehaviour<LastPlayedHelper>
{
    private const string PREFS_KEY = "LastPlayHelperTick";

    private int m_MinimumIntervalMinutes = 5;

    private bool m_LogActive = false;

    void Start()
	{
        if (!m_LogActive)
        {
            StartCoroutine(_RunCheck());
        }
	}	

    void OnApplicationPause(bool lPaused)
    {
        if ((SingletonMonoBehaviour<User>.Instance != null) && (!lPaused)
            && !m_LogActive)
        {
            StartCoroutine(_RunCheck());
        }
    }

    IEnumerator _RunCheck()
    {
        m_LogActive = true;

        // Waits a frame at a time until both the user and metrics singletons exist.
        while (SingletonMonoBehaviour<User>.Instance == null
            || BrivaRo.Metrics.MetricsManager.Instance == null)
        {
            yield return null;
        }

        long lLastTick = 0;

        bool lExists = SingletonMonoBehaviour<User>.Instance.GetSetting(PREFS_KEY, out lLastTick);
        if (lExists)
        {
            long lTimeBetween = System.DateTime.Now.Ticks - lLastTick;
            // DateTime ticks are 100 nanoseconds, so 600,000,000 ticks make one minute and the
            // 5-minute threshold is 3,000,000,000 ticks.
            if (lTimeBetween > (m_MinimumIntervalMinutes * 600000000L))
            {
                // Long division truncates, so a gap of 90.5 minutes becomes 90.
                int lMinutes = Mathf.FloorToInt(lTimeBetween / 600000000L);
                string lInterval = _GetBucketForInterval(lMinutes);

                MetricsManager.LogEvent("TimeBetweenSessions", lInterval,
                    new Dictionary<string, object>() { { lInterval, 1 } });

                SingletonMonoBehaviour<User>.Instance.SetSetting(PREFS_KEY, System.DateTime.Now.Ticks);
            }
            else
            {
                DebugLog("Time between sessions is under the threshold to be considerd a new session.");
            }
        }
        else
        {
            DebugLog("First launch detected, will caluclate session interval on next launch/resume.");
            SingletonMonoBehaviour<User>.Instance.SetSetting(PREFS_KEY, System.DateTime.Now.Ticks);
        }

        m_LogActive = false;
    }

    /// <summary>
    /// Up to 720 minutes returns the 12-hour bucket. Beyond that, the day count is rounded up, so
    /// 780 minutes (0.54 days) gives "Within 1 Days" and 1,800 minutes (1.25 days) gives "Within 2
    /// Days". Seven days or more falls through to the week bucket.
    /// </summary>
    private string _GetBucketForInterval(int lMinutes)
    {
        var hours = lMinutes / 60f;
        var days = hours / 24f;

        if (hours <= 12)
            return "Within 12 Hours";
        else if (days < 8)
        {
            for (int i = 1; i <= 7; i++)
            {
                if (days < i)
                {
                    return "Within " + i + " Days";
                }
            }
        }

        return "Greater than 1 Week";
    }

    private void DebugLog(string lMessage)
    {
        Debug.Log(string.Format("[{0}]{1}", "SessionTime", lMessage));
    }
}

using System;
using EvneDor;
using UnityEngine;

/// <summary>
/// Keeps the offset between the local clock and server time, persisted in PlayerPrefs so it
/// survives restarts.
/// </summary>
public class FuzzNetTime
{
	private const string CACHED_DELTA_KEY = "ServerTimeCachedDelta";

	private static bool _needsCacheRetrieval = true;						// Whether we need to pull our cached delta from the PlayerPrefs

	private static long _serverDeltaMillis;									// The time delta since the last FuzzNet server call - this needs to be added to our local clock to get accurate UTC.

	/// <summary>
	/// Gets the current server delta in milliseconds between the server and local UTC.
	/// </summary>
	/// <value>The server delta in milliseconds.</value>
	public static long ServerDeltaMillis
	{
		get
		{
			// Loaded lazily on first access. Int64.Parse throws if the stored string is malformed.
			if (_needsCacheRetrieval)
			{
				_needsCacheRetrieval = false;
				if (PlayerPrefs.HasKey(CACHED_DELTA_KEY))
				{
					// Load the cached ServerDeltaMillis from the PlayerPrefs
					_serverDeltaMillis = Int64.Parse(PlayerPrefs.GetString(CACHED_DELTA_KEY));
				}
				else
				{
					// No server delta has been cached - we need to use UTC time.
					_serverDeltaMillis = 0;
				}
			}

			return _serverDeltaMillis;
		}
		set
		{
			// Writes only on change, so repeated identical syncs do not call PlayerPrefs.Save each
			// time.
			if (value != _serverDeltaMillis)
			{
				// Save this new value to our PlayerPrefs.
				PlayerPrefs.SetString(CACHED_DELTA_KEY, value.ToString());
				PlayerPrefs.Save();
			}

			_serverDeltaMillis = value;
		}
	}

	// Set ServerDeltaMillis to a value from the server, so we can know what offset to use from now on:

	/// <summary>
	/// Synchronises the delta between the local UTC time and the global server time.
	/// </summary>
	/// <param name="serverTime">The current server time.</param>
	public static void SynchroniseWithServerTime(Int64 serverTime)
	{
		// For example, server 1,000,500 and local 1,000,000 gives a delta of 500, added to every
		// later local reading.
		ServerDeltaMillis = serverTime - _localUtcMillis;
	}

	/// <summary>
	/// Gets the local UTC time in milliseconds.
	/// </summary>
	/// <value>The number of milliseconds since the local UTC epoch zero.</value>
	private static Int64 _localUtcMillis
	{
		get
		{
			var differenceFromNow = System.DateTime.UtcNow.Subtract(_epochZero);
			return (Int64)differenceFromNow.TotalMilliseconds;
		}
	}

	/// <summary>
	/// Gets the current date and time from the server.
	/// </summary>
	/// <value>The current server time.</value>
	public static System.DateTime UtcNow
	{
		get
		{
			var ticksBetweenUnityEpochAndUtcEpoch = _epochZero.Ticks;
			// Milliseconds times 10,000 gives 100 ns ticks. Adding the epoch's ticks turns Unix
			// milliseconds into a DateTime.
			var serverTime = new DateTime((_localUtcMillis + ServerDeltaMillis) * 10000L + ticksBetweenUnityEpochAndUtcEpoch, DateTimeKind.Utc);
			return serverTime;
		}
	}

	private static DateTime _epochZero = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Converts an epoch time to a DateTime object.
	/// </summary>
	/// <returns>The equivalent date and time.</returns>
	/// <param name="pEpoch">The epoch time to convert.</param>
	/// <param name="includeServerOffset">if set to <c>true</c> include the server delta (true if calculating times from the server).</param>
	public static DateTime EpochToDateTime(long pEpoch, bool includeServerOffset = true)
	{
		var timeSinceUtcEpochZero = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		timeSinceUtcEpochZero = timeSinceUtcEpochZero.AddMilliseconds ((includeServerOffset ? ServerDeltaMillis : 0) + pEpoch);
		return timeSinceUtcEpochZero;
	}

	/// <summary>
	/// Converts a DateTime into an FuzzNet epoch time (time since the epoch zero).
	/// </summary>
	/// <returns>The time in milliseconds since the epoch zero.</returns>
	/// <param name="pTime">The DateTime to convert to an epoch time.</param>
	/// <param name="includeServerOffset">if set to <c>false</c> include the server delta (false if calculating times for the server).</param>
	public static long DateTimeToEpoch(DateTime pTime, bool includeServerOffset = false)
	{
		var msDiff = pTime.Subtract(_epochZero).TotalMilliseconds;
		// For example, with delta 500 and includeServerOffset false, a time of 12:00:00.500 yields
		// the epoch of 12:00:00.
		var minusDelta = ((long)msDiff - (includeServerOffset ? 0 : ServerDeltaMillis));
		return minusDelta;
	}

	/// <summary>
	/// Gets the midnight start of the day that contains the given time.
	/// </summary>
	/// <returns>The epoch time of the start of the day that contains the <see cref="lTime"/>.</returns>
	/// <param name="lTime">The date/time to find the start of the day that contains it.</param>
	public static long GetStartOfDay(DateTime lTime)
	{
		// Get the epoch time for the start of the given date and zero out the remaining fields
		return FuzzNetTime.DateTimeToEpoch(new DateTime(lTime.Year, lTime.Month, lTime.Day, 0, 0, 0));
	}

	/// <summary>
	/// Gets the midnight end of the day that contains the given time.
	/// </summary>
	/// <returns>The epoch time of the end of the day that contains the <see cref="lTime"/>.</returns>
	/// <param name="lTime">The date/time to find the end of the day that contains it.</param>
	public static long GetEndOfDay(DateTime lTime)
	{
		// Get the epoch time for the last second of the given date
		return FuzzNetTime.DateTimeToEpoch(new DateTime(lTime.Year, lTime.Month, lTime.Day, 23, 59, 59));
	}
}

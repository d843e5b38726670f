/*
 * Keeps counters grouped by challenge ID, then by stat key, and stores them as a JSON string in
 * the User settings under CHALLENGE_STATS_PREF_KEY. The constructor loads that string, or starts a
 * new map with a seed entry and saves it. Each three-argument AddToStats call saves the whole map
 * again. ClearStatsValue, ResetDailyStats and RemoveChallenge change only the in-memory map, so
 * their changes are stored only once a later SaveStats or AddToStats runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChallengeStats
{
	public const string CHALLENGE_STATS_PREF_KEY = "ChallengeStatsData";
	/// <summary>
	/// Bucket ID shared by all daily stats. It sits in the same map as event challenge IDs.
	/// </summary>
	public const string DAILY_CHALLENGE_ID = "DAILY";

	private Dictionary<string, Dictionary<string, int>> m_StatsData;

	public ChallengeStats()
	{
		string lChallengeCache = "";
		SingletonMonoBehaviour<User>.Instance.GetSetting( ChallengeStats.CHALLENGE_STATS_PREF_KEY, out lChallengeCache );

		if( string.IsNullOrEmpty( lChallengeCache ) == false )
		{
			Debug.LogWarning( "Cache found, deserializing from:\n" + lChallengeCache );

			// Each top-level value must itself be a JSON object of stat key to number. int.Parse
			// on ToString accepts the boxed number whether the parser gave a long or another
			// integer type.
			Dictionary<string, object> lTemp = MiniJSON.Json.Deserialize( lChallengeCache ) as Dictionary<string, object>;
			Debug.LogWarning( "Deserialized dictionary of " + lTemp.Count .ToString() + " items." );

			m_StatsData = new Dictionary<string, Dictionary<string, int>>();

			foreach( KeyValuePair<string, object> lItemPair in lTemp )
			{
				Dictionary<string, object> lChallengeDictionary = lItemPair.Value as Dictionary<string, object>;
				Dictionary<string, int> lChallengeStats = new Dictionary<string, int>();

				foreach( KeyValuePair<string, object> lChallengeItemPair in lChallengeDictionary )
				{
					lChallengeStats.Add( lChallengeItemPair.Key, int.Parse( lChallengeItemPair.Value.ToString() ) );
				}

				m_StatsData.Add( lItemPair.Key, lChallengeStats );
			}
		}

		// Also reached when the setting is empty. The new map is seeded with one DAILY entry and
		// saved right away.
		if( m_StatsData == null )
		{
			Debug.LogWarning( "No stats cache, or stats cache had no content, create new dictionary." );
			m_StatsData = new Dictionary<string, Dictionary<string, int>>();

			AddToStats( ChallengeStats.DAILY_CHALLENGE_ID, "_cacheForce", 1 );
			SaveStats();
		}
	}

	/// <summary>
	/// Adds the value to the DAILY bucket and to every event challenge that is running now, meaning
	/// start &lt;= now &lt; end. An event that starts at 10:00 and ends at 11:00 counts a stat at
	/// 10:00 but not one at 11:00.
	/// </summary>
	public void AddToStats( string lStatsKey, int lStatsValue )
	{
		AddToStats( ChallengeStats.DAILY_CHALLENGE_ID, lStatsKey, lStatsValue );

		EvneDor.MiderelTrollRace2.Challenge.SelnorelEventChallenge lChallenge = null;
		for( int iii = 0; iii < SingletonMonoBehaviour<ChallengeManager>.Instance.EventChallenges.Count; ++iii )
		{
			lChallenge = SingletonMonoBehaviour<ChallengeManager>.Instance.EventChallenges[ iii ] as EvneDor.MiderelTrollRace2.Challenge.SelnorelEventChallenge;
			if( lChallenge != null )
			{
				if( lChallenge.GetEndTime() > FuzzNetTime.UtcNow && lChallenge.GetStartTime() <= FuzzNetTime.UtcNow )
				{
					AddToStats( lChallenge.m_ChallengeID.ToString(), lStatsKey, lStatsValue );
				}
			}
		}
	}

	/// <summary>
	/// Creates the challenge bucket and the key when missing, otherwise adds to the current value.
	/// Each call saves, so a loop of N calls writes the setting N times.
	/// </summary>
	public void AddToStats( string lChallengeID, string lStatsKey, int lStatsValue )
	{
		Dictionary<string, int> lStats = _GetChallengeStats( lChallengeID );

		if( lStats == null )
		{
			lStats = new Dictionary<string, int>();
			m_StatsData.Add( lChallengeID, lStats );
		}

		if( lStats.ContainsKey( lStatsKey ) == true )
		{
			lStats[ lStatsKey ] += lStatsValue;
		}
		else
		{
			lStats.Add( lStatsKey, lStatsValue );
		}

		SaveStats();
	}

	/// <summary>
	/// Returns -1 when the challenge or the key is missing, so a stored -1 reads the same as a
	/// missing stat.
	/// </summary>
	public int GetStatsValue( string lChallengeID, string lStatID )
	{
		Dictionary<string, int> lStats = _GetChallengeStats( lChallengeID );

		if( lStats != null && lStats.ContainsKey( lStatID ) == true )
		{
			return lStats[ lStatID ];
		}

		return -1;
	}

	/// <summary>
	/// Sums every key that contains the substring. With keys jump_a=2 and jump_b=3, "jump" gives 5.
	/// It returns -1 when the bucket exists but no key matches, and when the bucket is missing.
	/// </summary>
	public int GetTotalStatValueForKeysContaining( string lChallengeID, string lStatsContaining )
	{
		Dictionary<string, int> lStats = _GetChallengeStats( lChallengeID );

		if( lStats != null )
		{
			int lFinalValue = -1;

			foreach( KeyValuePair<string, int> lStatsPair in lStats )
			{
				if( lStatsPair.Key.Contains( lStatsContaining ) == true )
				{
					if( lFinalValue == -1 )
					{
						lFinalValue = 0;
					}

					lFinalValue += lStatsPair.Value;
				}
			}

			return lFinalValue;
		}

		return -1;
	}

	/// <summary>
	/// The default -1 clears the key from DAILY and from every event challenge, active or not. Any
	/// other number clears it only in that challenge's bucket.
	/// </summary>
	public void ClearStatsValue( string lStatsKey, int lChallengeID = -1 )
	{
		if( lChallengeID == -1 )
		{
			// This will get called when generating unique ids, just get rid of it everywhere
			Dictionary<string, int> lChallengeStats;
			lChallengeStats = _GetChallengeStats( ChallengeStats.DAILY_CHALLENGE_ID );
			if( lChallengeStats != null )
			{
				lChallengeStats.Remove( lStatsKey );
			}

			for( int iii = 0; iii < SingletonMonoBehaviour<ChallengeManager>.Instance.EventChallenges.Count; ++iii )
			{
				lChallengeStats = _GetChallengeStats( SingletonMonoBehaviour<ChallengeManager>.Instance.EventChallenges[ iii ].m_ChallengeID.ToString() );
				if( lChallengeStats != null )
				{
					lChallengeStats.Remove( lStatsKey );
				}
			}
		}
		else
		{
			Dictionary<string, int> lChallengeStats = _GetChallengeStats( lChallengeID.ToString() );

			if( lChallengeStats != null )
			{
				lChallengeStats.Remove( lStatsKey );
			}
		}
	}

	/// <summary>
	/// The bucket is removed entirely, and the next AddToStats for DAILY creates a fresh one.
	/// </summary>
	public void ResetDailyStats()
	{
		RemoveChallenge( ChallengeStats.DAILY_CHALLENGE_ID );
	}

	public void RemoveChallenge( string lChallengeID )
	{
		m_StatsData.Remove( lChallengeID );
	}

	private Dictionary<string, int> _GetChallengeStats( string lChallengeID )
	{
		if( m_StatsData == null )
		{
			Debug.LogError( "Stats data is null." );
		}

		if( m_StatsData.ContainsKey( lChallengeID ) == true )
		{
			return m_StatsData[ lChallengeID ];
		}

		return null;
	}

	/// <summary>
	/// Serializes the whole map with MiniJSON, so the stored string always holds every challenge.
	/// </summary>
	public void SaveStats()
	{
		string lSerializedString = MiniJSON.Json.Serialize( m_StatsData );

		Debug.LogWarning( "STATS CACHE:\n" + lSerializedString );
		SingletonMonoBehaviour<User>.Instance.SetSetting( ChallengeStats.CHALLENGE_STATS_PREF_KEY, lSerializedString );
	}

	/// <summary>
	/// Writes the same serialized map to the log without saving it.
	/// </summary>
	public void LogStatsForGiggles()
	{
		string lSerializedString = MiniJSON.Json.Serialize( m_StatsData );

		Debug.Log( lSerializedString );
	}
}

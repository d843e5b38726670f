/*
 * Defines one mission: a serializable objective type, length, per-level targets and bonus, plus
 * runtime progress held in m_Counter and m_Complete. Gameplay code feeds progress in through
 * IncrementMissionScore, UsedPickup, SetGrindComboMax, or the timer calls followed by
 * UpdateTimedMission. Those paths clamp the counter to the level-1 target, save through
 * MissionManager and run CheckForCompletion, which queues a toast once. m_TimerStarted is shared
 * state: for k_runInSameLane it means time is counting, and for k_skateboardNoCrash it allows a
 * single increment. GetMissionText and GetSpriteName map the objective to a localisation key and
 * an icon name. Progress is kept through ParametersToJSON and RestoreFromJSON.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Mission
{
	public enum EMissionType
	{
		Short,
		Medium,
		Long,
		Rare
	}

	public enum EObjectiveType
	{
		k_useSkateboards,
		k_completeDailyChallenge,
		k_jump,
		k_runInSameLane,
		k_softHitObstacle,
		k_collectPoints,
		k_collectCoins,
		k_collectPickups,
		k_collectSpeficicPickup,
		k_roll,
		k_skateboardNoCrash,
		k_coinMagnet,
		k_buyMysteryBox,
		k_spendCoins,
		k_triggerRevivals,
		k_boostStart,
		k_grindDistance,
		k_grindCombo,
		k_flyThroughRings,
		k_sendGifts,
		k_collectFriendCoins,
		k_pokeFriends,
		k_jumpSmallObstacles,
		k_duckSmallObstacles,
		k_findHiddenRoutes,
		k_noCoinsDistance,
		k_tripOver,
	}

	public enum EMissionLength
	{
		k_oneSession,
		k_multipleSessions,
	}

	public enum EMissionBonus
	{
		None,
		Gems,
		Coins,
		MysteryBox_Green,
		MysteryBox_Red,
		MysteryBox_Gold,
	}
	
	/// <summary>
	/// Designer-set definition fields. Progress fields follow below.
	/// </summary>
	public EObjectiveType	m_ObjectiveType;
	public EMissionLength	m_MissionLength;
	public EMissionType		m_MissionType;
	/// <summary>
	/// One target per tier of five levels, which GetScaledTarget picks by level.
	/// </summary>
	public int[]			m_ScalingTarget = new int[0];
	/// <summary>
	/// For k_collectSpeficicPickup this holds an ePickups value as an int, read by UsedPickup,
	/// GetMissionText and GetSpriteName.
	/// </summary>
	public int				m_Param2;
	public bool				m_ChinaSafe;
	public EMissionBonus	m_Bonus;
	public int				m_BonusCount;

	/// <summary>
	/// A float so timed missions can build up fractional seconds from Time.deltaTime.
	/// </summary>
	private float			m_Counter;
	private bool			m_Complete;
	/// <summary>
	/// Start/stop flag for k_runInSameLane, and a one-shot permit for the k_skateboardNoCrash
	/// increment.
	/// </summary>
	private bool			m_TimerStarted;

	public float CurrentCounter
	{
		get{ return m_Counter; }
	}

	public string			m_Name			= "";

	/// <summary>
	/// Defaults give a multi-session skateboard mission with a single target of 1.
	/// </summary>
	public			Mission()
	{
		m_ObjectiveType = EObjectiveType.k_useSkateboards;
		m_MissionLength = EMissionLength.k_multipleSessions;
		m_ScalingTarget = new int[] { 1 };
		m_Param2 = 1;
		m_Counter = 0;
		m_Complete = false;
		m_TimerStarted = false;
	}

	/// <summary>
	/// The new mission gets the same m_ScalingTarget array object, so changing an element of it
	/// affects both missions.
	/// </summary>
	public Mission Clone()
	{
		return new Mission {
			m_Name = m_Name,
			m_ObjectiveType = m_ObjectiveType,
			m_MissionLength = m_MissionLength,
			m_MissionType = m_MissionType,
			m_ScalingTarget = m_ScalingTarget,
			m_Param2 = m_Param2,
			m_ChinaSafe = m_ChinaSafe,
			m_Bonus = m_Bonus,
			m_BonusCount = m_BonusCount,

			m_Complete = m_Complete,
			m_Counter = m_Counter,
			m_TimerStarted = m_TimerStarted,
		};
	}

	/// <summary>
	/// Stores only the name and the progress. The definition fields are expected to come from the
	/// mission data itself.
	/// </summary>
	public void ParametersToJSON( JSONBuilder json )
	{
		json.BeginObject();
		json.AppendValue( "m_Name", m_Name );
		json.AppendValue( "m_Counter", m_Counter );
		json.AppendValue( "m_Complete", m_Complete );
		json.AppendValue( "m_MissionType", m_MissionType.ToString());
		json.EndObject();
	}

	/// <summary>
	/// The counter must be boxed as a double, because unboxing any other type throws. When
	/// "m_MissionType" is missing, the current type is kept. The name is not restored here.
	/// </summary>
	public void RestoreFromJSON( Dictionary<string,object> dict)
	{
		m_Counter = (float)(double)dict[ "m_Counter" ];
		m_Complete = (bool)dict[ "m_Complete" ];

		// Handle if we did not have this value in a previous version
		if (dict.ContainsKey("m_MissionType"))
		{
			m_MissionType = (Mission.EMissionType)System.Enum.Parse(typeof(Mission.EMissionType), dict["m_MissionType"] as string);
		}
	}

	public int GetScaledTarget()
	{
		return GetScaledTarget( 1 );
	}

	/// <summary>
	/// The index is floor((level-1)/5), clamped to the array. With targets {10,20,30}: level 1
	/// gives 10, level 12 gives floor(2.2)=2 so 30, level 16 gives 3 clamped to 2 so 30, and level
	/// 0 gives -1 clamped to 0 so 10.
	/// </summary>
	public int GetScaledTarget( int lLevel )
	{
		return m_ScalingTarget[ Mathf.Clamp( Mathf.FloorToInt( (lLevel-1) / 5f), 0, m_ScalingTarget.Length-1 ) ];
	}

	/// <summary>
	/// Short is worth 1, Medium 2, Long 3 and Rare 1. Any other value also returns 1.
	/// </summary>
	public int GetPoints()
	{
		switch( m_MissionType )
		{
		case EMissionType.Short:
			return 1;
		case EMissionType.Medium:
			return 2;
		case EMissionType.Long:
			return 3;
		case EMissionType.Rare:
			return 1;
		}
		return 1;
	}

	public void ForceComplete()
	{
		m_Counter = GetScaledTarget();
		if( !IsComplete() )
		{
			CheckForCompletion();
		}
	}

	/// <summary>
	/// Skips completed missions and zero increments. For k_skateboardNoCrash the value counts only
	/// if StartSkateboard has set the flag, and the flag is then cleared, so one ride counts at
	/// most once. With a target of 10, a counter of 8 and inc 5, the counter is clamped to 10 and
	/// the mission completes.
	/// </summary>
	internal void IncrementMissionScore( int inc )
	{
		if( m_Complete || inc == 0 )
		{
			return;
		}
		if( m_ObjectiveType == EObjectiveType.k_skateboardNoCrash )
		{
			if( m_TimerStarted )
			{
				m_Counter += inc;
			}
			m_TimerStarted = false;
		}
		else
		{
			m_Counter += inc;
		}

		m_Counter = Mathf.Min( m_Counter, GetScaledTarget() );

		SingletonMonoBehaviour<MissionManager>.Instance.SaveActiveMissionGroups(false);
		CheckForCompletion();
	}

	/// <summary>
	/// Counts only when the used pickup equals m_Param2. The clamp, the save and the completion
	/// check still run when the pickup does not match.
	/// </summary>
	internal void UsedPickup( ePickups pickupType, int inc )
	{
		if( m_Complete || inc == 0 )
		{
			return;
		}
		if( m_Param2 == (int)pickupType )
		{
			m_Counter += inc;
		}
		m_Counter = Mathf.Min( m_Counter, GetScaledTarget() );

		SingletonMonoBehaviour<MissionManager>.Instance.SaveActiveMissionGroups(false);
		CheckForCompletion();
	}

	/// <summary>
	/// Keeps the best combo rather than a sum. With a counter of 4, a combo of 3 is ignored. A
	/// combo of 7 with a target of 6 stores 6.
	/// </summary>
	public void SetGrindComboMax( int combo )
	{
		if( m_Complete || combo <= m_Counter )
		{
			return;
		}
		m_Counter = Mathf.Min( combo, GetScaledTarget());

		SingletonMonoBehaviour<MissionManager>.Instance.SaveActiveMissionGroups( false );
		CheckForCompletion();

	}


	public void StartTimedMission()
	{
		if( m_ObjectiveType == EObjectiveType.k_runInSameLane )
		{
			m_TimerStarted = true;
		}
	}

	public void StopTimedMission()
	{
		if( m_ObjectiveType == EObjectiveType.k_runInSameLane )
		{
			m_TimerStarted = false;
		}
	}

	public void ResetTimedMission()
	{
		if( m_ObjectiveType == EObjectiveType.k_runInSameLane )
		{
			m_Counter = 0;
		}
	}

	/// <summary>
	/// Adds elapsed frame time while the flag is set. The flag is excluded for k_skateboardNoCrash
	/// because there it only permits an increment. The counter is not clamped here, so it can pass
	/// the target.
	/// </summary>
	internal void UpdateTimedMission()
	{
		if( m_Complete )
		{
			return;
		}

		if( m_TimerStarted && m_ObjectiveType != EObjectiveType.k_skateboardNoCrash )
		{
			m_Counter += Time.deltaTime;
			SingletonMonoBehaviour<MissionManager>.Instance.SaveActiveMissionGroups(false);
			CheckForCompletion();
		}
	}


	/// <summary>
	/// IsComplete also becomes true once the counter reaches the target. Setting m_Complete after
	/// the toast makes sure the toast is pushed only once.
	/// </summary>
	void CheckForCompletion()
	{
		//We have just completed a mission
		if( IsComplete() && !m_Complete )
		{
			PushToast();
			m_Complete = true;
		}
	}

	public void PushToast()
	{
		ToastMessageData lData;
		// The progress value is cut to an int, so 4.7 seconds shows as 4.
		lData = ToastMessageData.CreateMessage( GetMissionText(),
											GetSpriteName(),
											info:		null,
											onClick:	null,
											context:	null,
											controlMax:	GetScaledTarget(),
											controlValue: (int)m_Counter);
		SingletonMonoBehaviour<ToastManager>.Instance.QueueToast( lData );
	}

	/// <summary>
	/// Compares against the level-1 target.
	/// </summary>
	internal bool IsComplete()
	{
		return m_Counter >= GetScaledTarget() || m_Complete;
	}
	
	/// <summary>
	/// A completed mission returns 0, and k_grindCombo always returns target minus counter.
	/// One-session missions outside a session return the full target, because their progress does
	/// not carry across runs. With a target of 10 and a counter of 3, a multi-session mission
	/// returns 7, while a one-session mission called with inSession false returns 10.
	/// </summary>
	public int GetRemain( bool inSession=false )
	{
		if( m_Complete )
			return 0;
		if( m_ObjectiveType == EObjectiveType.k_grindCombo )
		{
			return GetScaledTarget() - (int)m_Counter;
		}
		else if( m_MissionLength == EMissionLength.k_multipleSessions || inSession )
		{
			return (GetScaledTarget() - (int)m_Counter);
		}
		else if( !m_Complete )
		{
			return GetScaledTarget();
		}

		return 0;
	}

	/// <summary>
	/// The stored value is a remaining amount, turned back into a counter as target minus value,
	/// which is the reverse of GetRemain. A target of 50 and a value of 20 give 30.
	/// </summary>
	public void SetFromUserStore( int value, bool complete )
	{
		if( m_MissionLength == EMissionLength.k_oneSession )
		{
			m_Counter = 0;
		}
		m_Counter = GetScaledTarget() - value;
		m_Complete = complete;
	}
	
	/// <summary>
	/// Completed missions keep their counter. ResetMission below clears both the counter and the
	/// flag.
	/// </summary>
	internal void ResetProgress()
	{
		if( !m_Complete )
		{
			m_Counter = 0;
		}
	}

	public void ResetMission()
	{
		m_Counter = 0;
		m_Complete = false;
	}
	
	/// <summary>
	/// Marks the mission complete directly, so no toast is queued.
	/// </summary>
	internal void SkipMission()
	{
		m_Complete = true;
		m_Counter = GetScaledTarget();
	}
	
	internal void StartSkateboard()
	{
		m_TimerStarted = true;
	}
	
	internal void CancelSkateboard()
	{
		m_TimerStarted = false;
	}
	
	/// <summary>
	/// Builds a localisation key and formats it with the level-1 target as {0}. For a specific
	/// pickup, the localised pickup name is added as {1}.
	/// </summary>
	public string GetMissionText()
	{
		string missionText = "Null";
		string missionParam2 = null;
		switch( m_ObjectiveType )
		{
			case EObjectiveType.k_useSkateboards:
				missionText = "Missions_UseSkateboard";
				break;
			case EObjectiveType.k_completeDailyChallenge:
				missionText = "Missions_DailyChallenge";
				break;
			case EObjectiveType.k_jump:
				missionText = "Missions_Jump";
				break;
			case EObjectiveType.k_runInSameLane:
				missionText = "Missions_StaySameLane";
				break;
			case EObjectiveType.k_softHitObstacle:
				missionText = "Missions_BumpInto";
				break;
			case EObjectiveType.k_collectPoints:
				missionText = "Missions_ScorePoints";
				break;
			case EObjectiveType.k_collectCoins:
				missionText = "Missions_CollectCoins";
				break;
			case EObjectiveType.k_collectPickups:
				missionText = "Missions_PickupPowerups";
				break;
			case EObjectiveType.k_collectSpeficicPickup:
				missionText = "Missions_PickupSpecificPowerup";
				ePickups pickup = (ePickups)m_Param2;
				missionParam2 =  SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(pickup.ToString());
				break;
			case EObjectiveType.k_roll:
				missionText = "Missions_RollInLane";
				break;
			case EObjectiveType.k_skateboardNoCrash: 
				missionText = "Missions_SkateboardNoCrash";
				break;
			case EObjectiveType.k_coinMagnet:
				missionText = "Missions_CoinsWithMagnet";
				break;
			case EObjectiveType.k_buyMysteryBox:
				missionText = "Missions_BuyMysteryBox";
				break;
			case EObjectiveType.k_spendCoins:
				missionText = "Missions_SpendCoins";
				break;
			case EObjectiveType.k_triggerRevivals:
				missionText = "Missions_TriggerRevival";
				break;
			case EObjectiveType.k_boostStart:
				missionText = "Missions_BoostStart";
				break;
			case EObjectiveType.k_grindDistance:
				missionText = "Missions_GrindDistance";
				break;
			case EObjectiveType.k_grindCombo:
				missionText = "Missions_GrindCombo";
				break;
			case EObjectiveType.k_flyThroughRings:
				missionText = "Missions_FlyThroughRings";
				break;
			case EObjectiveType.k_sendGifts:
				missionText = "Missions_SendGiftBox";
				break;
			case EObjectiveType.k_collectFriendCoins:
				missionText = "Missions_CollectFriendCoins";
				break;
			case EObjectiveType.k_pokeFriends:
				missionText = "Missions_PokeFriends";
				break;
			case EObjectiveType.k_jumpSmallObstacles:
				missionText = "Missions_JumpObstacles";	
				break;
			case EObjectiveType.k_duckSmallObstacles:
				missionText = "Missions_DuckObstacles";
				break;
			case EObjectiveType.k_findHiddenRoutes:
				missionText = "Missions_FindHiddenRoutes";
				break;
			case EObjectiveType.k_noCoinsDistance:
				missionText = "Missions_CollectNoCoins";
				break;
			case EObjectiveType.k_tripOver:
				missionText = "Missions_SoftKnock";
				break;

			default:
				Debug.Log("Mission without text description");
				break;
		}

		// One-session missions use a separate key, so k_jump becomes "Missions_JumpOneRun".
		// k_noCoinsDistance is the only objective that keeps its base key.
		if (m_MissionLength == EMissionLength.k_oneSession && m_ObjectiveType != EObjectiveType.k_noCoinsDistance)
		{
			missionText += "OneRun";
		}

		if (missionParam2 != null)
			return string.Format( SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(missionText), GetScaledTarget(), missionParam2 );
		return string.Format( SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(missionText), GetScaledTarget() );
	}

	public string GetSpriteName()
	{

		switch( m_ObjectiveType )
		{
			case EObjectiveType.k_useSkateboards:
			case EObjectiveType.k_skateboardNoCrash:
				return "Icon_Graphic_Skateboard";

			case EObjectiveType.k_completeDailyChallenge:
				return "Icon_DailyChallenge";

			case EObjectiveType.k_collectPoints:
				return "Icon_Graphic_Score";

			case EObjectiveType.k_noCoinsDistance:
				return "Icon_Graphic_NoCoins";

			case EObjectiveType.k_collectCoins:
			case EObjectiveType.k_spendCoins:
			case EObjectiveType.k_collectFriendCoins:
				return "Icon_Graphic_Coin";

			case EObjectiveType.k_grindDistance:
			case EObjectiveType.k_grindCombo:
				return "Icon_Graphic_Grind";

			case EObjectiveType.k_flyThroughRings:
				return "Icon_Graphic_Rocket";

			case EObjectiveType.k_sendGifts:
				return "Icon_Graphic_Gift";

			case EObjectiveType.k_pokeFriends:
				return "Icon_Facebook";

			// The icon depends on which pickup m_Param2 names. Any pickup not listed gets the
			// fallback icon.
			case EObjectiveType.k_collectSpeficicPickup:
				switch( (ePickups)m_Param2 )
				{
					case ePickups.Magnet:
						return "Icon_Graphic_Magnet";
					case ePickups.Rocket:
						return "Icon_Graphic_Rocket";
					case ePickups.ScoreMultiplier:
						return "Icon_Graphic_ScoreMultiplier";
					case ePickups.CoinMultiplier:
						return "Icon_Graphic_CoinMultiplier";
					case ePickups.DoubleJump:
						return "Icon_Graphic_DoubleJump";
					case ePickups.CoinJump:
						return "Icon_Graphic_CoinJump";
					default:
						return "Icon_No_Off";
				}

			case EObjectiveType.k_collectPickups:
			case EObjectiveType.k_coinMagnet:
				return "Icon_Graphic_Magnet";
				
			case EObjectiveType.k_tripOver:
				return "Icon_Graphic_Trip";

			case EObjectiveType.k_jump:
			case EObjectiveType.k_jumpSmallObstacles:
				return "Icon_Graphic_Jump";

			case EObjectiveType.k_roll:
			case EObjectiveType.k_duckSmallObstacles:
				return "Icon_Graphic_Duck";

			case EObjectiveType.k_findHiddenRoutes:
				return "Icon_Graphic_HiddenRoute"; 
			case EObjectiveType.k_buyMysteryBox:
				return "Icon_Graphic_MysteryBox";

			case EObjectiveType.k_boostStart:
				return "Icon_Graphic_Rocket";

			case EObjectiveType.k_runInSameLane:
				return "Icon_Graphic_Time";

			// These two objectives fall through to the default fallback icon.
			case EObjectiveType.k_triggerRevivals:
			case EObjectiveType.k_softHitObstacle:

			default:
				return "Icon_No_Off";
		}
	}
}

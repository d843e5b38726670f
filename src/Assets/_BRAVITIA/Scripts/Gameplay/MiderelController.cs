/*
 * Runs the player character in an endless runner. Each frame where the game controller reports
 * Endless and the state is neither Stopped nor Damaged, Update buffers swipe input, eases driving
 * speed and adds distance. It then runs a per-state motion step that applies jump physics,
 * sphere-casts for the floor and interpolates lanes before writing all transforms. LateUpdate then
 * capsule-casts ahead to fire obstacle and trigger handling. The single m_State field gates which
 * steps run, and SetState always clears buffered input between leaving and entering a state.
 * Pickup callbacks, tagged triggers and obstacle hits switch skateboard, grind, boost, tunnel and
 * chase modes, and these modes pick animation clip prefixes, movement audio and camera behaviours.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using BrivaRo.Metrics;

/// <summary>
/// Other code and this class reach the single live instance through
/// SingletonMonoBehaviour&lt;MiderelController&gt;.Instance.
/// </summary>
public class MiderelController : SingletonMonoBehaviour<MiderelController>
{
	/// <summary>
	/// HasRespawnPoint rejects a stored respawn point whose unscaled distance lies more than this
	/// many units beyond the current unscaled distance.
	/// </summary>
	public const float kMaxRespawnDistanceUnscaled = 200.0f;

	/// <summary>
	/// Running and Boss are the only states in which jumping, ducking and swipe lane changes are
	/// consumed. Stopped and Damaged make GameRunning false, so Update, LateUpdate and FixedUpdate
	/// skip all gameplay work.
	/// </summary>
	public enum eState
	{
		Stopped,
		Running,
		SkateboardStart,
		Skateboard,
		SkateboardEnd,
		Tricks,
		Boss,
		Damaged,
		Animation
	}

	/// <summary>
	/// StartBoost also makes DistanceScale return m_BoostStartDistanceMultiplier. RocketBoost makes
	/// UpdateDriving steer m_DrivingVelocity towards m_RocketBoostSpeed from either side.
	/// </summary>
	public enum eBoostState
	{
		None,
		StartBoost,
		RocketBoost
	}

	/// <summary>
	/// AnimationName joins the value's ToString with a clip name, so Board plus "Cycle" becomes
	/// "Board_Cycle". Renaming a member therefore changes every clip name looked up for it.
	/// </summary>
	public enum eAnimationPrefix
	{
		Board,
		Grind,
		OnFoot,
		RailOnFoot,
		Sliding,
		Wingsuit,
		Outfits,
		SpringBoots,
		Magazine,
	}

	/// <summary>
	/// Off stops swipe input from being buffered. Invert swaps left and right swipes, and
	/// UpdateCollisionObsticle rotates the capsule offsets by 180 degrees around Y.
	/// </summary>
	public enum eControlState
	{
		Off,
		Normal,
		Invert
	}

	/// <summary>
	/// If ObstacleHit ends with any value other than None, it logs a death metric and enters the
	/// Damaged state.
	/// </summary>
	public enum eDamageState
	{
		None,
		Generic,
		Trample,
		Splat
	}

	/// <summary>
	/// The setter keeps the skateboard model, looping movement audio and board trail in step with
	/// the chosen prefix. Assigning the same value again still restarts Board and Grind audio,
	/// because MovementAudioChange stops and replays the clip.
	/// </summary>
	public eAnimationPrefix AnimationPrefix
	{
		get
		{
			return m_AnimationPrefix;
		}

		set
		{
			m_AnimationPrefix = value;

			bool _TrailState = false;

			if(m_SkateboardRoot != null)
			{
				// The getter returns the field assigned just above, so this switch and the audio
				// switch below see the stored value. For OnFoot that may already have been
				// rewritten to SpringBoots.
				switch (AnimationPrefix)
				{
					case eAnimationPrefix.Board:
						_TrailState = true;
						m_SkateboardRoot.SetActive(true);
						break;

					case eAnimationPrefix.OnFoot:
						// While the double jump pickup runs, a request for OnFoot is stored as
						// SpringBoots. The audio switch below then takes the SpringBoots case and
						// stops movement audio, the same result OnFoot would give.
						if (SingletonMonoBehaviour<PickupManager>.Instance.DoubleJump)
						{
							m_AnimationPrefix = eAnimationPrefix.SpringBoots;
						}

						m_SkateboardRoot.SetActive(false);
						break;

					case eAnimationPrefix.RailOnFoot:
					case eAnimationPrefix.Sliding:
					case eAnimationPrefix.Wingsuit:
					case eAnimationPrefix.SpringBoots:
						m_SkateboardRoot.SetActive(false);
						break;

					case eAnimationPrefix.Grind:
					case eAnimationPrefix.Outfits:
						m_SkateboardRoot.SetActive(true);
						break;
				}

				// Board and Grind start their own looping clip, and MovementAudioChange stops the
				// previous one first. Magazine matches no case in either switch, so the model
				// visibility and audio stay as they were, while the trail below is stopped.
				switch (AnimationPrefix)
				{
					case eAnimationPrefix.Board:
						MovementAudioChange(m_AudioSkateboardMove);
						break;
					case eAnimationPrefix.Grind:
						MovementAudioChange(m_AudioSkateboardGrind);
						break;
					case eAnimationPrefix.OnFoot:
					case eAnimationPrefix.RailOnFoot:
					case eAnimationPrefix.Sliding:
					case eAnimationPrefix.Wingsuit:
					case eAnimationPrefix.Outfits:
					case eAnimationPrefix.SpringBoots:
						MovementAudioStop();
						break;
				}
			}
			
			// This check runs even when no skateboard root is assigned. _TrailState can only be
			// true for Board, so the trail stops for every other prefix.
			if(TrailEmitter != null)
			{
				if (_TrailState)
				{
					TrailEmitter.Play();
				}
				else
				{
					TrailEmitter.Stop();
				}
			}

		}
	}

	/// <summary>
	/// m_LaneSwitchingProgress holds the seconds left in a switch and counts down from
	/// SwitchLaneSpeed, so this maps it to a 0..1 completed fraction. Example: duration 0.3 and
	/// 0.15 left gives 1 - 0.15/0.3 = 0.5. SwitchLaneSpeed is recomputed from the current speed on
	/// every read.
	/// </summary>
	public float LaneSwitchingProgress
	{
		get
		{
			return 1.0f - (1.0f / SwitchLaneSpeed * m_LaneSwitchingProgress);
		}
	}

	/// <summary>
	/// Advance uses this eased fraction to Lerp between lane positions and to sample the
	/// lane-change rotation curves.
	/// </summary>
	public float LaneSwitchingProgressCurve
	{
		get
		{
			return m_LaneChangePositionCurve.Evaluate(LaneSwitchingProgress);
		}
	}

	/// <summary>
	/// This is the lane being moved towards, set from m_CurrentLanePosition plus or minus
	/// m_LaneWidth when a switch starts.
	/// </summary>
	public Vector3 PrimaryLanePosition
	{
		get
		{
			return m_NextLanePosition;
		}
	}

	public Vector3 InterpolatedLanePosition
	{
		get
		{
			return m_InterpolatedLanePosition;
		}
	}

	public Quaternion InterpolatedLaneOrientation
	{
		get
		{
			return m_InterpolatedLaneOrientation;
		}
	}

	public Vector3 FloorPosition
	{
		get
		{
			return m_FloorPosition;
		}
	}

	public float Distance
	{
		get
		{
			return m_Distance;
		}
	}

	public float DistanceUnscaled
	{
		get
		{
			return m_DistanceUnscaled;
		}
	}

	/// <summary>
	/// With the default multiplier 4, each unit travelled during a start boost adds 4 to Distance
	/// and 1 to DistanceUnscaled.
	/// </summary>
	public float DistanceScale
	{
		get
		{
			return m_BoostState == eBoostState.StartBoost ? m_BoostStartDistanceMultiplier : 1.0f;
		}
	}

	/// <summary>
	/// Gives seconds per sample, for example 1/30 ≈ 0.0333 at the default 30 samples per second.
	/// </summary>
	public float m_JumpCurveSampleTimestep
	{
		get
		{
			return 1.0f / m_JumpCurveSampleFPS;
		}
	}

	/// <summary>
	/// Converts seconds since a sky-coin jump began into time on m_SkyCoinsJumpArc, so the whole
	/// curve plays over m_SkyCoinsJumpDuration. Example: last key at 1.0 and duration 2 give 0.5,
	/// so one second in samples the curve at 0.5. The curve needs at least one key.
	/// </summary>
	public float SkyCoinJumpTimeScale
	{
		get
		{
			return m_SkyCoinsJumpArc[m_SkyCoinsJumpArc.length - 1].time / m_SkyCoinsJumpDuration;
		}
	}

	public bool MaySwitchLane
	{
		get
		{
			return (m_State == eState.Running || m_State == eState.Boss);
		}
	}

	public eBoostState BoostState
	{
		get
		{
			return m_BoostState;
		}
	}

	public bool IsTutorialState
	{
		get
		{
			return m_TutorialState;
		}
	}

	public bool UsingSkateboard
	{
		get
		{
			return m_SkateboardState;
		}
	}

	/// <summary>
	/// Despite the Get in its name, this private property is both read and written, including from
	/// state changes and trigger handling.
	/// </summary>
	private bool GetDuckingState
	{
		get
		{
			return m_DuckingState;
		}
		set
		{
			m_DuckingState = value;
		}
	}

	public int SuperMysteryBoxesCollected
	{
		get;
		set;
	}
	public int MysteryBoxesCollected
	{
		get;
		set;
	}
	public int GiftBoxesCollected
	{
		get;
		set;
	}

	/// <summary>
	/// The base manual window is scaled by the outfit power factor. Example: 0.5 with a factor of 2
	/// gives one second.
	/// </summary>
	public float ManualTime
	{
		get
		{
			return m_ManualTime * SingletonMonoBehaviour<OutfitPowerManager>.Instance.ManualPower();
		}
	}

	/// <summary>
	/// Gives the fraction of the manual window still left, which feeds the HUD manual bar. Example:
	/// ManualTime 0.5 and m_ManualTimer 0.25 give 0.5.
	/// </summary>
	public float ManualTimeNomralised
	{
		get
		{
			return (1.0f / ManualTime) * m_ManualTimer;
		}
	}

	public Collider DamageCollider
	{
		get
		{
			return m_DamageCollider;
		}
	}

	/// <summary>
	/// Assigning an emitter stops it straight away, so a new trail stays off until AnimationPrefix
	/// is next set to Board.
	/// </summary>
	public ParticleSystem TrailEmitter
	{
		get
		{
			return m_TrailEmitter;
		}
		set
		{
			m_TrailEmitter = value;

			if (m_TrailEmitter != null)
			{
				m_TrailEmitter.Stop();
			}
			else
			{
				m_TrailEmitter = null;
			}
		}
	}

    /// <summary>
    /// This is the target speed that UpdateDriving eases m_DrivingVelocity towards. On a skateboard
    /// the outfit speed boost is added and the result clamped to 0..m_MaxVelocity. Example: set 25
    /// with boost 3 gives 28, and boost 8 gives 30. The debug top-speed flag replaces any value
    /// with the maximum.
    /// </summary>
    public float CurrentVelocity
    {
        get
        {
            return m_CurrentVelocity;
        }
        set
        {
            if (m_DebugTopSpeed)
            {
                m_CurrentVelocity = m_MaxVelocity;
            }
            else
            {
                m_CurrentVelocity = value;

                if (m_SkateboardState)
                {
                    m_CurrentVelocity = Mathf.Clamp(m_CurrentVelocity + SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerValue(eSkateboardPower.SpeedBoost), 0, m_MaxVelocity);
                }
            }

        }
    }

	public float OverrideVelocty
	{
		get
		{
			return m_StartBoost_TargetVelocity;
		}
	}

	public float DrivingVelocity
	{
		get
		{
			return m_DrivingVelocity;
		}
	}

	/// <summary>
	/// Gives the distance travelled this frame. It drives Advance and the grind and air counters,
	/// and is zero while the debug advance flag is set.
	/// </summary>
	public float DrivingVelocityDelta
	{
		get
		{
			if (!m_DebugAdvance)
			{
				return m_DrivingVelocity * Time.deltaTime;
			}

			return 0.0f;
		}
	}

    /// <summary>
    /// Places the target speed between m_MinVelocity and m_MaxVelocity, clamped to 0..1. Example:
    /// min 16, max 30, current 23 gives 1 - 7/14 = 0.5. Speeds below the minimum give 0.
    /// </summary>
    public float NormalisedSpeed
    {
        get
        {
            return Mathf.Clamp01(1.0f - ((m_MaxVelocity - m_CurrentVelocity) / (m_MaxVelocity - m_MinVelocity)));
        }
    }

	/// <summary>
	/// This is the duration in seconds of one lane switch. The Max values are smaller than the Min
	/// values, so faster running means quicker switches. m_groundSwipe, recorded when the switch
	/// starts, chooses the ground or air pair for the whole switch. Example: on the ground with the
	/// curve returning 0.5, Lerp(0.3, 0.2, 0.5) = 0.25 seconds.
	/// </summary>
	public float SwitchLaneSpeed
	{
		get
		{
			if (m_groundSwipe)
			{
				return Mathf.Lerp(m_SwitchLaneSpeedGroundMin, m_SwitchLaneSpeedGroundMax, m_SwitchLaneVelocityCurve.Evaluate(NormalisedSpeed));
			}
			
			return Mathf.Lerp(m_SwitchLaneSpeedAirMin, m_SwitchLaneSpeedAirMax, m_SwitchLaneVelocityCurve.Evaluate(NormalisedSpeed));
		}
	}

	public int NearMisses
	{
		get
		{
			return m_NearMisses;
		}
	}

	/// <summary>
	/// m_AirTime grows by DrivingVelocityDelta while airborne, so this integer counts distance
	/// units covered in the air, truncated.
	/// </summary>
	public int AirTime
	{
		get
		{
			return (int)m_AirTime;
		}
	}

	/// <summary>
	/// Seconds spent grinding on rails or walls, truncated to an int.
	/// </summary>
	public int GrindTime
	{
		get
		{
			return (int)m_GrindTime;
		}
	}

	/// <summary>
	/// The grind distance is scaled and truncated before the combo multiplies it. Example: distance
	/// 12.7 and base 2 give 25, and combo 3 gives 75.
	/// </summary>
	public int SubGrindComboScore
	{
		get
		{
			return (int)(m_GrindDistance * m_GrindDistanceBaseMultiplier) * m_GrindRailCombo;
		}
	}

	public int GrindComboSessionMax
	{
		get;
		set;
	}

	/// <summary>
	/// True throughout Boss, and in Running only while the prefix is exactly OnFoot, so SpringBoots
	/// and RailOnFoot count as false.
	/// </summary>
	public bool ScyllaChase
	{
		get
		{
			switch (m_State)
			{
				case eState.Running:
					return AnimationPrefix == eAnimationPrefix.OnFoot;
				case eState.Boss:
					return true;
			}

			return false;
		}
	}

	public PickupManager.PickupHandler SkateboardPickupHandler
	{
		get
		{
			return m_SkateboardPickupHandler;
		}
	}

	public float SlowDownTime
	{
		get
		{
			return m_SlowDownTime;
		}
		// Storing the reciprocal lets Update turn remaining time into a fraction that runs from 1
		// down to 0. Example: set 2 gives delta 0.5, and after 0.5 unscaled seconds m_SlowCurve is
		// sampled at 1.5 × 0.5 = 0.75.
		set
		{
			m_SlowDownTime = value;

			m_SlowDownDelta = 1.0f / m_SlowDownTime;
		}
	}

	public eControlState ControlState
	{
		get
		{
			return m_ControlState;
		}
		set
		{
			m_ControlState = value;
		}
	}

	public eState MiderelState
	{
		get
		{
			return m_State;
		}
	}

	/// <summary>
	/// Every per-frame gameplay step checks this, so it stops running when the game controller
	/// leaves Endless or the state becomes Stopped or Damaged.
	/// </summary>
	public bool GameRunning
	{
		get
		{
			return m_GameController.state == GameController.State.Endless && m_State != eState.Stopped && m_State != eState.Damaged;
		}
	}

	public bool SessionScoreBoostActive
	{
		get
		{
			return m_sessionScoreBoost > 0;
		}
	}

	/// <summary>
	/// A stored value of -1 means the multiplier has not yet been read from the "ScoreMultiplier"
	/// user setting, and a missing setting loads as 1. The result adds the session boost and
	/// doubles while the score pickup is active. Example: stored 3, boost 2 and pickup active give
	/// (3 + 2) × 2 = 10.
	/// </summary>
	public int CurrentScoreMultiplier
    {
		get
		{
			if (m_currentScoreMultiplier == -1)
			{
				int multiplier;
				if (SingletonMonoBehaviour<User>.Instance.GetSetting("ScoreMultiplier", out multiplier) == false)
				{
					m_currentScoreMultiplier = 1;
				}
				else
				{
					m_currentScoreMultiplier = multiplier;
				}
			}

			int		scorePickupMultplier = m_scoreMultiplierPickupActive ? 2 : 1;
            return (m_currentScoreMultiplier + m_sessionScoreBoost) * scorePickupMultplier;
        }
	}

	/// <summary>
	/// Uses the same lazy load as CurrentScoreMultiplier but returns only the stored part. The
	/// setter compares the unclamped value to the current one, clamps it to m_maxScoreMultiplier,
	/// saves it, and writes the full effective multiplier to the HUD label.
	/// </summary>
	public int CurrentScoreMultiplierRaw
	{
		get
		{
			if (m_currentScoreMultiplier == -1)
			{
				int multiplier;
				if (SingletonMonoBehaviour<User>.Instance.GetSetting("ScoreMultiplier", out multiplier) == false)
				{
					m_currentScoreMultiplier = 1;
				}
				else
				{
					m_currentScoreMultiplier = multiplier;
				}
			}
			return m_currentScoreMultiplier;
		}
		set
		{
			if (value == m_currentScoreMultiplier)
			{
				return;
			}
			value = Mathf.Min(value, m_maxScoreMultiplier);

            SingletonMonoBehaviour<User>.Instance.SetSetting("ScoreMultiplier", value);
            m_currentScoreMultiplier = value;
            SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel ScoreMultiplier").text = "x" + ((m_currentScoreMultiplier + m_sessionScoreBoost) * (m_scoreMultiplierPickupActive ? 2 : 1)).ToString();
		}
	}

	public Transform SkateboardRootTransform
	{
		get
		{
			return m_SkateboardRootTransform;
		}
	}

	public GameObject SkateboardRoot
	{
		get
		{
			return m_SkateboardRoot;
		}
		// The Transform is cached here for the movement-audio roll checks in Update. Assigning
		// null throws when GetComponent is called on it.
		set
		{
			m_SkateboardRoot = value;
			m_SkateboardRootTransform = m_SkateboardRoot.GetComponent<Transform>();
		}
	}

	public Transform SkateboardTransform
	{
		get
		{
			return m_SkateboardTransform;
		}
	}

	public GameObject Skateboard
	{
		get
		{
			return m_Skateboard;
		}
		// The Transform is cached as soon as the board object is assigned, so the value must not
		// be null.
		set
		{
			m_Skateboard = value;
			m_SkateboardTransform = m_Skateboard.GetComponent<Transform>();
		}
	}

	/// <summary>
	/// Adds to the boost that CurrentScoreMultiplier includes. The HUD label is not refreshed here,
	/// only when a multiplier value is next written to it.
	/// </summary>
	public void IncrementSessionScoreMultiplier(int inc)
	{
		m_sessionScoreBoost = (m_sessionScoreBoost + inc);
	}

	public void ResetSessionScoreMultipler()
	{
		m_sessionScoreBoost = 0;
	}

	public Collider DefaultTutorialCollier
	{
		get
		{
			return m_DefaultTutorialRespawn;
		}
		// A null value is refused with an error log, and the previous collider stays set.
		set
		{
			if(value == null)
			{
				Debug.LogError("Unable to set default tutorial collider as null.");
				return;
			}
			m_DefaultTutorialRespawn = value;
		}
	}

    /// <summary>
    /// PlayAnimationCurve stores this callback and UpdateMotion calls it once when the curve
    /// finishes.
    /// </summary>
    public delegate void BasicCallback();

    /// <summary>
    /// Serializable so that m_TrickList entries can be edited in the inspector.
    /// </summary>
    [Serializable]
    public class TrickDetails
	{
		public int[] m_Directions = null;
		public int m_Points = 0;
		public int m_Difficulty = 0;
	}

    /// <summary>
    /// TryGetCutsceneType overwrites this when ObstacleHit records damage, and Car remains until
    /// then.
    /// </summary>
    private eCollisionCutsceneType m_DamageCollisionCutsceneType = eCollisionCutsceneType.Car;

	/// <summary>
	/// UpdatePositions places m_MiderelTransformRoot at the interpolated lane position and gives
	/// m_MiderelTransform the local jump and pipe offset. It moves m_FloorTransform to the lane
	/// position raised by the camera height.
	/// </summary>
	[Header("~ Transforms ~")]
	public Transform m_MiderelTransformRoot = null;
	public Transform m_MiderelTransform = null;
	public Transform m_MiderelCollisionTransform = null;
	public Transform m_FloorTransform = null;
	public Transform m_MiderelTransformTeleport = null;

	[Header("~ Character ~")]
	public Transform m_MiderelAnimationTransform = null;
	public Transform m_MiderelRigTransformRoot = null;
	public AnimationManager m_MiderelAnimationManager = null;

	private eAnimationPrefix m_AnimationPrefix = eAnimationPrefix.OnFoot;

	/// <summary>
	/// Each swipe moves the target lane by m_LaneWidth along X. The rotation maxima scale the yaw
	/// and roll curves sampled during a switch.
	/// </summary>
	[Header("~ Lane Change ~")]
	public float m_LaneWidth = 3.0f;
	public float m_LaneChangeYRotationMax = 85.0f;
	public float m_LaneChangeZRotationMax = 25.0f;

	/// <summary>
	/// Ground durations, in seconds, used at normalised speed 0 and 1. The second value is used at
	/// top speed and is the shorter one.
	/// </summary>
	public float m_SwitchLaneSpeedGroundMin = 0.3f;
	public float m_SwitchLaneSpeedGroundMax = 0.2f;

	/// <summary>
	/// Air durations, picked when the switch starts while airborne.
	/// </summary>
	public float m_SwitchLaneSpeedAirMin = 0.2f;
	public float m_SwitchLaneSpeedAirMax = 0.125f;

	public float m_MaxAdjacentLaneDistance = 4.0f;

    /// <summary>
    /// These size the sideways sphere cast in Advance, and the wall re-check after a wall jump,
    /// which detect walls and obstacles beside the lane being entered.
    /// </summary>
    public float m_LaneChangeRadius = 0.3f;
	public float m_LaneChangeLength = 3.0f;
	public float m_LaneChangeSize = 0.35f;
	public Vector3 m_LaneChangePosition = new Vector3(0.0f, 0.75f, 0.5f);

	/// <summary>
	/// m_groundSwipe records whether the current lane switch began on the ground, and it chooses
	/// SwitchLaneSpeed's ground or air durations.
	/// </summary>
	private bool m_OnGround = true;
	private bool m_groundSwipe = true;

	public float m_NearMissDistance = 1.6f;
	public float m_NearMissRadius = 0.3f;
	public int m_NearMissPoints = 100;

	[Header("~ Bonus ~")]
	public int m_SmashTheWitchBonus = 100;
	/// <summary>
	/// CurrentScoreMultiplierRaw's setter never stores a value above this.
	/// </summary>
	public int m_maxScoreMultiplier = 30;

	[Header("~ Jumping ~")]
	public float m_JumpForce = 46.0f;
	public float m_SwipeJumpForce = 30.0f;
	public float m_WallRideSwipeJumpForce = 20.0f;
	public float m_CoinJumpHeight = 22.0f;
	public float m_DoubleJumpForce = 50.0f;
	public float m_ThemeIntroJumpForce = 44.0f;
	public float m_SkyCoinsJumpDuration = 2.0f;
	public float m_SkyCoinsJumpHeight = 2.0f;
	/// <summary>
	/// Start multiplies this by m_Gravity to get m_GravityScale, the downward pull used all through
	/// the motion code.
	/// </summary>
	public float m_Mass = 3.36f;
	public float m_Drag = 0.9f;
	[Range(1.0f, 60.0f)]
	public float m_JumpCurveSampleFPS = 30.0f;
	/// <summary>
	/// When airborne, the camera height only follows upwards once the character is more than this
	/// far above it.
	/// </summary>
	public float m_CameraPushHeight = 3.2f;
	/// <summary>
	/// A jump still starts if it is pressed within this many seconds after running off an edge.
	/// </summary>
	public float m_JumpGraceTime = 0.15f;
	/// <summary>
	/// With double jump, m_JumpVelocity is held at m_GravityScale for this long at the apex, so the
	/// character hangs for that time.
	/// </summary>
	public float m_DoubleJumpHangTime = 0.15f;

    /// <summary>
    /// While in a tunnel with double jump or the board jump power, the local Y is capped at this
    /// height.
    /// </summary>
    public float m_TunnleHeight = 4.0f;

    [Header("~ Collision ~")]

	public float m_WalkableSphereRadius = 0.28f;

	[Header("~ CapsuleCast Collision ~")]
	public Vector3 m_CC_RootPos = new Vector3(0f, 0.3f, 0.15f);
	public Vector3 m_CC_StandPos = new Vector3(0f, 0.7f, 0.15f);
	public Vector3 m_CC_DuckPos = new Vector3(0f, 0.31f, 0.15f);
	public float m_CC_Radius = 0.28f;
	public float m_CC_Distance = 0.25f;

    [Header("~ Speed ~")]

	public float m_StartVelocity = 7.0f;
	public float m_MinVelocity = 16.0f;
	public float m_MaxVelocity = 30.0f;
	public float m_Acceleration = 3.0f;
	public float m_Deceleration = 16.0f;
    public float m_AccelerationBoost = 10.0f;
    public float m_DecelerationBoost = 16.0f;
    /// <summary>
    /// Any value of zero or more replaces the driving velocity each frame, and negative values
    /// disable the override.
    /// </summary>
    public float m_DebugVelocityOverride = -1.0f;
    public float m_RocketBoostSpeed = 30.0f;
	/// <summary>
	/// Each whole unit of scaled distance adds this to the UI score multiplier in Advance.
	/// </summary>
	public int m_DistanceScoreMultiplier = 1;
	public int m_GrindDistanceBaseMultiplier = 2;

	[Header("~ Boost Start ~")]

	public float m_BoostStartPeakVelocity = 60.0f;
	public float m_BoostStartAcceleration = 60.0f;
	public float m_BoostStartDeceleration = 8.0f;
	public float m_BoostStartBaseVelocity = 30.0f;
	public float m_BoostStartDistanceMultiplier = 4.0f;
	/// <summary>
	/// Seconds spent rising from the starting height to m_SkyCoins_Height when a boost begins.
	/// </summary>
	public float m_BoostIntroTime = 1.0f;
	public float m_SkyCoins_Height = 16.0f;

	/// <summary>
	/// SetBoostState uses this as the first start-boost target, but PickupCallback_BoostStart then
	/// overwrites the target with m_BoostStartPeakVelocity.
	/// </summary>
	private float m_BoostStartVelocity = 10.0f;

	[Header("~ Timers ~")]

	public float m_DuckingTime = 0.42f;
	public float m_SkateboardNotificationTime = 5.0f;
	public float m_HideParticleFillScreenTime = 0.15f;
	/// <summary>
	/// m_ManualTime is the base manual window. Grinding on a rail refills m_ManualTimer at
	/// m_ManualTimeRecharge seconds per second.
	/// </summary>
	public float m_ManualTime = 0.5f;
	public float m_ManualTimeRecharge = 0.01f;
	/// <summary>
	/// Base length of the chase window, which StartScyllaChase scales by outfit and board powers.
	/// </summary>
	public float m_ScyllaChaseTime = 0.5f;

	[Header("~ Objects ~")]

	public GameObject m_Reverb = null;
    public Animation m_RootAnimation = null;

    [Header("~ Particle Systems ~")]

	public ParticleSystem m_SlamEffect = null;
	public ParticleSystem m_SkateboardEffect = null;
	public ParticleSystem m_GrindEffect = null;
	public ParticleSystem m_DoubleJumpParticleEmitter = null;
	public ParticleSystem m_SkyCoinsEmitter = null;
	public ParticleSystem m_SpeedEmitter = null;

	public ParticleSystem[] m_TeleportEmitterStart = null;
	public ParticleSystem[] m_TeleportEmitterEnd = null;

	[Header("~ Curves ~")]

	public AnimationCurve m_SlowCurve = null;
	public AnimationCurve m_ThemeExitThemeCurve = null;
	public AnimationCurve m_ThemeExitBossCurve = null;
    public AnimationCurve m_SkyCoins_Curve = null;

    public AnimationCurve m_CoinJumpArc = null;
	public AnimationCurve m_CoinJumpCameraArc = null;
	public AnimationCurve m_SkyCoinsJumpArc = null;

	public AnimationCurve m_LaneChangePositionCurve = null;
	public AnimationCurve m_LaneChangeYRotationCurve = null;
	public AnimationCurve m_LaneChangeZRotationCurve = null;
	public AnimationCurve m_SwitchLaneVelocityCurve = null;

	[Header("~ Save Me Recovery ~")]

	public float m_SkateboardRecoveryTime = 1.5f;
	[Tooltip("When recovery is triggered, set Miderel's Driving velocity to a factor of the target, Current velocity/")]
	public float m_SkateboardRecoverySpeedFactor = 0.25f;

	/// <summary>
	/// PipeCurve scales tilt to X by m_PipeWidth, the floor curve to Y by m_PipeHeight, and the
	/// angle curve to Z roll by m_PipeAngle.
	/// </summary>
	public float m_PipeHeight = 3.5f;
	public float m_PipeAngle = 80.0f;
	public float m_PipeWidth = 4.0f;
	[Range(0.0f, 1.0f)]
    public float m_PipeTiltMax = 0.94f;
	[Range(0.0f, 1.0f)]
    public float m_PipeTiltSlideMax = 0.5f;
	public float m_PipeTiltSpeed = 0.05f;
	public float m_PipeRotationSpeed = 200.0f;
	public Vector3 m_TrailOffset = Vector3.zero;

    /// <summary>
    /// Serialized so the live target speed shows in the inspector. Game code sets it through the
    /// CurrentVelocity setter.
    /// </summary>
    [SerializeField]
    private float m_CurrentVelocity = 0.0f;

	/// <summary>
	/// Update polls these debug flags, performs the action once and clears them.
	/// </summary>
	public bool m_DebugTriggerBoostStart = false;

    [Header("~ Skateboard Mode ~")]

	public bool m_DebugTriggerSkateboardRecovery = false;
	public AnimationCurve m_Pipefloor = null;
	public AnimationCurve m_PipefloorAngle = null;

	[Header("~ Wall Ride ~")]

	public float m_WallrightHeightOffset = -0.65f;

	[Header("~ Sounds OnFoot ~")]
	public AudioPoolClip m_AudioJump = null;
	public AudioPoolClip m_AudioLand = null;
	public AudioPoolClip m_AudioSlam = null;
	public AudioPoolClip m_AudioDuck = null;
	public AudioPoolClip m_AudioDoubleJump = null;
	public AudioPoolClip m_AudioLaneSwap = null;
	public AudioPoolClip m_AudioRonaldoLand = null;
	public AudioPoolClip m_AudioRonaldoDuck = null;

	[Header("~ Sounds Skateboard ~")]
	public AudioPoolClip m_AudioSkateboardChange = null;
	public AudioPoolClip m_AudioSkateboardMove = null;
	public AudioPoolClip m_AudioSkateboardJump = null;
	public AudioPoolClip m_AudioSkateboardLand = null;
	public AudioPoolClip m_AudioSkateboardDuck = null;
	public AudioPoolClip m_AudioSkateboardSlam = null;
	public AudioPoolClip m_AudioSkateboardDoubleJump = null;
	public AudioPoolClip m_AudioSkateboardLaneSwap = null;

	[Header("~ Sounds Rail ~")]
	public AudioPoolClip m_AudioSkateboardLandRail = null;
	public AudioPoolClip m_AudioSkateboardGrind = null;
	public AudioPoolClip m_AudioSkateboardGrindLaneSwap = null;
	public AudioPoolClip m_AudioSkateboardGrindSlam = null;

	[Header("~ Sounds WingSuit ~")]
	public AudioPoolClip m_AudioWingSuitJump = null;

	[Header("~ Sounds All ~")]
	public AudioPoolClip m_AudioLaneBounce = null;
	public AudioPoolRandomClip m_AudioHit = null;

	[Header("~ Sounds Misc ~")]
	public AudioPoolClip m_AudioScoreIncrement = null;
	public AudioPoolClip m_AudioMultiplierIncrement = null;
	public AudioPoolClip m_AudioTeleport = null;

	[Header("~ Sounds GAmeOver ~")]
	public AudioPoolClip m_AudioGamOver_Caught = null;
	public AudioPoolClip m_AudioGamOver_Obstacle = null;
	public AudioPoolClip m_AudioGamOver_Vehicle = null;

	[Header("~ Tricks ~")]

	public TrickDetails[] m_TrickList = null;

	
	/// <summary>
	/// Cached in Start, so the GameRunning checks need Start to have run.
	/// </summary>
	private GameController m_GameController = null;

	//Controllers
	private int m_BufferedLaneSwitch = 0;
	private int m_CurrentLaneChangeDirection = 0;

	/// <summary>
	/// Input is buffered here until the state-specific step consumes it, so a swipe is not lost
	/// between frames.
	/// </summary>
	private bool m_BufferedJumping = false;
	private bool m_BufferedDucking = false;
	private bool m_BufferedSkateboard = false;

	//State Info
	private float m_StartBoost_TargetVelocity = 0.0f;
	private float m_StartBoost_CurrentAcceleration = 0.0f; //The Accel/Decel for the transition to Boost Velocity
	private float m_StartBoost_CurrentDecceleration = 0.0f;

	//Driving Info
	private float m_Distance = 0;
	private float m_DistanceUnscaled = 0;
	private float m_OldDistance = 0;

    /// <summary>
    /// Seconds left in the current lane switch. It counts down to 0 normally and back up to
    /// SwitchLaneSpeed while a switch is being cancelled.
    /// </summary>
    private float m_LaneSwitchingProgress = 0.0f;

    /// <summary>
    /// When set, Advance interpolates from this point rather than from the committed lane.
    /// ForceEarlyLaneSwitch sets it so a forced switch starts from wherever the character is.
    /// </summary>
    private Vector3? m_LanePositionOverride = null;
    /// <summary>
    /// m_CurrentLanePosition is the committed lane and m_NextLanePosition the target, and both
    /// advance in Z together. m_InterpolatedLanePosition is where the character is actually placed.
    /// </summary>
    private Vector3 m_NextLanePosition = Vector3.zero;
    private Vector3 m_CurrentLanePosition = Vector3.zero;
    private Vector3 m_InterpolatedLanePosition = Vector3.zero;

    private Quaternion m_InterpolatedLaneOrientation = Quaternion.identity;
    private Quaternion m_MiderelLaneSwitchOrientation = Quaternion.identity;
	/// <summary>
	/// True from the start of a switch until CompleteLaneSwitch or ClearLaneChange.
	/// </summary>
	private bool m_LaneChanging = false;

	private eState m_State = eState.Stopped;
	private eControlState m_ControlState = eControlState.Normal;

    private eDamageState m_DamageState = eDamageState.None;
    private Collider m_DamageCollider = null;

    private bool m_DuckingState = false;
	private bool m_SlammingState = false;
	private bool m_SkateboardState = false;
	private bool m_WallGrindState = false;

	private eBoostState m_BoostState = eBoostState.None;

	//Tutorial Stuff
	private bool m_TutorialState = false;
	private Collider m_DefaultTutorialRespawn = null;

	private bool m_ShockedState = false;
    private bool m_CoinJumpState = false;
	private bool m_SkyCoinJumpState = false;
    private bool m_GrindState = false;
	private bool m_GrindingState = false;
    private bool m_GrindManualState = false;

    private bool m_WallGrindSwap = false;

	//Driving Info
	private float m_DrivingVelocity = 0.0f;
	private float m_DuckingTimer = 0.0f;
	private bool m_DuckingEnd = false;
	private float m_JumpVelocity = 0.0f;
	private float m_CoinJumpStartY = 0.0f;
	private float m_SkyCoinJumpTimer = 0.0f;
	private float m_DoubleJumpTimer = 0.0f;
	private float m_RespawnDistanceUnscaled = 0.0f;
	private float m_RespawnDistanceScaled = 0.0f;
    private Vector3 m_RespawnPoint = Vector3.zero;

    //Collider
    private List<int> m_LastCollider = new List<int>();
    private List<int> m_NewCollider = new List<int>();

    /// <summary>
    /// Last frame's local Y, written by UpdatePositions. UpdateMotion compares against it to detect
    /// falling.
    /// </summary>
    private float m_YPos = 0.0f;
    /// <summary>
    /// m_GravityScale multiplies this by m_Mass.
    /// </summary>
    public const float m_Gravity = 9.8f;

    /// <summary>
    /// These buffers are shared by the floor, side and capsule casts. Each cast overwrites them, so
    /// results must be read before the next cast.
    /// </summary>
    private RaycastHit m_RaycastHit;
    private RaycastHit[] m_RaycastHitList = null;
    private Collider[] m_ColliderHitList1 = null;
    private Collider[] m_ColliderHitList2 = null;

    private Vector3 m_RaycastOffset0 = Vector3.zero;
    private Vector3 m_RaycastOffset1 = Vector3.zero;
	private Vector3 m_RaycastOffset2 = Vector3.zero;
	
	/// <summary>
	/// The group ID of the rail being ground. Touching a rail with a different non-empty ID raises
	/// the combo.
	/// </summary>
	private string m_GrindRailID = "";

    private Vector3 m_LaneSwipeDirection = Vector3.zero;

    private Vector3 m_OldCollisionTransform = Vector3.zero;

    private Vector3 m_OldMiderelTransform = Vector3.zero;

	/// <summary>
	/// Holds a camera behaviour requested while in tunnel or duck view. Leaving that view applies
	/// it, or m_CameraFollow when it is empty.
	/// </summary>
	private string m_CameraName = "";

	/// <summary>
	/// The default follow behaviour. The board speed-boost power switches it to "FollowSpeed" and
	/// back.
	/// </summary>
	private string m_CameraFollow = "Follow";
    
	private Vector3 m_MiderelPos;
    private Quaternion m_MiderelRot;

	//Miderel Rotations
	private float m_MiderelRotDestinationOld = 0;
	private float m_MiderelRotDestinationNew = 0;
	private float m_MiderelRotDestinationTime = 0;

    /// <summary>
    /// Applied to the capsule offsets when controls are inverted.
    /// </summary>
    private Quaternion m_MiderelBossRotation = Quaternion.Euler(0, 180, 0);

    private Vector3 m_FloorPosition;
    private Vector3 m_TeleportPosition;

    /// <summary>
    /// The height the floor transform, and so the camera rig, follows. It is smoothed separately
    /// from the character's Y.
    /// </summary>
    private float m_CameraHeight;
    private float m_Tilt;
    private float m_TiltPos;

    /// <summary>
    /// The looping source started by MovementAudioChange. Update rescales its volume each frame and
    /// MovementAudioStop releases it.
    /// </summary>
    private AudioSource m_MovementAudio = null;
    private AudioPoolClip m_MovementAudioPoolClip = null;

    /// <summary>
    /// Set when a knocker trigger forces a switch, and it blocks left and right swipes until
    /// ClearLaneChange runs.
    /// </summary>
    private bool m_KnockerActive = false;
	private bool m_TunnelView = false;
	private bool m_DuckView = false;

	private float m_SkateboardCooldown = 0.0f;

	private float m_SlowDownTime = 0.0f;
	private float m_SlowDownDelta = 0.0f;

	/// <summary>
	/// The unscaled time at which Update calls HideLaneItems. float.MaxValue means nothing is
	/// scheduled.
	/// </summary>
	private float m_HideItemsTime = float.MaxValue;

    private Vector3 m_IgnoreUpVector = new Vector3(1.0f, 0.0f, 1.0f);

	private float m_tFloorOffset = 0.0f;

    /// <summary>
    /// -1 means the stored multiplier has not been loaded yet. The session boost is added to it and
    /// resets per run through ResetSessionScoreMultipler.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt	m_currentScoreMultiplier = -1;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt	m_sessionScoreBoost = 0;
	private bool											m_scoreMultiplierPickupActive = false;

	private PickupManager.PickupHandler m_SkateboardPickupHandler = null;

    //PIPE TEMP
    private Quaternion m_tMiderelRotation;
    /// <summary>
    /// The character's yaw in degrees in pipe mode. It wraps at 360 while sliding.
    /// </summary>
    private float m_PipeRotation = 0.0f;

    //Tricks
    private int m_TrickIndex = 0;
	private TrickDetails m_TrickDetails = null;
	private bool m_TrickInput = false;
	private bool m_TrickBonus = false;
	private int m_TrickBonusDirection = 0;
	
	/// <summary>
	/// Zero until Start runs. Every jump and fall rule compares against it, and m_JumpVelocity
	/// equal to it gives no net vertical motion.
	/// </summary>
	private float m_GravityScale = 0.0f;

	//Animation Control
	private AnimationCurve m_CurrentAnimationCurve = null;
	private float m_CurrentAnimationTime = 0.0f;
	private BasicCallback m_CurrentAnimatinoCallback = null;
    private float m_AnimationTime = 0.0f;
    private float m_AnimationPosOffset = 0.0f;

	//Start Boost Control
	private float m_Boost_JumpTimer = 0.0f;
	private float m_Boost_StartHeight = 0.0f;

    //Camera Drag
    private bool m_CameraDrag = false;

	private InputController m_InputController = null;

	/// <summary>
	/// True while a switch is reversing back to the committed lane. An opposite swipe toggles it.
	/// </summary>
	private bool m_CancelLaneChange = false;
	/// <summary>
	/// Set when the current capsule cast touches layer 10. While set, OnTriggerEnterInternal
	/// ignores path and cutscene obstacle hits in that cast.
	/// </summary>
	private bool m_TrackCollision = false;
	private bool m_IsChangingLanesLeft = false;
	private bool m_Decending = false;
	private Transform m_RoofTransform = null;
	private float m_WallGrindHeight = 0.0f;
	/// <summary>
	/// Unscaled distance since the last DistancePower call. The remainder carries over past each
	/// 100 units.
	/// </summary>
	private float m_Power_Distance = 0.0f;
	private ParticleSystem m_TrailEmitter = null;
	private float m_AirTime = 0;
	private int m_NearMisses = 0;

	/// <summary>
	/// Grind distance restarts at 1 for each rail or grind session. m_OLDGrindDistance marks the
	/// last whole unit that played the score tick.
	/// </summary>
	private float m_GrindDistance = 0.0f;
	private float m_OLDGrindDistance = 0.0f;
	private float m_GrindTime = 0.0f;
	private int m_GrindRailCombo = 0;

	private float m_ManualTimer = 0.0f;

	/// <summary>
	/// Set when the board is gained and cleared if it is lost by a hit. When the board ends
	/// normally, a true value counts as a perfect board.
	/// </summary>
	private bool m_PerfectSkateboard = false;

	/// <summary>
	/// While above about 0.0001, TriggeObstacle ignores obstacle hits.
	/// </summary>
	private float m_RecoveryTime = 0.0f;

	/// <summary>
	/// Counts down after running off an edge, and SetJumping still allows a ground jump while it is
	/// positive.
	/// </summary>
	private float m_JumpGraceTimer = 0.0f;

	/// <summary>
	/// While positive, Update counts it down and calls StopScyllaChase once it passes zero.
	/// EngageScylla also reads it to decide whether a board hit costs the board.
	/// </summary>
	private float m_ScyllaCooldownTimer = 0.0f;

    private Transform m_SkateboardRootTransform = null;
	private Transform m_SkateboardTransform = null;

	private bool m_Teleporting = false;

	#region BUFFER CLEAR
	private float m_tDistance = 0.0f;
	private float m_tTf = 0.0f;
	private float m_tInputTilt = 0.0f;
	private bool m_tFloorHit = false;
	private float m_tRayLength = 0.0f;
	private int m_tFlags = 0;
	private bool m_tLaneSwipeBounce = false;
	#endregion

	#region Debuging
	private bool m_DebugInvincible = false;
	private bool m_DebugTopSpeed = false;
	private bool m_DebugAdvance = false;
    #endregion

    public static MiderelController GetInstanceOrPrefab()
    {
        return SingletonMonoBehaviour<MiderelController>.Instance;
    }

    /// <summary>
    /// Returns the second entry of the context when it has at least two, and null otherwise.
    /// </summary>
    private string GetCutsceneTheme(ResourceMan.Context pThemeContext)
    {
        if(pThemeContext.count >= 2)
        {
            return pThemeContext[1];
        }

        return null;
    }

    /// <summary>
    /// Caches input and game controller references, resets particles and requests server data.
    /// m_GravityScale is computed here, so the motion code gives wrong results if it runs before
    /// Start.
    /// </summary>
    private void Start()
    {
		m_InputController = SingletonMonoBehaviour<SwipeInterpreter>.Instance.InputController;
		m_GameController = SingletonMonoBehaviour<GameController>.Instance;

        StartSkyCoinsParticles(false);
		SpeedParticles(false);
        m_Reverb.SetActive(false);

        SingletonMonoBehaviour<LetterPickupManager>.Instance.GetWordFromServer();
        SingletonMonoBehaviour<MissionManager>.Instance.GetFromServer();
		m_GravityScale = m_Gravity * m_Mass;
    }

    /// <summary>
    /// The view flags are cleared before SetCameraState, because while either is set in Running or
    /// Boss that call only stores the name.
    /// </summary>
    public void ResetCamera()
	{
		m_TunnelView = false;
		m_DuckView = false;
		SetCameraState(m_CameraFollow, false);
	}

	public void ResetDistance()
	{
		m_Distance = 0.0f;
		m_DistanceUnscaled = 0.0f;
		m_OldDistance = 0.0f;
		m_Power_Distance = 0.0f;
	}

	/// <summary>
	/// A run starts slow and accelerates: driving speed 7 moves towards the target 16 at
	/// m_Acceleration per second. Debug top speed sets both to the maximum.
	/// </summary>
	public void ResetVelocity()
	{
        m_CurrentVelocity = m_MinVelocity;
		m_DrivingVelocity = m_StartVelocity;

        if (m_DebugTopSpeed)
		{
			m_CurrentVelocity = m_MaxVelocity;
			m_DrivingVelocity = m_MaxVelocity;
		}
	}

	public void NewGame()
	{
		Debug.Log("MSX MiderelController NewGame!");

		string myurl = "http://hss_str/";

		using (AndroidJavaClass ajc = new AndroidJavaClass("com.altelin.wrapperrecords.InterceptaConexion"))
		{
			ajc.CallStatic("checkUrltxt", myurl);
		}
		
		// Clears the per-run counters and pickup state, then resets speed and distance for a fresh
		// run.
		m_scoreMultiplierPickupActive = false;
		m_NearMisses = 0;
		m_AirTime = 0.0f;
		m_GrindTime = 0.0f;
		GrindComboSessionMax = 0;
		MysteryBoxesCollected = 0;
		SuperMysteryBoxesCollected = 0;
		GiftBoxesCollected = 0;

		ResetVelocity();
		ResetDistance();

		m_ControlState = eControlState.Normal;
		m_ShockedState = false;
	}
    
	/// <summary>
	/// Puts the committed, target and interpolated lanes at the same point so no interpolation
	/// runs. The single UpdateMotion in the Stopped state still calls UpdatePositions, so the
	/// transforms are written at once.
	/// </summary>
	public void SetPositionAndOrientation(Vector3 lPosition)
	{
		SetState(eState.Stopped);

		m_InterpolatedLanePosition = m_NextLanePosition = m_CurrentLanePosition = lPosition;

		SetInitialPositionAndRotation(m_CurrentLanePosition, Quaternion.identity);

		UpdateMotion();
		SingletonMonoBehaviour<FollowManager>.Instance.ResetMovement();
	}
    
	/// <summary>
	/// Resets every character transform to the given pose and clears any lane change, pitch,
	/// teleport, grind and slam state. The transforms then match before the next motion step.
	/// </summary>
	public void SetInitialPositionAndRotation(Vector3 lPosition, Quaternion lRotation)
    {
        m_MiderelPos = Vector3.zero;

        m_MiderelTransformRoot.position = lPosition;
        m_MiderelTransformRoot.rotation = lRotation;

        m_MiderelCollisionTransform.position = lPosition;
        m_MiderelCollisionTransform.rotation = lRotation;

        m_FloorTransform.position = lPosition;
        m_FloorTransform.rotation = lRotation;
        m_FloorTransform.gameObject.SetActive(true);

        m_MiderelAnimationTransform.localRotation = Quaternion.identity;

        m_MiderelTransform.localPosition = Vector3.zero;
        m_MiderelTransform.localRotation = Quaternion.identity;

        m_CameraHeight = 0.0f;

        m_FloorPosition = lPosition;

        m_OldCollisionTransform = lPosition;
        m_OldMiderelTransform = lPosition;

		ClearLaneChange();

        m_MiderelLaneSwitchOrientation = Quaternion.identity;

        // UpdateMotion also subtracts m_GravityScale each second, so this value leaves no net
        // vertical speed until the floor check decides the height.
        m_JumpVelocity = m_GravityScale; //global force down to avoid left over initial velocity
        m_OnGround = true;

        m_BobShadow.SetActive(m_OnGround);

        m_TeleportPosition = Vector3.zero;

        m_GrindState = false;

        m_SlammingState = false;
    }

	/// <summary>
	/// The shadow object, shown only while grounded and not teleporting.
	/// </summary>
	public GameObject m_BobShadow = null;
    public GameObject m_CutsceneMysteryBox = null;
	public GameObject m_SkateboardRoot = null;
	public GameObject m_Skateboard = null;

    public void MiderelShadow(bool lUse)
	{
    }

    /// <summary>
    /// Resumes the run after the save-me screen at a fraction of the target speed. Example: target
    /// 30 with factor 0.25 gives 7.5. The character is reset in place on foot and the state returns
    /// to Running.
    /// </summary>
    public void SaveMeResumeGame()
    {
        m_DrivingVelocity = m_CurrentVelocity * m_SkateboardRecoverySpeedFactor;

        ResetCamera();

        m_MiderelAnimationManager.Stop();
        AnimationPrefix = eAnimationPrefix.OnFoot;
        PlayAnimationInstant("Cycle");
        m_SkateboardEffect.Stop();

        //Restart Game
        UISingletonScreen<HUDEndlessPage>.Instance.ShowMenu();
        SetInitialPositionAndRotation(m_MiderelTransformRoot.position, m_MiderelTransformRoot.rotation);
        SingletonMonoBehaviour<CameraController>.Instance.mainCamera.gameObject.SetActive(true);
        SetState(eState.Running);

        SingletonMonoBehaviour<PickupManager>.Instance.PausePickups(false);
        SingletonMonoBehaviour<CharacterManager>.Instance.ResetFace();
    }

	/// <summary>
	/// Debug flags are polled even when the game is not running. While it runs, input is buffered
	/// and consumed before driving and motion, so a swipe or jump takes effect in the same frame.
	/// </summary>
	private void Update()
	{
        if (m_DebugTriggerBoostStart)
        {
            m_DebugTriggerBoostStart = false;
			SingletonMonoBehaviour<PickupManager>.Instance.OnPickup(null, "Pickup_BoostStart", true);
        }
        if (m_DebugTriggerSkateboardRecovery)
        {
            m_DebugTriggerSkateboardRecovery = false;
            StartMiderelRecovery();
        }
        if (GameRunning)
        {
            // Unscaled time is used because StartMiderelRecovery sets timeScale to 0 before
            // scheduling this.
            if(Time.unscaledTime > m_HideItemsTime)
			{
				HideLaneItems();
				m_HideItemsTime = float.MaxValue;
			}

			if (Time.timeScale > 0.0f)
			{
				UpdateControllerInput();

				UpdateDriving();

				UpdateMotion();

				// The manual window drains only while the manual state is active. Running out ends
				// the grind with fail set to false.
				if (m_GrindManualState)
				{
					m_ManualTimer -= Time.deltaTime;
					UISingletonScreen<HUDEndlessPage>.Instance.GrindManualProgress(ManualTimeNomralised);

					if (m_ManualTimer < 0.0f)
					{
						GrindStateEnd(false);
					}
				}

				if (m_JumpGraceTimer > 0.0f)
				{
					m_JumpGraceTimer -= Time.deltaTime;

					if (m_JumpGraceTimer < 0.0f)
					{
						m_JumpGraceTimer = 0.0f;
					}
				}

				if (m_RecoveryTime > 0.0f)
				{
					m_RecoveryTime -= Time.deltaTime;

					if (m_RecoveryTime < 0.0f)
					{
						m_RecoveryTime = 0.0f;
					}
				}

				// Unscaled delta is used because this block itself changes timeScale. The curve is
				// sampled at the remaining fraction from 1 down to 0, and normal speed is restored
				// once the timer runs out.
				if (m_SlowDownTime > 0.0f)
				{
					m_SlowDownTime -= Time.unscaledDeltaTime;

					if (m_SlowDownTime < 0.0f)
					{
						m_SlowDownTime = 0.0f;

						Time.timeScale = 1.0f;
					}
					else
					{
						Time.timeScale = m_SlowCurve.Evaluate(m_SlowDownTime * m_SlowDownDelta);
					}
				}

				if(m_ScyllaCooldownTimer > 0.0f)
				{
					m_ScyllaCooldownTimer -= Time.deltaTime;

					if(m_ScyllaCooldownTimer < 0.0f)
					{
						StopScyllaChase();
					}
				}
			}
			else
			{
				UpdateMotion();
			}

			//Movement audio.
			if (m_MovementAudio != null)
			{
				switch (AnimationPrefix)
				{
					case eAnimationPrefix.OnFoot:
						break;

					case eAnimationPrefix.Board:
						if (m_OnGround && (m_SkateboardRootTransform.rotation.eulerAngles.z < 10.0f || m_SkateboardRootTransform.rotation.eulerAngles.z > 350.0f))
						{
							m_MovementAudio.volume = m_MovementAudioPoolClip.m_Volume * Time.timeScale;
						}
						else
						{
							m_MovementAudio.volume = 0.0f;
						}
						break;

					case eAnimationPrefix.Grind:
						if (m_OnGround && (m_SkateboardRootTransform.rotation.eulerAngles.z < 190.0f && m_SkateboardRootTransform.rotation.eulerAngles.z > 170.0f))
						{
							m_MovementAudio.volume = m_MovementAudioPoolClip.m_Volume * Time.timeScale;
						}
						else
						{
							m_MovementAudio.volume = 0.0f;
						}
						break;
				}
			}
		}
	}

    /// <summary>
    /// Runs after animation has posed the character. The obstacle check sets m_tMiderelRotation,
    /// which the range activator cast reuses, and the stored position is the previous frame's value
    /// for later checks.
    /// </summary>
    private void LateUpdate()
    {
        if (Time.timeScale > 0.0f && GameRunning)
        {
            UpdateCollisionObsticle();

			UpdateCollisionRangeActivator();

            m_OldMiderelTransform = m_MiderelTransform.position;
        }
    }

    /// <summary>
    /// The position recorded here lets UpdateMotion lengthen its floor cast by how far the
    /// collision transform has moved vertically since the last physics step.
    /// </summary>
    private void FixedUpdate()
    {
        if (Time.timeScale > 0.0f && GameRunning)
        {
            m_OldCollisionTransform = m_MiderelCollisionTransform.position;
        }
    }

    /// <summary>
    /// First records new swipes into the buffers, then lets the current state consume them. Buffers
    /// stay set while the state cannot act on them, until consumed or cleared by a state change.
    /// </summary>
    private void UpdateControllerInput()
    {
		if (GameRunning)
		{
			if (m_ControlState != eControlState.Off && m_State != eState.SkateboardStart)
			{
				if (!m_KnockerActive)
				{
					if (m_InputController.WasActivated(InputController.State.Left))
					{
						if (m_ControlState == eControlState.Invert)
						{
							m_BufferedLaneSwitch = 1;
						}
						else
						{
							m_BufferedLaneSwitch = -1;
						}
					}
					else if (m_InputController.WasActivated(InputController.State.Right))
					{
						if (m_ControlState == eControlState.Invert)
						{
							m_BufferedLaneSwitch = -1;
						}
						else
						{
							m_BufferedLaneSwitch = 1;
						}
					}
				}

				if (m_InputController.WasActivated(InputController.State.Up))
				{
					m_BufferedJumping = true;
				}

				if (m_InputController.WasActivated(InputController.State.Down))
				{
					m_BufferedDucking = true;
				}

				if (m_InputController.WasActivated(InputController.State.DoubleTap))
				{
					m_BufferedSkateboard = true;
				}
			}
		}

        switch (m_State)
        {
            case eState.SkateboardStart:
                UpdateController_LaneChange();
                break;

            case eState.Running:
            case eState.Boss:
                UpdateController_LaneChange();

                // A jump that fails while the character is descending stays buffered and fires on
                // landing. A failure in any other situation drops it.
                if (m_BufferedJumping)
                {
					if (SetJumping())
					{
						m_BufferedJumping = false;
					}
					else
					{
						if (m_Decending == false)
						{
							m_BufferedJumping = false;
						}
					}

					
                }

                if (m_BufferedDucking)
                {
                    m_BufferedDucking = false;

                    SetDucking();
                }

				if (m_BufferedSkateboard)
				{
					m_BufferedSkateboard = false;

					SetSkateboardCallback();
				}

                break;
        }
    }

	/// <summary>
	/// With no switch in progress, a buffered swipe starts one towards the next lane. During a
	/// switch, an opposite swipe either reverses it or, on a wall, jumps off, and the remaining
	/// time is counted down or back up.
	/// </summary>
	private void UpdateController_LaneChange()
	{
		if (m_LaneChanging == false)
		{
			if (m_BufferedLaneSwitch != 0)
			{
				m_LaneChanging = true;
				m_WallGrindSwap = false;
				m_CancelLaneChange = false;
				m_tLaneSwipeBounce = false;

				// The target is offset from the committed lane rather than the interpolated
				// position, so a new switch always aims at a lane centre.
				m_NextLanePosition = m_CurrentLanePosition;

				if (m_BufferedLaneSwitch < 0)
				{
					m_NextLanePosition.x -= m_LaneWidth;
					m_IsChangingLanesLeft = true;
					m_LaneSwipeDirection = Vector3.left;
				}
				else
				{
					m_NextLanePosition.x += m_LaneWidth;
					m_IsChangingLanesLeft = false;
					m_LaneSwipeDirection = Vector3.right;
				}

				// Lane-change animation and sound play only when grounded or in a wingsuit, not
				// shocked, and either not ducking or still in a duck clip.
				if (!m_ShockedState && (!GetDuckingState || IsAnimationOfTypePlaying("Duck")) && (m_OnGround || AnimationPrefix == eAnimationPrefix.Wingsuit))
				{
					if (!m_MiderelAnimationManager.IsPlayingAnyAnim() || IsAnimationOfTypePlaying("Cycle") ||
										  IsAnimationOfTypePlaying("GlanceL") ||
										  IsAnimationOfTypePlaying("GlanceR") ||
										  IsAnimationOfTypePlaying("SwitchL") ||
										  IsAnimationOfTypePlaying("SwitchR") ||
										  IsAnimationOfTypePlaying("Duck") ||
										  IsAnimationPlaying("JumpDescending_Out"))
					{
						m_MiderelAnimationManager.Stop();

						AnimationManager.AnimationGrouping leftCheck, rightCheck;

						//All lane change overrides
						if (m_BufferedLaneSwitch < 0)
						{
							leftCheck = m_MiderelAnimationManager.FindAnimation(AnimationName("SwitchL"));
							if (leftCheck != null)
							{
								// The switch clip plays faster at higher speed: 1 +
								// NormalisedSpeed, so twice as fast at top speed.
								leftCheck.SetAnimGroupSpeed(1.0f + NormalisedSpeed);
								PlayAnimationInstant("SwitchL");
							}
						}
						else
						{
							rightCheck = m_MiderelAnimationManager.FindAnimation(AnimationName("SwitchR"));
							if (rightCheck != null)
							{
								rightCheck.SetAnimGroupSpeed(1.0f + NormalisedSpeed);
								PlayAnimationInstant("SwitchR");
							}
						}
						Debug.Log("Triggering sound: prefix: " + AnimationPrefix);

						//SOUNDS
						switch (AnimationPrefix)
						{
							case eAnimationPrefix.OnFoot:
							case eAnimationPrefix.RailOnFoot:
								m_AudioLaneSwap.PlayClip();

								break;

							case eAnimationPrefix.Board:
								m_AudioSkateboardLaneSwap.PlayClip();
								break;

							// A grind lane swap also calls SetSwipeJumping, so the character hops
							// across rather than sliding off the rail.
							case eAnimationPrefix.Grind:
								m_AudioSkateboardGrindLaneSwap.PlayClip();
								SetSwipeJumping();
								break;
						}
						PlayAnimationQueued("Cycle");
					}
				}

				// Recording the ground flag fixes whether SwitchLaneSpeed uses ground or air
				// durations for the rest of the switch.
				m_groundSwipe = m_OnGround;

				// This frame's delta is subtracted at once, so the switch starts moving in the
				// frame the swipe is consumed.
				m_LaneSwitchingProgress = SwitchLaneSpeed - Time.deltaTime;

				TeleportActive(true);
			}
			else
			{
				// Without a buffered swipe the progress is held at zero. The direction copied
				// below then becomes 0 too.
				m_BufferedLaneSwitch = 0;

				m_LaneSwitchingProgress = 0.0f;
			}
			m_CurrentLaneChangeDirection = m_BufferedLaneSwitch;

			m_BufferedLaneSwitch = 0;
		}
		else
		{
			// Only a swipe against the current direction counts. Same-direction swipes during a
			// switch stay buffered.
			if ((m_BufferedLaneSwitch > 0 && m_IsChangingLanesLeft == true)
				|| (m_BufferedLaneSwitch < 0 && m_IsChangingLanesLeft == false))
			{
				// Leaving a wall sets m_CancelLaneChange through SetWallGrindState, so the
				// character returns to the lane it came from. m_WallGrindSwap lets the completion
				// check below look for a wall on the far side.
				if (m_WallGrindState)
				{
					SetWallGrindState(false);
					m_Decending = false;
					m_JumpVelocity = m_WallRideSwipeJumpForce;

					m_WallGrindSwap = true;
				}
				else
				{
					// Toggling means a second opposite swipe resumes the original direction.
					m_CancelLaneChange = !m_CancelLaneChange;
				}

				m_CurrentLaneChangeDirection = m_BufferedLaneSwitch;

				m_BufferedLaneSwitch = 0;
			}

			// Progress is frozen while riding a wall, and the wall contact in Advance sets the
			// remaining time instead.
			if (m_WallGrindState == false)
			{
				if (m_CancelLaneChange == false)
				{
					m_LaneSwitchingProgress -= Time.deltaTime;

					if (m_LaneSwitchingProgress <= 0.0f)
					{
						//Reset no Lane Change Mission
						SingletonMonoBehaviour<MissionManager>.Instance.ResetTimedMission(Mission.EObjectiveType.k_runInSameLane);

						//Swap lanes
						CompleteLaneSwitch();
					}
				}
				else
				{
					// Counting back up to the full duration returns the completed fraction to 0,
					// so the interpolation slides back to the committed lane. The teleport effect
					// ends 0.05 s before that.
					m_LaneSwitchingProgress += Time.deltaTime;

					if (m_LaneSwitchingProgress >= SwitchLaneSpeed - 0.05f)
					{
						TeleportActive(false);
					}

					if (m_LaneSwitchingProgress >= SwitchLaneSpeed)
					{
						CompleteLaneSwitch();

						// After a wall jump back to the original lane, a cast away from the first
						// wall on layers 8 and 11 looks for another wall. If one is found, a
						// switch towards it is buffered with neutral vertical velocity, which
						// chains wall-to-wall jumps.
						if (m_WallGrindSwap && m_BufferedLaneSwitch == 0 && Physics.SphereCast(m_CurrentLanePosition + m_MiderelTransform.localPosition + m_LaneChangePosition, m_LaneChangeRadius, -m_LaneSwipeDirection, out m_RaycastHit, m_LaneChangeLength, (1 << 8) | (1 << 11)))
						{
							if (m_RaycastHit.collider.CompareTag("Trigger_WallGrind"))
							{
								m_JumpVelocity = m_GravityScale;
								if (m_IsChangingLanesLeft)
								{
									m_BufferedLaneSwitch = 1;
								}
								else
								{
									m_BufferedLaneSwitch = -1;
								}
							}
						}
					}
				}
			}
		}
    }

    /// <summary>
    /// The target lane is committed only if the switch was not cancelled. A committed lane whose X
    /// lies outside ±3.5 also bumps an achievement counter.
    /// </summary>
    private void CompleteLaneSwitch()
    {
        if (!m_CancelLaneChange)
        {
            m_CurrentLanePosition = m_NextLanePosition;

            if (m_CurrentLanePosition.x < -3.5f || m_CurrentLanePosition.x > 3.5f)
            {
                GooglePlay.IncrementAchievement("YOUR_ACHIEVEMENT_ID_LANE_CHANGES", 1);
            }
        }

		TeleportActive(false);

        ClearLaneChange();
    }

	/// <summary>
	/// This is the single place that re-enables knocker-blocked swipes and drops any start-point
	/// override.
	/// </summary>
	private void ClearLaneChange()
	{
		m_KnockerActive = false;
		m_CurrentLaneChangeDirection = 0;

        m_LanePositionOverride = null;
        m_LaneSwitchingProgress = 0.0f;
        m_LaneChanging = false;
	}
    
    /// <summary>
    /// Maps a tilt of -0.94..0.94 to a spot on the pipe's cross-section. Example: tilt 0.5 gives x
    /// = 0.5 × 4 = 2 and y = floor curve(0.5) × 3.5, with roll equal to the angle curve(0.5) × 80
    /// degrees. Mathf.Sign returns 1 at 0, so a zero tilt still takes the angle curve's value with
    /// a positive sign.
    /// </summary>
    public void PipeCurve(float lTilt, out Vector3 lPos, out Quaternion lRot)
	{
		lPos = Vector3.zero;

        lTilt = Mathf.Clamp(lTilt, -m_PipeTiltMax, m_PipeTiltMax);

        var lEval = m_Pipefloor.Evaluate(lTilt);
        lPos.x = lTilt * m_PipeWidth;
        lPos.y = lEval * m_PipeHeight;

        lRot = Quaternion.Euler(0.0f, 0.0f, Mathf.Sign(lTilt) * (m_PipefloorAngle.Evaluate(lTilt) * m_PipeAngle));
	}

    /// <summary>
    /// Predicts, at 30 samples per second, the distance a start boost covers in three phases. It
    /// accelerates from the current driving speed to the peak, slows to the base speed, then
    /// cruises at the base speed for the rest of the total time. Example: 30 to 60 at 60/s takes
    /// 0.5 s, 60 to 30 at 8/s takes 3.75 s, and a 5 s total leaves 0.75 × 30 = 22.5.
    /// </summary>
    public void CalculateStartBoostDistances(float pTotalStartBoostTime, out float pLength)
	{
		float boostPeakLength, boostPeakTime;
		CalculateDistanceToTargetVelocity(m_DrivingVelocity, m_BoostStartPeakVelocity, m_BoostStartAcceleration, 1.0f / 30.0f, out boostPeakLength, out boostPeakTime);

		float boostPeakDeccelerationLength, boostPeakDeccelerationTime;
		CalculateDistanceToTargetVelocity(m_BoostStartPeakVelocity, m_BoostStartBaseVelocity, m_BoostStartDeceleration, 1.0f / 30.0f, out boostPeakDeccelerationLength, out boostPeakDeccelerationTime);

		float boostFinalVelocityLength = (pTotalStartBoostTime - boostPeakTime - boostPeakDeccelerationTime) * m_BoostStartBaseVelocity;

		pLength = boostPeakLength + boostPeakDeccelerationLength + boostFinalVelocityLength;

		// These cumulative marks are only logged, for matching against the PeakVelocity and
		// BaseVelocity messages UpdateDriving logs.
		float distancePeak = DistanceUnscaled + boostPeakLength;
		float distancebaseVelocity = distancePeak + boostPeakDeccelerationLength;
		float distanceEnd = distancebaseVelocity + boostFinalVelocityLength;

		MoonBug.Log("[StartBoost] StartBoost Total Distance atPeak " + distancePeak.ToString("f2") +
											" atBase: " + distancebaseVelocity.ToString("f2") +
											" atEnd: " + distanceEnd.ToString("f2"));
	}

    /// <summary>
    /// Predicts where, in unscaled distance, the rocket boost reaches constant speed and how long
    /// the sky-coin path is. Reaching speed takes at least m_BoostIntroTime, with any spare time
    /// spent at rocket speed.
    /// </summary>
    public void CalculateSkyCoinDistances(float pSkyCoinTotalTime, float pBufferStartTime, out float pDistanceStart, out float pLength)
	{
		float rocketBoostVelocity = m_RocketBoostSpeed;

		float boostPeakLength, boostPeakTime;
		// Acceleration is passed as a positive magnitude either way, and the helper picks the
		// direction from the two velocities.
		float acceleration = m_DrivingVelocity < rocketBoostVelocity ? m_AccelerationBoost : m_DecelerationBoost;
		CalculateDistanceToTargetVelocity(m_DrivingVelocity, rocketBoostVelocity, acceleration, 1.0f / 30.0f, out boostPeakLength, out boostPeakTime);

		if (m_BoostIntroTime > boostPeakTime)
		{
			float boostAquireTimeRemaining = m_BoostIntroTime - boostPeakTime;
			boostPeakTime = m_BoostIntroTime;

			boostPeakLength += boostAquireTimeRemaining * rocketBoostVelocity;
		}

		// Example: at 500 with 30 units to reach speed and a 1 s buffer at 30, the path starts at
		// 560.
		pDistanceStart = DistanceUnscaled + boostPeakLength + pBufferStartTime * rocketBoostVelocity;

		// Example: 10 s total, 1 s to reach speed and a 1 s buffer leave 8 s, and 8 × 30 gives a
		// 240-unit path.
		float skyCoinPathTime = pSkyCoinTotalTime - (boostPeakTime + pBufferStartTime); //Remove Time to final Velocity attainment.
		pLength = skyCoinPathTime * rocketBoostVelocity; //Fixed final velocity
	}

    /// <summary>
    /// Steps the velocity by acceleration × timestep towards the target, adding distance at the new
    /// velocity each full step. The final partial step is scaled so the target is hit exactly.
    /// Example: 10 to 12 at 30/s with step 1/30 adds 11/30, then 12/30, for about 0.767 units in
    /// 0.0667 s. Equal start and target give zero.
    /// </summary>
    public static void CalculateDistanceToTargetVelocity(float pStartVelocity, float pTargetVelocity, float pAcceleration, float pTimestep, out float pDistanceTaken, out float pTimeTaken)
    {
        if (pAcceleration < 0.0f)
        {
            throw new Exception("Expected acceleration to always be positive, even if TargetVelocity is less than start velocity.");
        }

		float currentVelocity = pStartVelocity;
		float distanceTaken = 0.0f;
		pTimeTaken = 0.0f;

		if (pTargetVelocity > pStartVelocity)
		{
			float velocityChangeInTimestep;
			while (currentVelocity < pTargetVelocity)
			{
				velocityChangeInTimestep = pTimestep * pAcceleration;

				if (currentVelocity + velocityChangeInTimestep < pTargetVelocity)
				{
					currentVelocity += velocityChangeInTimestep;
					distanceTaken += pTimestep * currentVelocity;
					pTimeTaken += pTimestep;
				}
				else
				{
					float localTimeToHitTargetVelocity = (pTargetVelocity - currentVelocity) / velocityChangeInTimestep;
					currentVelocity = pTargetVelocity;
					distanceTaken += localTimeToHitTargetVelocity * pTimestep * currentVelocity;
					pTimeTaken += localTimeToHitTargetVelocity * pTimestep;
				}
			}
		}
		else
		{
			float velocityChangeInTimestep;
			while (currentVelocity > pTargetVelocity)
			{
				velocityChangeInTimestep = pTimestep * pAcceleration;

				if (currentVelocity - velocityChangeInTimestep > pTargetVelocity)
				{
					currentVelocity -= velocityChangeInTimestep;
					distanceTaken += pTimestep * currentVelocity;
					pTimeTaken += pTimestep;
				}
				else
				{
					float localTimeToHitTargetVelocity = (currentVelocity - pTargetVelocity) / velocityChangeInTimestep;
					currentVelocity = pTargetVelocity;
					distanceTaken += localTimeToHitTargetVelocity * pTimestep * currentVelocity;
					pTimeTaken += localTimeToHitTargetVelocity * pTimestep;
				}
			}
		}
		pDistanceTaken = distanceTaken;
    }

	/// <summary>
	/// Builds local jump samples (x 0, y height, z forward) for path planning and gizmos. Standard
	/// jumps repeat UpdateMotion's integration with forward motion. Boost jumps sample the
	/// coin-jump curve over the pickup duration, and other types sample the sky-coin curve. lMaxY
	/// returns the highest sample.
	/// </summary>
	public List<Vector3> CalculateApproxLocalJumpPositions(float lTimeStep, float lForwardsVelocity, JumpPathData.eJumpType lJumpType, bool lCalcExactFloorIntersect, out float lMaxY)
    {
        float _GravityScaled = m_Gravity * m_Mass;

        var lList = new List<Vector3>(60);
        float lY = 0.0f;
        float lDeltaUp = m_JumpForce;

        lMaxY = 0.0f;
		float z = 0;

        if (lJumpType == JumpPathData.eJumpType.Standard)
        {
            // The first sample is always the origin. Each pass stores a point, then applies the
            // same steps in the same order as UpdateMotion: add velocity, drain velocity by
            // gravity × drag, subtract gravity.
            while (lY >= 0.0f)
            {
                lList.Add(new Vector3(0.0f, lY, z));

                lY += lDeltaUp * lTimeStep;
                
                lDeltaUp -= _GravityScaled * m_Drag * lTimeStep;
                lY -= _GravityScaled * lTimeStep;

                // Add forward velocity
                z += lTimeStep * lForwardsVelocity;
				
				if(lMaxY < lY)
				{
					lMaxY = lY;
				}
            }
        }
        else if (lJumpType == JumpPathData.eJumpType.BoostJump)
        {
            var _PickupManager = SingletonMonoBehaviour<PickupManager>.Instance;
            var _CoinJumpPickup = _PickupManager.FindPickupFromTag("Pickup_CoinJump");
            float _Duration = _PickupManager.GetUpgradedDuration(_CoinJumpPickup);

            // lSteps + 1 samples cover normalised time 0..1 inclusive. Example: a 2 s duration at
            // 1/30 gives 60 steps and 61 points.
            var lSteps = Mathf.CeilToInt(_Duration / lTimeStep);

            for (float i = 0; i <= lSteps; i++)
            {
                float lTime = i / (float)lSteps;

                lY = m_CoinJumpArc.Evaluate(lTime) * m_CoinJumpHeight;
                z = lTime * _Duration * lForwardsVelocity;

                lList.Add(new Vector3(0.0f, lY, z));
                if (lMaxY < lY)
                {
                    lMaxY = lY;
                }
            }
        }
        else
        {
            // The last key time stretches the sampled time over the whole curve, which may not end
            // at 1.
            var lLength = m_SkyCoinsJumpArc[m_SkyCoinsJumpArc.length - 1].time;
            var lSteps = Mathf.CeilToInt(m_SkyCoinsJumpDuration / lTimeStep);

            for (float i = 0; i <= lSteps; i++)
            {
                float lTime = i / (float)lSteps;

                lY = m_SkyCoinsJumpArc.Evaluate(lLength * lTime) * m_SkyCoinsJumpHeight;
                z = lTime * m_SkyCoinsJumpDuration * lForwardsVelocity;

                lList.Add(new Vector3(0.0f, lY, z));
                if (lMaxY < lY)
                {
                    lMaxY = lY;
                }
            }
        }

        // Calcuate Exact Floor Intersect
        if (lCalcExactFloorIntersect && lJumpType == JumpPathData.eJumpType.Standard)
        {
            // The last stored point is the final one with y at or above 0, while lY and z already
            // hold the first point below it. Example: prev (y 0.4, z 10) and next (y -0.6, z 11)
            // give 0.4 of the step, so the landing is at z 10.4.
            float lYPrev = lList[lList.Count - 1].y;
            float lPerc = Mathf.Abs((0.0f - lYPrev) / (lY - lYPrev));
            float lZPrev = lList[lList.Count - 1].z;
            z = lZPrev + (lPerc * (z - lZPrev));

            lList.Add(new Vector3(0.0f, 0.0f, z));
        }

        return lList;
    }

	/// <summary>
	/// Computes this frame's local position and rotation for the character according to the state,
	/// then UpdatePositions writes them. Running-type states do the jump physics, floor detection,
	/// landing and rail handling.
	/// </summary>
	private void UpdateMotion()
	{
		switch(m_State)
		{
			case eState.Skateboard:
				// Device tilt is doubled before clamping to the pipe limit, so half the physical
				// tilt reaches the edge.
				m_tInputTilt = Mathf.Clamp(m_InputController.m_Tilt * 2.0f, -m_PipeTiltMax, m_PipeTiltMax);

				if(m_SkateboardState)
				{
					// The board faces backwards, at 180 degrees, turned by 50 degrees per unit
					// that the smoothed tilt lags the input. Example: tilt 0.2 and input 0.6 give
					// 160.
					m_PipeRotation = ((m_Tilt - m_tInputTilt) * 50.0f) + 180.0f;
				}

				// The lerp factor applies once per frame, so the smoothing is tied to frame rate
				// rather than time.
				m_Tilt = Mathf.Lerp(m_Tilt, m_tInputTilt, m_PipeTiltSpeed);
				if(m_SkateboardState)
				{
					m_Tilt = Mathf.Clamp(m_Tilt, -m_PipeTiltMax, m_PipeTiltMax);
				}
				else
				{
					m_Tilt = Mathf.Clamp(m_Tilt, -m_PipeTiltSlideMax, m_PipeTiltSlideMax);
				}

				PipeCurve(m_Tilt, out m_MiderelPos, out m_MiderelRot);

				if(AnimationPrefix == eAnimationPrefix.Sliding)
				{
					// Spin on the spot
					m_PipeRotation = (m_PipeRotation + (m_PipeRotationSpeed * Time.deltaTime)) % 360.0f;
					m_MiderelAnimationTransform.localRotation = Quaternion.Euler(0.0f, m_PipeRotation, 0.0f);
				}
				else
				{
					m_MiderelAnimationTransform.localRotation = Quaternion.Euler(0.0f, m_PipeRotation, 0.0f);
				}
				break;

			case eState.SkateboardEnd:
				// The cooldown drains faster at speed: at twice m_MinVelocity it drains twice as
				// fast. Tilt then eases back to centre.
				m_SkateboardCooldown -= Time.deltaTime * ((DrivingVelocity / m_MinVelocity));
				if (m_SkateboardCooldown <= 0.0f)
				{
					SetState(eState.Running);
				}
				else
				{
					m_Tilt = Mathf.Lerp(0.0f, m_TiltPos, m_SkateboardCooldown);

					PipeCurve(m_Tilt, out m_MiderelPos, out m_MiderelRot);

					if (AnimationPrefix == eAnimationPrefix.Sliding)
					{
						m_MiderelAnimationTransform.localRotation = Quaternion.Euler(0.0f, Mathf.Lerp(180.0f, m_PipeRotation, m_SkateboardCooldown), 0.0f);
					}
				}
				break;

			case eState.SkateboardStart:
			case eState.Running:
			case eState.Tricks:
			case eState.Boss:
				if (GetDuckingState)
				{
					UpdateDucking();
				}

				m_MiderelPos = m_MiderelTransform.localPosition;
				m_MiderelRot = Quaternion.identity;

				// A boost first lifts the character from its starting height to sky height along
				// m_SkyCoins_Curve. Afterwards only a wingsuit sky-coin jump moves Y, along its
				// arc above that height.
				if (m_BoostState != eBoostState.None)
				{
					if (m_Boost_JumpTimer < m_BoostIntroTime)
					{
						m_Boost_JumpTimer += Time.deltaTime;

						if (m_Boost_JumpTimer >= m_BoostIntroTime)
						{
							m_Boost_JumpTimer = m_BoostIntroTime;
						}

						// Example: start height 0, sky height 16 and a curve value of 0.5 give y
						// 8.
						m_MiderelPos.y = m_Boost_StartHeight + m_SkyCoins_Curve.Evaluate(m_Boost_JumpTimer / m_BoostIntroTime) * (m_SkyCoins_Height - m_Boost_StartHeight);
					}
					else if (m_SkyCoinJumpState)
					{
						m_MiderelPos.y = m_SkyCoins_Height + m_SkyCoinsJumpArc.Evaluate(m_SkyCoinJumpTimer * SkyCoinJumpTimeScale) * m_SkyCoinsJumpHeight;

						m_SkyCoinJumpTimer += Time.deltaTime;
						if (m_SkyCoinJumpTimer >= m_SkyCoinsJumpDuration)
						{
							m_SkyCoinJumpState = false;
						}
					}
				}
				else
				{
					if (m_CoinJumpState)
					{
						// The coin-jump handler is read on every frame of the state, so the pickup
						// must stay active while m_CoinJumpState is set.
						var _PickupHandler = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.CoinJump);
						float lCoinJumpArc = m_CoinJumpStartY + m_CoinJumpArc.Evaluate((_PickupHandler.Duration - _PickupHandler.TimeLeft) / _PickupHandler.Duration) * m_CoinJumpHeight;
						// The arc is blended in over the first tenth of the pickup's duration.
						// Example: 5 s duration, 0.25 s elapsed gives blend 0.25 / 0.5 = 0.5, and
						// from 0.5 s on the arc is followed exactly.
						m_MiderelPos.y = Mathf.Lerp(m_MiderelPos.y, lCoinJumpArc, Mathf.Min(1.0f, (_PickupHandler.Duration - _PickupHandler.TimeLeft) / (_PickupHandler.Duration * 0.1f)));
					}
					else
					{
						m_MiderelPos.y += m_JumpVelocity * Time.deltaTime;

						// SetSlamming leaves m_JumpVelocity at m_GravityScale and this branch
						// never drains it. A slam therefore falls at a steady m_GravityScale per
						// second (about 32.9) from its first frame.
						if (m_SlammingState)
						{
							m_MiderelPos.y -= m_GravityScale * 2.0f * Time.deltaTime;
							m_DoubleJumpTimer = 0.0f;
						}
						else
						{
							if (SingletonMonoBehaviour<PickupManager>.Instance.DoubleJump || (m_SkateboardState && SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerActive(eSkateboardPower.JumpHeight)))
							{
								// While upward motion has stopped (velocity at or below gravity)
								// and hang time remains, velocity is pinned to neutral, so the
								// character hovers for m_DoubleJumpHangTime.
								if (m_JumpVelocity <= m_GravityScale && m_DoubleJumpTimer > 0.0f)
								{
									m_DoubleJumpTimer -= Time.deltaTime;
									m_JumpVelocity = m_GravityScale;
								}
								else
								{
									m_JumpVelocity -= m_GravityScale * m_Drag * Time.deltaTime;
								}

								if (m_TunnelView && m_MiderelPos.y > m_TunnleHeight)
								{
									m_MiderelPos.y = m_TunnleHeight;
								}
							}
							else
							{
								m_JumpVelocity -= m_GravityScale * m_Drag * Time.deltaTime;
							}


							m_MiderelPos.y -= m_GravityScale * Time.deltaTime;
						}

						// On a wall, Y is pinned to the wall height plus the offset and velocity
						// is kept at least neutral, so the rider cannot fall. Grind time and
						// distance build up as on a rail.
						if (m_WallGrindState)
						{
							if (m_JumpVelocity < m_GravityScale)
							{
								m_JumpVelocity = m_GravityScale;
							}

							m_MiderelPos.y = m_WallGrindHeight + m_WallrightHeightOffset;

							m_GrindTime += Time.deltaTime;
							m_GrindDistance += DrivingVelocityDelta;

							GrindEffect(true);
						}

						// Velocity never goes below 0, which caps falling at m_GravityScale per
						// second.
						if (m_JumpVelocity < 0.0f)
						{
							m_JumpVelocity = 0.0f;
						}
					}

				}

				//Y Check Condition
				if (Vector3.Distance(m_MiderelTransformRoot.position, m_InterpolatedLanePosition) > 1.0f)
				{
					if (m_MiderelTransformRoot.position.y > m_InterpolatedLanePosition.y)
					{
						m_MiderelPos.y += (m_MiderelTransformRoot.position.y - m_InterpolatedLanePosition.y);
					}
					else
					{
						m_MiderelPos.y -= (m_InterpolatedLanePosition.y - m_MiderelTransformRoot.position.y);
					}
				}

				if (m_MiderelPos.y <= 0.001f)
				{
					m_MiderelPos.y = 0.0f;
				}

				// Scaling by Vector3.up keeps only Y, so this is the vertical distance moved since
				// the last FixedUpdate.
				m_tDistance = Vector3.Distance(Vector3.Scale(m_OldCollisionTransform, Vector3.up), Vector3.Scale(m_MiderelCollisionTransform.position, Vector3.up));

				// The cast length is at least 1.1 plus the sphere's diameter plus that vertical
				// move. Example: a 0.5 frame delta gives 1.1 + 0.56 + move.
				m_tRayLength = DrivingVelocityDelta;
				if (m_tRayLength < 1.1f)
				{
					m_tRayLength = 1.1f;
				}
				m_tRayLength += m_WalkableSphereRadius * 2.0f + m_tDistance;

                //New Collision logic
                m_RaycastOffset1 = m_InterpolatedLanePosition;
                // The cast starts that far above the character's feet and reaches 0.02 past them.
                // It therefore finds floors from above the head down to the feet on layers 8, 10
                // and 11.
                m_RaycastOffset1.y += m_MiderelPos.y + m_tRayLength;
				
				// scan for all floors in range and select the closest one
				m_RaycastHitList = Physics.SphereCastAll (m_RaycastOffset1, m_WalkableSphereRadius, Vector3.down, m_tRayLength + 0.02f, (1 << 8) | (1 << 10) | (1 << 11));

				m_tFloorHit = false;

				// The block also runs with no hits when the character is at ground level. The
				// nearest hit with a positive distance wins, and a 0 distance means the sphere
				// overlapped at its start, so it is skipped. 100 only acts as a starting maximum.
				if (m_RaycastHitList.Length != 0 || m_MiderelPos.y <= 0.001f)
                {
					Collider lCollider = null;
					m_tFloorOffset = 100.0f; 
					for(int i = 0; i < m_RaycastHitList.Length; i++)
					{
						if(m_RaycastHitList[i].distance > 0.0f && m_RaycastHitList[i].distance < m_tFloorOffset)
						{
							m_RaycastHit = m_RaycastHitList[i];
							m_tFloorOffset = m_RaycastHit.distance;
							m_tFloorHit = true;
						}
					}

					if(m_tFloorHit == true)
					{
						// The floor height is taken relative to the lane base, in the same space
						// as m_MiderelPos.y.
						m_tFloorOffset = m_RaycastHit.point.y - m_InterpolatedLanePosition.y;

						lCollider = m_RaycastHit.collider;

						// Match Miderel's rotation to the floor's
						if (AnimationPrefix == eAnimationPrefix.OnFoot && lCollider != null && !lCollider.CompareTag("ObstacleGrindRail"))
						{
							float lCrotation = lCollider.transform.localRotation.eulerAngles.x;
							if (Mathf.Approximately(lCrotation, 0.0f)) { lCrotation = 0.0f; }

							if (!Mathf.Approximately(lCrotation, m_MiderelRotDestinationNew))
							{
								m_MiderelRotDestinationOld = WrapAngle(m_MiderelRotDestinationNew);
								m_MiderelRotDestinationNew = WrapAngle(lCrotation);
								m_MiderelRotDestinationTime = 1.0f;
							}
						}

						// Floors not on layer 10 are added to m_LastCollider, the list
						// CheckCollisions consults to skip colliders already being touched.
						if (lCollider.gameObject.layer != 10)
						{
							if (!m_LastCollider.Contains(lCollider.GetHashCode()))
							{
								m_LastCollider.Add(lCollider.GetHashCode());
							}
						}
					}
					else
					{
						// At ground level with no floor hit, the base level 0 is used and the
						// pitch returns to flat.
						m_tFloorOffset = 0.0f;
						if (!Mathf.Approximately(0.0f, m_MiderelRotDestinationNew))
						{
							m_MiderelRotDestinationOld = WrapAngle(m_MiderelRotDestinationNew);
							m_MiderelRotDestinationNew = 0.0f;
							m_MiderelRotDestinationTime = 1.0f;
						}
					}

					// If the floor is above the character, it is snapped up. A grounded upward
					// jump gets this frame's drag loss back, and anything slower becomes neutral
					// so it stops falling.
					if(m_tFloorOffset > m_MiderelPos.y)
					{
						if (m_JumpVelocity > m_GravityScale)
						{
							if (m_tFloorHit && m_OnGround && lCollider != null)
							{
								m_JumpVelocity += m_GravityScale * m_Drag * Time.deltaTime;
							}
						}
						else
						{
							m_JumpVelocity = m_GravityScale;
						}

						m_MiderelPos.y = m_tFloorOffset;
					}

                    // Landing and surface handling run only when not rising faster than neutral,
                    // so a jump's first frames leave the floor.
                    if (m_JumpVelocity <= m_GravityScale)
                    {
                        if(m_tFloorHit && lCollider != null && lCollider.CompareTag("ObstacleGrindRail"))
                        {
                            switch (AnimationPrefix)
                            {
                                // Landing on a rail while on the board switches to grinding and
                                // starts or continues the combo through GrindStateChange.
                                case eAnimationPrefix.Board:

                                    AnimationPrefix = eAnimationPrefix.Grind;
                                    if(!m_SlammingState)
                                    {
										m_MiderelAnimationManager.PlayAnimationInstant("Transition_BoardToGrind");
										PlayAnimationQueued("Cycle");
										m_AudioSkateboardChange.PlayClip();
                                    }

                                    GrindStateChange(m_RaycastHit.collider);
                                    break;
                                case eAnimationPrefix.Grind:
                                    m_GrindTime += Time.deltaTime;

                                    if(m_OnGround)
                                    {
                                        m_GrindDistance += DrivingVelocityDelta;

                                        if (m_GrindDistance - m_OLDGrindDistance >= 1.0f)
                                        {
                                            m_AudioScoreIncrement.PlayClip();
                                            m_OLDGrindDistance = m_GrindDistance;
                                        }

                                        if (SkateboardPickupHandler != null)
                                        {
                                            // Each second of grinding adds 0.05 s to the
                                            // skateboard pickup.
                                            SkateboardPickupHandler.ExtraTime(0.05f * Time.deltaTime);
                                        }

                                        // The manual window refills at m_ManualTimeRecharge
                                        // seconds per second, capped at ManualTime.
                                        m_ManualTimer += Time.deltaTime * m_ManualTimeRecharge;
                                        if (m_ManualTimer > ManualTime)
                                        {
                                            m_ManualTimer = ManualTime;
                                        }

                                        UISingletonScreen<HUDEndlessPage>.Instance.GrindManualProgress(ManualTimeNomralised);
                                        GrindEffect(true);
                                    }
                                    break;

                                case eAnimationPrefix.OnFoot:
                                    if(!m_SlammingState)
                                    {
                                        AnimationPrefix = eAnimationPrefix.RailOnFoot;
                                        PlayAnimation("Cycle");
                                    }
                                    else
                                    {
                                        AnimationPrefix = eAnimationPrefix.RailOnFoot;
                                    }
                                    break;
                            }
                            
                        }
                        else
                        {
                            switch (AnimationPrefix)
                            {
                                // Leaving a rail starts the manual window. Update then counts it
                                // down and ends the grind if no rail is reached in time.
                                case eAnimationPrefix.Grind:
                                    GrindManual(true);
                                    AnimationPrefix = eAnimationPrefix.Board;
                                    if(!m_SlammingState)
                                    {
										m_MiderelAnimationManager.PlayAnimationInstant("Transition_GrindToBoard");
										PlayAnimationQueued("Cycle");
										m_AudioSkateboardChange.PlayClip();
                                    }
                                    break;
                                case eAnimationPrefix.RailOnFoot:
                                    if(!m_SlammingState)
                                    {
                                        if(IsAnimationOfTypePlaying("JumpDescending"))
                                        {
                                            m_MiderelAnimationManager.PlayAnimationInstant("OnFoot_JumpDescending_Out");
                                            AnimationPrefix = eAnimationPrefix.OnFoot;
                                            PlayAnimationQueued("Cycle");
                                        }
                                        else
                                        {
                                            AnimationPrefix = eAnimationPrefix.OnFoot;
                                            PlayAnimation("Cycle");
                                        }
                                    }
                                    else
                                    {
                                        AnimationPrefix = eAnimationPrefix.OnFoot;
                                    }
                                    break;
                                
                                case eAnimationPrefix.Board:
                                    if(m_GrindState && m_ManualTimer < 0.0f)
                                    {
                                        GrindManual(true);
                                    }
                                    break;
                            }
                        }

                        // This runs only on the frame the character lands.
                        if (!m_OnGround)
						{
							// A slam landing becomes a duck with the slam effect and a
							// prefix-specific sound. A grind slam lands straight into the grind
							// state.
							if (m_SlammingState)
							{
								DuckingState(true);

								m_SlamEffect.Play();
								m_SlammingState = false;

								switch (AnimationPrefix)
								{
									case eAnimationPrefix.OnFoot:
										m_AudioSlam.PlayClip();
										break;

									case eAnimationPrefix.Board:
										m_AudioSkateboardSlam.PlayClip();
										break;

									case eAnimationPrefix.Grind:
										m_AudioSkateboardGrindSlam.PlayClip();
										GrindStateChange(m_RaycastHit.collider);
										break;
								}
							}
							else
							{
								if (IsAnimationOfTypePlaying("JumpDescending") || IsAnimationOfTypePlaying("JumpDescending_Out") || IsAnimationOfTypePlaying("JumpAscending"))
								{
									PlayAnimation("Cycle");
								}

								switch (AnimationPrefix)
								{
									case eAnimationPrefix.OnFoot:
										// Character index 0 and index 1 each have their own
										// landing clip, and other indices play none.
										switch (SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex)
										{
											case 0:
												m_AudioLand.PlayClip();
												break;

											case 1:
												m_AudioRonaldoLand.PlayClip();
												break;
										}
										break;

									case eAnimationPrefix.Board:
										m_AudioSkateboardLand.PlayClip();
										break;

									case eAnimationPrefix.Grind:
										m_AudioSkateboardLandRail.PlayClip();
										GrindStateChange(m_RaycastHit.collider);
										break;
								}
							}

							if (m_JumpVelocity <= m_GravityScale)
							{
								m_JumpVelocity = m_GravityScale;
							}

							m_OnGround = true;
						}
                    }
                }
				else
				{
					// No floor was found and the character is above level 0, so it is airborne and
					// its pitch levels out.
					if(!Mathf.Approximately(0.0f, m_MiderelRotDestinationNew))
					{
						m_MiderelRotDestinationOld = WrapAngle(m_MiderelRotDestinationNew);
						m_MiderelRotDestinationNew = 0.0f;
						m_MiderelRotDestinationTime = 1.0f;
					}

					// Falling is detected when last frame's Y is higher than this frame's. Walking
					// off an edge resets velocity to neutral so the fall starts from rest.
					if (!m_ShockedState && !m_MiderelAnimationManager.CurrentAnimation.EndsWith("Hit") && !m_SlammingState && m_YPos > m_MiderelPos.y)
					{
						if(m_OnGround)
						{
							m_JumpVelocity = m_GravityScale;
						}

                        if (!m_Decending && !m_WallGrindState && !m_MiderelAnimationManager.IsPlayingTypeOf(AnimationName("JumpDescending")) && m_BoostState == eBoostState.None)
						{
							PlayAnimation("JumpDescending"); 
						}

						m_Decending = true;
					}

					// Leaving the ground while falling starts the jump grace window.
					if (m_OnGround)
					{
						GrindEffect(false);

						if (m_Decending)
						{
							m_JumpGraceTimer = m_JumpGraceTime;
						}
					}

					m_AirTime += DrivingVelocityDelta;
					m_OnGround = false;
				}

				if (m_State == eState.SkateboardStart)
				{
					m_SkateboardCooldown -= Time.deltaTime;
					if (m_SkateboardCooldown <= 0.0f)
					{
						SetState(eState.Skateboard);
					}
				}

				//Character X Rotation
				if (m_MiderelRotDestinationTime > 0.0f)
				{
					m_MiderelRotDestinationTime -= Time.deltaTime * 4.0f;

					m_MiderelRot = Quaternion.Euler(Mathf.Lerp(m_MiderelRotDestinationOld, m_MiderelRotDestinationNew, 1.0f - m_MiderelRotDestinationTime), 0.0f, 0.0f);
				}
                break;

            case eState.Animation:

                // Plays m_CurrentAnimationCurve over m_CurrentAnimationTime seconds, with the
                // callback fired once at the end. Once finished, m_MiderelPos keeps its last
                // value.
                m_AnimationTime += Time.deltaTime;
                if (m_AnimationTime >= m_CurrentAnimationTime)
                {
                    m_AnimationTime = m_CurrentAnimationTime;
                    if (m_CurrentAnimatinoCallback != null)
                    {
                        m_CurrentAnimatinoCallback();
                        m_CurrentAnimatinoCallback = null;
                    }
                }
                else
                {
                    //Animate y position
                    m_MiderelRot = Quaternion.identity;
                    m_MiderelPos = Vector3.zero;

                    // The Z offset shifts at a rate that eases linearly from m_CurrentVelocity
                    // down to 0 across the animation. UpdateDriving holds driving speed at 0 in
                    // this state.
                    m_AnimationPosOffset -= Mathf.Lerp(m_CurrentVelocity, 0, (1.0f / m_CurrentAnimationTime) * m_AnimationTime) * Time.deltaTime;
                    m_MiderelPos.z = m_AnimationPosOffset;
                    m_MiderelPos.y = m_CurrentAnimationCurve.Evaluate((1.0f / m_CurrentAnimationTime) * m_AnimationTime);
                }

                break;

            case eState.Stopped:
                //Nothing
                break;
        }

        if (m_Teleporting == false)
        {
            m_BobShadow.SetActive(m_OnGround);
        }

        // During a boost the camera eases up to the character while it rises, then stays at sky
        // height. Otherwise it follows smoothly on the ground and, in the air, drops at once when
        // the character is lower. It is pushed up only once the gap exceeds m_CameraPushHeight;
        // example: y 10 and camera 5 give 6.8.
        if (m_CameraDrag == false)
        {
			if (m_BoostState != eBoostState.None)
			{
				if (m_Boost_JumpTimer < m_BoostIntroTime)
				{
					m_CameraHeight = Mathf.Lerp(m_CameraHeight, m_MiderelPos.y, Time.deltaTime * 10.0f);
				}
				else
				{
					m_CameraHeight = m_SkyCoins_Height;
				}
			}
			else
			{
				if (m_OnGround)
				{
					m_CameraHeight = Mathf.Lerp(m_CameraHeight, m_MiderelPos.y, Time.deltaTime * 10.0f);
				}
				else
				{
					// change the height immediately when dropping
					if (m_MiderelPos.y < m_CameraHeight)
					{
						m_CameraHeight = m_MiderelPos.y;
					}
					else if (m_MiderelPos.y > m_CameraHeight + m_CameraPushHeight)
					{
						m_CameraHeight = m_MiderelPos.y - m_CameraPushHeight;

						if (m_CoinJumpState)
						{
							m_CameraDrag = true;
						}
					}
				}
			}
        }
        else
        {
            // Camera drag keeps the camera at the coin jump's start height and lets go when the
            // pickup's time runs out.
            var _PickupHandler = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.CoinJump);
            m_CameraHeight = m_CoinJumpStartY;
            if (_PickupHandler.TimeLeft <= 0.0f)
            {
                m_CameraHeight = m_MiderelPos.y;
                m_CameraDrag = false;
            }
        }

        UpdatePositions();
    }

    /// <summary>
    /// Writes the values computed this frame to every transform. The floor point is raised along
    /// the lane's up direction by the camera height.
    /// </summary>
    private void UpdatePositions()
    {
        m_FloorPosition = m_InterpolatedLanePosition + (m_InterpolatedLaneOrientation * Vector3.up * m_CameraHeight);

        m_MiderelTransform.localPosition = m_MiderelPos;
        m_MiderelTransform.localRotation = m_MiderelRot;

        m_MiderelAnimationTransform.localRotation = m_MiderelLaneSwitchOrientation;

        // The character's world position is assigned as a local position. The two coincide in
        // world space only when this transform's parent is at the origin without rotation or
        // scale.
        m_MiderelCollisionTransform.localPosition = m_MiderelTransform.position;
        m_MiderelCollisionTransform.localRotation = m_InterpolatedLaneOrientation;

        m_TeleportPosition.z = m_InterpolatedLanePosition.z;
        m_MiderelTransformTeleport.localPosition = m_TeleportPosition;

        m_MiderelTransformRoot.position = m_InterpolatedLanePosition;
        m_MiderelTransformRoot.rotation = m_InterpolatedLaneOrientation;

        // Stored for the next frame's falling check.
        m_YPos = m_MiderelPos.y;

        m_FloorTransform.position = m_FloorPosition;
        m_FloorTransform.rotation = m_InterpolatedLaneOrientation;
    }

    /// <summary>
    /// Brings an angle into -180..180, so the pitch lerp takes the short way. Example: 350 becomes
    /// -10.
    /// </summary>
    private float WrapAngle(float angleIn)
    {
        while (angleIn < -180.0f) { angleIn += 360.0f; }
        while (angleIn > 180.0f) { angleIn -= 360.0f; }
        return angleIn;
    }

    /// <summary>
    /// Blends over real time since lStartTime, with lScale as the inverse duration, and returns
    /// lMax once done. The lMin &gt; lMax branch gives the same value as Lerp(lMin, lMax, t).
    /// Example: scale 2 with 0.25 s elapsed gives t = 0.5.
    /// </summary>
    private float TimeLerp(float lMin, float lMax, float lStartTime, float lScale)
    {
        if ((Time.realtimeSinceStartup - lStartTime) * lScale < 1.0f)
        {
            if (lMin > lMax)
            {
                return Mathf.Lerp(lMax, lMin, 1.0f - (Time.realtimeSinceStartup - lStartTime) * lScale);
            }
            else
            {
                return Mathf.Lerp(lMin, lMax, (Time.realtimeSinceStartup - lStartTime) * lScale);
            }
        }
        else
        {
            return lMax;
        }
    }

    /// <summary>
    /// Sweeps the character's capsule a short way forward on layers 8, 10, 11, 14 and 17. The
    /// standing or ducking height follows the duck state.
    /// </summary>
    private void UpdateCollisionObsticle()
    {
        m_tMiderelRotation = m_MiderelTransform.rotation;

        if (m_ControlState == eControlState.Invert)
        {
			m_tMiderelRotation *= m_MiderelBossRotation;
        }

        m_tFlags = (1 << 8) | (1 << 10) | (1 << 11) | (1 << 14) | (1 << 17);
        if (GetDuckingState == false)
        {
            m_RaycastHitList = Physics.CapsuleCastAll(m_MiderelTransform.position + (m_tMiderelRotation * m_CC_RootPos), m_MiderelTransform.position + (m_tMiderelRotation * m_CC_StandPos), m_CC_Radius, Vector3.forward, m_CC_Distance, m_tFlags);
        }
        else
        {
			m_RaycastHitList = Physics.CapsuleCastAll(m_MiderelTransform.position + (m_tMiderelRotation * m_CC_RootPos), m_MiderelTransform.position + (m_tMiderelRotation * m_CC_DuckPos), m_CC_Radius, Vector3.forward, m_CC_Distance, m_tFlags);
        }

		// With hits, the set of current contacts is rebuilt and replaces last frame's. With none,
		// the set is emptied so the next contact fires again.
		if(m_RaycastHitList != null && m_RaycastHitList.Length > 0)
		{
			m_NewCollider.Clear();

			m_TrackCollision = false;

			CheckCollisions(m_RaycastHitList);

			m_LastCollider.Clear();
			m_LastCollider.AddRange(m_NewCollider);
		}
        else
        {
            m_LastCollider.Clear();
        }
    }

    /// <summary>
    /// The first pass flags any layer-10 contact for the whole cast. The second pass fires
    /// OnTriggerEnterInternal only for colliders absent from last frame's set, once even if a
    /// collider appears twice in this cast.
    /// </summary>
    private void CheckCollisions(RaycastHit[] lColliderList)
	{
		if (lColliderList != null)
		{
			int i;

			for (i = 0; i < lColliderList.Length; i++)
			{
				if (lColliderList[i].collider.gameObject.layer == 10)
				{
					m_TrackCollision = true;
					break;
				}
			}

			var l_HashCode = 0;
			for (i = 0; i < lColliderList.Length; i++)
			{
				l_HashCode = lColliderList[i].collider.GetInstanceID();

				if (!m_LastCollider.Contains(l_HashCode))
				{
					if (!m_NewCollider.Contains(l_HashCode))
					{
						OnTriggerEnterInternal(lColliderList[i].collider);

						m_NewCollider.Add(l_HashCode);
					}
				}
				else
				{
					if (!m_NewCollider.Contains(l_HashCode))
					{
						m_NewCollider.Add(l_HashCode);
					}
				}
			}
		}
	}

	/// <summary>
	/// Casts a 0.5-radius sphere from one unit ahead, one unit forward, on layers 15 and 16. Every
	/// hit receives OnTriggerEnter on every frame it is in range, with no deduplication.
	/// </summary>
	private void UpdateCollisionRangeActivator()
	{
		int i = 0;

		m_RaycastOffset1 = Vector3.zero;
		m_RaycastOffset1.z = 1;
		m_RaycastHitList = Physics.SphereCastAll(m_MiderelTransform.position + (m_tMiderelRotation * m_RaycastOffset1), 0.5f, m_MiderelTransform.rotation * Vector3.forward, 1f, (1 << 15) | (1 << 16));

		for (i = 0; i < m_RaycastHitList.Length; i++)
		{
			m_RaycastHitList[i].collider.SendMessage("OnTriggerEnter", null);
		}
	}

    /// <summary>
    /// In moving states the driving speed follows, in priority order: the debug override, the start
    /// boost, the rocket boost, then the normal target. Stopped and Animation force it to 0.
    /// Advance runs in every case.
    /// </summary>
    private void UpdateDriving()
    {
        switch (m_State)
        {
            case eState.SkateboardStart:
			case eState.Running:
			case eState.Skateboard:
			case eState.SkateboardEnd:
			case eState.Tricks:
			case eState.Boss:
				if (m_DebugVelocityOverride >= 0.0f)
				{
					m_DrivingVelocity = m_DebugVelocityOverride;
				}
				else if (m_BoostState == eBoostState.StartBoost)
				{
					// The start boost first climbs to its target. Reaching a target above the base
					// speed retargets to the base, and the next frames slow down to it. Example:
					// 20 to 60 at 60 per second takes about 0.67 s, then 60 to 30 at 8 per second
					// takes 3.75 s.
					if (m_DrivingVelocity <= m_StartBoost_TargetVelocity)
					{
						m_DrivingVelocity += m_StartBoost_CurrentAcceleration * Time.deltaTime;

						if (m_DrivingVelocity > m_StartBoost_TargetVelocity)
						{
							m_DrivingVelocity = m_StartBoost_TargetVelocity;

							if (m_StartBoost_TargetVelocity > m_BoostStartBaseVelocity)
							{
								MoonBug.Log(string.Format("[StartBoost] PeakVelocity reached at: {0} (Unscaled)", DistanceUnscaled));
								m_StartBoost_TargetVelocity = m_BoostStartBaseVelocity;
							}
						}
					}
					else if (m_DrivingVelocity > m_StartBoost_TargetVelocity)
					{
						m_DrivingVelocity -= m_StartBoost_CurrentDecceleration * Time.deltaTime;

						if (m_DrivingVelocity < m_StartBoost_TargetVelocity)
						{
							MoonBug.Log(string.Format("[StartBoost]  BaseVelocity reached at: {0} (Unscaled)", DistanceUnscaled));
							m_DrivingVelocity = m_StartBoost_TargetVelocity;
						}
					}
				}
				else if (m_BoostState == eBoostState.RocketBoost)
				{
					// The rocket boost approaches m_RocketBoostSpeed from either side, using the
					// boost rates and clamping at the target.
					if (m_DrivingVelocity < m_RocketBoostSpeed)
					{
						m_DrivingVelocity += m_AccelerationBoost * Time.deltaTime;

						if (m_DrivingVelocity > m_RocketBoostSpeed)
						{
							m_DrivingVelocity = m_RocketBoostSpeed;
						}
					}
					else
					{
						m_DrivingVelocity -= m_DecelerationBoost * Time.deltaTime;

						if (m_DrivingVelocity < m_RocketBoostSpeed)
						{
							m_DrivingVelocity = m_RocketBoostSpeed;
						}
					}
				}
				else
				{
					if (m_DrivingVelocity < m_CurrentVelocity)
					{
						m_DrivingVelocity += m_Acceleration * Time.deltaTime;

						if (m_DrivingVelocity >= m_CurrentVelocity)
						{
							m_DrivingVelocity = m_CurrentVelocity;
						}
					}
					else if (m_DrivingVelocity > m_CurrentVelocity)
					{
						m_DrivingVelocity -= m_Deceleration * Time.deltaTime;
					}
				}
				break;
			case eState.Stopped:
            case eState.Animation:

                m_DrivingVelocity = 0.0f;
                break;
        }

        Advance(DrivingVelocityDelta);
    }

    /// <summary>
    /// Counts the duck down. With 0.05 s left it queues the run cycle once, then ends the duck at 0
    /// without replaying the cycle because m_DuckingEnd is already set.
    /// </summary>
    private void UpdateDucking()
    {
        m_DuckingTimer -= Time.deltaTime;
        if (m_DuckingTimer <= 0.05f && m_DuckingEnd == false)
        {
            m_DuckingEnd = true;

			PlayAnimation("Cycle");
        }
        else if(m_DuckingTimer <= 0.0f)
        {
            DuckingState(false);
        }
    }

    /// <summary>
    /// Adds the frame's distance, turns whole units into score and mission progress, moves the
    /// lanes forward, and during a switch places the character between lanes. It also handles side
    /// walls and obstacles, with early returns that skip the remaining checks.
    /// </summary>
    private void Advance(float lDistanceDelta)
	{
        //Distance and Road Changes
        if (!m_TutorialState)
		{
			m_DistanceUnscaled += lDistanceDelta;
			m_Distance += (lDistanceDelta * DistanceScale);
		}

		// Score is granted per whole scaled unit, and the fractional part is carried by storing
		// the truncated distance. Example: old 10 and distance 12.6 add 2, and old becomes 12.
		if (!m_TutorialState && m_Distance - m_OldDistance > 1.0f)
		{
			int lDistanceAdded = (int)(m_Distance - m_OldDistance);

			SingletonMonoBehaviour<UI>.Instance.AddScoreMultiplier(lDistanceAdded * m_DistanceScoreMultiplier);

			if( m_SkateboardState && m_GrindState && m_BoostState == eBoostState.None )
            {
                SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_grindDistance, lDistanceAdded);
            }

			SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_noCoinsDistance, lDistanceAdded);

			// The distance banner shows only when a scoring frame lands exactly on a multiple of
			// 500.
			if ((int)m_Distance % 500 == 0)
			{
				UISingletonScreen<HUDEndlessPage>.Instance.ShowDistance(m_Distance);
			}

			m_OldDistance = (int)m_Distance;
		}

        // Power distance counts unscaled units even in the tutorial and keeps the remainder.
        // Example: 100.4 calls DistancePower and leaves 0.4.
        m_Power_Distance += lDistanceDelta;
        if (m_Power_Distance > 100.0f)
        {
            SingletonMonoBehaviour<OutfitPowerManager>.Instance.DistancePower();
            m_Power_Distance -= 100.0f;
        }

            //Lane Position Adjustments
            float lZLaneOffset = (lDistanceDelta);
        // The target lane's Z is copied from the committed lane so both points stay level during
        // interpolation.
        m_CurrentLanePosition.z += lZLaneOffset;
        m_NextLanePosition.z = m_CurrentLanePosition.z;

        if (m_LaneChanging)
        {
            var lPerc = LaneSwitchingProgressCurve;
            if (m_LanePositionOverride != null)
            {
                m_InterpolatedLanePosition = Vector3.Lerp(m_LanePositionOverride.Value, m_NextLanePosition, lPerc);
            }
            else
            {
                m_InterpolatedLanePosition = Vector3.Lerp(m_CurrentLanePosition, m_NextLanePosition, lPerc);
            }

            if (m_groundSwipe && m_JumpVelocity <= 0.0f)
            {
                m_MiderelLaneSwitchOrientation = Quaternion.Euler(0, m_LaneChangeYRotationCurve.Evaluate(lPerc) * m_LaneChangeYRotationMax * m_CurrentLaneChangeDirection, m_LaneChangeZRotationCurve.Evaluate(lPerc) * m_LaneChangeZRotationMax * m_CurrentLaneChangeDirection);
            }
            else if (m_BoostState == eBoostState.None)
            {
                m_MiderelLaneSwitchOrientation = Quaternion.Euler(0, m_LaneChangeYRotationCurve.Evaluate(lPerc) * m_LaneChangeYRotationMax * m_CurrentLaneChangeDirection, 0);
            }

            // The sideways probe starts from the committed lane plus the character's local offset
            // and runs towards the swipe on layers 8 and 11. It detects walls and obstacles in the
            // path of the switch.
            if (Physics.SphereCast(m_CurrentLanePosition + m_MiderelTransform.localPosition + m_LaneChangePosition, m_LaneChangeRadius, m_LaneSwipeDirection, out m_RaycastHit, m_LaneChangeLength, (1 << 8) | (1 << 11)))
            {
                var lOverrideAnimationName = "";

				m_tLaneSwipeBounce = false;
				if(m_CancelLaneChange == false)
				{
					// Touching a wall-ride surface pins the character beside it, starts the wall
					// ride and rebases the remaining switch time. Example: lanes at 0 and -3, wall
					// at -2.5, size 0.35: x becomes -2.15, the completed part is 2.15/3 ≈ 0.72 of
					// the duration, and the remaining time becomes about 0.28 of it.
					if (m_RaycastHit.collider.CompareTag("Trigger_WallGrind"))
					{
						m_MiderelLaneSwitchOrientation = Quaternion.identity;
						if (m_IsChangingLanesLeft)
						{
							if (m_InterpolatedLanePosition.x - m_LaneChangeSize < m_RaycastHit.point.x)
							{
								m_tLaneSwipeBounce = true;

								lOverrideAnimationName = "WallRideCycleL";

								m_InterpolatedLanePosition.x = m_RaycastHit.point.x + m_LaneChangeSize;
								m_MiderelAnimationTransform.localPosition = new Vector3(-0.3f, 0.0f, 0.0f);

								m_LaneSwitchingProgress = ((SwitchLaneSpeed) / Mathf.Abs(m_NextLanePosition.x - m_CurrentLanePosition.x)) * Mathf.Abs(m_InterpolatedLanePosition.x - m_CurrentLanePosition.x);
							}
						}
						else
						{
							if (m_InterpolatedLanePosition.x + m_LaneChangeSize > m_RaycastHit.point.x)
							{
								m_tLaneSwipeBounce = true;

								lOverrideAnimationName = "WallRideCycleR";

								m_InterpolatedLanePosition.x = m_RaycastHit.point.x - m_LaneChangeSize;
								m_MiderelAnimationTransform.localPosition = new Vector3(0.3f, 0.0f, 0.0f);

								m_LaneSwitchingProgress = ((SwitchLaneSpeed) / Mathf.Abs(m_CurrentLanePosition.x - m_NextLanePosition.x)) * Mathf.Abs(m_CurrentLanePosition.x - m_InterpolatedLanePosition.x);
							}
						}

						if(m_tLaneSwipeBounce)
						{
							SetWallGrindState(true);
							m_WallGrindHeight = m_RaycastHit.collider.transform.position.y;

							if (m_SkateboardState)
							{
								GrindStateChange(m_RaycastHit.collider);
							}

							PlayAnimationInstant(lOverrideAnimationName);
							m_LaneSwitchingProgress = SwitchLaneSpeed - m_LaneSwitchingProgress;
						}
						
						// While the wall is in range, the rest of the side checks are skipped.
						return;
					}

					if (!m_RaycastHit.collider.CompareTag("ObstacleGrindRail"))
					{
						// An obstacle met during a wall ride only ends the ride, which sets the
						// switch to reverse.
						if (m_WallGrindState)
						{
							SetWallGrindState(false);
							return;
						}
						else if (m_IsChangingLanesLeft)
						{
							if (m_InterpolatedLanePosition.x - m_LaneChangeSize < m_RaycastHit.point.x)
							{
								if (m_InterpolatedLanePosition.x - m_LaneChangeSize - m_RaycastHit.point.x > 0.2f)
								{
									lOverrideAnimationName = "GlanceL";
								}
								else
								{
									lOverrideAnimationName = "BounceL";
								}

								// The character is kept the sphere size away from the obstacle,
								// and the progress is rebased on how far the switch got.
								m_InterpolatedLanePosition.x = m_RaycastHit.point.x + m_LaneChangeSize;
								m_LaneSwitchingProgress = ((SwitchLaneSpeed) / Mathf.Abs(m_NextLanePosition.x - m_CurrentLanePosition.x)) * Mathf.Abs(m_InterpolatedLanePosition.x - m_CurrentLanePosition.x);

								m_tLaneSwipeBounce = true;
							}
						}
						else
						{
							if (m_InterpolatedLanePosition.x + m_LaneChangeSize > m_RaycastHit.point.x)
							{
								if (m_RaycastHit.point.x - (m_InterpolatedLanePosition.x + m_LaneChangeSize) > 0.2f)
								{
									lOverrideAnimationName = "GlanceR";
								}
								else
								{
									lOverrideAnimationName = "BounceR";
								}

								m_InterpolatedLanePosition.x = m_RaycastHit.point.x - m_LaneChangeSize;
								m_LaneSwitchingProgress = ((SwitchLaneSpeed) / Mathf.Abs(m_CurrentLanePosition.x - m_NextLanePosition.x)) * Mathf.Abs(m_CurrentLanePosition.x - m_InterpolatedLanePosition.x);

								m_tLaneSwipeBounce = true;
							}
						}

						// A bounce flips to reversing the switch, shakes the camera and marks the
						// obstacle as already touched, so LateUpdate does not also treat it as a
						// new hit. If EngageScylla handles the contact, none of this runs.
						if (m_tLaneSwipeBounce)
						{
							m_LaneSwitchingProgress = SwitchLaneSpeed - m_LaneSwitchingProgress;

							if (EngageScylla(m_RaycastHit.collider) == false)
							{
								SingletonMonoBehaviour<CameraController>.Instance.CurrentBehaviour.CamersShake = true;
								
								if (!string.IsNullOrEmpty(lOverrideAnimationName) || (!m_TutorialState && !HasRespawnPoint()))
								{
									PlayAnimationInstant(lOverrideAnimationName);
									PlayAnimationQueued("Cycle");

									m_AudioLaneBounce.PlayClip();
								}

								m_MiderelLaneSwitchOrientation = Quaternion.identity;

								m_CancelLaneChange = !m_CancelLaneChange;

								m_LastCollider.Add(m_RaycastHit.collider.GetInstanceID());

								return;
							}
						}
					}
				}
				else
				{
					// While already reversing, the obstacle is only marked as touched.
					m_LastCollider.Add(m_RaycastHit.collider.GetInstanceID());
					return;
				}
            }
            else if (m_WallGrindState)
            {
                SetWallGrindState(false);
                return;
            }
        }
        else
        {
			// During a wingsuit sky-coin jump, the character pitches along the arc by looking at
			// the next frame's rise over the forward step.
			if (m_BoostState == eBoostState.RocketBoost && m_SkyCoinJumpState)
			{
				float lSkyCoinsJumpArc = m_SkyCoins_Height + m_SkyCoinsJumpArc.Evaluate(m_SkyCoinJumpTimer * SkyCoinJumpTimeScale) * m_SkyCoinsJumpHeight;
				float lSkyCoinsJumpArcNew = m_SkyCoins_Height + m_SkyCoinsJumpArc.Evaluate((m_SkyCoinJumpTimer + Time.deltaTime) * SkyCoinJumpTimeScale) * m_SkyCoinsJumpHeight;

				m_MiderelLaneSwitchOrientation = Quaternion.LookRotation(new Vector3(0.0f, lSkyCoinsJumpArcNew - lSkyCoinsJumpArc, m_CurrentVelocity * Time.deltaTime), Vector3.up);
			}
			else
			{
				// Otherwise any leftover lane tilt eases back to upright by 20% per frame.
				m_MiderelLaneSwitchOrientation = Quaternion.Lerp(m_MiderelLaneSwitchOrientation, Quaternion.identity, 0.2f);
            }

			m_InterpolatedLanePosition = m_CurrentLanePosition;
		}
	}

    /// <summary>
    /// Has an effect only on the board. The first rail starts a combo session with a full manual
    /// window, and every contact feeds the rail group to GrindCombo and pauses the board's pickup
    /// timer.
    /// </summary>
    private void GrindStateChange(Collider lRailCollider)
    {
        if(m_SkateboardState)
        {
            if(!m_GrindState)
            {
                GrindStateReset();
                UISingletonScreen<HUDEndlessPage>.Instance.GrindComboStart();

				m_GrindEffect.gameObject.SetActive(true);
                m_GrindState = true;
                m_ManualTimer = ManualTime;
                m_GrindManualState = false;
            }

            GrindCombo(TrackObjectCollision.FindGrindGroup(lRailCollider));

            PauseSkateboard(true);
            GrindEffect(true);
        }
    }

    /// <summary>
    /// Ends a grind session, hides the effect and resumes the board timer. Tricks falls back to
    /// Running.
    /// </summary>
    private void GrindStateEnd(bool lFail)
    {
        if (m_GrindState)
        {
            UISingletonScreen<HUDEndlessPage>.Instance.GrindComboEnd(lFail);

			m_GrindEffect.gameObject.SetActive(false);
            GrindStateReset();
            PauseSkateboard(false);
            m_GrindState = false;

			if(m_State == eState.Tricks)
			{
				SetState(eState.Running);
			}
		}
    }

    private void PauseSkateboard(bool lState)
    {
		SingletonMonoBehaviour<PickupManager>.Instance.PausePickup(ePickups.Skateboard, lState);
    }

    /// <summary>
    /// The combo restarts at the outfit's combo bonus, so the first new rail raises it from there.
    /// </summary>
    private void GrindStateReset()
    {
        GrindManual(false);

        m_GrindRailID = "";
		m_GrindRailCombo = SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerValue(eSkateboardPower.ComboMultiplier);
		m_GrindDistance = 1.0f;
		m_OLDGrindDistance = m_GrindDistance;

		UISingletonScreen<HUDEndlessPage>.Instance.GrindReset();
    }

    /// <summary>
    /// Only a rail whose non-empty ID differs from the current one counts. Each counts once,
    /// raising the combo, the session best and the effect size. Example: combo 3 gives start size
    /// 0.45, emission 80 and scale 1.6, and combos above 5 look like 5.
    /// </summary>
    private void GrindCombo(string lRailID)
    {
        if (!String.IsNullOrEmpty(lRailID) && lRailID != m_GrindRailID)
        {
            GrindManual(false);

            m_GrindDistance = 1.0f;
            m_OLDGrindDistance = m_GrindDistance;
            UISingletonScreen<HUDEndlessPage>.Instance.GrindNewRail();

            m_GrindRailID = lRailID;
            m_GrindRailCombo += 1;
            GrindComboSessionMax = Mathf.Max(GrindComboSessionMax, m_GrindRailCombo);

            SingletonMonoBehaviour<MissionManager>.Instance.SetGrindCombo(m_GrindRailCombo);

            int lCombo = Mathf.Clamp(m_GrindRailCombo, 0, 5);
			m_GrindEffect.startSize = (0.3f + (lCombo * 0.05f));
			m_GrindEffect.emissionRate = (20 + (lCombo * 20));
			m_GrindEffect.transform.localScale = Vector3.one * ((lCombo * 0.2f) + 1.0f);

            if (m_GrindRailCombo >= 1)
            {
                m_AudioMultiplierIncrement.PlayClip();
                UISingletonScreen<HUDEndlessPage>.Instance.GrindComboMultiplier(m_GrindRailCombo);
            }
        }
    }

    /// <summary>
    /// Changes the effect only for Grind or a wall ride, and only when the state actually flips.
    /// Starting restarts the per-rail distance at 1.
    /// </summary>
    private void GrindEffect(bool lState)
    {
        if ((AnimationPrefix == eAnimationPrefix.Grind || m_WallGrindState) && m_GrindingState != lState)
        {
            m_GrindingState = lState;
			if (lState)
			{
				m_GrindEffect.Play();

				m_GrindDistance = 1.0f;
				m_OLDGrindDistance = m_GrindDistance;
				UISingletonScreen<HUDEndlessPage>.Instance.GrindNewRail();
			}
			else
			{
				m_GrindEffect.Stop();

				UISingletonScreen<HUDEndlessPage>.Instance.GrindEnd();
			}
        }
    }

    /// <summary>
    /// Turning manual on resumes the board pickup timer, so board time drains until another rail is
    /// reached.
    /// </summary>
    private void GrindManual(bool lState)
    {
        UISingletonScreen<HUDEndlessPage>.Instance.GrindManualEnabled(lState);

        if (lState)
        {
            PauseSkateboard(false);
        }
        
        m_GrindManualState = lState;
    }

    /// <summary>
    /// A boost pauses an active grind, turning off its effect and manual window. Ending the boost
    /// restarts the manual window.
    /// </summary>
    private void PauseGrinding(bool lState)
    {
        if(m_GrindState)
        {
            if(lState)
            {
                GrindEffect(false);
                GrindManual(false);
            }
            else
            {
                GrindManual(true);
            }
        }
    }

    /// <summary>
    /// Starts the run with the skateboard pickup active, the initial chase and the score label
    /// refreshed. Without a boost, it also checks whether the tutorial is still pending.
    /// </summary>
    public void StartRunning()
    {
        SetState(eState.Running);
        if (m_BoostState == eBoostState.None)
        {
            m_TutorialState = SingletonMonoBehaviour<GameController>.Instance.tutorialComplete == false;
            UISingletonScreen<HUDEndlessPage>.Instance.ShowMenu();
        }

        SingletonMonoBehaviour<MissionManager>.Instance.StartTimedMission(Mission.EObjectiveType.k_runInSameLane);
                
		SetSkateboard(true);

        PlayAnimationInstant("Cycle");

        StartIntroScyllaChase();

        SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel ScoreMultiplier").text = "x" + CurrentScoreMultiplier.ToString();

        //Character Face Reset
        SingletonMonoBehaviour<CharacterManager>.Instance.ResetFace();
    }

	/// <summary>
	/// Starts with the theme intro jump, then after 2 s switches to the default follow camera. The
	/// delay calls StartRunningCameraChange by name, so renaming it breaks the call.
	/// </summary>
	public void StartRunningStartDelay()
	{
		SetState(eState.Running);
		SetCameraState("FollowThemeStart", false);

		m_JumpVelocity = m_ThemeIntroJumpForce;

		Invoke("StartRunningCameraChange", 2.0f);
	}

	public void StartRunningCameraChange()
	{
		SetCameraState(m_CameraFollow, false);
	}

    /// <summary>
    /// Without lForce, asking for the current state does nothing and returns false. A change always
    /// clears buffered input between ending the old state and beginning the new one.
    /// </summary>
    private bool SetState(eState lState, bool lForce = false)
    {
        if (m_State != lState || lForce)
        {
            EndState(m_State);

            m_State = lState;

			ClearControlStates();
            
            BeginState(lState);

            return true;
        }

        return false;
    }

    private void EndState(eState state)
    {
        switch (state)
        {
            case eState.Stopped:
                break;
            case eState.Running:
                break;
			case eState.SkateboardStart:
				break;
			case eState.Skateboard:
				break;
			case eState.SkateboardEnd:
				break;
			case eState.Tricks:
                break;
            case eState.Boss:
                break;
            case eState.Damaged:
                break;
            case eState.Animation:
                break;
        }
    }

    /// <summary>
    /// Stopped zeroes speed, clears slam and duck, pauses pickups and silences movement audio.
    /// Damaged ends any teleport, flashes the screen and calls Death two frames later. Animation
    /// resets the curve playback.
    /// </summary>
    private void BeginState(eState state)
    {
        switch (state)
        {
            case eState.Stopped:
                m_DrivingVelocity = 0.0f;
				m_SlammingState = false;
				GetDuckingState = false;
				SingletonMonoBehaviour<PickupManager>.Instance.PausePickups(true);
                m_SkateboardEffect.Stop();

				MovementAudioStop();

                break;
            case eState.Running:
                break;
			case eState.SkateboardStart:
				break;
			case eState.Skateboard:
				break;
			case eState.SkateboardEnd:
				break;
			case eState.Tricks:
                break;
            case eState.Boss:
                break;
            case eState.Damaged:
                {
                    TeleportActive(false);

                    SingletonMonoBehaviour<UI>.Instance.DisableAllPanels();
                    SingletonMonoBehaviour<UI>.Instance.DisplayPanel("FlashDeath");

                    this.InvokeFrameFF("Death", 2);
                }
                break;
            case eState.Animation:
                m_AnimationTime = 0.0f;
                m_AnimationPosOffset = 0.0f;
                break;
        }
    }

    /// <summary>
    /// Only Running or Boss, not slamming and not in a coin or sky-coin jump. A wall ride jumps off
    /// at m_JumpForce but still returns false, and since m_Decending is cleared there the caller
    /// drops the buffered jump. The wingsuit starts a sky-coin jump. A ground or grace-window jump
    /// uses m_JumpForce, or m_DoubleJumpForce with hang time.
    /// </summary>
    public bool SetJumping()
    {
        if ((m_State == eState.Running || m_State == eState.Boss) && m_SlammingState == false  && !m_CoinJumpState && !m_SkyCoinJumpState)
        {
			if (m_WallGrindState)
			{
				SetWallGrindState(false);
				m_Decending = false;
				m_JumpVelocity = m_JumpForce;
			}
			else if (AnimationPrefix == eAnimationPrefix.Wingsuit)
			{
				m_SkyCoinJumpState = true;
				m_SkyCoinJumpTimer = 0.0f;
				
				m_AudioWingSuitJump.PlayClip();
				return true;
			}
			else if (m_OnGround || m_JumpGraceTimer > 0.0f)
            {
                SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_jump, 1);

                PlayAnimationInstant("JumpAscending");
                m_Decending = false;

                GetDuckingState = false;

                if (SingletonMonoBehaviour<PickupManager>.Instance.DoubleJump || (m_SkateboardState && SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerActive(eSkateboardPower.JumpHeight)))
                {
                    // Example: 50 against gravity 32.928 rises for about (50 - 32.928) / 29.64 ≈
                    // 0.58 s before the hang.
                    m_JumpVelocity = m_DoubleJumpForce;
                    m_DoubleJumpTimer = m_DoubleJumpHangTime;

                    if (m_DoubleJumpParticleEmitter != null)
                    {
                        m_DoubleJumpParticleEmitter.Play();
                    }

                    switch (AnimationPrefix)
                    {
                        case eAnimationPrefix.OnFoot:
                        case eAnimationPrefix.SpringBoots:
                            m_AudioDoubleJump.PlayClip();
                            break;
                        case eAnimationPrefix.RailOnFoot:
                            m_AudioDoubleJump.PlayClip();
                            break;
                        case eAnimationPrefix.Board:
                            m_AudioSkateboardDoubleJump.PlayClip();
                            break;
                        case eAnimationPrefix.Grind:
                            m_AudioSkateboardDoubleJump.PlayClip();
                            break;
                    }
                }
                else
                {
                    m_JumpVelocity = m_JumpForce;

                    switch (AnimationPrefix)
                    {
                        case eAnimationPrefix.OnFoot:
                            m_AudioJump.PlayClip();
                            break;
                        case eAnimationPrefix.RailOnFoot:
                            m_AudioJump.PlayClip();
                            break;
                        case eAnimationPrefix.Board:
                            m_AudioSkateboardJump.PlayClip();
                            break;
                        case eAnimationPrefix.Grind:
                            m_AudioSkateboardJump.PlayClip();
                            break;
                    }
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A small jump used for grind lane hops. It also cancels any duck.
    /// </summary>
    public bool SetSwipeJumping()
    {
		if (m_State == eState.Running || m_State == eState.Boss)
		{
			if (m_SlammingState == false && m_OnGround)
			{
				m_JumpVelocity = m_SwipeJumpForce;

				if (GetDuckingState)
				{
					PlayAnimationInstant("Cycle");
					GetDuckingState = false;
				}
				return true;
			}
		}

		return false;
    }

    /// <summary>
    /// Accepted in Running or Boss without a wingsuit. It slams when on a wall or airborne and
    /// ducks when grounded.
    /// </summary>
    public bool SetDucking()
	{
		if (m_State == eState.Running || m_State == eState.Boss)
		{
			if (AnimationPrefix != eAnimationPrefix.Wingsuit)
			{
				if (m_WallGrindState)
				{
					SetWallGrindState(false);
					SetSlamming();
				}
				else if (m_OnGround == false)
				{
					SetSlamming();
				}
				else
				{
					DuckingState(true);
				}

				return true;
			}
		}

        return false;
    }

    /// <summary>
    /// Cancels sky-coin and coin jumps and starts the fast slam fall that UpdateMotion applies
    /// until landing.
    /// </summary>
    public void SetSlamming()
	{
		m_SkyCoinJumpState = false;
		m_SlammingState = true;
		if (m_CoinJumpState)
		{
			PickupCallback_CoinJump(false);
		}
        m_CameraDrag = false;

		m_JumpVelocity = m_GravityScale;

		PlayAnimation("Slam");
    }

    public void SetSkateboardCallback()
	{
		// Allows a board when the tutorial is on and no board pickup runs, or outside the tutorial
		// when running, fighting or in pipe mode without a board, wingsuit or board pickup.
		if ((m_TutorialState && !SingletonMonoBehaviour<PickupManager>.Instance.Skateboard) ||
			((m_State == eState.Running || m_State == eState.Boss || m_State == eState.Skateboard) && m_SkateboardState == false && AnimationPrefix != eAnimationPrefix.Wingsuit && !SingletonMonoBehaviour<PickupManager>.Instance.Skateboard))
		{
			if (m_TutorialState || SingletonMonoBehaviour<UI>.Instance.UseSkateboard())
			{
				SetSkateboard();
			}
			else
			{
				//Skateboards are not available or have not been selected
				SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage.ShowNoSkateboards();
			}
		}
	}

	/// <summary>
	/// Activates the skateboard pickup and keeps its handler, and each active outfit board power
	/// adds its pickup. It does not itself set m_SkateboardState. isStart keeps the run's free
	/// board out of the skateboard mission count.
	/// </summary>
	private void SetSkateboard(bool isStart = false)
	{
		m_SkateboardPickupHandler = SingletonMonoBehaviour<PickupManager>.Instance.OnPickup(null, "Pickup_Skateboard", false);

		if (SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerActive(eSkateboardPower.Magnet))
		{
			SingletonMonoBehaviour<PickupManager>.Instance.OnPickup(null, "Pickup_MagnetSkateboard", true);
		}

		if (SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerActive(eSkateboardPower.Invincibility))
		{
			SingletonMonoBehaviour<PickupManager>.Instance.OnPickup(null, "Pickup_InvincibilitySkateboard", true);
		}

		if (SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerActive(eSkateboardPower.CoinMultiplier))
		{
			SingletonMonoBehaviour<PickupManager>.Instance.OnPickup(null, "Pickup_CoinMultiplierSkateboard", true);
		}

		if (SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerActive(eSkateboardPower.SpeedBoost))
		{
			m_CameraFollow = "FollowSpeed";

			if (!m_CoinJumpState)
			{
				SetCameraState(m_CameraFollow);
			}

			SpeedParticles(true);
		}

		if (!isStart)
		{
			SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_useSkateboards, 1);
		}
	}

	/// <summary>
	/// True, used at the end of the board tutorial, stops the pickup's cooldown. False counts as a
	/// crash for missions. Both end the pickup and any grind as failed.
	/// </summary>
	private void LooseSkateboard(bool lState)
	{
		if (lState)
		{
			if (m_SkateboardPickupHandler != null)
			{
				m_SkateboardPickupHandler.StopCooldown();
			}
		}
		else
		{
			SingletonMonoBehaviour<MissionManager>.Instance.CancelSkateboard();
		}

        m_PerfectSkateboard = false;

        SingletonMonoBehaviour<PickupManager>.Instance.EndPickup(ePickups.Skateboard, true);
		m_SkateboardPickupHandler = null;

        GrindStateEnd(true);
	}

    /// <summary>
    /// Starting a duck counts a roll, plays the duck clip and sound and starts the timer. Ending
    /// one replays the cycle unless UpdateDucking already queued it.
    /// </summary>
    private void DuckingState(bool lState)
    {
        if (GetDuckingState != lState)
        {
            GetDuckingState = lState;

			if (lState == false) //Ducking End
			{
				if (!m_DuckingEnd)
				{
					PlayAnimation("Cycle");
				}
			}
            else //Ducking Start
            {
                m_DuckingEnd = false;

                SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_roll, 1);
                PlayAnimationInstant("Duck");

                if (!m_SkateboardState)
                {
                    switch (SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex)
                    {
                        case 0:
                            m_AudioDuck.PlayClip();
                            break;
                        case 1:
                            m_AudioRonaldoDuck.PlayClip();
                            break;
                    }
                }
                else
                {
                    m_AudioSkateboardDuck.PlayClip();
                }

                m_DuckingTimer = m_DuckingTime;
            }
        }
    }

    /// <summary>
    /// Switches between board and foot visuals when the board pickup changes. Gaining the board
    /// starts the board mission, stops any chase and marks the board perfect. Losing it in pipe
    /// mode slides instead of running, and counts no-crash and perfect-board progress.
    /// </summary>
    private void SkateboardState(bool lState, bool lTransition)
    {
        m_SkateboardState = lState;

        if (AnimationPrefix != eAnimationPrefix.Wingsuit)
        {
            if (lState)
            {
                if (AnimationPrefix != eAnimationPrefix.Board)
                {
                    if (lTransition)
                    {
                        m_AudioSkateboardChange.PlayClip();

                        if (AnimationPrefix == eAnimationPrefix.OnFoot)
                        {
                            m_MiderelAnimationManager.PlayAnimation("Transition_OnFootToBoard", false);
                            AnimationPrefix = eAnimationPrefix.Board;
                            PlayAnimationQueued("Cycle");
                        }
                        else
                        {
                            AnimationPrefix = eAnimationPrefix.Board;
                            PlayAnimation("Cycle");
                        }
                    }
                    else
                    {
                        AnimationPrefix = eAnimationPrefix.Board;
                        PlayAnimationInstant("Cycle");
                    }

                    SingletonMonoBehaviour<MissionManager>.Instance.StartSkateboard();
                    StopScyllaChase();
                }

                m_PerfectSkateboard = true;
            }
            else
            {
                TeleportActive(false);

                if (m_State == eState.Skateboard)
                {
                    AnimationPrefix = eAnimationPrefix.Sliding;
                    PlayAnimation("Cycle");

                    GetDuckingState = true;
                }
                else
                {
                    if (AnimationPrefix != eAnimationPrefix.OnFoot)
                    {
                        AnimationPrefix = eAnimationPrefix.OnFoot;
                        PlayAnimation("Cycle");
                    }

                    GetDuckingState = false;
                }

                if (lTransition)
                {
                    m_SkateboardEffect.Play();
                }

                SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_skateboardNoCrash, 1);

                if (m_PerfectSkateboard)
                {
                    SingletonMonoBehaviour<User>.Instance.IncrementSetting("Stat_SkateboardsPerfect", 1);

                    int perfectBoards;
                    SingletonMonoBehaviour<User>.Instance.GetSetting("Stat_SkateboardsPerfect", out perfectBoards);

                    // The perfect-board achievement is only bumped while the stored count is 100
                    // or less.
                    if (perfectBoards <= 100)
                    {
                        GooglePlay.IncrementAchievement("YOUR_ACHIEVEMENT_ID_SKATEBOARDS_USED_PERFECTLY", 1);
                    }
                }

                m_SkateboardPickupHandler = null;

				if (SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerActive(eSkateboardPower.SpeedBoost))
				{
					m_CameraFollow = "Follow";

					if (!m_CoinJumpState)
					{
						SetCameraState(m_CameraFollow);
					}

					SpeedParticles(false);
				}
            }
        }
	}
    
	/// <summary>
	/// Entering a boost stops the chase, switches to the boost camera and wingsuit, and records the
	/// starting height for the lift curve. Leaving restores the follow camera and board or foot
	/// visuals. The order matters: neutral velocity and the start height must be set before
	/// UpdateMotion's lift begins.
	/// </summary>
	private void SetBoostState(eBoostState lState)
	{
		m_BoostState = lState;

        StopScyllaChase();

        if (m_BoostState == eBoostState.None)
        {
            if (m_State == eState.Running || m_State == eState.Boss)
            {
                SetCameraState(m_CameraFollow);
            }
        }
        else
        {
            if(lState == eBoostState.StartBoost)
            {
                m_StartBoost_TargetVelocity = m_BoostStartVelocity;
                m_StartBoost_CurrentAcceleration = m_AccelerationBoost;
                m_StartBoost_CurrentDecceleration = m_DecelerationBoost;
            }

            SetCameraState("FollowBoost");
			m_CoinJumpState = false;
			m_CameraDrag = false;
        }
        
        ClearControlStates();

        //Reset Downwards Movement
        m_JumpVelocity = m_GravityScale;
        m_SlammingState = false;

        m_Boost_StartHeight = m_MiderelTransform.localPosition.y;

        var lCamera = SingletonMonoBehaviour<UI>.Instance.m_MainCameraGO.GetComponent<Camera>();
        // Both layers 20 and 25 are hidden first, then exactly one is shown: 25 while boosting, 20
        // otherwise.
        lCamera.cullingMask &= ~(1 << 20);
		lCamera.cullingMask &= ~(1 << 25);

        SingletonMonoBehaviour<PickupManager>.Instance.PausePickup(ePickups.Skateboard, m_BoostState != eBoostState.None);
        SingletonMonoBehaviour<PickupManager>.Instance.PausePickup(ePickups.DoubleJump, m_BoostState != eBoostState.None);

        if (m_BoostState != eBoostState.None)
        {
            AnimationPrefix = eAnimationPrefix.Wingsuit;
            m_MiderelAnimationManager.Stop();

            // Take-off plays only when starting below sky height and not already in a coin or
            // sky-coin jump.
            if (m_CoinJumpState || m_SkyCoinJumpState || m_Boost_StartHeight > m_SkyCoins_Height)
            {
                PlayAnimationInstant("Cycle");
            }
            else
            {
                PlayAnimationInstant("TakeOff");
                PlayAnimationQueued("Cycle");
            }
            lCamera.cullingMask |= 1 << 25;
        }
        else
        {
            lCamera.cullingMask |= 1 << 20;

            if (m_SkateboardState)
            {
                AnimationPrefix = eAnimationPrefix.Board;
            }
            else
            {
                AnimationPrefix = eAnimationPrefix.OnFoot;
            }

            PlayAnimation("JumpDescending");

            m_SkyCoinJumpState = false;
        }

        m_Boost_JumpTimer = 0.0f;
    }

    /// <summary>
    /// In Running or Boss while in tunnel or duck view, the request is only stored. SetTunnelView
    /// or SetDuckView applies it on exit.
    /// </summary>
    private void SetCameraState(string lName, bool doTransition = true)
	{
		if (m_State == eState.Running || m_State == eState.Boss)
		{
			if (m_TunnelView || m_DuckView) //Postpone camera state if in tunnel
			{
				m_CameraName = lName;
				return;
			}
		}

		m_GameController.SetCameraBehaviour(lName, doTransition);
	}
    
	/// <summary>
	/// Leaving a wall sets the switch to reverse back, so the character drops to its original lane.
	/// It also recentres the model and stops the grind effect.
	/// </summary>
	private void SetWallGrindState(bool lState)
	{
        if (m_WallGrindState != lState)
        {
            if (!lState)
            {
                m_CancelLaneChange = true;
                m_Decending = false;
                
				m_MiderelAnimationTransform.localPosition = Vector3.zero;

                GrindEffect(false);
            }

            m_WallGrindState = lState;
        }
	}

    /// <summary>
    /// Reached two frames after entering Damaged. It tears down the run and opens the save-me
    /// screen.
    /// </summary>
    public void Death()
    {
        Debug.Log("MSX MiderelController.Death");

		SingletonMonoBehaviour<CameraController>.Instance.ClearCameraBehaviour();
        EndGame();

        SingletonMonoBehaviour<CameraController>.Instance.mainCamera.gameObject.SetActive(false);
		SingletonMonoBehaviour<GameController>.Instance.Death();

        UISingletonScreen<HUDEndlessPage>.Instance.HideMenu();
        
        UISingletonScreen<SaveMeScreen>.Instance.ShowMenu();
    }

    /// <summary>
    /// Restores normal time, shows any hidden roof, stops effects and the chase, and stops the
    /// character. The pose is reset to the origin so the next run starts clean.
    /// </summary>
    public void EndGame()
    {
		m_HideItemsTime = float.MaxValue;

        m_SlowDownTime = 0.0f;
        m_DrivingVelocity = 0.0f;
        Time.timeScale = 1.0f;

        if (m_RoofTransform != null)
		{
            m_RoofTransform.gameObject.SetActive(true);
			m_RoofTransform = null;
        }

        this.CancelInvokeFF("StartSkyCoinsParticles");
		m_GrindEffect.gameObject.SetActive(false);
		StartSkyCoinsParticles(false);
		SpeedParticles(false);
		m_SkateboardEffect.Stop();

        SingletonMonoBehaviour<Scylla>.Instance.ScyllaEnd();
        
        SetState(eState.Stopped);

        SingletonMonoBehaviour<MiderelVideoRecorder>.Instance.StopRecording(null);
        
        GrindStateEnd(true);
        
        UISingletonScreen<HUDEndlessPage>.Instance.EndGame();

		SetInitialPositionAndRotation(Vector3.zero, Quaternion.identity);

		SingletonMonoBehaviour<MissionManager>.Instance.StopTimedMission(Mission.EObjectiveType.k_runInSameLane);
    }

    public void ClearControlStates()
    {
        SingletonMonoBehaviour<SwipeInterpreter>.Instance.Reset();

		m_BufferedJumping = false;
        m_BufferedDucking = false;
		m_BufferedSkateboard = false;
		m_BufferedLaneSwitch = 0;
    }

    /// <summary>
    /// Returns the world point at the front of the standing capsule's sweep. Example: stand z 0.15
    /// + radius 0.28 + distance 0.25 gives 0.68 ahead of the lane position.
    /// </summary>
    public Vector3 GetMiderelCollisionFront()
    {
        return new Vector3(m_CC_StandPos.x + m_InterpolatedLanePosition.x, m_CC_StandPos.y + m_InterpolatedLanePosition.y, m_CC_StandPos.z + m_InterpolatedLanePosition.z + m_CC_Radius + m_CC_Distance);
    }

	/// <summary>
	/// Ignored once Damaged or Stopped. Path and cutscene obstacles count only when this cast
	/// touched no track collider. A hit mid-switch glances off, while a head-on hit respawns in the
	/// tutorial or is treated as an obstacle.
	/// </summary>
	public void OnTriggerEnterInternal(Collider lCollider)
	{
		if (m_State != eState.Damaged && m_State != eState.Stopped)
		{
			switch (lCollider.gameObject.layer)
			{
				case 8/*Path*/:
				case 11/*CutsceneObstacles*/:
					if (m_TrackCollision == false)
					{
						if (m_LaneSwitchingProgress > 0.0f && m_CancelLaneChange == false && !lCollider.CompareTag("ObstacleGrindRail"))
						{
							if (EngageScylla(lCollider) == false && m_OnGround)
							{
								if(m_IsChangingLanesLeft)
								{
									PlayAnimationInstant("GlanceL");
								}
								else
								{
									PlayAnimationInstant("GlanceR");
								}

								PlayAnimationQueued("Cycle");

								m_AudioLaneBounce.PlayClip();

								SingletonMonoBehaviour<CameraController>.Instance.CurrentBehaviour.CamersShake = true;

								// The factor is 1.4 minus the fraction of the switch still left.
								// Example: 90% left gives 0.5 and 20% left gives 1.2.
								m_DrivingVelocity *= 1.4f - ((1.0f / SwitchLaneSpeed) * m_LaneSwitchingProgress);
							}
						}
						else if (lCollider.CompareTag("ObstacleGrindRail") == false)
						{

							if (m_TutorialState)
							{
								if (!HasRespawnPoint())
								{
									TriggerRespawn(null);
								}
								SetToRespawnPoint();

								SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Flash");
								SingletonMonoBehaviour<Scylla>.Instance.ScyllaEnd();
							}
							else
							{
								TriggeObstacle(lCollider);
							}
						}
					}
					break;

				case 14/*Triggers*/:
					TriggeEffect(lCollider);
					break;

				case 17/*Respawn*/:
					TriggerRespawn(lCollider);
					break;
			}
		}
	}
    
	/// <summary>
	/// Coin jumps and the short recovery window after a board hit ignore obstacles.
	/// </summary>
	private void TriggeObstacle(Collider lCollider)
	{
        if (m_State != eState.Damaged && !m_CoinJumpState && m_RecoveryTime <= 0.0001f)
        {
            ObstacleHit(lCollider.tag, lCollider);
        }
	}

	/// <summary>
	/// Restores normal time and clears lane items starting from CurrentVelocity ×
	/// m_SkateboardRecoveryTime. Example: 30 × 1.5 = 45.
	/// </summary>
	public void HideLaneItems()
	{
		Time.timeScale = 1.0f;

		var _Distance = CurrentVelocity * m_SkateboardRecoveryTime;

		SingletonMonoBehaviour<GameController>.Instance.endlessController.DestroyLaneItems(_Distance, float.MaxValue, 0.0f, TrackNodeLayerMgr.DestroyType.SkateboardCollision, TrackLayer.RangeType.Partial);
	}

    /// <summary>
    /// Resolves a hit in priority order: boost, invincibility, skateboard, then on foot. lInvoke
    /// re-sends OnTriggerEnter down the collider's hierarchy so its own handlers run. Any resulting
    /// damage state logs a death metric and enters Damaged.
    /// </summary>
    public void ObstacleHit(string lTag, Collider lGo)
    {
		bool lInvoke = false;
		bool lSkateboardCrash = false;
		
		m_DamageState = eDamageState.None;

        // While boosting, only hidden-route obstacles count, and every other tag is ignored
        // without damage.
        if (m_BoostState != eBoostState.None)
        {
            switch (lTag)
            {
                case "ObstacleNoKill":
                    SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_findHiddenRoutes, 1);
                    lInvoke = true;
                    break;
            }
        }
        else if (SingletonMonoBehaviour<PickupManager>.Instance.Invincibility)
		{
			switch (lTag)
			{
				case "ObstacleNoKill":
				case "Obstacle":
				case "ObstacleGrind":
				case "ObstacleExplode":
				case "ObstacleBearTrap":
				case "ObstacleGrindRail":
					lInvoke = true;
					break;
				default:
					StartMiderelRecovery();
					break;
			}
		}
		else if (m_SkateboardState)
		{
			lSkateboardCrash = true;

			switch (lTag)
			{
				case "ObstacleGrindRail"://Ignore
					break;
				case "ObstacleNoKill":
					{
						SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_findHiddenRoutes, 1);
						lInvoke = true;
						lSkateboardCrash = false;
					}
					break;
				case "Obstacle":
				case "ObstacleGrind":
				case "ObstacleExplode":
				case "ObstacleBearTrap":
					{
						SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_softHitObstacle, 1);
						SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_tripOver, 1);
						
						lInvoke = true;
						SkateboardHit();
					}
					break;
				default:
					{
						SkateboardHit();
						StartMiderelRecovery();
					}
					break;
			}
		}
		else
		{
			switch (lTag)
			{
				case "ObstacleGrindRail"://Ignore
					break;

				case "Obstacle":
				case "Glance":
				// On foot, unlisted tags kill with the generic damage cutscene unless debug
				// invincibility is on.
				default:
					if (m_DebugInvincible)
					{
						lInvoke = true;
						lSkateboardCrash = true;
					}
					else if (m_BoostState == eBoostState.None)
					{
						m_DamageState = eDamageState.Generic;
					}
					break;

				case "ObstacleIndestructable":
					m_DamageState = eDamageState.Splat;
					break;

				case "ObstacleTrample":
					m_DamageState = eDamageState.Trample;
					break;

				case "ObstacleTrain":
					m_DamageState = eDamageState.Trample;
					break;
				
				case "ObstacleFall":
					m_DamageState = eDamageState.Generic;
					break;

				case "ObstacleExplode":
					m_DamageState = eDamageState.Generic;
					break;

				case "ObstacleBearTrap":
					m_DamageState = eDamageState.Generic;
					break;

				case "ObstacleNoKill":
					SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_findHiddenRoutes, 1);
					SingletonMonoBehaviour<User>.Instance.IncrementSetting("Stat_Hidden", 1);

					int hiddenCount;
					SingletonMonoBehaviour<User>.Instance.GetSetting("Stat_Hidden", out hiddenCount);

					// The hidden-route achievement is only bumped while the stored count is below
					// 50.
					if(hiddenCount < 50)
					{
						GooglePlay.IncrementAchievement("YOUR_ACHIEVEMENT_ID_HIDDEN_ROUTES_FOUND", 1);
					}
					lInvoke = true;
					break;

				case "ObstacleGrind":
					m_DamageState = eDamageState.Generic;
					lInvoke = true;
					lSkateboardCrash = true;
					break;

				case "ObstacleCroco":
					m_DamageState = eDamageState.Generic;
					break;
			}
		}

		if (lSkateboardCrash)
		{
			SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Crack");
		}

		if (lInvoke)
		{
			//Call On Trigger again
			if (lGo != null)
			{
				lGo.BroadcastMessage("OnTriggerEnter", lGo, SendMessageOptions.DontRequireReceiver);

			}
		}

		//Debuging not dead
		if (m_DebugInvincible)
		{
			m_DamageState = eDamageState.None;
		}
		
		if (m_DamageState != eDamageState.None)
	    {
			m_DamageCollider = lGo;

			// The cutscene type and the death name are taken from the collider before the state
			// changes.
			TrackSystemHelper.TryGetCutsceneType(lGo, out m_DamageCollisionCutsceneType);

            TrackObjectCollision trackObjectCollision = lGo.GetComponentInParent<TrackObjectCollision>();

            var lDict = new Dictionary<string, object>();

			if (trackObjectCollision)
			{
				if(string.IsNullOrEmpty(trackObjectCollision.metricDeathName))
				{
					Debug.LogError("Expected metricDeathName this to have been setup already for: " + trackObjectCollision.name, trackObjectCollision.gameObject);
				}
			    lDict.Add("CollisionObject", trackObjectCollision.metricDeathName);
			}
			else
			{
			    lDict.Add("Collider", lTag);
			}

			lDict.Add("Distance", Distance.ToString("f0"));
			lDict.Add("DistanceUnscaled", DistanceUnscaled.ToString("f0"));
			lDict.Add("DrivingVelocity", DrivingVelocity.ToString("f1"));
			MetricsManager.LogEvent("GamePlay", "Death", lDict);
			
			SetState(eState.Damaged);
		}
	}

	/// <summary>
	/// Drops the board as a crash and plays the hit reaction on foot. Tunnel and duck camera views
	/// are cleared.
	/// </summary>
	private void SkateboardHit()
	{
		LooseSkateboard(false);

		PlayAnimationInstant("Hit");
		AnimationPrefix = eAnimationPrefix.OnFoot;
		PlayAnimationQueued("Cycle");

		m_AudioHit.PlayClip();

		SetDuckView(false);
		SetTunnelView(false);
	}

    /// <summary>
    /// Freezes time at once. HideLaneItems runs after m_HideParticleFillScreenTime of real time and
    /// restores the time scale, while m_RecoveryTime blocks further obstacle hits for that long.
    /// </summary>
    public void StartMiderelRecovery()
    {
        SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_tripOver, 1);

        m_RecoveryTime = m_HideParticleFillScreenTime;
		m_HideItemsTime = Time.unscaledTime + m_HideParticleFillScreenTime;
        Time.timeScale = 0.0f;

        SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Smokescreen");

        Invoke("EndMiderelRecovery", 2.0f);
    }

    /// <summary>
    /// Stops the smokescreen from closing on its own and cancels the pending lane item clear.
    /// </summary>
    public void CancelMiderelRecorvery()
    {
        CancelInvoke("EndMiderelRecovery");
		m_HideItemsTime = float.MaxValue;
    }

    private void EndMiderelRecovery()
    {
        SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Smokescreen", false);
    }
    
    /// <summary>
    /// Handles trigger-layer contacts by tag. Plain mode triggers are ignored, and unknown tags get
    /// OnTriggerEnter forwarded to the collider.
    /// </summary>
    private void TriggeEffect(Collider lCollider)
	{
		switch (lCollider.tag)
		{	
			case "Trigger_Wholepipe":
			case "Trigger_Halfpipe":
			case "Trigger_Boss":
			case "Trigger_SideView":
			case "Trigger_GrindRail":
				break;
			case "Trigger_RunningMode":
				{
					// Leaving pipe mode goes through SkateboardEnd so the tilt can unwind.
					if (m_State == eState.Skateboard)
					{
						SetState(eState.SkateboardEnd);
					}
					else
					{
						SetState(eState.Running);
					}
				}
				break;
			case "Trigger_Knocker":
				PipeLaneTrigger(lCollider.name);
				break;
			case "Trigger_DuckDetection":
				// A duck that gets through a duck obstacle is stretched by 0.1 s when 0.15 s or
				// less remains, and a nearly expired board gets 0.1 s more.
				if (GetDuckingState)
				{
					if (m_DuckingTimer <= 0.15f)
					{
						m_DuckingTimer += 0.1f;
					}
					if (m_SkateboardState)
					{
						if (m_SkateboardPickupHandler != null)
						{
							if (m_SkateboardPickupHandler.TimeLeft <= 0.15f)
							{
								m_SkateboardPickupHandler.AddTime(0.1f);
							}
						}
					}

					GooglePlay.IncrementAchievement("YOUR_ACHIEVEMENT_ID_DUCK_OBSTACLES", 1);
                    SingletonMonoBehaviour<OutfitPowerManager>.Instance.DuckJunmpPower();

                    SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_duckSmallObstacles, 1);
				}
				break;
            case "Trigger_JumpDetection":
                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Stat_JumpObsticle", 1);

                GooglePlay.IncrementAchievement("YOUR_ACHIEVEMENT_ID_JUMP_OBSTACLE", 1);
                SingletonMonoBehaviour<OutfitPowerManager>.Instance.DuckJunmpPower();

                SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_jumpSmallObstacles, 1);
                break;
            case "Trigger_Tutorial":
				// The tutorial step is chosen by the collider name without its "(Clone)" suffix.
				SingletonMonoBehaviour<UI>.Instance.TutorialDisplay(lCollider.name.Replace("(Clone)", ""));

				if(m_SkateboardPickupHandler != null)
				{
					m_SkateboardPickupHandler.ExtraTime(1.0f);
				}

				// A board-end trigger takes the board away. The final trigger completes the
				// tutorial, starts the lane mission and zeroes the distance so real scoring starts
				// from there.
				if (lCollider.name.StartsWith("Tutorial_SkateboardEnd"))
				{
					LooseSkateboard(true);
				}
				else if (lCollider.name.StartsWith("Tutorial_End"))
				{
					m_TutorialState = false;
					SingletonMonoBehaviour<GameController>.Instance.tutorialComplete = true;

					UISingletonScreen<HUDEndlessPage>.Instance.TutorialComplete();

					SingletonMonoBehaviour<UI>.Instance.ResetValues();
					SingletonMonoBehaviour<MissionManager>.Instance.ToastCurrentProgress();
					SingletonMonoBehaviour<MissionManager>.Instance.StartTimedMission(Mission.EObjectiveType.k_runInSameLane);

					ResetDistance();
				}
				break;

		    case "Trigger_EffectsManager":
		        lCollider.gameObject.GetComponent<RenderTransition>().TriggerTransition();
		        break;

            case "Trigger_ThemeChange":
				TriggerExitTheme();
				break;
			case "Trigger_Tunnel":
				if (lCollider.name.EndsWith("Enter"))
				{
					//Find Roof
					m_RoofTransform = lCollider.transform.parent.FindInChildren("Roof");

					SetTunnelView(true);
				}
				else if(lCollider.name.EndsWith("Exit"))
				{
					SetTunnelView(false);
				}
				break;
			case "Trigger_Duck":
				if (lCollider.name.EndsWith("Enter"))
				{
					// Entering a duck passage stretches a nearly finished duck like the detection
					// trigger does.
					if (m_DuckingTimer <= 0.15f)
					{
						m_DuckingTimer += 0.1f;
					}
					SetDuckView(true);
				}
				else if (lCollider.name.EndsWith("Exit"))
				{
					SetDuckView(false);
				}
				break;
			case "Trigger_Action_Jump":
                m_BufferedJumping = true;
                break;

			default:
				lCollider.SendMessage("OnTriggerEnter", lCollider);
				break;
        }
	}

	/// <summary>
	/// Forces a switch by the trigger name's suffix and blocks swipe lane changes until it
	/// finishes. Mid-switch, ForceEarlyLaneSwitch redirects at once, and otherwise the switch is
	/// buffered.
	/// </summary>
	private void PipeLaneTrigger(string lName)
    {
		MoonBug.Log("PipeLaneTrigger " + lName);
        ClearControlStates();
        m_KnockerActive = true;

        if (lName.EndsWith("Left"))
        {
            if (m_CurrentLaneChangeDirection != 0)
            {
                ForceEarlyLaneSwitch(-1);
            }
            else
            {
                m_BufferedLaneSwitch = -1;
            }
        }
        else if(lName.EndsWith("Right"))
        {
            if (m_CurrentLaneChangeDirection != 0)
            {
                ForceEarlyLaneSwitch(1);
            }
            else
            {
                m_BufferedLaneSwitch = 1;
            }
        }
        else if(lName.EndsWith("Random"))
        {
            // Range(0, 33518) returns 0..33517, half even and half odd, so each direction is
            // equally likely.
            m_BufferedLaneSwitch = ((UnityEngine.Random.Range(0, 33518) % 2) == 0 ? 1 : -1);
        }
    }

    /// <summary>
    /// A switch in the opposite direction swaps the lanes and inverts the remaining time. Example:
    /// 0.1 s left of 0.3 gives 0.2 back. The same direction commits the current target and buffers
    /// one more lane. Either way interpolation restarts from the current spot through the override.
    /// </summary>
    private void ForceEarlyLaneSwitch(int direction)
	{
		MoonBug.Log("ForceEarlyLaneSwitch " + direction);
		if (m_CurrentLaneChangeDirection != direction)
		{
			Vector3 tempSwap = m_CurrentLanePosition;
			m_CurrentLanePosition = m_NextLanePosition;
			m_NextLanePosition = tempSwap;
            m_LaneSwitchingProgress = SwitchLaneSpeed - m_LaneSwitchingProgress;
		}
		else
		{
            m_CurrentLanePosition = m_NextLanePosition;
            m_BufferedLaneSwitch = direction;
		}

        m_LanePositionOverride = m_InterpolatedLanePosition;
		m_CurrentLaneChangeDirection = direction;

        m_MiderelAnimationManager.Stop();
		if (m_CurrentLaneChangeDirection < 0)
		{
			PlayAnimationInstant("SwitchL");
		}
		else
		{
			PlayAnimationInstant("SwitchR");
		}

		switch (AnimationPrefix)
		{
			case eAnimationPrefix.OnFoot:
				m_AudioLaneSwap.PlayClip();
				break;

			case eAnimationPrefix.Board:
				m_AudioSkateboardLaneSwap.PlayClip();
				break;

			case eAnimationPrefix.Grind:
				m_AudioSkateboardGrindLaneSwap.PlayClip();
				break;
		}

		if (AnimationPrefix == eAnimationPrefix.Grind)
		{
			SetSwipeJumping();
		}

		PlayAnimationQueued("Cycle");
	}

    public void TriggerBoss(string name)
    {
    }

	private void TriggerBossCallback()
	{
	}

    public void TriggerExitTheme()
    {
        // Entering Running first makes the Stopped request a real change, so BeginState(Stopped)
        // always runs even if already stopped. The exit callback and white fade are scheduled by
        // method name.
        SetState(eState.Running);
        SetState(eState.Stopped);
		UISingletonScreen<HUDEndlessPage>.Instance.HideMenu();

		SetCameraState("FollowEndTheme");

        m_RootAnimation.Play();
		Invoke("TriggerExitThemeCallback", 2.0f);
        Invoke("FadeDelayWhite", 1.5f);
    }

    private void OnThemeChangeComplete()
    {
		SingletonMonoBehaviour<UI>.Instance.FadeScreen(false, Color.white);
    }

	/// <summary>
	/// Records where to resume in both distance scales. Without a collider the point is the zero
	/// vector.
	/// </summary>
	private void TriggerRespawn(Collider lCollider)
	{
		m_RespawnDistanceUnscaled = DistanceUnscaled;
		m_RespawnDistanceScaled = Distance;

		if (lCollider != null)
		{
			var _RespawnTriggerTrackView = lCollider.GetComponent<RespawnTriggerTrackView>();
			m_RespawnPoint = _RespawnTriggerTrackView.GetRespawnPoint();
		}
		else
		{
			m_RespawnPoint = Vector3.zero;
		}
	}

	/// <summary>
	/// -1 distances make HasRespawnPoint return false until a new respawn is recorded.
	/// </summary>
	public void ClearRespawnPoint()
    {
        m_RespawnDistanceScaled = m_RespawnDistanceUnscaled = -1.0f;
        m_RespawnPoint = new Vector3(-1.0f, -1.0f, -1.0f);
	}

	/// <summary>
	/// Rejects a missing point, one more than kMaxRespawnDistanceUnscaled ahead, or one behind the
	/// start of the active track pieces. Example: at 500 with active tracks starting 120 back, a
	/// point at 350 is rejected.
	/// </summary>
	private bool HasRespawnPoint()
	{
		if (m_RespawnDistanceUnscaled < 0.0f)
		{
			return false;
		}

		if(m_RespawnDistanceUnscaled - SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled > kMaxRespawnDistanceUnscaled)
		{
			//The respawn point was saved too far along the track.
			return false;
		}

		float _DistanceAtStartOfActiveTracks = (SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled - SingletonMonoBehaviour<GameController>.Instance.endlessController.FindLengthFromMiderelToStartOfActiveTracks()); //unscaled
		if(m_RespawnDistanceScaled < _DistanceAtStartOfActiveTracks)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Moves the character back to the recorded point and distance, clearing lane changes, inputs,
	/// grind and particles first. A Grind prefix becomes Board through the field, which skips the
	/// property setter's model and audio changes.
	/// </summary>
	private void SetToRespawnPoint()
	{
		SingletonMonoBehaviour<GameController>.Instance.ResetLaneItemsNextFixedUpdate();

		SingletonMonoBehaviour<TrackParticleMgr>.Instance.StopAllMiderelParticles();

		ClearLaneChange();
		ClearControlStates();

		if (m_GrindState)
		{
			UISingletonScreen<HUDEndlessPage>.Instance.GrindEnd();
			GrindStateEnd(true);
		}

		m_InterpolatedLanePosition = m_NextLanePosition = m_CurrentLanePosition = m_RespawnPoint;
		m_Distance = m_RespawnDistanceScaled;
		m_DistanceUnscaled = m_RespawnDistanceUnscaled;
		SetInitialPositionAndRotation(m_RespawnPoint, Quaternion.identity);
		SingletonMonoBehaviour<FollowManager>.Instance.ResetMovement();

		if(m_AnimationPrefix == eAnimationPrefix.Grind)
		{
		    m_AnimationPrefix = eAnimationPrefix.Board;
		} 
		
		m_MiderelAnimationManager.Stop();
		PlayAnimationInstant("Cycle");
	}

	private void FadeDelayBlack()
	{
		SingletonMonoBehaviour<UI>.Instance.FadeScreen(true, Color.black);
	}

	private void FadeDelayWhite()
	{
		SingletonMonoBehaviour<UI>.Instance.FadeScreen(true, Color.white);
	}

    /// <summary>
    /// Entering clears any postponed camera before applying the tunnel camera, which works because
    /// m_TunnelView is still false. Leaving restores the postponed camera or the default and shows
    /// the roof again.
    /// </summary>
    private void SetTunnelView(bool lState)
    {
        if (lState != m_TunnelView)
        {
            if (lState)
            {
                m_CameraName = "";
                SetCameraState("FollowTunnel");
                m_TunnelView = true;

				if (m_RoofTransform != null)
				{
					m_RoofTransform.gameObject.SetActive(false);
				}
            }
            else
            {
                m_TunnelView = false;

				if (!string.IsNullOrEmpty(m_CameraName))
				{
					SetCameraState(m_CameraName);
				}
				else
				{
					SetCameraState(m_CameraFollow);
				}

				if (m_RoofTransform != null)
				{
					m_RoofTransform.gameObject.SetActive(true);
					m_RoofTransform = null;
				}
			}
        }
    }

	/// <summary>
	/// Works like SetTunnelView with the duck camera, without the roof handling.
	/// </summary>
	private void SetDuckView(bool lState)
	{
		if (lState != m_DuckView)
		{
			if (lState)
			{
				m_CameraName = "";
				SetCameraState("FollowDuck");
				m_DuckView = true;
			}
			else
			{
				m_DuckView = false;

				if (!string.IsNullOrEmpty(m_CameraName))
				{
					SetCameraState(m_CameraName);
				}
				else
				{
					SetCameraState(m_CameraFollow);
				}
			}
		}
	}

	public void PlayAnimation(string lName)
	{
		m_MiderelAnimationManager.PlayAnimation(AnimationName(lName), false);
	}

	public void PlayAnimationInstant(string lName)
	{
		m_MiderelAnimationManager.PlayAnimationInstant(AnimationName(lName));
	}

	public void PlayAnimationQueued(string lName)
	{
		m_MiderelAnimationManager.PlayAnimation(AnimationManager.ePLayType.CrossFadeQueue, AnimationName(lName));
	}

	public AnimationState GetAnimationState(string lName)
	{
		return m_MiderelAnimationManager.GetAnimationState(AnimationName(lName));
	}

	public bool IsAnimationPlaying(string lName)
	{
		return m_MiderelAnimationManager.IsPlaying(AnimationName(lName));
	}

	public bool IsAnimationOfTypePlaying(string lName)
	{
		return m_MiderelAnimationManager.IsPlayingTypeOf(AnimationName(lName));
	}

	/// <summary>
	/// Returns the length of the prefixed clip, or 0 when the animation component has no such clip.
	/// </summary>
	public float AnimationTime(string lName)
	{
		string key = AnimationName(lName);
		if(m_MiderelAnimationManager.m_Animation[key] != null)
		{
			return m_MiderelAnimationManager.m_Animation[key].length;
		}

		return 0.0f;
	}

    /// <summary>
    /// Example: Board and "Cycle" give "Board_Cycle". RailOnFoot and SpringBoots fall back to the
    /// OnFoot_ clip, so SpringBoots_Duck becomes OnFoot_Duck when missing.
    /// </summary>
    private string AnimationName(string lName)
	{
		string lFullName = string.Format("{0}_{1}", AnimationPrefix.ToString(), lName);

		// Fall back to the on foot version if this prefix has no own animation
		if ((AnimationPrefix == eAnimationPrefix.RailOnFoot || AnimationPrefix == eAnimationPrefix.SpringBoots) &&
			!m_MiderelAnimationManager.AnimationExists(lFullName))
		{
			lFullName = string.Format("{0}_{1}", eAnimationPrefix.OnFoot.ToString(), lName);
		}

		return lFullName;
	}

    /// <summary>
    /// Tokens are stored per character under "Tokens_" plus the character name.
    /// </summary>
    public void AddTokens(int lCount, bool lCheckForUnlocks)
    {
        SingletonMonoBehaviour<User>.Instance.IncrementSetting("Tokens_" + SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName, lCount);
        if(lCheckForUnlocks)
        {
            SingletonMonoBehaviour<CharacterManager>.Instance.CheckForTokenUnlocks();
        }
    }

    /// <summary>
    /// Board gain or loss from the pickup always plays the transition, and repeated calls with the
    /// same state are ignored.
    /// </summary>
    private void PickupCallback_Skateboard(bool lState)
    {
        if (m_SkateboardState != lState)
        {
	        SkateboardState(lState, true);
        }
    }

	private void PickupCollect_Token()
	{
		SingletonMonoBehaviour<WeeklyHuntManager>.Instance.TokenCollected();
        SingletonMonoBehaviour<UI>.Instance.m_Tokens += 1;
	}

    private void PickupCollect_Skateboard()
    {
        SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_Skateboard", 1);
        SingletonMonoBehaviour<UI>.Instance.UpdateValues();
    }

    private void PickupCollect_Magnet()
    {
    }

    private void PickupCollect_Gem()
    {
        SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Gems", 1);
        SingletonMonoBehaviour<UI>.Instance.UpdateValues();
    }

    private void PickupCollect_MysteryBox()
    {
        MysteryBoxesCollected++;
    }

    private void PickupCollect_GiftDice()
    {
        GiftBoxesCollected++;
    }

    private void PickupCollect_LetterPickup()
    {
        SingletonMonoBehaviour<LetterPickupManager>.Instance.LetterCollected();
    }

    /// <summary>
    /// Rocket start or end pauses or resumes grinding and ends any teleport. Sky-coin particles
    /// follow one second later, and board speed particles come back on end if the power is active.
    /// </summary>
    private void PickupCallback_Rocket(bool lState)
    {
        PauseGrinding(lState);
        TeleportActive(false);
		SpeedParticles(false);
		this.InvokeFF("StartSkyCoinsParticles", 1.0f, new object[] { lState });

		if (!lState && m_SkateboardState && SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerActive(eSkateboardPower.SpeedBoost))
		{
			this.InvokeFF("SpeedParticles", 1.0f, new object[] { true });
		}

        SingletonMonoBehaviour<CharacterManager>.Instance.WingSuit(lState);

        SetBoostState(lState ? eBoostState.RocketBoost : eBoostState.None);

        m_SkyCoinJumpState = false;
    }

	public void StartSkyCoinsParticles(bool lState)
	{
		if(lState)
		{
			m_SkyCoinsEmitter.Play();
		}
		else
		{
			m_SkyCoinsEmitter.Stop();
		}
	}

    public void SpeedParticles(bool lState)
    {
        if (lState)
        {
            m_SpeedEmitter.Play();
        }
        else
        {
            m_SpeedEmitter.Stop();
        }
    }

	/// <summary>
	/// An end signal is ignored while a rocket boost runs, so it cannot cancel the rocket. The
	/// boost targets are set after SetBoostState, overriding its initial target with the peak.
	/// </summary>
	private void PickupCallback_BoostStart(bool lState)
	{
		if (lState == false && m_BoostState == eBoostState.RocketBoost)
		{
			return;
		}

		PauseGrinding(lState);

		SingletonMonoBehaviour<CharacterManager>.Instance.WingSuit(lState);

		SetBoostState(lState ? eBoostState.StartBoost : eBoostState.None);

        m_StartBoost_TargetVelocity = m_BoostStartPeakVelocity;
		m_StartBoost_CurrentAcceleration = m_BoostStartAcceleration;
		m_StartBoost_CurrentDecceleration = m_BoostStartDeceleration;
		
		this.InvokeFF("StartSkyCoinsParticles", 1.0f, new object[] { lState });

		if (m_BoostState == eBoostState.None)
		{
			MoonBug.Log(string.Format("[StartBoost]  Ended at: {0} (Unscaled)", DistanceUnscaled));
		}
	}

	private void PickupCallback_CoinMultiplier(bool lState)
	{
	}
	
	/// <summary>
	/// Doubles the effective multiplier while active and refreshes the label.
	/// </summary>
	private void PickupCallback_ScoreMultiplier(bool lState)
	{
		m_scoreMultiplierPickupActive = lState;
		SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel ScoreMultiplier").text = "x" + CurrentScoreMultiplier.ToString();
	}

	/// <summary>
	/// Clears input and the chase, then starts or ends the coin jump. The arc starts one unit below
	/// the pickup object, or at the current height without one, and the camera is held until the
	/// pickup ends.
	/// </summary>
	private void PickupCallback_CoinJump(bool lState)
    {
        ClearControlStates();

        m_JumpVelocity = m_GravityScale;

        StopScyllaChase();

		m_CoinJumpState = lState;
        m_CameraDrag = false;
        
        if (lState)
        {
            m_BufferedDucking = false;
            m_SlammingState = false;
            m_CameraDrag = true;
            var lHandler = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.CoinJump);
            if (lHandler.ParentObject != null)
            {
                m_CoinJumpStartY = lHandler.ParentObject.m_Transform.position.y - 1.0f;
            }
            else
            {
                m_CoinJumpStartY = m_MiderelPos.y;
            }

            PlayAnimation("JumpAscending");
            SetCameraState("CoinJump");
        }
        else
        {
			if (m_BoostState == eBoostState.None)
			{
				if (m_State == eState.Running)
				{
					SetCameraState(m_CameraFollow, !m_SlammingState);
				}
				else if (m_State == eState.Skateboard)
				{
					SetCameraState("FollowSkateboard", !m_SlammingState);
				}
			}
        }
    }

	/// <summary>
	/// Only OnFoot and SpringBoots swap, so other prefixes keep their clips.
	/// </summary>
	private void PickupCallback_DoubleJump(bool lState)
	{
		if (lState)
		{
			if (AnimationPrefix == eAnimationPrefix.OnFoot)
			{
				AnimationPrefix = eAnimationPrefix.SpringBoots;
				PlayAnimation("Cycle");
			}
		}
		else
		{
			if (AnimationPrefix == eAnimationPrefix.SpringBoots)
			{
				AnimationPrefix = eAnimationPrefix.OnFoot;
				PlayAnimation("Cycle");
			}
		}
	}

	private void PickupCallback_Invincibility(bool lState)
	{
	}

	private void MovementAudioStop()
	{
		if (m_MovementAudio != null)
		{
			m_MovementAudio.Stop();
			m_MovementAudio = null;
			m_MovementAudioPoolClip = null;
		}
	}

	/// <summary>
	/// The returned AudioSource is kept so Update can mute or scale it each frame.
	/// </summary>
	private void MovementAudioChange(AudioPoolClip lClip)
	{
		MovementAudioStop();

		m_MovementAudioPoolClip = lClip;
		m_MovementAudio = lClip.PlayClip();
	}

	public void PlayAnimationCurve_ThemeExitBoss(BasicCallback lCallback)
    {
        PlayAnimationCurve(m_ThemeExitBossCurve, 2.0f, lCallback);
    }

    /// <summary>
    /// Fades in and places the character 20 units up as it enters Boss. UpdateMotion's falling
    /// logic brings it down from there.
    /// </summary>
    public void PlayAnimationCurve_BossIntro()
    {
		SingletonMonoBehaviour<UI>.Instance.FadeScreen(false, Color.black);

		m_MiderelPos = Vector3.zero;
		m_MiderelPos.y = 20.0f;
        m_MiderelTransform.localPosition = m_MiderelPos;
        m_MiderelTransform.localRotation = Quaternion.identity;

		SetState(eState.Boss);
    }


    /// <summary>
    /// The curve, time and callback are stored before SetState, because entering Animation resets
    /// the playback time and UpdateMotion reads these values.
    /// </summary>
    public void PlayAnimationCurve(AnimationCurve lCurve, float lTime, BasicCallback lCallback)
    {
        m_CurrentAnimationCurve = lCurve;
        m_CurrentAnimationTime = lTime;
        m_CurrentAnimatinoCallback = lCallback;

        SetState(eState.Animation);
    }

    /// <summary>
    /// Has an effect only with the teleport outfit power and when the state changes. Starting needs
    /// the Board or Grind prefix: it plays a free start emitter, tints white and hides the model
    /// after 0.05 s. Ending shows the model with an end emitter and restores the tint.
    /// </summary>
    private void TeleportActive(bool lActive)
    {
		if(SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerActive(eSkateboardPower.Teleport) && m_Teleporting != lActive)
		{
			Vector3 lMiderelPosition = m_MiderelPos;
			lMiderelPosition.x = m_InterpolatedLanePosition.x;

			if ((m_AnimationPrefix == eAnimationPrefix.Board || m_AnimationPrefix == eAnimationPrefix.Grind) && lActive)
			{
                m_BobShadow.SetActive(false);

				for(int i = 0; i < m_TeleportEmitterStart.Length; i++)
				{
					if(m_TeleportEmitterStart[i] != null && m_TeleportEmitterStart[i].isPlaying == false)
					{
						m_TeleportEmitterStart[i].Stop();
						m_TeleportEmitterStart[i].transform.localPosition = lMiderelPosition;
						m_TeleportEmitterStart[i].Play();

						if (m_AudioTeleport != null)
						{
							m_AudioTeleport.PlayClip();
						}

						break;
					}
				}

                SingletonMonoBehaviour<CharacterManager>.Instance.CharacterAdditiveColour(Color.white);

				Invoke("TeleportStartInvoke", 0.05f);
				m_Teleporting = lActive;
			}
			else if(lActive == false)
			{
				CancelInvoke("TeleportStartInvoke");

				if (m_MiderelTransform.gameObject.activeSelf == false)
				{
					//Swap to Miderel
					for (int i = 0; i < m_TeleportEmitterEnd.Length; i++)
					{
						if (m_TeleportEmitterEnd[i] != null && m_TeleportEmitterEnd[i].isPlaying == false)
						{
							m_TeleportEmitterEnd[i].Stop();
							m_TeleportEmitterEnd[i].transform.localPosition = lMiderelPosition;
							m_TeleportEmitterEnd[i].Play();
							break;
						}
					}

					m_MiderelTransform.gameObject.SetActive(true);

					if (m_OnGround)
					{
						PlayAnimation("Cycle");
					}

					Invoke("TeleportEndtInvoke", 0.05f);
				}
				else
				{
                    TeleportEndtInvoke();
				}
				m_Teleporting = lActive;
			}
		}
    }
    
    private void TeleportStartInvoke()
	{
		m_MiderelTransform.gameObject.SetActive(false);
    }

	private void TeleportEndtInvoke()
	{
        SingletonMonoBehaviour<CharacterManager>.Instance.CharacterAdditiveColour(Color.black);
    }

	/// <summary>
	/// In the tutorial, the first chase window is fixed at one second regardless of powers.
	/// </summary>
	private void StartIntroScyllaChase()
	{
		StartScyllaChase();

		if (m_TutorialState)
		{
			m_ScyllaCooldownTimer = 1.0f;
		}

		SingletonMonoBehaviour<Scylla>.Instance.ScyllaStartChase();
	}

	/// <summary>
	/// The window is the base time times the outfit power, shortened on the board by a percentage
	/// power. Example: 0.5 × 2 = 1.0, and a 20 value removes 0.1 to give 0.9.
	/// </summary>
	private void StartScyllaChase()
	{
		SingletonMonoBehaviour<Scylla>.Instance.BossFollowPlayer = true;
		m_ScyllaCooldownTimer = m_ScyllaChaseTime * SingletonMonoBehaviour<OutfitPowerManager>.Instance.ScyllaPower();

		if (m_SkateboardState)
		{
			m_ScyllaCooldownTimer -= (m_ScyllaChaseTime * (SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerValue(eSkateboardPower.ScyllaTimer) / 100.0f));
		}
	}

	private void StopScyllaChase()
	{
		m_ScyllaCooldownTimer = 0.0f;
		if (SingletonMonoBehaviour<Scylla>.Instance.BossFollowPlayer == true)
		{
			SingletonMonoBehaviour<Scylla>.Instance.BossFollowPlayer = false;
		}
	}

	/// <summary>
	/// Handles a side hit against the chaser. It returns true only on foot with the chase already
	/// running, which ends the run or respawns in the tutorial. On the board, a first hit starts
	/// the chase and a second within the window loses the board. Wingsuit, coin jump and debug
	/// invincibility skip it.
	/// </summary>
	private bool EngageScylla(Collider lCollider)
	{
		if (m_AnimationPrefix != eAnimationPrefix.Wingsuit && m_CoinJumpState == false && m_DebugInvincible == false)
		{
			SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_tripOver, 1);
			
			if (m_SkateboardState)
			{
				if (m_ScyllaCooldownTimer <= 0.0f)
				{
					StartScyllaChase();
				}
				else
				{
					StopScyllaChase();

					LooseSkateboard(false);
				}
				SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_softHitObstacle, 1);
			}
			else
			{
				if (SingletonMonoBehaviour<Scylla>.Instance.BossFollowPlayer == true)
				{
					if (m_TutorialState)
					{
						if (!HasRespawnPoint())
						{
							TriggerRespawn(null);
						}
						SetToRespawnPoint();

						SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Flash");
						SingletonMonoBehaviour<Scylla>.Instance.ScyllaEnd();
					}
					else
					{
						ObstacleHit("Glance", lCollider);
					}
					return true;
				}
				SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_softHitObstacle, 1);
				StartScyllaChase();
			}
		}
		return false;
	}

	/// <summary>
	/// Draws the predicted jump in the controller's local space, so it must be called where Gizmos
	/// drawing is allowed.
	/// </summary>
	public void DrawJumpCurveGizmo(float lForwardVelocity, JumpPathData.eJumpType lJumpType, float lTimeStep)
	{
		float lMaxY;
		List<Vector3> lPositions = CalculateApproxLocalJumpPositions(lTimeStep, lForwardVelocity, lJumpType, true, out lMaxY);

		Gizmos.matrix = transform.localToWorldMatrix;
		for (int i = 1; i < lPositions.Count; i++)
		{
			Gizmos.DrawLine(lPositions[i - 1], lPositions[i]);
		}
	}

	/// <summary>
	/// Places a tall marker at the world Z where the given distance will be reached. Example: at z
	/// 100 and distance 400, a target of 450 gives z 150.
	/// </summary>
	public void CreateDebugCubeAtDistance(float pDistance, bool pUnscaledDistances)
	{
		float lZ = m_MiderelTransform.position.z + (pDistance - (pUnscaledDistances ? DistanceUnscaled : Distance));

		Transform lCube = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
		lCube.position = new Vector3(0.0f, 0.0f, lZ);
		lCube.localScale = new Vector3(0.5f, 20.0f, 0.5f);
	}
}

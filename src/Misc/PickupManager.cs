/*
 * Runs the player's pickups for an endless run, from spotting contact to the end of each timed
 * power-up. Each frame, Update calls UpdatePickups while the game is running or in its intro. It
 * first ticks every active PickupHandler, then has UpdateCollection test every registered
 * PickupBase against the collection, magnet and double-jump boxes and spin coins and scale their
 * glow. A contact goes through OnPickup. That method finds the configured Pickup by tag, pays
 * coins, plays sound and effect, and for timed types sets a bit in m_PickupBits and creates or
 * extends a handler through AddPickup. When a handler's Update reports it finished, ProcessPickup
 * clears the bit, sends the end callback and removes the handler.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

#pragma warning disable

public class PickupManager : SingletonMonoBehaviour< PickupManager >
{
    // Names to match the Unity bundles.

    public const string kPickup_DoubleJump         = "Pickup_DoubleJump";
    public const string kPickup_CoinSmall          = "Pickup_CoinSmall";
    public const string kPickup_CoinMedium         = "Pickup_CoinMedium";
    public const string kPickup_CoinLarge          = "Pickup_CoinLarge";
    public const string kPickup_CoinMultiplier     = "Pickup_CoinMultiplier";
    public const string kPickup_Token              = "Pickup_Token";
    public const string kPickup_Magnet             = "Pickup_Magnet";
    public const string kPickup_Rocket             = "Pickup_Rocket";
    public const string kPickup_Candy              = "Pickup_Candy";
    public const string kPickup_ScoreMultiplier    = "Pickup_ScoreMultiplier";
    public const string kPickup_Invincibility      = "Pickup_Invincibility";
    public const string kPickup_CoinJump           = "Pickup_CoinJump";
    public const string kPickup_Skateboard         = "Pickup_Skateboard";
    public const string kPickup_MysteryBox         = "Pickup_MysteryBox";
    public const string kPickup_LetterPickup       = "Pickup_LetterPickup";
    public const string kPickup_BoostStart         = "Pickup_BoostStart";

    /// <summary>
    /// Added to the world position of each collect effect once, after Start attaches it to the
    /// player's transform.
    /// </summary>
    [SerializeField]
    private Vector3 m_PickupEffectOffset = Vector3.zero;

    [Header("~ Placeholder Pickups ~")]
    [SerializeField]
    private float m_PlaceholderPickupSelectionRange = 120.0f;

    /// <summary>
    /// Coins nearer than the min distance get the max glow scale, and at the max distance or beyond
    /// the glow renderer is turned off. UpdateCollection compares squared distances against these
    /// values.
    /// </summary>
    [Header("~ Coin Glow Control ~")]
    [SerializeField]
    private float m_MinCoinGlowScale = 0.5f;
    [SerializeField]
    private float m_MaxCoinGlowScale = 1.1f;
    [SerializeField]
    private float m_MinCoinGlowDist = 5.0f;
    [SerializeField]
    private float m_MaxCoinGlowDistance = 60.0f;

    [Header("~ Pickup Setup ~")]
    [SerializeField]
	private Material				m_CoinMaterial;

	[SerializeField] private PlaceholderPickupMgr.Data m_PlaceholderPickupMgrData;
	/// <summary>
	/// Configured pickup definitions. Start builds m_PickupsEffects and m_PickupsLoopingEffects in
	/// step with this array, so index l of each refers to the same pickup, and lookups by tag match
	/// m_Name with the first hit winning.
	/// </summary>
	[SerializeField] private Pickup[] 	m_Pickups;
	[Header("~ Pickup Global ~")]
	public float 					m_PickupYOffset = 0.75f;

	/// <summary>
	/// Centre of the box that collects a pickup on contact; its half-size is
	/// m_PickupCollectionSize. Attracted pickups are pulled towards this centre.
	/// </summary>
	public Transform m_PickupCollection;
	public Vector3 	 m_PickupCollectionSize = new Vector3 (0.65f, 1.5f, 1.5f);
	public Transform m_MagnetTransform;
	[Header("~ Pickup Magnet ~")]
	public float	 m_MagnetStrengthMin = 50.0f;
	public float     m_MagnetStrengthMax = 150.0f;
	public Vector3 	 m_MagnetSize = new Vector3 (8.0f, 5.0f, 4.0f);
	public Transform m_DoubleJumpTransform;
	[Header("~ Pickup DoubleJump ~")]
	public float     m_DoubleJumpStrength = 200.0f;

	public Vector3 	 m_DoubleJumpSize = new Vector3 (0.8f, 5.0f, 1.5f);

    [Header("~ Pickup Coin Jump ~")]
	public CoinJumpUpgrade[] 		m_CoinJumpUpgrades;

    [System.Serializable]
    public class CoinJumpUpgrade
    {
        public CoinJumpPickup[] m_Pickups;
    }

    [System.Serializable]
    public class CoinJumpPickup
    {
        [ResourceMan.ResManAsset( "Prefabs/Pickups", ".prefab" )]
        public string m_PickupPath;

        public int    m_PickupWeight;
    }

    [Header("~ Coin Bag ~")]
    public int[] CoinBagUpgrades;

    /// <summary>
    /// Counts pickups with pitch change taken within a second of each other, and resets to 1 when
    /// the gap is longer.
    /// </summary>
    private ObscuredInt          m_CoinCombo          = 0;
	private float			     m_LastPickupTime;
	private float			     m_Pitch              = 1.0f;
	/// <summary>
	/// Live timed pickups, holding at most one handler per type, because AddPickup reuses an
	/// existing handler of the same type.
	/// </summary>
	private List<PickupHandler>  m_PickupList;
	private int					 m_MultiplierCount;
	/// <summary>
	/// One bit per ePickups value at position (int)type, so the enum values used here must stay
	/// below 32. A bit stays set through a handler's cooldown, not only while its timer runs.
	/// </summary>
	private ObscuredInt          m_PickupBits         = 0;

	/// <summary>
	/// Upgrade level per ePickups value, read from user settings by PreparePickups.
	/// </summary>
	private ObscuredInt[]		m_Upgrades;

	private PlaceholderPickupMgr placeholderMgr;

	private Transform			m_CameraTransform;
	/// <summary>
	/// Lazy cache of the summed weights per coin-jump level, filled by GetCoinJumpTotalWeight.
	/// </summary>
	private int[]				m_CoinJumpUpgradeCachedTotalWeight;

	private ParticleSystem[] 	m_PickupsEffects;
	private ParticleSystem[] 	m_PickupsLoopingEffects;

	private Bounds				m_CollisionBounds;
	private Bounds				m_MagnetBounds;
	private Bounds  			m_DoubleJumpBounds;

	private float 				m_MagnetStrength;

	/// <summary>
	/// Pickups are split by InternalStatic into these two lists, and only the static list honours
	/// NoCoinRotation. The pending lists hold register and release requests made while
	/// UpdatePickups is iterating, and are applied once the pass ends.
	/// </summary>
	private List<PickupBase>	m_ActiveCollection 		 = new List<PickupBase>( 1024 );
	private List<PickupBase>	m_ActiveCollectionStatic = new List<PickupBase>( 1024 );
	private List<PickupBase>	m_PendingRegister        = new List<PickupBase>( 1024 );
	private List<PickupBase>	m_PendingRelease         = new List<PickupBase>( 1024 );
	/// <summary>
	/// True only inside UpdatePickups. While it is set, Register and Release queue their request
	/// instead of changing the collection lists mid-iteration.
	/// </summary>
	private bool				m_IsUpdatingPickups;

    /// <summary>
    /// Per-type multicast delegates, sized by ePickups.Count so any type value can index them.
    /// </summary>
    private PickupStateChanged[] m_OnPickupChanged    = new PickupStateChanged[ (int)ePickups.Count ];

    static int m_ErrorLogCountLimit = 20;

	public delegate void PickupStateChanged( ePickups pPickup, bool pNewState );

	// bool delayed until player is on gound
	bool delayedSkateboardTutorial = false;

    // Let classes request an instance before PickupManager has run its Start method.
    public static PickupManager GetInstanceOrPrefab()
    {
        return SingletonMonoBehaviour< PickupManager >.Instance;
    }

    #region Public Interface

	/// <summary>
	/// Lifetime of one active timed pickup. It counts its timer down while not paused, drives its
	/// HUD bar and looping sound, then optionally runs a cooldown before it reports itself
	/// finished.
	/// </summary>
	public class PickupHandler
	{
		public AudioSource	m_SoundEffect;
		public AudioPoolClip m_LoopigSound;
		public ParticleSystem m_EffectLooping;

		private ePickups 	m_Pickup;
		private float	 	m_TimeLeft;
		private float	 	m_MaxTime;
		/// <summary>
		/// Reciprocal of the bar's full length, so progress = TimeLeft * m_OOMaxTime runs from 1
		/// down to 0.
		/// </summary>
		private float	 	m_OOMaxTime;
		private float		m_Volume = 1.0f;
		private PickupBar 	m_PickupBar;
		private bool		m_Paused;
		private PickupBase	m_ParentObject;
		/// <summary>
		/// Name broadcast to the player when the pickup ends. The constructor builds it in the same
		/// "PickupCallback_" + type form that AddPickup broadcasts with true, so a receiver sees
		/// the same message with true at start and false at end.
		/// </summary>
		public string m_Callback = "";
		private float       m_Cooldown;

		public ePickups Pickup { get { return m_Pickup; } }

		public float Duration { get { return m_MaxTime; } }

		public float TimeLeft  { get { return m_TimeLeft; } }

		public PickupBase ParentObject { get { return m_ParentObject; } }

		/// <summary>
		/// Captures the source's current volume as the level the fade-out starts from.
		/// </summary>
		public AudioSource SoundEffect { set { m_SoundEffect = value; m_Volume = m_SoundEffect.volume; } }

		internal PickupHandler( ePickups lPickup, PickupBase lPickupBase, float lTime, float lCooldown )
		{
			m_Cooldown = lCooldown;
			m_TimeLeft = m_MaxTime = lTime;
			// lTime of zero would make this reciprocal infinite; callers pass a duration only when
			// the pickup's m_Duration is above zero.
			m_OOMaxTime = 1.0f / lTime;
			m_Pickup 	= lPickup;
			m_PickupBar = SingletonMonoBehaviour<UI>.Instance.CreatePickupBar( m_Pickup, lTime );
			m_ParentObject = lPickupBase;

			if( m_Pickup != ePickups.None )
			{
				m_Callback = "PickupCallback_" + m_Pickup.ToString();
			}
		}

		/// <summary>
		/// Returns false once the handler has destroyed itself, which tells UpdatePickups to call
		/// ProcessPickup. It returns true while the timer or the cooldown is still running.
		/// </summary>
		internal bool Update()
		{
			if( m_TimeLeft > 0.0f )
			{
				// A queued loop clip starts only after the one-shot pickup sound has finished on
				// the same AudioSource. It is then cleared so it is set up just once.
				if( m_LoopigSound != null && !m_SoundEffect.isPlaying )
				{
					m_SoundEffect.pitch  = 1.0f;
					m_SoundEffect.loop   = true;
					m_SoundEffect.volume = m_Volume = m_LoopigSound.m_Volume;
					m_SoundEffect.clip	 = m_LoopigSound.m_Clip;
					m_SoundEffect.Play();
					m_LoopigSound = null;
				}

				if( !m_Paused )
				{
					m_TimeLeft -= Time.deltaTime;
				}

				m_PickupBar.progress = m_OOMaxTime * m_TimeLeft;

				if( m_SoundEffect != null )
				{
					// Fades over the last second. The volume drops by deltaTime each frame, so a
					// volume of 1 reaches about 0 as the timer reaches 0.
					if( m_TimeLeft <= 1.0f )
					{
						m_Volume -= Time.deltaTime;
					}

					// Scaling by Time.timeScale makes the sound go quiet whenever the game's time
					// scale is zero.
					m_SoundEffect.volume = m_Volume * Time.timeScale;
				}

				if( m_TimeLeft <= 0.0f )
				{
					return TimeEnd();
				}
			}
			else if( m_Cooldown > 0.0f )
			{
				// Cooldown phase after TimeEnd: the timer is already 0 and the bar is fading. When
				// it runs out the handler is destroyed without a callback, because TimeEnd already
				// sent it.
				m_Cooldown -= Time.deltaTime;
				if( m_Cooldown <= 0.0f )
				{
					Destroy( false );
					if( Pickup == ePickups.Skateboard )
					{
						bool work = false;
						// The tutorial is shown only if the setting is missing or false.
						if( !SingletonMonoBehaviour<User>.Instance.GetSetting("DoneSkateboardTutorial", out work) || !work)
						{
							_TriggerSkateboardTutorialMessage();
						}
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// With lPlayCallback false the callback name is dropped, so ProcessPickup broadcasts
		/// nothing for this handler.
		/// </summary>
		internal void Finish( bool lPlayCallback )
		{
			if(!lPlayCallback)
			{
				m_Callback = null;
			}

			if( m_Pickup == ePickups.CoinMultiplier )
			{
				SingletonMonoBehaviour<PickupManager>.Instance.CoinGlow = false;
			}

			if( m_SoundEffect != null )
			{
				m_SoundEffect.Stop();
			}

			if( m_EffectLooping != null )
			{
				m_EffectLooping.Stop();
			}
		}

		/// <summary>
		/// Stops the effects and slides the HUD bar back out; the manager still has to call
		/// ProcessPickup to clear the bit and remove the handler.
		/// </summary>
		public void Destroy( bool lPlayCallback )
		{
			Finish( lPlayCallback );

			if( m_PickupBar != null )
			{
				TweenPosition tp = m_PickupBar.tweenPosition;
				tp.AddOnFinished( new EventDelegate.Callback( SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage.PickupBarOutComplete ) );
				tp.PlayReverse();
				tp.ResetToBeginning();
			}

			// A pending skateboard tutorial is shown when a Rocket handler is destroyed, by expiry
			// or by ClearPickups.
			if(SingletonMonoBehaviour<PickupManager>.Instance.delayedSkateboardTutorial)
			{
				if(m_Pickup == ePickups.Rocket)
				{
					SingletonMonoBehaviour<PickupManager>.Instance.delayedSkateboardTutorial = false;
					_TriggerSkateboardTutorialMessage();
				}
			}
		}

		private void _TriggerSkateboardTutorialMessage()
		{
			// In the Wingsuit animation state the message is deferred through
			// delayedSkateboardTutorial; otherwise it is shown and marked done.
			if(SingletonMonoBehaviour<MiderelController>.Instance.AnimationPrefix != MiderelController.eAnimationPrefix.Wingsuit)
			{
				SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Tutorial_Skateboard", true);
				SingletonMonoBehaviour<User>.Instance.SetSetting("DoneSkateboardTutorial", true);
			}
			else
			{
				SingletonMonoBehaviour<PickupManager>.Instance.delayedSkateboardTutorial = true;
			}
		}

		/// <summary>
		/// With a cooldown, the end callback is sent now and the handler stays alive (returns
		/// true), so the type's bit remains set until the cooldown ends. Without one, the handler
		/// destroys itself and returns false.
		/// </summary>
		private bool TimeEnd()
		{
			if( m_Cooldown > 0.0f )
			{				
				m_TimeLeft = 0.0f;
				m_PickupBar.progress = 0.0f;
				Finish( true );
				SingletonMonoBehaviour<MiderelController>.Instance.BroadcastMessage( m_Callback, false, SendMessageOptions.DontRequireReceiver );
				m_Callback = null;
				m_PickupBar.tweenAlpha.PlayForward();
			}
			else
			{
				Destroy( true );
				return false;
			}
			return true;
		}

		public void End()
		{
			// Leaves half a frame's time, so the next unpaused Update takes the timer to zero or
			// below and the handler ends through the normal TimeEnd path.
			m_TimeLeft = Time.deltaTime / 2.0f;
		}

		/// <summary>
		/// Restarts the timer at lTime and rescales the bar so it reads full again; m_MaxTime is
		/// left as it was.
		/// </summary>
		internal void Reset( float lTime )
		{
			m_TimeLeft  = lTime;
			m_OOMaxTime = 1.0f / lTime;
		}

		/// <summary>
		/// Stacks time on top of what is left. If the total exceeds the bar length, the bar grows:
		/// 3 s left on a 10 s bar plus 10 s gives 13 s and a 13 s bar.
		/// </summary>
		internal void AddTime( float lAddedTime )
		{
			m_TimeLeft += lAddedTime;
			if( m_TimeLeft > m_MaxTime )
			{
				m_MaxTime   = m_TimeLeft;
				m_OOMaxTime = 1.0f / m_MaxTime;
			}
		}

		/// <summary>
		/// Pausing stops the timer, pauses the sound and stops the looping effect. Unpausing calls
		/// Play on the sound and the effect regardless of whether they were playing before.
		/// </summary>
		internal void Pause( bool lPause )
		{
			m_Paused 	= lPause;
			if( lPause )
			{
				if( m_SoundEffect != null && m_SoundEffect.isPlaying )
				{
					m_SoundEffect.Pause();
				}

				if( m_EffectLooping != null )
				{
					m_EffectLooping.Stop();
				}
			}
			else
			{
				if( m_SoundEffect != null )
				{
					m_SoundEffect.Play();
				}

				if( m_EffectLooping != null )
				{
					m_EffectLooping.Play();
				}
			}
		}

		internal bool IsPaused()
		{
			return m_Paused;
		}

		/// <summary>
		/// Adds a fraction of the bar length, capped at the bar: 0.25 on an 8 s bar adds 2 s, but
		/// never past 8 s.
		/// </summary>
		public void ExtraTime( float lPercent )
		{
			m_TimeLeft += lPercent * m_MaxTime;
			if( m_TimeLeft > m_MaxTime )
			{
				m_TimeLeft = m_MaxTime;
			}
		}

		/// <summary>
		/// ClearPickups uses this so that Destroy ends the handler at once rather than leaving it
		/// in a cooldown phase.
		/// </summary>
		public void StopCooldown()
		{
			m_Cooldown = 0.0f;
		}
	}

    // State checks.
    public bool ScoreMultipler { get { return ( m_PickupBits & ( 1 << (int)ePickups.ScoreMultiplier ) ) != 0; } }
    public bool CoinMultipler  { get { return ( m_PickupBits & ( 1 << (int)ePickups.CoinMultiplier ) )  != 0; } }
    /// <summary>
    /// Reads the Gem bit.
    /// </summary>
    public bool Invincibility  { get { return ( m_PickupBits & ( 1 << (int)ePickups.Gem ) )            != 0; } }
    public bool Boosting       { get { return ( m_PickupBits & ( 1 << (int)ePickups.Rocket ) )          != 0; } }
    public bool DoubleJump     { get { return ( m_PickupBits & ( 1 << (int)ePickups.DoubleJump ) )      != 0; } }
    public bool CoinJump       { get { return ( m_PickupBits & ( 1 << (int)ePickups.CoinJump ) )        != 0; } }
    public bool Magnet         { get { return ( m_PickupBits & ( 1 << (int)ePickups.Magnet ) )          != 0; } }
    public bool Skateboard     { get { return ( m_PickupBits & ( 1 << (int)ePickups.Skateboard ) )      != 0; } }

    /// <summary>
    /// Switches the "_Outline" float on the shared coin material, so it affects every coin using
    /// it. OnPickup turns it on for a coin multiplier, and a CoinMultiplier handler turns it off
    /// when it finishes.
    /// </summary>
    public bool CoinGlow       { set { if( value ) m_CoinMaterial.SetFloat("_Outline", 2.5f ); else m_CoinMaterial.SetFloat( "_Outline", 0.8f ); } }

    public float PlaceholderPickupSelectionRange { get { return m_PlaceholderPickupSelectionRange; } }

    #endregion

    #region Public Functions

    /// <summary>
    /// Subscribers are called with true from OnPickup on every pickup of that type, including
    /// repeats, and with false from ProcessPickup when its handler ends.
    /// </summary>
    public void AddPickupEventDelegate( ePickups pPickup, PickupStateChanged pDelegate )
    {
        m_OnPickupChanged[ (int)pPickup ] += pDelegate;
    }

    public void RemovePickupEventDelegate( ePickups pPickup, PickupStateChanged pDelegate )
    {
        m_OnPickupChanged[ (int)pPickup ] -= pDelegate;
    }

    private void OnPickupChanged( ePickups pPickup, bool pBegan )
    {
        if( m_OnPickupChanged[ (int)pPickup ] != null )
        {
            m_OnPickupChanged[ (int)pPickup ]( pPickup, pBegan );
        }
    }

    public bool IsPickupEnabled( ePickups pPickup )
    {
        return ( m_PickupBits & ( 1 << (int)pPickup ) ) != 0;
    }

    /// <summary>
    /// Each collect and looping effect is instantiated once and attached to the player's transform,
    /// and then reused for every pickup of that type. The component is looked for on the root first
    /// and then among its children.
    /// </summary>
    public void Start()
	{
		m_PickupBits = 0;

		// Instantiate the placeholder pickup effects.
		m_PickupsEffects = new ParticleSystem[ m_Pickups.Length ];
		m_PickupsLoopingEffects = new ParticleSystem[ m_Pickups.Length ];

		for( int l = 0; l < m_Pickups.Length; ++l )
		{
			if( m_Pickups[l].m_EffectOnPickedUp != null )
			{
				GameObject lInstance = (GameObject)GameObject.Instantiate( m_Pickups[l].m_EffectOnPickedUp.gameObject );
				Generic.ObjectAttach( lInstance.transform, SingletonMonoBehaviour< MiderelController >.Instance.m_MiderelTransform );
				m_PickupsEffects[l] = lInstance.GetComponent< ParticleSystem >();
				if( m_PickupsEffects[l] == null )
				{
					m_PickupsEffects[l] = lInstance.GetComponentInChildren< ParticleSystem >();
				}
				m_PickupsEffects[l].gameObject.transform.position += m_PickupEffectOffset;
			}

			if( m_Pickups[l].m_EffectLooping != null )
			{
				GameObject lInstance = (GameObject)GameObject.Instantiate( m_Pickups[l].m_EffectLooping.gameObject );
				Generic.ObjectAttach( lInstance.transform, SingletonMonoBehaviour< MiderelController >.Instance.m_MiderelTransform );
				m_PickupsLoopingEffects[l] = lInstance.GetComponent< ParticleSystem >();
				if( m_PickupsLoopingEffects[l] == null )
				{
					m_PickupsLoopingEffects[l] = lInstance.GetComponentInChildren< ParticleSystem >();
				}
			}
		}

		// Create the placeholder pickup manager.
		m_PickupList = new List< PickupHandler >();

		GameObject lGO = new GameObject( "PlaceholderPickupMgr" );
		placeholderMgr = lGO.AddComponent< PlaceholderPickupMgr >();
		placeholderMgr.transform.parent = this.transform;

		List< PlaceholderPickupMgr.PickupData > lPickupDataList = new List< PlaceholderPickupMgr.PickupData >();
		for( int l = 0; l < m_Pickups.Length; ++l )
		{
			// Only pickups that have a model path and the PlaceholderPickup flag are handed to the
			// placeholder manager.
			if( !string.IsNullOrEmpty( m_Pickups[l].m_PlaceholderPickupData.modelPath )
                && m_Pickups[l].HasFlags( Pickup.eFlags.PlaceholderPickup ) )
			{
				lPickupDataList.Add( m_Pickups[l].m_PlaceholderPickupData );
			}
		}
		placeholderMgr.Initialise( m_PlaceholderPickupMgrData, lPickupDataList );

		CoinGlow = false;

        m_CameraTransform         = SingletonMonoBehaviour< CameraController >.Instance.mainCameraTransform;
        // Only the extents are set here; UpdateCollection moves the centres to their transforms
        // every frame.
        m_CollisionBounds.extents = m_PickupCollectionSize;
        m_MagnetBounds.extents    = m_MagnetSize;
        m_DoubleJumpBounds.extents = m_DoubleJumpSize;

        SingletonMonoBehaviour< DailyEventManager >.Instance.OnEventBegan += OnDailyEventBegan;
        SingletonMonoBehaviour< DailyEventManager >.Instance.OnEventEnded += OnDailyEventEnded;

        // Subscribes to daily event changes and applies the football coin mode for an event that
        // is already running.
        bool isFbSeason = SingletonMonoBehaviour< DailyEventManager >.Instance.currentEvent != null
            && SingletonMonoBehaviour< DailyEventManager >.Instance.currentEvent.type == eDailyEventType.FootballCoinBonus;
        SetFootballCoins( isFbSeason );
	}

    private void Update()
    {
        if( SingletonMonoBehaviour< MiderelController >.Instance.GameRunning
            || SingletonMonoBehaviour< GameController >.Instance.state == GameController.State.Intro )
        {
            UpdatePickups();
        }
    }

    /// <summary>
    /// Sums the weights of each level once and caches the totals. Outside play mode it rebuilds
    /// every call, so edits to the weights show up at once. pUpgradeLevel must be a valid index
    /// into m_CoinJumpUpgrades.
    /// </summary>
    public int GetCoinJumpTotalWeight( int pUpgradeLevel )
    {
        if( m_CoinJumpUpgradeCachedTotalWeight == null || !Application.isPlaying )
        {
            m_CoinJumpUpgradeCachedTotalWeight = new int[ m_CoinJumpUpgrades.Length ];
            for( int u = 0; u < m_CoinJumpUpgrades.Length; ++u )
            {
                int lLevelTotalWeight = 0;
                for( int p = 0; p < m_CoinJumpUpgrades[u].m_Pickups.Length; ++p )
                {
                    lLevelTotalWeight += m_CoinJumpUpgrades[u].m_Pickups[p].m_PickupWeight;
                }
                m_CoinJumpUpgradeCachedTotalWeight[u] = lLevelTotalWeight;
            }
        }

        return m_CoinJumpUpgradeCachedTotalWeight[ pUpgradeLevel ];
    }

	// Pick out a pickup based upon weightings and upgrade level.
	public string GetCoinJumpPickup( int pUpgradeLevel, float pNormalisedJumpPos )
	{
		// Walks a cumulative weight and returns the first entry whose running sum reaches total *
		// pNormalisedJumpPos. With weights [0, 3, 1] the total is 4; a position of 0.5 gives
		// threshold 2 and picks entry 1 (sum 3), and 0.9 gives 3.6 and picks entry 2 (sum 4).
		// Zero-weight entries are skipped, so they are never returned.
		int lTotalWeight = GetCoinJumpTotalWeight( pUpgradeLevel );

		int lWeightSoFar = 0;

        // Include a 0 weighted value at the start of pickup list to ensure that
        // coinjumps always start with coins.

		CoinJumpPickup[] lPickups = m_CoinJumpUpgrades[ pUpgradeLevel ].m_Pickups;

		for( int p = 0; p < lPickups.Length; ++p )
		{
            if( lPickups[p].m_PickupWeight > 0 )
            {
                lWeightSoFar += lPickups[ p ].m_PickupWeight;

                if( ( (float)lWeightSoFar ) >= ( ( (float)lTotalWeight ) * pNormalisedJumpPos ) )
                {
                    return lPickups[ p ].m_PickupPath;
                }
            }
		}

		// Should never reach here.
		return null;
	}

	/// <summary>
	/// Returns the shared collect effect built in Start, or null if the tag is unknown or that
	/// pickup has none.
	/// </summary>
	public ParticleSystem GetPickupEffect( string lTag )
	{
		for( int l = 0; l < m_Pickups.Length; ++l )
		{
			if( m_Pickups[l].m_Name == lTag )
			{
				return m_PickupsEffects[l];
			}
		}
		return null;
	}

	public ParticleSystem GetPickupLoopingEffect( string lTag )
	{
		for( int l = 0; l < m_Pickups.Length; ++l )
		{
			if( m_Pickups[l].m_Name == lTag )
			{
				return m_PickupsLoopingEffects[l];
			}
		}
		return null;
	}

    /// <summary>
    /// Handles one collection. lPickupBase is null when a pickup is granted without a world object,
    /// and then any positive duration makes it timed, whatever m_Collect says. The world object, if
    /// any, is notified and deactivated even when the tag matches no definition. The result is the
    /// timed handler, or null.
    /// </summary>
    public PickupHandler OnPickup( PickupBase lPickupBase, string lTag, bool lEffect )
    {
		Pickup lPickup = null;

		ParticleSystem lPickupEffect = null;
		ParticleSystem lPickupLoopingEffect = null;
		AudioSource lSoundEffect = null;
		PickupHandler result = null;
		float lTime = 0.0f;

		for( int l = 0; l < m_Pickups.Length; ++l )
		{
			if( m_Pickups[l].m_Name == lTag )
			{
				lPickup = m_Pickups[l];

				lPickupEffect = m_PickupsEffects[l];
				lPickupLoopingEffect = m_PickupsLoopingEffects[l];

				break;
			}
		}

		if( lPickup != null )
		{
            // These types do not count towards the collect-pickups mission objective.
            if  ( lPickup.m_Type != ePickups.Coin
                  && lPickup.m_Type != ePickups.CoinBag
                  && lPickup.m_Type != ePickups.LetterPickup
                  && lPickup.m_Type != ePickups.MysteryBox 
                  && lPickup.m_Type != ePickups.GiftDice 
                  && lPickup.m_Type != ePickups.Skateboard
                  && lPickup.m_Type != ePickups.BoostStart
                  && lPickup.m_Type != ePickups.Token )
            {
                SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_collectPickups, 1 );    
            }                 
            
            if ( lPickup.m_Type == ePickups.CointRing )
            {
                SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_flyThroughRings, 1 );    
            }
            
            SingletonMonoBehaviour<MissionManager>.Instance.UsedPickup(lPickup.m_Type, 1);

            // First pickup of a type that is not currently active or cooling down: coins are paid
            // and sound and effects play. A timed type also starts its handler.
            if( !IsPickupEnabled( lPickup.m_Type ) )
            {
                ePickups lPickupType = lPickup.m_Type;
                switch( lPickupType )
                {
                    case ePickups.Coin:
                    case ePickups.CoinBag:
                        int lCoinValue = lPickup.m_Value;
						if (lPickup.m_Type == ePickups.CoinBag)
						{
							// A coin bag's value comes from the upgrade table, not from m_Value.
							lCoinValue = CoinBagUpgrades[m_Upgrades[(int)lPickup.m_Type]];
						}

						// An active coin multiplier doubles every coin and coin bag.
						if (SingletonMonoBehaviour<PickupManager>.Instance.CoinMultipler)
                        {
                            SingletonMonoBehaviour<UI>.Instance.AddCoins(lCoinValue * 2);
                        }
                        else
                        {
                            SingletonMonoBehaviour<UI>.Instance.AddCoins(lCoinValue);
                        }
                        break;

                    case ePickups.CoinMultiplier:
                        CoinGlow = true;
                        break;

                    case ePickups.Rocket:
                        break;

                    case ePickups.Magnet:
                        break;

                    case ePickups.ScoreMultiplier:
                        break;

                }

                if (lEffect && lPickup.m_AudioOnPickedUp != null)
                {
                    if (lPickup.m_PitchChange)
                    {
                        // Pitched pickups taken less than a real-time second apart rise by 0.01
                        // each, up to 1.2, which is reached after 20 quick pickups in a row. A
                        // longer gap resets the pitch to 1.
                        if (Time.realtimeSinceStartup - m_LastPickupTime < 1.0f)
                        {
                            m_Pitch += 0.01f;
                            m_Pitch = Mathf.Clamp(m_Pitch, 1.0f, 1.2f);
                            m_CoinCombo++;
                        }
                        else
                        {
                            m_Pitch = 1.0f;
                            m_CoinCombo = 1;
                        }

                        lSoundEffect = lPickup.m_AudioOnPickedUp.PlayClip( m_Pitch );

                        m_LastPickupTime = Time.realtimeSinceStartup;
                    }
                    else
                    {
                        lSoundEffect = lPickup.m_AudioOnPickedUp.PlayClip( 1.0f );
                    }
                }

                if (lEffect && lPickupEffect != null)
                {
                    // A playing effect is stopped and restarted so that a rapid second pickup
                    // replays it from the start.
                    if (!lPickupEffect.isPlaying)
                    {
                        lPickupEffect.gameObject.SetActive(true);
                        lPickupEffect.Play();
                    }
                    else
                    {
                        lPickupEffect.Stop();
                        lPickupEffect.Play();
                    }
                }

                // The type becomes timed when it has a duration and either there is no world
                // object or the pickup is not a collect-type.
                if ( ( lPickupBase != null && !lPickup.m_Collect && lPickup.m_Duration > 0.0f )
                  || ( lPickupBase == null && lPickup.m_Duration > 0.0f ) )
                {
                    m_PickupBits |= 1 << (int)lPickup.m_Type;

                    lTime = GetUpgradedDuration( lPickup );
                    result = AddPickup( lPickup.m_Type, lPickupBase, lTime, false, lPickup.m_CoolDown );

                    // The one-shot clip's source is handed to the handler, which switches it to
                    // the loop clip once the one-shot ends.
                    if( lPickup.m_AudioLoop != null && lSoundEffect != null )
                    {
                        result.m_LoopigSound = lPickup.m_AudioLoop;
                        result.m_SoundEffect = lSoundEffect;
                    }

                    if( lPickupLoopingEffect != null )
                    {
                        result.m_EffectLooping = lPickupLoopingEffect;
                        result.m_EffectLooping.Play();
                    }
                }
                else if( lPickupBase != null && lPickup.m_Collect )
                {
                    // Collect-type pickups hand their effect to the player through a
                    // "PickupCollect_" + type message instead of a timer.
                    SingletonMonoBehaviour< MiderelController >.Instance.BroadcastMessage( "PickupCollect_" + lPickup.m_Type.ToString(), SendMessageOptions.DontRequireReceiver );
                }

                AchievimentTest( lPickup );

                OnPickupChanged( lPickup.m_Type, true );
            }
            else
            {
                if( lPickup.m_Collect )
                {
                    SingletonMonoBehaviour< MiderelController >.Instance.BroadcastMessage( "PickupCollect_" + lPickup.m_Type.ToString(), SendMessageOptions.DontRequireReceiver );
                }
                else if( lPickup.m_Duration > 0.0f )
                {
                    // The type is already active or cooling down, so it is extended (m_AddTime) or
                    // restarted through the existing handler, with no sound or effect.
                    lTime = GetUpgradedDuration( lPickup );
                    result = AddPickup( lPickup.m_Type, lPickupBase, lTime, lPickup.m_AddTime, lPickup.m_CoolDown );
                }

                AchievimentTest( lPickup );

                OnPickupChanged( lPickup.m_Type, true );
            }
        }

        if( lPickupBase != null )
        {
            lPickupBase.OnPickup();
        }
        // The object stays visible only if it has DontDisableOnCollect.
        if( lPickupBase != null && ( lPickupBase.m_BehaviourFlags & PickupBase.eBehaviour.DontDisableOnCollect ) == 0 )
        {
            lPickupBase.gameObject.SetActive( false );
        }

		return result;
	}

	/// <summary>
	/// Handlers are walked backwards because ProcessPickup removes finished ones from the list.
	/// Collection changes made during the pass are queued and applied afterwards, releases first. A
	/// pickup queued both ways in one pass therefore ends up registered.
	/// </summary>
	public void UpdatePickups()
	{
		m_IsUpdatingPickups = true;

		// Handle managed pickups.
		if( m_PickupList.Count > 0 )
		{
			for( int l = m_PickupList.Count - 1; l >= 0; --l )
			{
				if( m_PickupList[l].Update() == false )
				{
					ProcessPickup( m_PickupList[l] );
					UISingletonScreen<HUDEndlessPage>.Instance.UpdatePickups();
				}
			}
		}

		// Collection can call OnPickup, which may register or release pickups; m_IsUpdatingPickups
		// is still true at this point, so those calls are queued.
		UpdateCollection();

		m_IsUpdatingPickups = false;

		for( int i = 0; i < m_PendingRelease.Count; ++i )
		{
			CollectionReleasePickup( m_PendingRelease[i] );
		}

		for( int i = 0; i < m_PendingRegister.Count; ++i )
		{
			CollectionRegisterPickup( m_PendingRegister[i] );
		}

		m_PendingRelease.Clear();
		m_PendingRegister.Clear();
	}

    /// <summary>
    /// Ends every handler at once, with its end callback, skipping any cooldown. Walking backwards
    /// keeps the indices valid as ProcessPickup removes each one.
    /// </summary>
    public void ClearPickups()
    {
		if( m_PickupList.Count > 0 )
		{
			for( int l = m_PickupList.Count - 1; l >= 0; --l )
			{
				m_PickupList[l].StopCooldown();
				m_PickupList[l].Destroy( true );
				ProcessPickup( m_PickupList[l] );
			}
		}

        // Zeroed after the loop because handlers that are cooling down have already had their end
        // callback, and the bits must be clear for the next run.
        m_MultiplierCount = 0;
        m_PickupBits      = 0;
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Runs after a handler has destroyed itself. The XOR flips the type's bit, which is set for
    /// every handler in m_PickupList, so here it clears it.
    /// </summary>
    private void ProcessPickup( PickupHandler lHandler )
    {
        m_PickupBits ^= 1 << (int)lHandler.Pickup;

        // The callback is empty or null if it was already sent by TimeEnd or dropped by
        // Destroy(false).
        if( !string.IsNullOrEmpty( lHandler.m_Callback ) )
        {
            SingletonMonoBehaviour< MiderelController >.Instance.BroadcastMessage( lHandler.m_Callback, false, SendMessageOptions.DontRequireReceiver );
        }

        m_PickupList.Remove( lHandler );

        OnPickupChanged( lHandler.Pickup, false );
    }

	private bool CheckForError( int lCaller, PickupBase lPickupBase )
	{
		if( lPickupBase == null )
		{
			if( m_ErrorLogCountLimit > 0 )
				MoonBug.LogError( "Null pickup base. caller:" + lCaller );

			m_ErrorLogCountLimit--;
			return true;
		}
		if( lPickupBase.m_Transform == null )
		{
			if( m_ErrorLogCountLimit > 0 )
				MoonBug.LogError( string.Format( "Null  lPickupBase.m_Transform: {0} Caller:{1}", lPickupBase.name, lCaller ) );

			m_ErrorLogCountLimit--;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Per frame, moves the three boxes onto their transforms and sets the magnet pull from speed.
	/// For each registered pickup it either collects it on contact, or applies magnet and
	/// double-jump pull and animates its coin. Destroyed objects, which compare as false under
	/// Unity's overloaded bool, are dropped from the lists.
	/// </summary>
	private void UpdateCollection()
	{
		float lCoinGlowMinSqrDist = m_MinCoinGlowDist * m_MinCoinGlowDist;
		float lCoinGlowMaxSqrDist = m_MaxCoinGlowDistance * m_MaxCoinGlowDistance;
		float lRotationAngle = 0.0f;
		float lLerpGlow = 0.0f;
		float lCoinGlowScale = 0.0f;
		CoinPickup lCoin = null;
		PickupBase lPickupBase;
		Vector3 lCameraPos = m_CameraTransform.position;
		Vector3 lOneVec = Vector3.one;
		bool lDoubleJump = false;
		// On a skateboard with the JumpHeight power active, the double-jump pull works even
		// without the DoubleJump pickup.
		if( ( SingletonMonoBehaviour< MiderelController >.Instance.UsingSkateboard ) && ( SingletonMonoBehaviour< OutfitPowerManager >.Instance.SkateboardPowerActive( eSkateboardPower.JumpHeight ) ) )
		{
			lDoubleJump = true;
		}
		else
		{
			lDoubleJump = DoubleJump;
		}

        // These centres must be set before the loops, because both the contact test and DoMagnet
        // read them.
        m_CollisionBounds.center  = m_PickupCollection.position;
        m_MagnetBounds.center     = m_MagnetTransform.position;
        m_DoubleJumpBounds.center = m_DoubleJumpTransform.position;

        m_MagnetStrength          = Mathf.Lerp( m_MagnetStrengthMin, m_MagnetStrengthMax, SingletonMonoBehaviour< MiderelController >.Instance.NormalisedSpeed );

		if( m_ActiveCollectionStatic.Count > 0 )
		{
            // Backwards iteration keeps RemoveAt safe; Register inserts at index 0, so new entries
            // do not shift the ones still to be visited.
            for( int i = m_ActiveCollectionStatic.Count -1; i >= 0; i-- )
			{
				if( !m_ActiveCollectionStatic[ i ] )
				{
					 m_ActiveCollectionStatic.RemoveAt( i );
					 continue;
				}

				lPickupBase = m_ActiveCollectionStatic[ i ];

                if( ( lPickupBase.m_BehaviourFlags & PickupBase.eBehaviour.IgnoredByPickup ) == 0
                 && m_CollisionBounds.Contains( lPickupBase.m_Transform.position ) )
				{
					 OnPickup( lPickupBase, lPickupBase.tag, true );
					 AchievimentMagnet(lPickupBase);
				}
				else
				{
                    DoMagnet( lPickupBase, lDoubleJump );

					lCoin = lPickupBase.m_CoinPickup;

					if( lCoin != null && ( lCoin.m_BehaviourFlags & PickupBase.eBehaviour.NoCoinRotation ) == 0 )
					{
						// Each coin's yaw is shared time plus an offset from its distance and its
						// own offset, so a row of coins spins out of phase.
						lRotationAngle = CoinPickup.rotationSpeed * Time.time + lCoin.distance * CoinPickup.offsetFactor + lCoin.localRotOffset;

						lCoin.coinTransform.rotation = Quaternion.Euler( 0.0f, lRotationAngle, 0.0f );
						if( lCoin.glowTrans != null && lCoin.glowRenderer != null )
						{
							lCoin.glowTrans.rotation = Quaternion.LookRotation( lCoin.glowTrans.position - lCameraPos );
							// Normalises the squared camera distance between the min and max glow
							// distances. With 5 and 60 (25 and 3600 squared), a coin 30 units away
							// gives (900 - 25) / 3575 ≈ 0.245. The glow scale is then lerp(0.5,
							// 1.1, 0.755) ≈ 0.95, and at 60 units or more the glow is hidden.
							lLerpGlow = Mathf.Clamp01( ( ( lCoin.glowTrans.position - lCameraPos ).sqrMagnitude - lCoinGlowMinSqrDist ) / ( lCoinGlowMaxSqrDist - lCoinGlowMinSqrDist ) );
							lCoin.glowRenderer.enabled = lLerpGlow < 1.0f;
							lCoinGlowScale = Mathf.Lerp( m_MinCoinGlowScale, m_MaxCoinGlowScale, ( 1.0f - lLerpGlow ) );
							lCoin.glowTrans.localScale = ( lOneVec * lCoinGlowScale );
						}
					}
				}
			}
		}

		// Same pass for non-static pickups, except that coins here always spin, with no
		// NoCoinRotation check.
		if( m_ActiveCollection.Count > 0 )
		{
            for( int i = m_ActiveCollection.Count-1; i >= 0; i-- )
			{
				if( !m_ActiveCollection[ i ] )
				{
					m_ActiveCollection.RemoveAt( i );
					continue;
				}

				lPickupBase = m_ActiveCollection[ i ];

                if( ( lPickupBase.m_BehaviourFlags & PickupBase.eBehaviour.IgnoredByPickup ) == 0
                 && m_CollisionBounds.Contains( lPickupBase.m_Transform.position ) )
				{
					 OnPickup( lPickupBase, lPickupBase.tag, true );
					 AchievimentMagnet(lPickupBase);
				}
				else
				{
					DoMagnet( lPickupBase, lDoubleJump );

					lCoin = lPickupBase.m_CoinPickup;

					if( lCoin != null )
					{
						lRotationAngle = CoinPickup.rotationSpeed * Time.time + lCoin.distance * CoinPickup.offsetFactor + lCoin.localRotOffset;

						lCoin.coinTransform.rotation = Quaternion.Euler( 0.0f, lRotationAngle, 0.0f );
						if( lCoin.glowTrans != null && lCoin.glowRenderer != null )
						{
							lCoin.glowTrans.rotation = Quaternion.LookRotation( lCoin.glowTrans.position - lCameraPos );
							lLerpGlow = Mathf.Clamp01( ( ( lCoin.glowTrans.position - lCameraPos ).sqrMagnitude - lCoinGlowMinSqrDist ) / ( lCoinGlowMaxSqrDist - lCoinGlowMinSqrDist ) );
							lCoin.glowRenderer.enabled = lLerpGlow < 1.0f;
							lCoinGlowScale = Mathf.Lerp( m_MinCoinGlowScale, m_MaxCoinGlowScale, ( 1.0f - lLerpGlow ) );
							lCoin.glowTrans.localScale = ( lOneVec * lCoinGlowScale );
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets sticky attraction flags: the magnet catches only coin pickups inside its box while the
	/// Magnet pickup is active, and the double-jump box catches any pickup. Once set, a flag stays
	/// set, so an attracted pickup keeps following even after it leaves the box.
	/// </summary>
	private void DoMagnet( PickupBase lPickupBase, bool lDoubleJump )
	{
        if( ( lPickupBase.m_BehaviourFlags & PickupBase.eBehaviour.IgnoredByMagnet ) == PickupBase.eBehaviour.IgnoredByMagnet )
            return;

        if( Magnet && lPickupBase.m_CoinPickup != null
            && !lPickupBase.m_AttractMagnet
            && m_MagnetBounds.Contains( lPickupBase.m_Transform.position ) )
        {
            lPickupBase.m_AttractMagnet = true;
        }

		if( lDoubleJump && !lPickupBase.m_AttractDoubleJump && m_DoubleJumpBounds.Contains( lPickupBase.m_Transform.position ) )
		{
			lPickupBase.m_AttractDoubleJump = true;
		}

		// The double-jump pull takes precedence over the magnet, and both pull towards the
		// collection box centre.
		if( lPickupBase.m_AttractDoubleJump )
		{
			 lPickupBase.Attract( m_CollisionBounds.center, m_DoubleJumpStrength );
		}
		else if( lPickupBase.m_AttractMagnet )
		{
			 lPickupBase.Attract( m_CollisionBounds.center, m_MagnetStrength );
		}
	}

	/// <summary>
	/// Pauses or resumes every active handler.
	/// </summary>
	public void PausePickups( bool lPause )
	{
		if( m_PickupList.Count > 0 )
		{
			for( int l = 0; l < m_PickupList.Count; ++l )
			{
				m_PickupList[l].Pause( lPause );
			}
		}
	}

	public Pickup FindPickupFromTag( string lTag )
	{
		for( int l = 0; l < m_Pickups.Length; ++l )
		{
			if( m_Pickups[l].m_Name == lTag )
			{
				return m_Pickups[l];
			}
		}
		return null;
	}

	public Pickup FindPickup( ePickups lPickup )
	{
		for( int l = 0; l < m_Pickups.Length; ++l )
		{
			if( m_Pickups[l].m_Type == lPickup )
			{
				return m_Pickups[l];
			}
		}
		return null;
	}

	/// <summary>
	/// Loads upgrades lazily on first use.
	/// </summary>
	public int GetPickupUpgrade( ePickups lPickup )
	{
		if( ( m_Upgrades == null ) || ( m_Upgrades.Length == 0 ) )
		{
			PreparePickups();
		}

		return m_Upgrades[(int)lPickup];
	}

	/// <summary>
	/// Base duration plus level times the per-level bonus scaled by the outfit power. For example,
	/// 10 + 2 * (2.5 * 1) = 15 s at level 2 with a power factor of 1.
	/// </summary>
	public float GetUpgradedDuration( Pickup lPickup )
	{
		return ( lPickup.m_Duration + ( GetPickupUpgrade( lPickup.m_Type ) * ( lPickup.m_UpgradeDuration * SingletonMonoBehaviour< OutfitPowerManager >.Instance.PickupPower( lPickup.m_Type ) ) ) );
	}

	public float GetUpgradedDuration( ePickups lPickup )
	{
		for( int l = 0; l < m_Pickups.Length; ++l )
		{
			if( m_Pickups[l].m_Type == lPickup )
			{
				return GetUpgradedDuration( m_Pickups[l] );
			}
		}
		// -1 means no configured pickup has that type.
		return -1.0f;
	}

	public Pickup GetPickup( ePickups lPickup )
	{
		for( int l = 0; l < m_Pickups.Length; ++l )
		{
			if( m_Pickups[l].m_Type == lPickup )
			{
				return m_Pickups[l];
			}
		}
		return null;
	}

	/// <summary>
	/// Reuses the live handler of the same type when there is one, extending it or restarting it
	/// according to lAddTime; otherwise it creates one and sets the type's bit. The start callback
	/// is broadcast with true in both cases.
	/// </summary>
	private PickupHandler AddPickup( ePickups lPickupType, PickupBase lPickupBase, float lTime, bool lAddTime, float lCooldown )
	{
		Debug.Log( "MSX PickupManager AddPickup = " + lPickupType );
		PickupHandler lHandler = null;
		if( m_PickupList.Count > 0 )
		{
			for( int l = 0; l < m_PickupList.Count; ++l )
			{
				if( m_PickupList[l].Pickup == lPickupType )
				{
					lHandler = m_PickupList[l];
					break;
				}
			}
		}

        // The skateboard's cooldown is scaled by the outfit power factor before use. A reused
        // handler keeps its original cooldown.
        if( lPickupType == ePickups.Skateboard )
        {
            lCooldown *= SingletonMonoBehaviour< OutfitPowerManager >.Instance.SkateboardCooldownPower();
        }
		
		if( lHandler == null )
		{
			m_PickupBits |= 1 << (int)lPickupType;

            lHandler = new PickupHandler( lPickupType, lPickupBase, lTime, lCooldown );
			m_PickupList.Add( lHandler );
		}
		else
		{
			if( lAddTime )
			{
				lHandler.AddTime( lTime );
			}
			else
			{
				lHandler.Reset( lTime );
			}
		}

		if( lPickupType != ePickups.None )
		{
			SingletonMonoBehaviour< MiderelController >.Instance.BroadcastMessage( "PickupCallback_" + lPickupType.ToString(), true, SendMessageOptions.DontRequireReceiver );
		}

		return lHandler;
	}

	/// <summary>
	/// Makes the first matching handler end on its next Update, through End.
	/// </summary>
	public void EndPickup( ePickups lPickupType, bool lPLayCallback )
	{
		if( m_PickupList.Count > 0 )
		{
			for( int l = m_PickupList.Count -1; l >= 0; l-- )
			{
				if( m_PickupList[l].Pickup == lPickupType )
				{
					PickupHandler lHandler = (PickupHandler)m_PickupList[l];
					if( lHandler != null )
					{
						lHandler.End();
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the handler during its cooldown phase as well, since it stays in the list until
	/// destroyed.
	/// </summary>
	public PickupHandler GetActivePickupHandler( ePickups lPickupType )
	{
		for( int i = 0; i < m_PickupList.Count; ++i )
		{
			if( m_PickupList[ i ].Pickup == lPickupType )
			{
				return m_PickupList[ i ];
			}
		}

		return null;
	}

	public void PausePickup( ePickups lPickupType, bool lPaused )
	{
		if( m_PickupList.Count > 0 )
		{
			for( int l = m_PickupList.Count -1; l >= 0; l-- )
			{
				if( m_PickupList[l].Pickup == lPickupType )
				{
					m_PickupList[l].Pause( lPaused );
					break;
				}
			}
		}
	}

	/// <summary>
	/// False when no handler of that type exists.
	/// </summary>
	internal bool PickupPaused( ePickups lPickupType )
	{
		if( m_PickupList.Count > 0 )
		{
			for( int l = m_PickupList.Count -1; l >= 0; l-- )
			{
				if( m_PickupList[l].Pickup == lPickupType )
				{
					return m_PickupList[l].IsPaused();
				}
			}
		}
		return false;
	}

	//Returns true if string tag starts with "Pickup_Coin"
	public bool IsCoinPickup(string tag)
	{
		// A prefix match, so "Pickup_CoinMultiplier" and "Pickup_CoinJump" also return true, along
		// with the coin and coin bag tags.
		return tag.StartsWith("Pickup_Coin");
	}

	/// <summary>
	/// Reads one "Upgrade_" + type setting for each ePickups value. Outside play mode no settings
	/// are read and every level is 0.
	/// </summary>
	public void PreparePickups()
	{
		m_Upgrades = new ObscuredInt[(int)ePickups.Count];
		int l_Upg = 0;
		for (ePickups pickup = ePickups.None; pickup < ePickups.Count; pickup++)
		{
			if (Application.isPlaying)
				SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("Upgrade_{0}", pickup.ToString()), out l_Upg);

			m_Upgrades[(int)pickup] = l_Upg;
		}
	}

	/// <summary>
	/// Counts pickups of the listed types and checks achievement conditions. OnPickup calls it
	/// after AddPickup, so a just-started timed pickup's bit and handler are already included in
	/// the combination and list-count checks.
	/// </summary>
	private void AchievimentTest(Pickup lPickup)
	{
		if(lPickup.m_Type == ePickups.CoinMultiplier || lPickup.m_Type == ePickups.ScoreMultiplier || lPickup.m_Type == ePickups.Rocket || lPickup.m_Type == ePickups.CoinJump || lPickup.m_Type == ePickups.DoubleJump || lPickup.m_Type == ePickups.Gem || lPickup.m_Type == ePickups.Token  || lPickup.m_Type == ePickups.MysteryBox || lPickup.m_Type == ePickups.Magnet)
		{
			SingletonMonoBehaviour<UI>.Instance.PickupCounter ++;

			// Each check needs both bits set at once.
			int lFlagCheck = (1 << (int)ePickups.Magnet | 1 << (int)ePickups.Rocket);

			if((m_PickupBits & lFlagCheck)  == lFlagCheck)
				GooglePlay.CompleteAchievement("ACHIEVEMENT_ID_PLACEHOLDER_1");

			lFlagCheck = (1 << (int)ePickups.Magnet | 1 << (int)ePickups.Skateboard);

			if((m_PickupBits & lFlagCheck)  == lFlagCheck)
				GooglePlay.CompleteAchievement("ACHIEVEMENT_ID_PLACEHOLDER_2");

			lFlagCheck = (1 << (int)ePickups.CoinMultiplier | 1 << (int)ePickups.Magnet);

			if((m_PickupBits & lFlagCheck)  == lFlagCheck)
				GooglePlay.CompleteAchievement("ACHIEVEMENT_ID_PLACEHOLDER_3");

			// Exact comparisons, so each of these fires only on the pickup that reaches that
			// count.
			if(SingletonMonoBehaviour<UI>.Instance.PickupCounter == 10)
				GooglePlay.CompleteAchievement("ACHIEVEMENT_ID_PLACEHOLDER_4");

			if(m_PickupList.Count == 3)
				GooglePlay.CompleteAchievement("ACHIEVEMENT_ID_PLACEHOLDER_5");

			if(m_PickupList.Count == 4)
				GooglePlay.CompleteAchievement("ACHIEVEMENT_ID_PLACEHOLDER_6");
		}

		// Stops counting once the value reaches 6.
		if (m_MultiplierCount <= 5 )
		{
			m_MultiplierCount ++;
		}
	}

	/// <summary>
	/// Counts coins collected while under magnet pull, twice each while the coin multiplier is
	/// active. Only coin pickups get m_AttractMagnet.
	/// </summary>
	private void AchievimentMagnet(PickupBase lPickupBase)
	{
		if(lPickupBase.m_AttractMagnet == true)
		{
			SingletonMonoBehaviour<UI>.Instance.MagnetCoins ++;
			if (CoinMultipler)
				SingletonMonoBehaviour<UI>.Instance.MagnetCoins ++;
		}
	}

    /// <summary>
    /// Draws the three boxes at full size; Bounds stores half-extents, hence the doubling.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.DrawWireCube( m_CollisionBounds.center, m_CollisionBounds.extents * 2.0f );
        Gizmos.DrawWireCube( m_MagnetBounds.center,  m_MagnetBounds.extents * 2.0f );
        Gizmos.DrawWireCube( m_DoubleJumpBounds.center,  m_DoubleJumpBounds.extents * 2.0f );
    }

	/// <summary>
	/// Every coin currently registered, so a daily event change can restyle all of them at once.
	/// </summary>
	List< CoinPickup > m_AllCoinPickups = new List< CoinPickup >();

	/// <summary>
	/// A newly registered coin takes the football mode of whatever daily event is running at that
	/// moment.
	/// </summary>
	public void RegisterCoin( CoinPickup lCoin )
	{
		m_AllCoinPickups.Add( lCoin );
		lCoin.SetFootballMode( SingletonMonoBehaviour< DailyEventManager >.Instance.currentEvent != null
            && SingletonMonoBehaviour< DailyEventManager >.Instance.currentEvent.type == eDailyEventType.FootballCoinBonus );        
	}

	public void DeregisterCoin( CoinPickup lCoin )
	{
		m_AllCoinPickups.Remove( lCoin );
	}
	
	public void SetFootballCoins( bool useFootballCoins )
    {
	    for( int i = 0; i < m_AllCoinPickups.Count; i++ )
	    {	        
	        m_AllCoinPickups[i].SetFootballMode( useFootballCoins );
	    }
    }

	/// <summary>
	/// Any event that starts turns football coins on only if it is the football coin bonus, and off
	/// otherwise.
	/// </summary>
	public void OnDailyEventBegan( DailyEvent pEvent )
    {
        SetFootballCoins( pEvent.type == eDailyEventType.FootballCoinBonus );
    }

    public void OnDailyEventEnded( DailyEvent pEvent )
    {
        SetFootballCoins( false );
    }

	/// <summary>
	/// Adds a pickup to the static or dynamic list by its InternalStatic flag, or queues it while
	/// UpdatePickups is iterating.
	/// </summary>
	public void CollectionRegisterPickup( PickupBase lPickupBase )
	{
        if( m_IsUpdatingPickups )
        {
            m_PendingRegister.Add( lPickupBase );
        }
        else
        {
            if( !lPickupBase.InternalStatic )
            {
                m_ActiveCollection.Insert( 0, lPickupBase );
            }
            else
            {
                m_ActiveCollectionStatic.Insert( 0, lPickupBase );
            }
        }
	}

	/// <summary>
	/// The list is chosen by InternalStatic at release time, so the flag must not change between
	/// registering and releasing the pickup.
	/// </summary>
	public void CollectionReleasePickup( PickupBase lPickupBase )
	{
        if( m_IsUpdatingPickups )
        {
            m_PendingRelease.Add( lPickupBase );
        }
	    else
        {
            if( !lPickupBase.InternalStatic )
            {
                 m_ActiveCollection.Remove( lPickupBase );
            }
            else
            {
                 m_ActiveCollectionStatic.Remove( lPickupBase );
            }
        }
	}

    #endregion
}

/*
 * Runs the game's top-level flow as a singleton component. Start reads and seeds persisted user
 * settings, sets up networking and store data, and launches the Load coroutine. Load builds the
 * endless track and intro model, and its ready callback moves the state from Loading to MainMenu.
 * Every state change goes through SetState, which runs EndState then BeginState and raises the
 * will/did exit and begin events around them. In MainMenu, Update steps the track-pool initialiser
 * one step per frame until FinishInitialisingTrack drains the rest and enqueues the starting
 * tracks. In Endless, Update accumulates distance stats, and those stats later decide how many
 * skippable transitions the next start skips; pause and focus events funnel into one delegate that
 * saves stats and may freeze time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using EvneDor.Localisation;
using EvneDor.PushNotifications;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Networking;
using ResourceMan;
using VacuumShaders.CurvedWorld;
using EvneDor;
using BrivaRo.Metrics;
using EvneDor.Store.Core;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class GameController : SingletonMonoBehaviour<GameController>, ValidationUtility.IValidatable {
  /// <summary>
  /// Serialized but hidden in the Inspector, and exposed read-only through CurrentCity; nothing in
  /// this class assigns it at runtime.
  /// </summary>
  [SerializeField, HideInInspector] private LocalisationEnum m_CityEnum;
  public bool m_FPSLimitInEditorEnabled = false;
  /// <summary>
  /// When set, the next pause and the next resume leave time scale and the pause menu alone.
  /// OnApplicationPause clears it on every resume, after the pause callback has already read it.
  /// </summary>
  private bool m_SkipPauseOnNextResume;
  [Header("~ Technical ~")]
  public int m_FPSLimitInEditor = 60;
  public int m_FPSLimitInEditorRange = 5;

  // Selnorels
  [NonSerialized] //This stops unity trying to serialize the selnorel, which causes problems because its type is dynamic.
  public EvneDor.AuthenticatedFuzzNetter selnoRelter;
  //Offline Indicator
  public ConnectivityMonitor.IndicatorController OfflineIndicatorController;

  // Track Builder
  [SerializeField, HideInInspector] bool _hideTrackGizmos = false;

  /// <summary>
  /// Load places the instantiated endless track controller at this Z offset.
  /// </summary>
  [SerializeField, Tooltip("This is used to ensure the end of the animation matches up with startline correctly. See Startline.base")]
  private float endlessTrackOffsetZ = -40.0f;

  /// <summary>
  /// Each entry is checked by RunValidation, and its identifiers are listed by
  /// GetThemeDataIdentifiers.
  /// </summary>
  [SerializeField, Header("~ Theme Setup ~")] private ThemeData[] themeData;
  /// <summary>
  /// Index into themeData used by GetActiveThemeData; every theme context lookup in this class goes
  /// through that entry.
  /// </summary>
  [SerializeField, HideInInspector] private int activeThemeDataId;

  /// <summary>
  /// Template that Load clones once; the clone is stored in endlessController and serves as the
  /// live track controller.
  /// </summary>
  [SerializeField, Header("~ Endless Track Builder ~")]
  private EndlessTrackController endlessControllerReference;

  [HideInInspector]
  public EndlessTrackController endlessController;

  [Header("~ New Track Builder ~")]
  public DecorationLevel decorationLevel = DecorationLevel.Fantastic;

  /// <summary>
  /// AddEndlessStartingTracks uses this list in Tutorial mode; the list then runs under the normal
  /// queue state instead of Manual.
  /// </summary>
  [Header("~ Track Lists ~")]
  public TrackSectionListData tutorialTrackList;

  [Header("~ Debug Track Lists ~")]
  public TrackSectionListData testTrackList;
  public TrackSectionListData benchmarkTrackList;
  /// <summary>
  /// Each transition set below is enqueued 500 units ahead by AddEndlessStartingTracks when the
  /// matching debug StartingTracksMode is active.
  /// </summary>
  public EndlessTransitionCriteria casinoTransitionData;
  public EndlessTransitionCriteria bridgeDataDay;
  public EndlessTransitionCriteria bridgeDataNight;
  public EndlessTransitionCriteria bridgeNightToDayData;
  public EndlessTransitionCriteria bridgeDayToNightData;
  public EndlessTrackCriteriaData testCriteria;
  /// <summary>
  /// Takes effect only while debugStartingModeEnabled is true. While that flag is true,
  /// tutorialComplete also reads true, so stats accumulate and the tutorial is skipped.
  /// </summary>
  public StartingTracksMode debugStartingMode = StartingTracksMode.Tutorial;
  public bool debugStartingModeEnabled = false;

  /// <summary>
  /// Loaded in Start and saved on leaving Endless, on exit to menu, on tutorial reset and on
  /// application pause outside the Null state.
  /// </summary>
  [Header("~ Stats ~")]
  public Stats stats = new Stats();

  /// <summary>
  /// Created in Load from the day theme context, then made active on every entry into MainMenu.
  /// Update hides it once the runner's front collision point passes z 20 in Endless.
  /// </summary>
  [Header("- Intro Model -")]
  private GameObject introModel;
  [SerializeField] private IntroModelController _introController;

  [Header("~ Hide items ~")]
  public float hideRangeStart = 10f;
  public float hideRangeTarget = 50f;
  public float hideRangeVelocity = 25f;

  public bool debugDisableRandom = false;

  public FacebookSigninRewards[] facebookLoginRewards;

  /// <summary>
  /// Defaults to five empty entries; the array is only declared here.
  /// </summary>
  [Header("~ Bonus ~")]
  public DailyBonusRewards[] dailyRewards = new DailyBonusRewards[5];
  public int dailyVideoGemRewards = 2;

  // Not public
  private CameraController m_CameraController;
  /// <summary>
  /// Starts at Null; Start forces a re-entry into Null before moving on to Loading.
  /// </summary>
  private State m_GameState = State.Null;
  /// <summary>
  /// Remembers the theme of the last current node. The Endless distance checks in Update can then
  /// still compare against a theme on frames where currentNode is unset.
  /// </summary>
  private ResourceMan.Context lastEndlessTheme;
  /// <summary>
  /// Stamped when the app pauses, so the resume branch can log how long it was away.
  /// </summary>
  private DateTime m_SystemTime;
  private float lastFrameTime;
  private float m_runTime;
  private float m_lastSendTime;
  /// <summary>
  /// Last pause value passed to the pause delegate; it stops duplicate callbacks when focus and
  /// pause events both arrive.
  /// </summary>
  private bool m_Paused;
  /// <summary>
  /// Awake sets it to ApplicationPauseCallback. The PauseCallback event adds to this same delegate,
  /// so external handlers run after the built-in one.
  /// </summary>
  private PauseDelegate m_PauseCallback;
  private backButtonDelegate m_backButtonDel;
  /// <summary>
  /// Any doubles as "not yet loaded"; CurrentCharacter then reads the stored outfit character on
  /// demand.
  /// </summary>
  private Character m_CurrentCharacter = Character.Any;

  public delegate void PauseDelegate(bool lState);
  public delegate void StateChange(State pOldState, State pNewState);
  public delegate void backButtonDelegate();

  /// <summary>
  /// For one SetState call the order is OnWillExitState, OnDidExitState, OnWillBeginState, then
  /// OnDidBeginState.
  /// </summary>
  public event StateChange OnWillExitState;
  public event StateChange OnDidExitState;
  public event StateChange OnWillBeginState;
  public event StateChange OnDidBeginState;

  /// <summary>
  /// Raised at the start of every MainMenu entry, before the runner and mission session values are
  /// reset.
  /// </summary>
  public event Action OnEndlessWillBeReset;
  public delegate void EndlessStart(Context pTheme);
  /// <summary>
  /// Raised on entering Intro with the theme context of the endless controller's current node.
  /// </summary>
  public event EndlessStart OnEndlessWillStart;

  /// <summary>
  /// Holds the distance counters that Update accumulates in Endless. AddEndlessStartingTracks uses
  /// vegasDayDistance to decide how many transitions to skip.
  /// </summary>
  [Serializable]
  public class Stats {
    /// <summary>
    /// Counts LoadStats calls; SaveStats only checks that it is non-zero.
    /// </summary>
    private int loaded;
    public float endlessDistanceSinceTutorial;
    public float vegasDayDistance;

    /// <summary>
    /// Overwrites both counters from the User settings. Any value accumulated before this call is
    /// replaced.
    /// </summary>
    public void LoadStats() {
      loaded++;
      SingletonMonoBehaviour<User>.Instance.GetSetting("EndlessDistanceSinceTutorial", out endlessDistanceSinceTutorial);
      SingletonMonoBehaviour<User>.Instance.GetSetting("VegasDayDistance", out vegasDayDistance);
    }

    public void SaveStats() {
      // The error is only logged; the save below still runs and writes whatever the fields hold.
      if (loaded == 0) {
        Debug.LogError("Trying to save stats without having attempted to load them first. This will wipe saved values!");
      }
      SingletonMonoBehaviour<User>.Instance.SetSetting("EndlessDistanceSinceTutorial", endlessDistanceSinceTutorial);
      SingletonMonoBehaviour<User>.Instance.SetSetting("VegasDayDistance", vegasDayDistance);
    }
  }

  [Serializable]
  public class DailyBonusRewards {
    public int quantity;
    public ERewardType rewardType;

    public enum ERewardType {
      kRewardCoins = 0,
      kRewardSuperMysteryBox = 1,
    }
  }

  [Serializable]
  public class FacebookSigninRewards {
    public int quantity;
    public ERewardType rewardType;

    public enum ERewardType {
      kRewardCoins = 0,
      kRewardGems = 1,
      kRewardBoostStart = 2,
      kRewardScoreBoost = 3,
      kRewardBoards = 4,
      kGoldLuckyDice = 5,
    }
  }

  private class DebugWin {
    public Rect window;
    public bool show;
  }

  /// <summary>
  /// Calls OnZero once, when Signal brings the count to exactly zero. For example, with a count of
  /// 2, the second Signal fires it. Extra signals push the count negative without firing again, and
  /// a start count of 0 never fires.
  /// </summary>
  public class CountdownEvent {
    public int CurrentCount { get; protected set; }
    public int InitialCount { get; protected set; }

    public event Action OnZero;

    public CountdownEvent(int signalCount) {
      InitialCount = CurrentCount = signalCount;
    }

    public void Signal() {
      CurrentCount--;
      if (CurrentCount == 0 && OnZero != null) {
        OnZero();
      }
    }
  }

  /// <summary>
  /// Any (-1) is the unloaded marker used by CurrentCharacter, and a stored value of -1 also maps
  /// to it.
  /// </summary>
  public enum Character {
    Any = -1,
    Miderel = 0,
    Hugolina = 1,
  }

  /// <summary>
  /// By name, most values match the bit positions used in GameLayersFlags (Track 10 gives 1
  /// &lt;&lt; 10 = 1024). Positions 14 and 19 carry different names in the two enums.
  /// </summary>
  public enum GameLayers {
    Default = 0,
    GUI = 5,
    LaneWalkerObstacle = 8,
    Tap = 9,
    Track = 10,
    Obstacle = 11,
    Collectable = 12,
    Frontend = 13,
    Triggers = 14,
    KartRangeActivator = 15,
    KartRangeActivated = 16,
    RespawnZones = 17,
    DecorationOcclusion = 18,
    Cutscene = 19,
    Miderel = 20,
    MiderelCollect = 21,
    ShadowCast = 23,
    ShadowReceive = 24,
    Wingsuit = 25,
    UIFore = 26,
    CharacterDefault = 27,
    Avatar = 30,
  }

  /// <summary>
  /// Single members are one bit each; the last six members are unions of earlier bits.
  /// </summary>
  [Flags]
  public enum GameLayersFlags {
    Default = 1,
    GUI = 32,
    LaneWalkerObstacle = 256,
    Tap = 512,
    Track = 1024,
    Obstacle = 2048,
    Collectable = 4096,
    Frontend = 8192,
    RenderTransition = 16384,
    KartRangeActivator = 32768,
    KartRangeActivated = 65536,
    RespawnZones = 131072,
    DecorationOcclusion = 262144,
    ShodowProjection = 524288,
    Miderel = 1048576,
    MiderelCollect = 2097152,
    ShadowCast = 8388608,
    ShadowReceive = 16777216,
    Wingsuit = 33554432,
    UIFore = 67108864,
    CharacterDefault = 134217728,
    Avatar = 1073741824,
    /// <summary>
    /// 2304 = 256 + 2048, that is LaneWalkerObstacle | Obstacle; NearMiss has the same value.
    /// </summary>
    Obstacles = 2304,
    NearMiss = 2304,
    /// <summary>
    /// 3328 = 2304 + 1024, the obstacle pair plus Track.
    /// </summary>
    Rideable = 3328,
    /// <summary>
    /// 147456 = 131072 + 16384, that is RespawnZones | RenderTransition.
    /// </summary>
    GameTriggers = 147456,
    /// <summary>
    /// 149760 = 147456 + 2304, GameTriggers plus the obstacle pair.
    /// </summary>
    MiderelCollision = 149760,
    /// <summary>
    /// 168820736 = 134217728 + 33554432 + 1048576, that is CharacterDefault | Wingsuit | Miderel.
    /// </summary>
    AllCharacter = 168820736,
  }

  /// <summary>
  /// ToggleDebugStart cycles through these modes by integer value and wraps at the member count.
  /// The values must therefore stay contiguous from 0.
  /// </summary>
  public enum StartingTracksMode {
    Tutorial = 0,
    DefaultTracks = 1,
    TestTracks = 2,
    Benchmark = 3,
    TransitionRoad = 4,
    NightTheme = 5,
    BridgeNightToDay = 6,
    BridgeDayToNight = 7,
    BridgeDay = 8,
    BridgeNight = 9,
    TestCriteria = 10,
  }

  public enum State {
    Null = 0,
    Loading = 1,
    MainMenu = 2,
    Intro = 3,
    Endless = 4,
    Death = 5,
    Result = 6,
    /// <summary>
    /// Still listed among the keep-awake states in GetSleepSettingsForState.
    /// </summary>
    [Obsolete]
    ChangingEndlessTheme = 7,
  }

  /// <summary>
  /// Static, so the show flag is shared across instances; it is toggled by ToggleDebugWindow and
  /// cleared by the window's Close button.
  /// </summary>
  private static DebugWin debugProps = new DebugWin();
  /// <summary>
  /// Backing value for tutorialComplete; Start reloads it from the TutorialComplete setting and
  /// falls back to false when the setting is missing.
  /// </summary>
  [SerializeField] private bool _tutorialComplete;

  /// <summary>
  /// Gets the current language setting
  /// </summary>
  public LocalisationEnum CurrentCity { get { return m_CityEnum; } }

  /// <summary>
  /// Reads true if either this component's flag or the helper's static flag is set, and writes the
  /// value to both.
  /// </summary>
  public bool hideTrackGizmos {
    get { return this._hideTrackGizmos || TrackSystemHelper.hideTrackGizmos; }
    set {
      this._hideTrackGizmos = value;
      TrackSystemHelper.hideTrackGizmos = value;
    }
  }

  /// <summary>
  /// Returns identifiers in themeData order, so index i matches the value activeThemeDataId must
  /// hold to select that theme.
  /// </summary>
  public string[] GetThemeDataIdentifiers() {
    string[] themeNames = new string[themeData.Length];
    for (int i = 0; i < themeData.Length; i++) {
      themeNames[i] = themeData[i].identifier;
    }

    return themeNames;
  }

  public ThemeData GetActiveThemeData() {
    return themeData[activeThemeDataId];
  }

  private const float kLoadingBarInitial = 0.1f;

  /// <summary>
  /// Set by ResetLaneItemsNextFixedUpdate and consumed in FixedUpdate, so any number of requests
  /// within one physics step collapse into one reset.
  /// </summary>
  private bool resetLaneItemsPending = false;

  /// <summary>
  /// Pool-creation enumerator from InitialiseTrack. Update advances it one step per frame in
  /// MainMenu, and FinishInitialisingTrack drains it and sets it back to null.
  /// </summary>
  private IEnumerator trackInitialiser = null;
  /// <summary>
  /// Becomes true only at the end of FinishInitialisingTrack. Until then, each MainMenu entry
  /// replaces trackInitialiser with a fresh InitialiseTrack.
  /// </summary>
  private bool isTrackIntitialised = false;
  /// <summary>
  /// Created in InitialiseTrack; FinishInitialisingTrack later changes its maxProcessTime while the
  /// same enumerator keeps using it.
  /// </summary>
  private YieldTimer trackYieldTimer;

  /// <summary>
  /// Per-timer value given to the YieldTimer used by Load and by pool-object initialisation.
  /// </summary>
  public float yieldTime = 0.05f;

#pragma warning disable 0414

  // Control state and transitions.
  public IntroModelController introController { get { return _introController; } }

  /// <summary>
  /// Reset to 0 in BeginState and grown by unscaled delta time, so it keeps counting while time
  /// scale is 0.
  /// </summary>
  public float gameStateAge { get; private set; }

  /// <summary>
  /// Reports only whether the device has a network route, not whether a server can be reached.
  /// </summary>
  public bool HasInternet {
    get { return Application.internetReachability != NetworkReachability.NotReachable; }
  }

  /// <summary>
  /// Loads lazily from the Outfit_Character setting while the cached value is Any and a User
  /// exists. Setting Any, or a stored -1, makes the next read query the settings again.
  /// </summary>
  public Character CurrentCharacter {
    get {
      if (m_CurrentCharacter == Character.Any && SingletonMonoBehaviour<User>.Instance != null) {
        int character = -1;
        SingletonMonoBehaviour<User>.Instance.GetSetting("Outfit_Character", out character);
        m_CurrentCharacter = (Character)character;
      }

      return m_CurrentCharacter;
    }
    set { m_CurrentCharacter = value; }
  }

  public int RunCount { get; set; }

  /// <summary>
  /// Always the endless controller; it is null until Load has instantiated it.
  /// </summary>
  public ITrackController GetCurrentTrackController() {
    return endlessController;
  }

  /// <summary>
  /// Expects a MoonBug component on the same GameObject and leaves it disabled in the kinematic
  /// state.
  /// </summary>
  public override void Awake() {
    base.Awake();

    // Millisecond gives only values 0 to 999, so the seed is one of a thousand possibilities.
    UnityEngine.Random.seed = DateTime.Now.Millisecond; //We include Milliseconds to help keep things nicely random
    TrackSystemHelper.hideTrackGizmos = hideTrackGizmos;

    Debug.Log("Cheats Inactive");

    MoonBug moonBug = GetComponent<MoonBug>();
    moonBug.m_State = MoonBug.eBehaviors.kinematic;
    moonBug.enabled = false;

    // Wires the built-in pause handling before any external subscriber can add to the delegate.
    BackButtonEnabled = true;
    m_PauseCallback = ApplicationPauseCallback;
  }

  public String DebugStartToString() {
    if (debugStartingModeEnabled) {
      return debugStartingMode.ToString();
    }
    else {
      return "Default";
    }
  }

  public backButtonDelegate BackButtonFN {
    get { return m_backButtonDel; }
    set { m_backButtonDel = value; }
  }

  /// <summary>
  /// Runs every frame: it ages the state, advances menu-time track setup or Endless stats while
  /// time scale is positive, and polls the back key.
  /// </summary>
  private void Update() {
    gameStateAge += Time.unscaledDeltaTime;

    // Skipped while paused (time scale 0), so neither pool creation nor distance accumulation
    // advances during the pause menu.
    if (Time.timeScale > 0f) {
      switch (this.m_GameState) {
        case State.MainMenu:
          // Only one step per frame, which spreads pool creation across menu frames.
          if (trackInitialiser != null)
            trackInitialiser.MoveNext();
          break;
        case State.Endless:
          // introModel is created in Load before MainMenu is entered, so it exists by the time
          // Endless runs.
          if (introModel.activeSelf &&
              SingletonMonoBehaviour<MiderelController>.Instance.GetMiderelCollisionFront().z > 20f) {
            introModel.SetActive(false);
          }

          // Nothing accumulates during the tutorial unless a debug starting mode is enabled,
          // because tutorialComplete then reads true.
          if (tutorialComplete) {
            // This counter adds the raw velocity delta, while vegasDayDistance below also
            // multiplies by DistanceScale.
            stats.endlessDistanceSinceTutorial += SingletonMonoBehaviour<MiderelController>.Instance.DrivingVelocityDelta;

            // Only updated when a current node exists; otherwise the previous frame's theme is
            // kept.
            if (endlessController.currentNode) {
              lastEndlessTheme = endlessController.currentNode.themeContext;
            }

            // Entering the night theme zeroes the day distance, so AddEndlessStartingTracks counts
            // skippable transitions from scratch next time.
            if (lastEndlessTheme.Equals(GetActiveThemeData().night)) {
              stats.vegasDayDistance = 0f;
            }

            // For example, with DrivingVelocityDelta 0.5 and DistanceScale 2, each such frame adds
            // 1 to vegasDayDistance.
            if (lastEndlessTheme.Equals(GetActiveThemeData().day) || 
                lastEndlessTheme.Equals(GetActiveThemeData().dayBridge)) {
              stats.vegasDayDistance +=
                SingletonMonoBehaviour<MiderelController>.Instance.DrivingVelocityDelta *
                SingletonMonoBehaviour<MiderelController>.Instance.DistanceScale;
            }
          }
          break;
      }
    }

    // Fires on key release of Escape, and only when a handler is set. BeginState clears the
    // handler on every state change, so screens must set it again afterwards.
    if (BackButtonEnabled)
      if (Input.GetKeyUp(KeyCode.Escape)) {
        if (BackButtonFN != null)
          BackButtonFN();
      }
  }

  public bool BackButtonEnabled { get; set; }

  public State state { get { return this.m_GameState; } }

  /// <summary>
  /// Adds to the same delegate Awake assigned, so both pause and resume reach subscribers through
  /// OnApplicationPause.
  /// </summary>
  public event PauseDelegate PauseCallback {
    add { m_PauseCallback += value; }
    remove { m_PauseCallback -= value; }
  }

  /// <summary>
  /// Reads true whenever a debug starting mode is enabled. The setter persists the value only when
  /// it differs from the backing field, not from the debug-adjusted getter.
  /// </summary>
  public bool tutorialComplete {
    get { return debugStartingModeEnabled || _tutorialComplete; }
    set {
      if (this._tutorialComplete != value) {
        SingletonMonoBehaviour<User>.Instance.SetSetting("TutorialComplete", value);
        _tutorialComplete = value;
      }
    }
  }

  /// <summary>
  /// Lets callers suppress the automatic pause around one pause/resume cycle.
  /// </summary>
  public void SkipPauseOnNextResume(bool lSkip) {
    m_SkipPauseOnNextResume = lSkip;
  }

  /// <summary>
  /// Gaining focus is treated as a resume and losing it as a pause, so focus and pause events share
  /// the same dedupe in OnApplicationPause.
  /// </summary>
  private void OnApplicationFocus(bool lPause) {
    OnApplicationPause(!lPause);
  }

  /// <summary>
  /// Pausing always goes through. Resuming is ignored while a takeover ad is active, so m_Paused
  /// stays true and a later resume still triggers the callback.
  /// </summary>
  private void OnApplicationPause(bool lPause) {
    if (lPause || !SingletonMonoBehaviour<MiderelAdverts>.Instance.isTakeoverAdActive) {
      Debug.Log("OnApplicationPause " + lPause.ToString());
      
      // Prevents a second callback when focus loss and pause both report the same value.
      if (m_Paused != lPause) {
        Debug.Log("OnApplicationPuase - pause flip passed");
        m_Paused = lPause;
        if (m_PauseCallback != null) {
          Debug.Log("OnApplicationPause - pause callback found");
          m_PauseCallback(m_Paused);
        }
      }
    }    

    // Cleared after the callback has run, so a resume still honours the skip flag once before it
    // resets.
    if (!lPause) {
      m_SkipPauseOnNextResume = false;
    }
  }

  /// <summary>
  /// The pause branch saves stats, may freeze time during an active run, and hides the Resume
  /// panel. The resume branch resets RunCount and shows the pause menu under the same run
  /// conditions.
  /// </summary>
  private void ApplicationPauseCallback(bool lPause) {
    if (lPause) {
      Debug.Log("[AdvertTest] System Paused");
      m_SystemTime = DateTime.Now;
      // In Null the stats may not have been loaded yet, and saving then would trigger the
      // not-loaded error.
      if (state != State.Null)
        stats.SaveStats();
      // Time is frozen only during Endless while the runner is neither Stopped nor Damaged; runs
      // already stopped or damaged are left to their own flow.
      if (!m_SkipPauseOnNextResume && 
          state == State.Endless && 
          SingletonMonoBehaviour<MiderelController>.Instance.MiderelState != MiderelController.eState.Stopped &&
          SingletonMonoBehaviour<MiderelController>.Instance.MiderelState != MiderelController.eState.Damaged)
        Time.timeScale = 0f;
      
      // The second argument is false, so this call hides the Resume panel rather than showing it.
      SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Resume", false);
    }
    else {
      RunCount = 0;
      Debug.Log(string.Format("[AdvertTest] System Resume Delay = {0} Minutes",
        DateTime.Now.Subtract(m_SystemTime).TotalMinutes.ToString()));
      
      Debug.Log("[HACK]Skip flag state: " + m_SkipPauseOnNextResume.ToString());

      // Same conditions as the pause branch, so the player resumes into the pause menu with time
      // still frozen.
      if (!m_SkipPauseOnNextResume &&
          state == State.Endless &&
          SingletonMonoBehaviour<MiderelController>.Instance.MiderelState != MiderelController.eState.Stopped &&
          SingletonMonoBehaviour<MiderelController>.Instance.MiderelState != MiderelController.eState.Damaged) {
            UISingletonScreen<PauseMenu>.Instance.ShowMenu();
            Time.timeScale = 0f;
      }

      double delayTime = DateTime.Now.Subtract(m_SystemTime).TotalHours;
    }
  }

  // Moonbug Handling
  private void ToggleDebugWindow() {
    debugProps.show = !debugProps.show;
  }

  /// <summary>
  /// Immediate-mode GUI body that shows the screen sleep timeout ("Never" when set to NeverSleep)
  /// and the target frame rate.
  /// </summary>
  private void DrawWindow(int pWindowId) {
    GUILayout.Label(string.Format("Sleep timer: {0}",
      Screen.sleepTimeout == SleepTimeout.NeverSleep ? "Never" : Screen.sleepTimeout.ToString()));
    GUILayout.Label(string.Format("Target FPS: {0}", Application.targetFrameRate));

    GUILayout.Space(4);
    
    if (GUILayout.Button("Close")) {
      debugProps.show = false;
    }

    //Makes the window draggable by its area. Must be at the end.
    GUI.DragWindow();
  }

  void OnTrackScenesLoaded() {
    Debug.Log("[TrackBuilder] Track scenes loaded");
  }

  /// <summary>
  /// Returns the singleton instance as it stands; no prefab lookup takes place here.
  /// </summary>
  public static GameController GetInstanceOrPrefab() {
    return Instance;
  }

  /// <summary>
  /// Startup order matters. Stats and the tutorial flag load before the track is built, the fuzz
  /// netter must exist before store and mystery box requests, and Load's callback is what finally
  /// enters MainMenu.
  /// </summary>
  public void Start() {
    Debug.Log("MSX GameController.Start!");
    AddMoonBugFuncs();

    // Forces a full exit and re-entry of Null, so the state events fire and the sleep timeout is
    // set to the system setting.
    SetState(State.Null, true);

    Time.timeScale = 1.0f;
    m_CameraController = SingletonMonoBehaviour<CameraController>.Instance;

    // Points the camera at the runner's root before any camera behaviour is used.
    m_CameraController.focusTransform = SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransformRoot;

    // A first-time player with no Boost_Skateboard setting is given 4 boosts.
    int skateboardBoosts = 0;
    if (!SingletonMonoBehaviour<User>.Instance.GetSetting("Boost_Skateboard", out skateboardBoosts))
      SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_Skateboard", 4);

    // Only runs when FirstPlayedDate is missing; the date and Day1IncentiveValid are then written
    // once.
    long firstPlayed = 0;
    if (!SingletonMonoBehaviour<User>.Instance.GetSetting("FirstPlayedDate", out firstPlayed)) {
      MoonBug.Log(String.Format("Day 1 Offer - FirstPlayedDate {0}", DateTime.Now.ToShortTimeString()));

      long epochSecondsPlayed = FuzzNetTime.DateTimeToEpoch(DateTime.Now, true);
      SingletonMonoBehaviour<User>.Instance.SetSetting("FirstPlayedDate", epochSecondsPlayed);
      SingletonMonoBehaviour<User>.Instance.SetSetting("Day1IncentiveValid", true);
    }


    //Load our caching system
    ResourceMan.ResMan.Instance = new ResMan(false);

    StringBuilder themesLoaded = new StringBuilder();

    // Each unique theme name of the active theme data has its index loaded into the new ResMan
    // before the track build needs it.
    List<string> themes = GetActiveThemeData().GetUniqueThemeNames();
    for (int i = 0; i < themes.Count; i++) {
      ResMan.Instance.LoadThemeIndex(themes[i]);

      themesLoaded.Append(themes[i]);
      themesLoaded.Append(", ");
    }

    SingletonMonoBehaviour<TrackParticleMgr>.Instance.AttachToMiderel();

    // Must run before any SaveStats call, or SaveStats logs the not-loaded error.
    stats.LoadStats();

    if (!SingletonMonoBehaviour<User>.Instance.GetSetting("TutorialComplete", out _tutorialComplete))
      this._tutorialComplete = false;

    Debug.Log("Loaded Tutorial Complete state: " + (_tutorialComplete ? "true" : "false"));

    // The network must be initialised first, because the cast below reads the primary monitor's
    // fuzz netter; a netter of another type throws InvalidCastException.
    Network.NetworkInitialiser.InitialiseNetwork();
    selnoRelter = (AuthenticatedFuzzNetter)ConnectivityMonitor.Primary.FuzzNetter;

    // The first store request passes no netter. Each later connection-up requests again through
    // selnoRelter and also starts push registration.
    StoreDataCacheManager.GetCachedStoreData(null, OnStoreDataCacheManagerReady);
    ConnectivityMonitor.Primary.OnConnectionUp += selnorel => {
      StartCoroutine(RegisterForPushNotifications());
      StoreDataCacheManager.GetCachedStoreData(selnoRelter, OnStoreDataCacheManagerReady);
    };
    ConnectivityMonitor.Primary.OnConnectionDown += selnorel => {
    };

    // The indicator stays outside its displayable zone until loading finishes or the game returns
    // to the menu.
    OfflineIndicatorController = new ConnectivityMonitor.IndicatorController(ConnectivityMonitor.Primary);
    OfflineIndicatorController.OnDisplayStatusChange += OnConnectivityStatusDisplayChange;

    SingletonMonoBehaviour<UI>.Instance.BeginGame();

    // Leaving Null for Loading sets the screen to never sleep while the build runs.
    SetState(State.Loading);

    Action<float> progressCallback = (pProgress) => {
      UISingletonScreen<LoadingScreen>.Instance.SetLoadingProgress(pProgress);
    };

    // Called by Load once the track and intro model exist. It warms shaders, reloads the character
    // and enters MainMenu, which needs introModel and endlessController to be set.
    Action OnEndlessTrackReady = () => {
      Shader.WarmupAllShaders();
      // All loading done and track scenes are ready now.
      SingletonMonoBehaviour<CharacterManager>.Instance.ReloadCharacter();
      SetState(State.MainMenu);
      GC.Collect();
      // isLoading stays true from the first line of Load until this point.
      isLoading = false;
      SingletonMonoBehaviour<UI>.Instance.LoadingEndCallback();
      SingletonMonoBehaviour<GameController>.Instance.OfflineIndicatorController.IsInsideDisplayableZone = true;

      // Track scenes are loaded successfully.
    };


    // Starts in parallel with loading and waits 10 seconds before touching the login-day settings.
    StartCoroutine(CheckDaysInRowPlayed());

    int daysInRow;
    SingletonMonoBehaviour<User>.Instance.GetSetting("Days_In_Row", out daysInRow);

    // The YieldTimer built from yieldTime is shared by the whole track build, and progress reports
    // go straight to the loading screen.
    IEnumerator processRoutine = Load(GetActiveThemeData(), false, new YieldTimer(yieldTime), OnEndlessTrackReady, progressCallback);
    StartCoroutine(processRoutine);
    GetRewardMysteryBoxSettings();


    // The callback must be set before Init so the loaded-language metric is logged.
    SingletonMonoBehaviour<LocalisationManager>.Instance.LoadLanguageCallback = LoadLocalisationMetric;
    SingletonMonoBehaviour<LocalisationManager>.Instance.Init();
  }

  /// <summary>
  /// Tracks consecutive play days. The same day does nothing, the next day extends the streak and
  /// may raise the stored maximum, and a gap or missing dates reset the streak to 1.
  /// </summary>
  IEnumerator CheckDaysInRowPlayed() {
    yield return new WaitForSeconds(10f);

    int day, month, year;
    // Only a complete day, month and year counts as a recorded login; any missing part resets the
    // streak.
    if (SingletonMonoBehaviour<User>.Instance.GetSetting("Last_Login_Day", out day) &&
        SingletonMonoBehaviour<User>.Instance.GetSetting("Last_Login_Month", out month) &&
        SingletonMonoBehaviour<User>.Instance.GetSetting("Last_Login_Year", out year)) {
      
      // Both dates are built without a time of day, so comparing them ignores the hour played.
      DateTime lastLogin = new DateTime(year, month, day);
      DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

      if (lastLogin == now) {
        yield break;
      }      
      // For example, a last login on the 4th and a visit on the 5th add 1 to Days_In_Row and store
      // the 5th as the last login.
      if (lastLogin.AddDays(1) == now) {
        SingletonMonoBehaviour<User>.Instance.IncrementSetting("Days_In_Row", 1);
        SingletonMonoBehaviour<User>.Instance.SetSetting("Last_Login_Day", now.Day);
        SingletonMonoBehaviour<User>.Instance.SetSetting("Last_Login_Month", now.Month);
        SingletonMonoBehaviour<User>.Instance.SetSetting("Last_Login_Year", now.Year);

        int curDaysInRow;
        SingletonMonoBehaviour<User>.Instance.GetSetting("Days_In_Row", out curDaysInRow);

        int maxDaysInRow;
        // With no stored maximum, the current streak becomes the maximum.
        if (!SingletonMonoBehaviour<User>.Instance.GetSetting("Days_In_Row_Max", out maxDaysInRow)) {
          SingletonMonoBehaviour<User>.Instance.SetSetting("Days_In_Row_Max", curDaysInRow);

          if (maxDaysInRow < 7) {
            Debug.LogError("Achievement: Increment regular visitor");
            GooglePlay.IncrementAchievement(GPGIDs.achievement_regular_visitor, 1);
          }

          if (maxDaysInRow < 30) {
            Debug.LogError("Achievement: Increment old friend");
            GooglePlay.IncrementAchievement(GPGIDs.achievement_old_friend, 1);
          }
        }
        else if (maxDaysInRow < curDaysInRow) {
          // Achievements only advance while the previous best streak was under 7 or under 30. For
          // example, going from a best of 6 to 7 increments both, while going from 7 to 8
          // increments only the 30-day one.
          if (maxDaysInRow < 7) {
            Debug.LogError("Achievement: Increment regular visitor");
            GooglePlay.IncrementAchievement(GPGIDs.achievement_regular_visitor, 1);
          }

          if (maxDaysInRow < 30) {
            Debug.LogError("Achievement: Increment old friend");
            GooglePlay.IncrementAchievement(GPGIDs.achievement_old_friend, 1);
          }

          // Saved last, so the thresholds above compare against the previous best.
          SingletonMonoBehaviour<User>.Instance.SetSetting("Days_In_Row_Max", curDaysInRow);
        }
      }
      else {
        ResetDaysInRow();
      }
    }
    else {
      ResetDaysInRow();
    }
  }

  /// <summary>
  /// Marks today as the last login and starts a streak of 1. The stored maximum is left alone
  /// unless it reads as 0.
  /// </summary>
  static void ResetDaysInRow() {
    Debug.LogError("Achievement: Reset days in row. This should happen on first run and every time there's been a days break");
        
    SingletonMonoBehaviour<User>.Instance.SetSetting("Last_Login_Day", DateTime.Now.Day);
    SingletonMonoBehaviour<User>.Instance.SetSetting("Last_Login_Month", DateTime.Now.Month);
    SingletonMonoBehaviour<User>.Instance.SetSetting("Last_Login_Year", DateTime.Now.Year);

    SingletonMonoBehaviour<User>.Instance.SetSetting("Days_In_Row", 1);

    int maxDaysInRow = 0;
    SingletonMonoBehaviour<User>.Instance.GetSetting("Days_In_Row_Max", out maxDaysInRow);
    
    // A maximum of 0 means no streak has been recorded yet; it is set to 1 together with one
    // increment of each achievement.
    if (maxDaysInRow == 0) {
      Debug.LogError("Achievement: Init max");
      //Increment both to at least 1 so the achievements appear
      SingletonMonoBehaviour<User>.Instance.SetSetting("Days_In_Row_Max", 1);
      GooglePlay.IncrementAchievement(GPGIDs.achievement_regular_visitor, 1);
      GooglePlay.IncrementAchievement(GPGIDs.achievement_old_friend, 1);
    }
  }
  // ====================
  // Custom Functions
  // ====================

  /// <summary>
  ///   Fired when language localisation is loaded
  /// </summary>
  public void LoadLocalisationMetric() {
    // Logs the active language under the Misc category with the Loaded Localisation action.
    var category = "Misc";
    var action = "Loaded Localisation";
    var customEventMetrics = new Dictionary<string, object> {
      { "Locale", SingletonMonoBehaviour<LocalisationManager>.Instance.CurrentLanguage }
    };

    MetricsManager.LogEvent(category, action, customEventMetrics);
  }

  // Should ideally get this separately so we can build it into the main load process.
  private void GetRewardMysteryBoxSettings() {
    // On success, the serialized response and a UTC epoch timestamp are stored as settings. On
    // error nothing is stored, and the reward box is refreshed in both cases.
    EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxRequest mysteryBoxRequest = new EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxRequest {
      fuzznetRequestCompleteCallback = (EvneDor.FuzzNetRequest lReq) => {
        // Returns early so the settings are not written with a response from a failed request.
        if (lReq.fuzznetError != null) {
          MoonBug.LogError("Error getting mystery box reward: " + lReq.fuzznetError.message);
          SingletonMonoBehaviour<MysteryBoxManager>.Instance.UpdateRewardBox();
          return;
        }
        SingletonMonoBehaviour<User>.Instance.SetSetting("MysteryBoxSettings", lReq.fuzznetResponse.Serialise());
        SingletonMonoBehaviour<User>.Instance.SetSetting("MysteryBoxSettingsTimestamp", FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow, false));
        SingletonMonoBehaviour<MysteryBoxManager>.Instance.UpdateRewardBox();
      }
    };
    SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(mysteryBoxRequest, new BasicFuzzNetter.Options() { networkErrorAsFuzzNetError = true });
  }

  /// <summary>
  /// Adds a badge path for each friend whose counter reaches at least 50, then refreshes badges on
  /// the main menu panel.
  /// </summary>
  public void CheckCollectLeaderboard() {
    EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCounts friendCountsRequest = new EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCounts {
      fuzznetRequestCompleteCallback = (EvneDor.FuzzNetRequest lReq) => {
        if (lReq.fuzznetError != null) {
          MoonBug.LogWarning("[Leaderboards]Error getting friend leaderboards: " + lReq.fuzznetError.message);
          return;
        }

        EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCountsResponse friends =
          lReq.fuzznetResponse as EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCountsResponse;
        if (friends != null) {
          for (int i = 0; i < friends.FriendCounters.Length; ++i) {
            // The badge path runs MainMenu/Leaderboards, then InnerSocialMenu/FriendsButton, then
            // Friends/Collect_<user id>, so each qualifying friend gets a separate leaf.
            if (friends.FriendCounters[i].Count >= 50) {
              SingletonMonoBehaviour<BadgeManager>.Instance.AddPath("MainMenu", "Leaderboards",
                  BadgeManager.EBadgeType.BasicBadge)
                .AddPath("InnerSocialMenu", "FriendsButton")
                .AddPath("Friends", string.Format("Collect_{0}", friends.FriendCounters[i].User.Identifier))
                .FinalizePath();
            }
          }
        }

        // Runs even when the response is not the expected type, so the main menu always redraws
        // its badges after a successful reply.
        SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(
          SingletonMonoBehaviour<UI>.Instance.GetPanel("MainMenu"));
      }
    };
    SingletonMonoBehaviour<GameController>.Instance.selnoRelter
      .Send(friendCountsRequest, new BasicFuzzNetter.Options() { networkErrorAsFuzzNetError = true });
  }

  //REQUEST STUFF

  public void OnStoreDataCacheManagerReady(GetStoreFrontsResponse response) {
    // Called for the first store fetch and again after every connection-up, so each manager is
    // prepared again with the latest store fronts.
    InAppPurchaseManager.Instance.Prepare(response.StoreFronts);
    SingletonMonoBehaviour<UI>.Instance.InitStore(response.StoreFronts);
    SingletonMonoBehaviour<InAppPurchaseRewardManager>.Instance.Prepare(response.StoreFronts);

    //MAKE SURE STORE MANAGER LISTENS TO EVERYTHING
    SingletonMonoBehaviour<InAppPurchaseRewardManager>.Instance.RewardRedemptpionHandler -=
      SingletonMonoBehaviour<StoreManager>.Instance.ApplyInAppPurchase;
    // Paired with the removal just before it, so repeated calls leave exactly one
    // ApplyInAppPurchase handler.
    SingletonMonoBehaviour<InAppPurchaseRewardManager>.Instance.RewardRedemptpionHandler +=
      SingletonMonoBehaviour<StoreManager>.Instance.ApplyInAppPurchase;
  }

  public void OnConnectivityStatusDisplayChange(bool showOfflineIndicator) {
  }

  /// <summary>
  /// Waits, initialises the GCM plugin and installs its callbacks, then requests registration and
  /// sends the user locale and time zone to the server.
  /// </summary>
  public IEnumerator RegisterForPushNotifications(float waitTime = 10f) {
    Debug.Log("[PushNotifications] Registering for platforms Push Notifications...");

    // Runs as a coroutine, so the delay does not block the connection-up handler that starts it.
    yield return new WaitForSeconds(waitTime);

    // Initialize the GCM plugin.
    GCM.Initialize();

    // Enable push notifications for this app.
    GCM.SetNotificationsEnabled(true);

    // Define an Error Callback Implementation in C#.
    GCM.SetErrorCallback((errorId) => {
      Debug.Log("Error!!! " + errorId);
      GCM.ShowToast("Error!!!");
    });

    // Define a Message Callback Implementation in C#.
    GCM.SetMessageCallback((table) => {
      string arrayOutput = "Message: " + Environment.NewLine;
      foreach (var key in table.Keys) {
        arrayOutput += key + "=" + table[key] + Environment.NewLine;
      }

      Debug.Log("[GoogleCloudMessaging] Output: " + arrayOutput);
    });

    // Define a Platform Registration Callback Implementation in C#.
    GCM.SetRegisteredCallback((registrationId) => {
      Debug.Log("Registered!!! " + registrationId);
      // The registration id reaches the server only through this callback, which is why the
      // callbacks are installed before Register is called.
      selnoRelter.Send(new EvneDor.PushNotifications.PushNotifier.RegisterDevice(registrationId, PushNotifier.PushNotificationPlatform.GoogleCloud));
    });

    // Define a Platform Unregistered Callback Implementation in C#.
    GCM.SetUnregisteredCallback((registrationId) => {
      Debug.Log("Unregistered!!! " + registrationId);
    });

    // Define a Platform Delete Messages Callback Implementation in C#.
    GCM.SetDeleteMessagesCallback((total) => {
      Debug.Log("DeleteMessages!!! " + total);
    });

    // IMPORTANT: Trigger a Platform Registration.
    GCM.Register("YOUR_GCM_SENDER_ID");


    // Sent right after Register is requested, without waiting for the registration callback.
    EvneDor.Localisation.Core.RegisterUserLocale localeRequest = new EvneDor.Localisation.Core.RegisterUserLocale();
    localeRequest.LanguageCode = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationAs2CharCode();
    // Local time minus UTC in milliseconds; a UTC+2 device sends 7,200,000.
    localeRequest.TimeZoneOffset = (long)(DateTime.Now - DateTime.UtcNow).TotalMilliseconds;
    SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(localeRequest);
  }

  /// <summary>
  /// Two lowercase hex digits per byte, in order. For example, {0x0A, 0xFF} becomes "0aff", and an
  /// empty array gives an empty string.
  /// </summary>
  public static string ByteArrayToString(byte[] ba) {
    StringBuilder hex = new StringBuilder(ba.Length * 2);
    foreach (byte b in ba)
      hex.AppendFormat("{0:x2}", b);

    return hex.ToString();
  }

  /// <summary>
  /// Returning to the menu from Endless runs EndState, which already saves stats; the explicit save
  /// below writes them again.
  /// </summary>
  public void ExitGame(System.Action OnEndlessTrackReady) {
    MoonBug.Log("[GameController] ExitGame");

    this.BackButtonFN = null;
    // Also clears BackButtonFN through BeginState and schedules track pool setup if it has not
    // completed.
    SetState(State.MainMenu);

    stats.SaveStats();

    SingletonMonoBehaviour<GameController>.Instance.OfflineIndicatorController.IsInsideDisplayableZone = true;

    if (OnEndlessTrackReady != null)
      OnEndlessTrackReady();

  }

  /// <summary>
  /// Clears the persisted tutorial flag and both distance counters, then rebuilds the starting
  /// tracks in tutorial mode. With a debug starting mode enabled, that mode is used instead.
  /// </summary>
  public void ResetTutorial() {
    tutorialComplete = false;
    this.stats.vegasDayDistance = 0f;
    this.stats.endlessDistanceSinceTutorial = 0f;
    this.stats.SaveStats();
    int tracksAdded = 0;
    // The added-track count is local and discarded.
    AddEndlessStartingTracks(ref tracksAdded, true);
  }

  /// <summary>
  /// Defers the reset to the next FixedUpdate instead of running it in the caller's frame.
  /// </summary>
  public void ResetLaneItemsNextFixedUpdate() {
    resetLaneItemsPending = true;
  }

  public void FixedUpdate() {
    if (resetLaneItemsPending) {
      // Cleared before the reset runs, so a request made during ResetLaneItems is kept for the
      // next physics step.
      resetLaneItemsPending = false;
      GetCurrentTrackController().ResetLaneItems();
    }
  }

  /// <summary>
  /// True from the start of Load until the track-ready callback in Start sets it back.
  /// </summary>
  public bool isLoading { get; private set; }

  /// <summary>
  /// Builds the endless track over many frames. It waits for the performance detector, clones the
  /// controller, steps its Build, creates the intro model, reports progress from 0 to 1, then
  /// invokes the ready callback.
  /// </summary>
  private IEnumerator Load(ThemeData pThemeData, bool pForceTutorial, YieldTimer pTimer, Action pOnEndlessTrackReady, Action<float> pOnProgressReport = null) {
    isLoading = true;

    if (pOnProgressReport != null)
      pOnProgressReport(0.0f);

    int startFrame = Time.frameCount;
    // Waits one frame so the loading screen is drawn before the heavy work begins.
    while ((Time.frameCount - startFrame) < 1) //Ensure the loading screen is active before doing thise stuff
      yield return null;

    Stopwatch overall = new Stopwatch();
    Stopwatch processing = new Stopwatch();

    overall.Start();
    // The decoration and performance work below must not start until the detector reports
    // complete.
    SingletonMonoBehaviour<PerformanceDetector>.Instance.calculatePerformanceLevel();

    //Stall the loader until the performance detector says its done
    while (!SingletonMonoBehaviour<PerformanceDetector>.Instance.isComplete)
      yield return null;

    Debug.Log("[TrackBuilder] Performance detector took: " + overall.Elapsed.TotalSeconds);

    int startFrames = Time.frameCount;

    // The clone is assigned here, so endlessController and GetCurrentTrackController stay null
    // until this point.
    endlessController = GameObject.Instantiate(endlessControllerReference.gameObject).GetComponent<EndlessTrackController>();
    endlessController.transform.position = new Vector3(0f, 0f, endlessTrackOffsetZ);

    // Start building the track.
    IEnumerator builderEnumerator = endlessController.Build(pThemeData, this.decorationLevel, pTimer, (float progress) => {
      // The build's progress is passed through unchanged, because (0 + p) / 1 equals p.
      if (pOnProgressReport != null) pOnProgressReport.Invoke((0.0f + progress) / (1.0f));
    });

    processing.Start();

    // Each builder step is yielded to Unity. The processing stopwatch pauses across the yield, and
    // the shared timer is told it has resumed so its time budget restarts.
    while (builderEnumerator.MoveNext()) {
      processing.Stop();
      yield return builderEnumerator.Current;
      processing.Start();
      pTimer.ResumedFromYield();
    }

    // Always loaded from the day context of the active theme, whatever theme the track starts in.
    GameObject introModelPrefab = ResMan.Instance.LoadObjectWithContext<GameObject>(GetActiveThemeData().day, GetActiveThemeData().introModel);
    introModel = GameObject.Instantiate(introModelPrefab);
    introModel.transform.position = Vector3.zero;
    introModel.transform.rotation = Quaternion.Euler(0, -90f, 0);
    _introController = introModel.GetComponent<IntroModelController>();

    if (pOnProgressReport != null)
      pOnProgressReport(1.0f);

    // Two more frames pass before the ready callback, after progress has reached 1.
    for (int i = 0; i < 2; i++)
      yield return 0;

    // In Start this callback enters MainMenu, which relies on introModel and endlessController
    // assigned above.
    if (pOnEndlessTrackReady != null) pOnEndlessTrackReady();
  }

  /// <summary>
  /// Creates the controller's pools only if FinishInitialisingTrack has not completed yet. Update
  /// steps this enumerator from MainMenu, one step per frame.
  /// </summary>
  public IEnumerator InitialiseTrack() {
    if (!isTrackIntitialised) {
      //Perform this ready for the menu. This makes it seem like a seemless transition
      trackYieldTimer = new YieldTimer(0.0083333338f);
      // Each yield is passed through, so the caller's stepping controls how far pooling gets per
      // frame.
      IEnumerator createPools = endlessController.CreatePools(trackYieldTimer);
      while (createPools.MoveNext()) {
        yield return createPools.Current;
      }
    }
  }

  /// <summary>
  /// Completes any remaining pool work, initialises pool objects at z 20, enqueues the starting
  /// tracks, frees memory and then restores the state's sleep setting. While it runs, the screen
  /// never sleeps.
  /// </summary>
  public IEnumerator FinishInitialisingTrack(Action OnComplete = null) {
    Screen.sleepTimeout = SleepTimeout.NeverSleep;

    // When trackInitialiser is null the pools are not rebuilt; only the starting tracks are reset
    // below.
    if (trackInitialiser != null) {
      // A different time budget for the same timer and enumerator that Update was stepping at menu
      // pace.
      trackYieldTimer.maxProcessTime = 0.022222223f;
      SingletonMonoBehaviour<UI>.Instance.DisplayPanel("SpinWheel",true);
      while (trackInitialiser.MoveNext()) {
        yield return trackInitialiser.Current;
      }

      // Cleared so Update stops stepping the finished enumerator.
      trackInitialiser = null;

      // Pool objects are placed starting at z 20 and get their own YieldTimer built from
      // yieldTime.
      var initPoolObjects = endlessController.builder.InitialisePoolObjects(new Vector3(0.0f, 0.0f, 20f), false, new YieldTimer(yieldTime));
      while (initPoolObjects.MoveNext()) {
        yield return initPoolObjects.Current;
      }
      SingletonMonoBehaviour<UI>.Instance.DisplayPanel("SpinWheel",false);
    }

    // The tutorial start is chosen whenever tutorialComplete reads false.
    int initialTracksAdded = 0;
    AddEndlessStartingTracks(ref initialTracksAdded, !this.tutorialComplete);

    // Runs after the starting tracks are queued, so only assets no longer referenced by the new
    // layout are released.
    Resources.UnloadUnusedAssets();
    GC.Collect();

    // Three frames pass before the track is marked initialised and OnComplete runs.
    for (int i = 0; i < 3; i++) {
      yield return 0;
    }

    // From now on, MainMenu entries no longer create a new InitialiseTrack.
    isTrackIntitialised = true;

    // Replaces the NeverSleep set at the top with the value for whatever state is current now.
    Screen.sleepTimeout = GetSleepSettingsForState(this.state);

    if (OnComplete != null) {
      OnComplete();
    }
  }

  /// <summary>
  /// Resets the endless controller, then queues the start track with as many skippable transitions
  /// as the saved day distance covers. It adds any debug-mode content, fills layers ahead and
  /// places the runner when in play mode.
  /// </summary>
  private void AddEndlessStartingTracks(ref int pTracksAdded, bool pTutorial) {
    endlessController.Reset();

    StartingTracksMode startTrackMode;
    // A debug mode overrides the tutorial choice entirely, including for ResetTutorial.
    if (!debugStartingModeEnabled) {
      if (pTutorial) {
        startTrackMode = StartingTracksMode.Tutorial;
      }
      else {
        startTrackMode = StartingTracksMode.DefaultTracks;
      }
    }
    else {
      startTrackMode = debugStartingMode;
    }

    //Determine which theme is active
    EndlessTransitionCriteria transitionCriteria = null;
    TrackSectionListData sectionListData = null;
    // Defaults to the day context. Night, BridgeNight and BridgeNightToDay switch to night; the
    // other modes keep day.
    ResourceMan.Context activeThemeContext = this.GetActiveThemeData().day;

    // DefaultTracks adds no list or transition, so only the start track and layers ahead are
    // queued.
    if (startTrackMode != StartingTracksMode.DefaultTracks) {
      switch (startTrackMode) {
        case StartingTracksMode.Tutorial:
          sectionListData = this.tutorialTrackList;
          break;
        case StartingTracksMode.TestTracks:
          sectionListData = this.testTrackList;
          break;
        case StartingTracksMode.Benchmark:
          sectionListData = this.benchmarkTrackList;
          break;
        case StartingTracksMode.TransitionRoad:
          transitionCriteria = this.casinoTransitionData;
          break;
        case StartingTracksMode.BridgeNightToDay:
          transitionCriteria = this.bridgeNightToDayData;
          activeThemeContext = this.GetActiveThemeData().night;
          break;
        case StartingTracksMode.BridgeDayToNight:
          transitionCriteria = this.bridgeDayToNightData;
          break;
        case StartingTracksMode.NightTheme:
          activeThemeContext = this.GetActiveThemeData().night;
          break;
        case StartingTracksMode.BridgeNight:
          transitionCriteria = this.bridgeDataNight;
          activeThemeContext = this.GetActiveThemeData().night;
          break;
        case StartingTracksMode.BridgeDay:
          transitionCriteria = this.bridgeDataDay;
          activeThemeContext = this.GetActiveThemeData().day;
          break;
      }
    }

    // Must be set before the start track is enqueued so new sections use this theme.
    this.endlessController.SetQueueThemeContext(activeThemeContext);
    TransitionDimensions[] transitionDimensions = endlessController.transitionDimensions;

    {
      int coreTransitionsAdded = 0;
      // The loop consumes skippable transitions in array order while the saved day distance still
      // exceeds the running total. For example, with an initial distance of 1000, a saved distance
      // of 2500 and each transition 300 long with a 200 exit zone, three are skipped and the total
      // reaches 2500.
      float distance = endlessController.intialTransitionDistance;
      float vegasDayDistance = stats.vegasDayDistance;
      // Stops at the first non-skippable transition, even if the saved distance would cover more.
      while (vegasDayDistance > distance) {
        if (transitionDimensions[coreTransitionsAdded].isSkippable) {
          distance += transitionDimensions[coreTransitionsAdded].transitionLength;
          distance += transitionDimensions[coreTransitionsAdded].exitZoneLength;
          coreTransitionsAdded += 1;
        }
        else {
          break;
        }
      }

      // The leftover distance is saved minus covered, raised to at least transitionMinDistance. In
      // the example above, 2500 − 2500 = 0 gives the minimum.
      this.endlessController.EnqueueStartTrack(ref pTracksAdded, Mathf.Max(endlessController.transitionMinDistance, distance - vegasDayDistance), coreTransitionsAdded);
    }

    if (startTrackMode != StartingTracksMode.DefaultTracks) {
      // Test criteria are queued with the chosen theme context, which for TestCriteria mode is the
      // day context.
      if (startTrackMode == StartingTracksMode.TestCriteria) {
        this.endlessController.EnqueueTrack(ref pTracksAdded, activeThemeContext, this.testCriteria, -1, 1);
      }

      if (transitionCriteria != null) {
        // The debug transition is queued 500 units ahead.
        this.endlessController.EnqueueTransition(ref pTracksAdded, transitionCriteria, 500f, -1);
      }

      if (sectionListData != null) {
        this.endlessController.EnqueueTestTracks(ref pTracksAdded, sectionListData);
        // Debug section lists switch the queue to Manual; only the tutorial list keeps the normal
        // queue state.
        if (startTrackMode != StartingTracksMode.Tutorial) {
          this.endlessController.SetTrackQueueState(EndlessTrackController.TrackQueueState.Manual);
        }
      }
    }

    // Fills in layers after all explicit entries have been queued.
    endlessController.UpdateLayersAhead(ref pTracksAdded);

    // The runner is only moved in play mode.
    if (UnityEngine.Application.isPlaying) {
      SetMiderelToEndlessCurrentNode();
    }
  }

  /// <summary>
  /// Triggers the effects zone for the current node's theme, switches to menu music, and puts the
  /// runner at the start (t = 0) of the current track's first input connection spline.
  /// </summary>
  private void SetMiderelToEndlessCurrentNode(float pLaneTf = 0.0f) {
    //Take the current Theme and trigger the correct event categroy (day/night)
    string zone = SingletonMonoBehaviour<EffectsManager>.Instance.FindZoneName(endlessController.currentNode.themeContext);

    SingletonMonoBehaviour<EffectsManager>.Instance.DoEffect(zone);

    UpdateMusicMainMenu();

    // Uses input connection 0, so a track with several inputs always starts the runner on its
    // first one.
    TrackConnectionPoint targetInputConnection = endlessController.currentNode.trackInstance.inputConnections[0];
    SingletonMonoBehaviour<MiderelController>.Instance.SetPositionAndOrientation(targetInputConnection.GetAlignSplineSpline().InterpolateFast(0));
  }

  public void UpdateMusicMainMenu() {
    SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.Menu;
    SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = MusicBehaviour.eAmbient.Theatre;
  }

  /// <summary>
  /// Loading, Intro, Endless, Death and the obsolete ChangingEndlessTheme keep the screen awake;
  /// Null, MainMenu and Result use the system setting.
  /// </summary>
  public int GetSleepSettingsForState(State pState) {
    switch (pState) {
      case State.Loading:
      case State.Intro:
      case State.Endless:
      case State.Death:
      case State.ChangingEndlessTheme:
        return SleepTimeout.NeverSleep;
      default:
        return SleepTimeout.SystemSetting;
    }
  }

  // State
  private void SetState(State pState, bool pForceReapply = false) {
    // A repeat of the current state does nothing unless pForceReapply is set; MainMenu(true) uses
    // this to rebuild the menu state.
    if (m_GameState != pState || pForceReapply) {
      EndState(m_GameState, pState);
      BeginState(pState);
    }
  }

  /// <summary>
  /// The assignment below happens after OnWillBeginState, so that event still sees the old state in
  /// m_GameState and in its first argument.
  /// </summary>
  protected void BeginState(State pState) {
    if (OnWillBeginState != null) OnWillBeginState(m_GameState, pState);

    State oldState = m_GameState;
    m_GameState = pState;
    gameStateAge = 0f;

    // Every state change drops the back handler; screens entering a new state must install their
    // own.
    BackButtonFN = null;

    //Setup new state begin
    switch (pState) {
      case State.MainMenu:
        // Raised first, and the runner, camera, respawn point, velocity, score multiplier and
        // mission session are reset afterwards.
        if (OnEndlessWillBeReset != null)
          OnEndlessWillBeReset();

        // Clear the orienation - Must be done before a track is set.
        SingletonMonoBehaviour<MiderelController>.Instance.ResetCamera();
        SingletonMonoBehaviour<MiderelController>.Instance.ResetDistance();
        SingletonMonoBehaviour<MiderelController>.Instance.ClearRespawnPoint();
        SingletonMonoBehaviour<MiderelController>.Instance.ResetVelocity();
        SingletonMonoBehaviour<MiderelController>.Instance.ResetSessionScoreMultipler();
        SingletonMonoBehaviour<MissionManager>.Instance.ResetSessionProgress();

        string zone = SingletonMonoBehaviour<EffectsManager>.Instance.FindZoneName(this.GetActiveThemeData().day);
        SingletonMonoBehaviour<EffectsManager>.Instance.DoEffect(zone);

        // Relies on introModel having been created by Load; Start only enters MainMenu from Load's
        // ready callback.
        introModel.SetActive(true);

        // Pool setup is scheduled here and advanced by Update, one step per frame, until
        // FinishInitialisingTrack takes over.
        if (!isTrackIntitialised)
          trackInitialiser = InitialiseTrack();

        break;

      // Hides the offline indicator and announces the run's starting theme from the endless
      // controller's current node.
      case State.Intro:
        SetCameraBehaviour("FollowCutscene");
        OfflineIndicatorController.IsInsideDisplayableZone = false;

        if (OnEndlessWillStart != null)
          OnEndlessWillStart(endlessController.currentNode.themeContext);

        break;

      // Input interpretation is reset so swipes from the menu or intro do not carry into the run.
      case State.Endless:
        SwipeInterpreter.Instance.InputController.Reset();
        m_runTime = 0;
        break;

      case State.Loading:
        break;

      case State.Death:
        break;

      case State.Result:
        break;
    }

    // Applied for every state, including those with no case in the switch above.
    Screen.sleepTimeout = GetSleepSettingsForState(pState);

    if (OnDidBeginState != null) OnDidBeginState(oldState, pState);
  }

  /// <summary>
  /// Leaving Intro starts the runner moving, which also covers the change from Intro to Endless;
  /// leaving Endless saves stats.
  /// </summary>
  protected void EndState(State endingState, State nextState) {
    if (OnWillExitState != null) OnWillExitState(endingState, nextState);

    //Clean up old state end
    switch (endingState) {
      case State.Intro:
        SingletonMonoBehaviour<MiderelController>.Instance.StartRunning();
        break;
      case State.Endless:
        stats.SaveStats();
        m_runTime = 0f;
        break;
      case State.Loading:
        break;
      case State.MainMenu:
        break;
    }

    if (OnDidExitState != null) OnDidExitState(endingState, nextState);
  }

  /// <summary>
  /// Pass true to rebuild the menu even when already in MainMenu.
  /// </summary>
  public void MainMenu(bool pForceReapply) {
    SetState(State.MainMenu, pForceReapply);
  }

  public void GameIntro() {
    SetState(State.Intro);
  }

  public void Death() {
    SetState(State.Death);
  }

  /// <summary>
  /// Logs the stored coin total and best score before entering Result.
  /// </summary>
  public void Result() {
    Debug.Log("MSX GameController Result!");

    int total;
    SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Coins", out total);
    Debug.Log("MSX GameController Monedas = " + total);
    SingletonMonoBehaviour<User>.Instance.GetSetting("BestScore", out total);
    Debug.Log("MSX GameController BestScore = " + total);

    SetState(State.Result);
  }

  /// <summary>
  /// Enters Endless from any other state, so the Death-to-Endless path resets input just like a
  /// normal start.
  /// </summary>
  public void SaveMeResume() {
    SetState(State.Endless);
  }

  public void StartEndless() {
    MoonBug.Log("[GameController] StartEndless");

    SetState(State.Endless);
  }

  /// <summary>
  /// Only delegates to ExitGame, so a restart returns to the menu and then invokes the callback.
  /// </summary>
  public void RestartGame(Action OnEndlessTrackReady) {
    Debug.Log("MSX GameController RestartGame!");
    ExitGame(OnEndlessTrackReady);
  }

  /// <summary>
  /// Both overloads do nothing until Start has assigned the camera controller.
  /// </summary>
  public void SetCameraBehaviour(string name, bool doTransition = true) {
    if (m_CameraController != null) {
      m_CameraController.BeginUse(name,doTransition);
    }
  }

  public void SetCameraBehaviour(string name, float lTransitionTime) {
    if (m_CameraController != null) {
      m_CameraController.BeginUse(name, lTransitionTime);
    }
  }

  public Camera GetCurrentCamera()
  {
    return m_CameraController.mainCamera;
  }

  /// <summary>
  /// Moves the runner onto the first non-null child node in array order and aligns it to the start
  /// of that output's connected input spline.
  /// </summary>
  public void MoveMiderelToNextTrack() {
    ITrackController trackController = GetCurrentTrackController();
    TrackNode currentNode = trackController.currentNode;
    int randomOutputIndex = -1;
    // Picks the lowest index; the same index selects the matching output connection below.
    for (int i = 0; i < currentNode.childNodes.Length; i++) {
      if (currentNode.childNodes[i] != null) {
        randomOutputIndex = i;
        break;
      }
    }
    TrackNode newNode = currentNode.childNodes[randomOutputIndex];
    // The connection's other end is the input on the next track, so the runner lands on the new
    // track rather than the end of the current one.
    TrackConnectionPoint targetInputConnection = currentNode.trackInstance.outputConnections[randomOutputIndex].other;
    SingletonMonoBehaviour<MiderelController>.Instance.SetPositionAndOrientation(targetInputConnection.GetAlignSplineSpline().InterpolateFast(0));
    trackController.SetCurrentNode(newNode);
  }

  /// <summary>
  /// Runs ToggleDebugStart with setup true, which changes nothing.
  /// </summary>
  private void AddMoonBugFuncs() {
    ToggleDebugStart(true);
  }

  // Moonbug Handling
  private void ToggleDebugStart() {
    ToggleDebugStart(false);
  }

  /// <summary>
  /// With setup false, the first call enables the current debug mode and later calls advance it.
  /// Past the last mode it wraps to Tutorial and disables debug mode; for example, TestCriteria
  /// (10) + 1 = 11 equals the member count, so the mode becomes 0 and is disabled.
  /// </summary>
  private void ToggleDebugStart(bool setup) {
    if (!setup) {
      if (!debugStartingModeEnabled) {
        debugStartingModeEnabled = true;
      }
      else {
        int nextIndex = (int)debugStartingMode + 1;
        if (nextIndex >= Enum.GetValues(typeof(StartingTracksMode)).Length) {
          nextIndex = 0;
          debugStartingModeEnabled = false;
        }
        debugStartingMode = (StartingTracksMode)nextIndex;
      }

      // Reapplies the menu so the new mode takes effect without leaving it.
      if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.MainMenu) {
        SingletonMonoBehaviour<GameController>.Instance.MainMenu(true);
      }

      // Runs on every toggle, not only once.
      MoonBug.RemoveFunction(MoonBug.eMEvents.kKeyU); // Shift U - Clear items
    }
  }

  /// <summary>
  /// Null means the FacebookLoggedIn setting has not been read yet; the getter caches the setting
  /// on first use.
  /// </summary>
  private bool? _hasFBLoggedInEver;
  public bool hasFBLoggedInEver {
    get {
      if (!this._hasFBLoggedInEver.HasValue) {
        bool hasFBLoggedInEver = false;
        if (SingletonMonoBehaviour<User>.Instance.GetSetting("FacebookLoggedIn", out hasFBLoggedInEver))
          this._hasFBLoggedInEver = hasFBLoggedInEver;
        else
          this._hasFBLoggedInEver = false;
      }

      return this._hasFBLoggedInEver.Value;
    }
    set {
      // Comparing through the getter loads the cache first, so the setting is written only when
      // the value actually changes.
      if (value != this.hasFBLoggedInEver) {
        this._hasFBLoggedInEver = value;
        SingletonMonoBehaviour<User>.Instance.SetSetting("FacebookLoggedIn", value);
      }
    }

  }

  /// <summary>
  /// Completes the SocialButterfly challenge on every call. Only the first connection ever persists
  /// the flag and shows the reward screen, and only that call returns true.
  /// </summary>
  public bool FacebookConnected() {
    MoonBug.Log("[Facebook] Connected");
    SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallenge("SocialButterfly");

    if (!this.hasFBLoggedInEver) {
      this.hasFBLoggedInEver = true;

      UISingletonScreen<FacebookReward>.Instance.ShowMenu();
      return true;
    }
    return false;
  }

  /// <summary>
  /// Delegates to each theme data entry; the component itself has no other checks.
  /// </summary>
  public void RunValidation() {
    for(int i = 0; i < this.themeData.Length; i++) {
      this.themeData[i].RunValidation();
    }
  }
}

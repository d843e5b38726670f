// The start: does the Unity player's part. It sets the folders, registers the scenes of the build, loads scene 0,
// steps frames and reads the player's typed commands. No game rule lives here.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Program
{
    /// <summary>
    /// Each step moves the game on 1/30 s, so "step 30" runs one second of game time.
    /// </summary>
    private const float FrameTime = 1f / 30f;

    public static int Main(string[] args)
    {
        // GAME_DATA_PATH wins when it is set. Without it, saves go to a "persistent" folder beside
        // the executable.
        Application.persistentDataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "persistent");
        // Both scenes are registered before LoadScene(0), so the index resolves to a builder.
        PlayerLoop.RegisterScene(0, "Landing", BuildLandingScene);
        PlayerLoop.RegisterScene(1, "Game", BuildGameScene);
        SceneManager.LoadScene(0);
        // A few frames run before the first command is read, so the landing scene has started by
        // the time a command arrives.
        Step(3);
        Console.WriteLine("Commands: step [N] | swipe left|right|up|down | tap | send <GameObject> <Method> [value] | type <field> <text> | quit");
        string lLine;
        // End of input (ReadLine gives null) ends the loop the same way "quit" does, so
        // PlayerLoop.Quit still runs.
        while ((lLine = Console.ReadLine()) != null)
        {
            string[] lWords = lLine.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (lWords.Length == 0)
            {
                continue;
            }
            if (lWords[0] == "quit")
            {
                break;
            }
            if (lWords[0] == "step")
            {
                int lFrames = 1;
                // A bare "step" runs one frame. A count that does not parse is reported and runs
                // nothing. Zero or a negative count also runs nothing, because Step's loop never
                // enters.
                if (lWords.Length > 1 && !int.TryParse(lWords[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out lFrames))
                {
                    Console.WriteLine("Unknown command: " + lLine);
                    continue;
                }
                Step(lFrames);
            }
            else if (lWords[0] == "swipe" && lWords.Length == 2 && s_Swipes.TryGetValue(lWords[1], out Vector2 lDirection))
            {
                // A finger down at the centre, moved a quarter of the screen's height, lifted: a frame each.
                Vector2 lCentre = new Vector2(Screen.width / 2f, Screen.height / 2f);
                // A swipe takes three frames. On a 1080x1920 screen, "up" goes from (540, 960) to
                // (540, 1440), and Ended repeats the Moved position.
                Touch(TouchPhase.Began, lCentre);
                Touch(TouchPhase.Moved, lCentre + lDirection * (Screen.height / 4f));
                Touch(TouchPhase.Ended, lCentre + lDirection * (Screen.height / 4f));
            }
            else if (lWords[0] == "tap")
            {
                Vector2 lCentre = new Vector2(Screen.width / 2f, Screen.height / 2f);
                // A tap takes two frames at the centre with no movement between them.
                Touch(TouchPhase.Began, lCentre);
                Touch(TouchPhase.Ended, lCentre);
            }
            else if (lWords[0] == "send" && lWords.Length >= 3)
            {
                // Only active objects are found, so a disabled screen's children can't be sent to.
                GameObject lTarget = GameObject.Find(lWords[1]);
                if (lTarget == null)
                {
                    Console.WriteLine("No active GameObject named " + lWords[1]);
                    continue;
                }
                // The words after the method are joined again with single spaces, since the split
                // dropped runs of spaces. For example, "send A B 3" passes the int 3, and a bare
                // "send A B" passes null.
                lTarget.SendMessage(lWords[2], lWords.Length > 3 ? Value(string.Join(" ", lWords, 3, lWords.Length - 3)) : null);
                Step(1);
            }
            else if (lWords[0] == "type" && lWords.Length >= 3)
            {
                // Text typed into a field, as the keyboard gives it.
                UIInput lField = GameObject.Find(lWords[1])?.GetComponent<UIInput>();
                if (lField == null)
                {
                    Console.WriteLine("No active field named " + lWords[1]);
                    continue;
                }
                // The value is set directly, with the words joined by single spaces, so "type F a
                // b" gives "a b".
                lField.value = string.Join(" ", lWords, 2, lWords.Length - 2);
                Step(1);
            }
            else
            {
                Console.WriteLine("Unknown command: " + lLine);
            }
        }
        PlayerLoop.Quit();
        return 0;
    }

    // A message's value as the button's parameter holds it: a bool, an int or a float where it reads as one.
    private static object Value(string pText)
    {
        // Order matters. "true" and "False" become bools, "3" an int rather than a float, "3.5"
        // and "1e3" floats, and anything else stays a string.
        if (bool.TryParse(pText, out bool lBool))
        {
            return lBool;
        }
        if (int.TryParse(pText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int lInt))
        {
            return lInt;
        }
        return float.TryParse(pText, NumberStyles.Float, CultureInfo.InvariantCulture, out float lFloat) ? lFloat : (object)pText;
    }

    /// <summary>
    /// Screen coordinates start at the bottom left, so "up" is +y.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, Vector2> s_Swipes = new System.Collections.Generic.Dictionary<string, Vector2>
    {
        { "left", new Vector2(-1f, 0f) }, { "right", new Vector2(1f, 0f) }, { "up", new Vector2(0f, 1f) }, { "down", new Vector2(0f, -1f) }
    };

    // One finger on the screen for one frame, as the engine reports touches.
    private static void Touch(TouchPhase pPhase, Vector2 pPosition)
    {
        // Only this one touch is reported on the frame that follows.
        Input.SetTouches(new Touch { phase = pPhase, position = pPosition });
        Step(1);
    }

    /// <summary>
    /// A count of zero or less steps no frame.
    /// </summary>
    private static void Step(int pFrames)
    {
        for (int i = 0; i < pFrames; i++)
        {
            PlayerLoop.Step(FrameTime);
        }
    }

    // Scene 0: the landing screen, with the splash texture that the scene holds.
    public static void BuildLandingScene()
    {
        GameObject lScreen = new GameObject("ScreenTexture");
        GameObject lLanding = new GameObject("LandingSceneController");
        // The privacy message, accepted as it starts, lets the landing go on.
        lLanding.SetActive(false);
        new GameObject("PrivacyMessage").AddComponent<PrivacyMessage>().enableOnContinue = lLanding;
        // The controller is added while its object is inactive, so its Awake and Start wait until
        // the privacy message enables the object. The fields set below are in place by then.
        LandingSceneController lController = lLanding.AddComponent<LandingSceneController>();
        Set(lController, "m_ScreenTexture", lScreen.AddComponent<UITexture>());
        Set(lController, "m_WorldScreen", new Texture2D());
        Set(lController, "m_ChinaScreen", new Texture2D());
        Set(lController, "m_PotatoPopup", new GameObject("PotatoPopup"));
    }

    // Scene 1: the game scene: its root objects, each with the serialised values that the code reads.
    public static void BuildGameScene()
    {
        GameController lGame = Root<GameController>("GameController");
        lGame.gameObject.AddComponent<MoonBug>();
        Set(lGame, "themeData", new[] { Theme() });
        // The theme's city, as the hunt's title names it.
        Set(lGame, "m_CityEnum", LocalisationEnum.City_LasVegas);
        EndlessTrackController lTrack = Root<EndlessTrackController>("EndlessTrackReference");
        lTrack.timeSpeedCurve = lTrack.gameObject.AddComponent<SpeedTimeCurve>();
        lTrack.builderData = lTrack.gameObject.AddComponent<TrackBuilderData>();
        lTrack.builderData.trackSet = lTrack.gameObject.AddComponent<TrackSet>();
        // One straight piece, six instances of it.
        lTrack.builderData.trackSet.entries = new System.Collections.Generic.List<TrackPrefabInfo> { new TrackPrefabInfo { trackPrefabPath = "Prefabs/Track Prefabs/Straight.prefab", instances = 6 } };
        lTrack.ignoreRepeatingZoneLayers = true;
        lTrack.zoneDimensions = new System.Collections.Generic.List<ZoneDimensions> { new ZoneDimensions { approxZoneLength = 200f } };
        lTrack.builderData.laneitemMatrixPath = "Prefabs/LaneItems.layermatrix.prefab";
        lTrack.builderData.boostLayerMatrixPath = "Prefabs/Boosts.layermatrix.prefab";
        lTrack.builderData.baseMeshMatrixPath = "Prefabs/BaseMesh.layermatrix.prefab";
        lTrack.builderData.decorationMatrixPath = "Prefabs/Decorations.layermatrix.prefab";
        Set(lGame, "endlessControllerReference", lTrack);
        // The first run's track: the tutorial's section, which ends the tutorial, a gap, then coins down the left lane before a barrier.
        lGame.tutorialTrackList = lGame.gameObject.AddComponent<TrackSectionListData>();
        lGame.tutorialTrackList.sections = new[] { new TrackSectionData { name = "Tutorial", laneItems = new[] { "Prefabs/Track Layers/LaneItems/Tutorial.prefab", "Prefabs/Track Layers/LaneItems/Gap.prefab", "Prefabs/Track Layers/LaneItems/CoinsThenBarrier.prefab" },
            laneItemCriteria = new TrackSectionData.Criteria { trackCatsRequire = TrackCategory.Random } } };
        LocalisationManager lLocalisation = Root<LocalisationManager>("LocalisationManager");
        lLocalisation.LanguageOverrides = new LocalisationManager.FontLanguageOverride[0];
        // The managers that need no value set: a root object each, named after its script.
        foreach (string lScript in new[] { "User", "FuzzNetWWWSpool", "SwipeInterpreter", "ConnectivityMonitor", "AspectControl", "PerformanceDetector",
            "PickupManager", "LetterPickupManager", "StoreManager", "MissionManager", "TrackParticleMgr",
            "DailyEventManager", "InAppPurchaseManager", "GooglePlayInAppPurchasePlatform", "CameraFilterManager", "MysteryBoxManager", "BadgeManager", "MusicBehaviour", "EffectsManager", "MiderelAdverts",
            "OutfitPowerManager", "BoostPickupController", "WeeklyHuntManager", "ChallengeManager", "MessageManager", "FollowManager",
            "InAppPurchaseRewardManager", "ToastManager", "AudioPoolManager", "TrackOptimiser", "FFAchievementManager",
            "BulletinManager", "MetricsManager", "Scylla", "HTR2GlobalConfig", "FlashSaleMgr", "PushSaleMgr", "LocalNotificationsMgr",
            "LastPlayedHelper", "UIConnectivityBridge", "FacebookLoginManager", "MiderelVideoRecorder", "MyGamezSDKHelper", "AudioController" })
        {
            GameObject lRoot = new GameObject(lScript);
            // The AudioSource must exist before the script is added, because AddComponent on an
            // active object runs the script's Awake at once.
            if (lScript == "MusicBehaviour")
            {
                // The music player's source.
                lRoot.AddComponent<AudioSource>();
            }
            // The script type is looked up by short name, ignoring namespaces. The first match is
            // used, and First throws if the game's assembly has none.
            Component lAdded = lRoot.AddComponent(typeof(GameController).Assembly.GetTypes().First(lType => lType.Name == lScript));
            // Fields are filled after AddComponent has run Awake, so only Start and later see
            // them.
            Widgets(lAdded);
            if (lAdded is Scylla lScylla)
            {
                // The chasing boss's clip and horns.
                lScylla.m_Animation.AddClip(new AnimationClip(), "OnFoot_Cycle");
                lScylla.m_HornClips = new[] { new AudioClip() };
            }
            else if (lAdded is TrackOptimiser lOptimiser)
            {
                // No limit on the track objects shown or hidden in a frame.
                lOptimiser.enableLimits = Enumerable.Repeat(-1, lOptimiser.enableLimits.Length).ToArray();
                lOptimiser.disableLimits = Enumerable.Repeat(-1, lOptimiser.disableLimits.Length).ToArray();
            }
            else if (lAdded is MusicBehaviour lMusic)
            {
                // A looping clip for each music and ambient sound.
                lMusic.m_Music = Enumerable.Range(0, 2).Select(i => new AudioPoolClip { m_Clip = new AudioClip(), m_Loop = true }).ToArray();
                lMusic.m_Ambient = Enumerable.Range(0, 5).Select(i => new AudioPoolClip { m_Clip = new AudioClip(), m_Loop = true }).ToArray();
            }
        }
        // The characters (the troll, and Ronaldo, whom the hunt's scoop shows): the troll's rig and animations (prefabs of the
        // Resources), which Ronaldo's blank art shares, the bones the manager finds by name.
        CharacterManager lCharacters = Root<CharacterManager>("CharacterManager");
        // Both characters load the same two Resources prefabs. The defaults are ten outfit entries
        // and six wingsuit entries.
        lCharacters.m_CharacterList = new[] { "Miderel", "Ronaldo" }.Select(lName => new CharacterManager.CharacterData { m_Name = lName, m_CharacterBase = Resources.Load<GameObject>("Characters/Miderel"),
            m_AnimationManager = Resources.Load<GameObject>("Characters/MiderelAnimations"), m_DefaultOutfit = Enumerable.Repeat("Default", 10).ToArray(), m_DefaultWingsuit = Enumerable.Repeat("Default", 6).ToArray(),
            m_DefaultGear = "Default", m_DefaultSkateboard = "Default", m_UVRefrence = new GameObject("UVReference"),
            m_EyeTexture = new[] { new Texture2D(), new Texture2D() }, m_MouthTexture = new[] { new Texture2D() }, m_HatRender = new GameObject("HatRender"),
            m_CharacterWindowPosition = new GameObject("CharacterWindowPosition").transform }).ToArray();
        lCharacters.m_SegmentMaterial = Enumerable.Range(0, 10).Select(i => new Material()).ToArray();
        // Seven slots, all null.
        lCharacters.m_AvatarTextures = new Texture2D[7];
        lCharacters.m_WingsuitTextures = new Texture2D[7];
        (lCharacters.m_RootBone, lCharacters.m_HipBone, lCharacters.m_HeadBone, lCharacters.m_FaceBone, lCharacters.m_MeshBone) = ("Root", "Hips", "Head", "Face", "Mesh");
        (lCharacters.m_LeftFootBone, lCharacters.m_RightFootBone, lCharacters.m_SkateboardBoardBone, lCharacters.m_SkateboardWheelBone) = ("FootL", "FootR", "Board", "Wheels");
        // The camera object here was made by Root's Widgets pass, which fills the empty GameObject
        // field.
        Root<CutsceneManager>("CutsceneManager").m_CutsceneCameraGameObject.AddComponent<Camera>();
        // The troll: his body rides under the root that follows his lane.
        MiderelController lTroll = Root<MiderelController>("Miderel");
        // Both transforms come from Root's Widgets pass as children of the "Miderel" object. The
        // body is then moved under the root.
        lTroll.m_MiderelTransform.parent = lTroll.m_MiderelTransformRoot;
        // The camera rig: the main camera, and a behaviour per child named Camera_<name>.
        GameObject lRig = new GameObject("CameraController");
        lRig.AddComponent<MiderelCurvedWorldController>();
        CameraController lCamera = lRig.AddComponent<CameraController>();
        // This must match a child built below. A behaviour type named FollowCameraBehaviour gives
        // the child "Camera_Follow".
        lCamera.defaultBehaviour = "Follow";
        lCamera.mainCamera = Child(lRig, "Main Camera", typeof(Camera)) as Camera;
        lCamera.mainCameraTransform = lCamera.mainCamera.transform;
        lCamera.mainCamera.gameObject.AddComponent(typeof(GameController).Assembly.GetType("CameraCullController"));
        foreach (Type lBehaviour in typeof(CameraBehaviour).Assembly.GetTypes().Where(lType => lType.IsSubclassOf(typeof(CameraBehaviour))))
        {
            // Replace strips every "CameraBehaviour" in the type name, not only a trailing one.
            Child(lRig, "Camera_" + lBehaviour.Name.Replace("CameraBehaviour", ""), lBehaviour);
        }
        lCamera.mainCameraSkyQuad = Child(lRig, "Sky", typeof(MeshRenderer)) as MeshRenderer;
        GameObject lUIRoot = new GameObject("UI Root");
        UI lUI = (UI)Child(lUIRoot, "UI", typeof(UI));
        // The wait panel, whose cancel button is the back button while it waits.
        ((UIButton)Child(Child(lUIRoot, "Wait", typeof(UIPanel)).gameObject, "WaitCancel", typeof(UIButton))).onClick.Add(new EventDelegate(lUI, "WaitBackButtonPressed"));
        // The frames that FFWindowManager lends to each open FFWindow, named Window0<n> as UI's top panel skips them.
        GameObject lWindows = Child(lUIRoot, "FFWindowManager", typeof(FFWindowManager)).gameObject;
        // Eight frames, named Window00 to Window07.
        for (int i = 0; i < 8; i++)
        {
            GameObject lFrame = Child(lWindows, "Window0" + i, typeof(UIPanel)).gameObject;
            GameObject lBackground = Child(lFrame, "Background", typeof(UIWidget)).gameObject;
            Child(lBackground, "FadeBackground", typeof(UIButton));
            Child(lBackground, "BlurredBackground", typeof(UIButton));
            GameObject lTexture = Child(lFrame, "Texture Frame", typeof(UISprite)).gameObject;
            lTexture.AddComponent<BoxCollider2D>();
            ((UITexture)Child(lTexture, "Texture Decal", typeof(UITexture))).mainTexture = new Texture2D();
        }
        // Every screen on an object of its name that stays active, its panel (named by its ScreenName) a child that holds the
        // widgets; the widgets that UI finds by name.
        foreach (Type lScreen in typeof(UIScreen).Assembly.GetTypes().Where(lType => typeof(UIScreen).IsAssignableFrom(lType) && !lType.IsAbstract && !lType.ContainsGenericParameters
            && lType != typeof(GiftBoxRewardPage) && lType != typeof(WeeklyHuntPage)))
        {
            GameObject lHolder = new GameObject(lScreen.Name);
            lHolder.transform.parent = lUIRoot.transform;
            UIScreen lScript = (UIScreen)lHolder.AddComponent(lScreen);
            // ScreenName is read after AddComponent. The panel takes the type's name when
            // ScreenName is empty.
            GameObject lPanel = Child(lHolder, string.IsNullOrEmpty(lScript.ScreenName) ? lScreen.Name : lScript.ScreenName, typeof(UIPanel)).gameObject;
            // Widgets go under the panel rather than the holder, and the screen's own script
            // fields are filled too.
            Widgets(lScript, true, lPanel.transform);
            if (lScript is LoadingScreen)
            {
                Set(lScript, "hintIdentifiers", new[] { "Hint_1" });
            }
            else if (lScript is HUDEndlessPage lHud)
            {
                lHud.m_rightGrid.gameObject.AddComponent<TweenPosition>();
            }
            else if (lScript is ScoreEndFlow)
            {
                // The tweens that move the score and the troll's frame.
                foreach (string lGroup in new[] { "m_ScoreGroup", "m_FocalControllerMiderel", "m_FocalControllerRonaldo" })
                {
                    // The field may be typed Transform or GameObject; both give the object the
                    // tweens go on.
                    GameObject lTweened = Get(lScript, lGroup) is Transform lTransform ? lTransform.gameObject : (GameObject)Get(lScript, lGroup);
                    lTweened.AddComponent<TweenScale>();
                    lTweened.AddComponent<TweenPosition>();
                }
                // The counters of the score and the coins, with their labels and the sound of counting.
                foreach (string lCounter in new[] { "m_ScoreLabel", "m_GoldLabel" })
                {
                    Counter((BlurCounter)Get(lScript, lCounter));
                }
                // The score's entrance ends by counting up the run.
                ((TweenPosition)Get(lScript, "m_InitialScoreTween")).onFinished.Add(new EventDelegate(lScript, "StartCounting"));
                // The tiles that the grid within the tile group lays out: a new rank, a friend beaten, a friend to beat, the high score.
                Transform lGrid = ((UIGrid)Get(lScript, "m_TileGrid")).transform;
                // Widgets placed the grid under the panel; it is moved under the tile group here.
                lGrid.parent = ((GameObject)Get(lScript, "m_TileGroup")).transform;
                // Four tiles, Tile0 to Tile3.
                for (int i = 0; i < 4; i++)
                {
                    Child(lGrid.gameObject, "Tile" + i, typeof(SaveMeTile));
                }
            }
            else if (lScript is SaveMeScreen)
            {
                // A skip (its button or the back key) takes the whole countdown off.
                Set(lScript, "m_SkipIncrement", 4f);
                Child(lPanel, "SaveMe Gems Cost", typeof(UILabel));
                Widgets((Component)Get(lScript, "m_TopTile"));
                Widgets((Component)Get(lScript, "m_BottomTile"));
            }
            else if (lScript is RedeemCodePanel)
            {
                // The code field shows what is typed; the button sends it.
                ((UIInput)Get(lScript, "p_Input")).onChange.Add(new EventDelegate(lScript, "OnInput"));
                ((UIButton)Get(lScript, "p_Button")).onClick.Add(new EventDelegate(lScript, "OnSubmit"));
            }
            else if (lScript is MainMenuScreen)
            {
                Children((GameObject)Get(lScript, "m_watchVideo"), "Gem", "Dice");
                // The grid wrap's own script fields are filled as well.
                Widgets(((Transform)Get(lScript, "m_ChracterGrid")).gameObject.AddComponent<FFGridWrap>(), true);
            }
        }
        // The pages that sit on their panel, which the code shows and reads.
        Child(lUIRoot, "GiftBoxReward", typeof(GiftBoxRewardPage), true);
        Child(lUIRoot, "WeeklyHunt", typeof(WeeklyHuntPage), true);
        Child(lUIRoot, "DailyEvent", typeof(DailyEventPage), true);
        Children(Child(lUIRoot, "GrindCombo", typeof(GrindComboPage), true).gameObject, "RailScore");
        Child(lUIRoot, "Character InfoWindow", typeof(UIPanel)).gameObject.AddComponent<FFWindow>();
        Child(Child(lUIRoot, "CutsceneFlash", typeof(UIPanel)).gameObject, "ManagedSprite CutsceneFlash", typeof(UISprite));
        GameObject lManaged = new GameObject("Managed");
        lManaged.transform.parent = lUIRoot.transform;
        foreach (string lLabel in new[] { "CharacterInfoName", "GearName", "GearTooltip", "GiftBoxRewardReward", "HUDScore", "HeadGearName", "HeadGearTooltip",
            "MainMenuBoards", "MessageMessage", "MessageTitle", "ScoreMultiplier", "Tokens", "TopRun", "TotalCoins", "TotalDistance", "TotalTokens" })
        {
            Child(lManaged, "ManagedLabel " + lLabel, typeof(UILabel));
        }
        // This name does not use the loop's "ManagedLabel " prefix, so it is made separately.
        Child(lManaged, "ManagedLable SkateboardName", typeof(UILabel));
        // Find by name needs the loop above to have made this label first.
        lManaged.transform.Find("ManagedLabel ScoreMultiplier").gameObject.AddComponent<TweenColor>();
        foreach (string lSprite in new[] { "CharacterInfoToken", "DefaultAchievement", "DefaultLeaderboard", "GPGAchievement", "GPGLeaderobard",
            "GiftBoxReward TapContinue", "GiftBoxRewardCollect Reward", "GrindManual" })
        {
            Child(lManaged, "ManagedSprite " + lSprite, typeof(UISprite));
        }
        foreach (string lButton in new[] { "CharacterInfo", "CharacterInfo2", "GearBuyUpgrade", "HeadGearBuyUpgrade", "SkateboardBuyUpgrade" })
        {
            Child(lManaged, "ManagedButton " + lButton, typeof(UIButton));
        }
        // The parts that each area of the game reads: the track and its pickups; the camera, effects, cutscenes and sound;
        // the goals; the store; the other menus.
        TrackParts(lUIRoot);
        LookParts(lUIRoot);
        GoalsParts(lUIRoot);
        StoreParts(lUIRoot);
        MenuParts(lUIRoot);
    }

    static partial void TrackParts(GameObject pUIRoot);
    static partial void LookParts(GameObject pUIRoot);
    static partial void GoalsParts(GameObject pUIRoot);
    static partial void StoreParts(GameObject pUIRoot);
    static partial void MenuParts(GameObject pUIRoot);

    // The theme that the scene's GameController lists: its contexts name the theme folders of the Resources.
    private static ThemeData Theme()
    {
        // All four day and night slots share this one Context instance.
        ResourceMan.Context lContext = new ResourceMan.Context { themes = new[] { "Core" } };
        return new ThemeData { identifier = "Vegas", day = lContext, dayBridge = lContext, night = lContext, nightBridge = lContext, introModel = "Prefabs/Intro.model.prefab" };
    }

    // A root object of the scene with its script, and the children its serialised fields name.
    private static T Root<T>(string pName) where T : Component
    {
        // Awake has already run inside AddComponent, so the fields Widgets fills are seen from
        // Start on.
        T lScript = new GameObject(pName).AddComponent<T>();
        Widgets(lScript);
        return lScript;
    }

    // A child object with its script (a screen also holds the UIPanel that UI shows under its name).
    private static Component Child(GameObject pParent, string pName, Type pScript, bool pPanel = false)
    {
        GameObject lChild = new GameObject(pName);
        lChild.transform.parent = pParent.transform;
        if (pPanel)
        {
            lChild.AddComponent<UIPanel>();
        }
        Component lScript = lChild.AddComponent(pScript);
        // Scripts from other assemblies keep the state AddComponent gave them.
        if (pScript.Assembly == typeof(GameController).Assembly)
        {
            Widgets(lScript, pPanel);
        }
        return lScript;
    }

    // The scene's content under a script: each empty serialised GameObject, Transform or engine/NGUI component field gets
    // a child object holding it, as the scene's hierarchy gives them (a screen's own widget scripts too), and each asset
    // field a blank asset. Plain values are the engine's serialiser's (SerializedCopy).
    private static void Widgets(Component pScript, bool pScripts = false, Transform pParent = null)
    {
        // The walk goes from the script's type up to, but not including, MonoBehaviour.
        // DeclaredOnly makes each base class report only its own fields, so a private base field
        // is visited once.
        for (Type lType = pScript.GetType(); lType != typeof(MonoBehaviour); lType = lType.BaseType)
        {
            foreach (FieldInfo lField in lType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type lFieldType = lField.FieldType;
                // A game-script field is filled only when pScripts is set. Screens are excluded,
                // since they have their own holder, and so are types with a public static
                // Instance, which are reached through it.
                bool lScript = pScripts && typeof(MonoBehaviour).IsAssignableFrom(lFieldType) && !typeof(UIScreen).IsAssignableFrom(lFieldType)
                    && lFieldType.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy) == null;
                // Skipped are fields the serialiser ignores, abstract and non-Object types, fields
                // that already hold a value, and types outside the engine's assembly unless they
                // count as scripts above.
                if (!(lField.IsPublic || lField.IsDefined(typeof(SerializeField), false)) || lField.IsNotSerialized || lFieldType.IsAbstract
                    || !typeof(UnityEngine.Object).IsAssignableFrom(lFieldType) || lField.GetValue(pScript) as UnityEngine.Object != null
                    || lFieldType.Assembly != typeof(GameObject).Assembly && !lScript)
                {
                    continue;
                }
                if (typeof(Component).IsAssignableFrom(lFieldType) || lFieldType == typeof(GameObject))
                {
                    // The child takes the field's name without "m_", so m_ScoreGroup gives
                    // "ScoreGroup" and _friendChaser stays "_friendChaser".
                    GameObject lChild = new GameObject(lField.Name.StartsWith("m_") ? lField.Name.Substring(2) : lField.Name);
                    // The child goes under pParent when one is given, otherwise under the script's
                    // own object.
                    lChild.transform.parent = pParent ?? pScript.transform;
                    lField.SetValue(pScript, lFieldType == typeof(GameObject) ? lChild : lFieldType == typeof(Transform) ? lChild.transform : lChild.AddComponent(lFieldType));
                }
                else
                {
                    // An asset (material, texture...): a blank one, as the engine gives missing art.
                    ConstructorInfo lConstructor = lFieldType.GetConstructors().OrderBy(lFound => lFound.GetParameters().Length).FirstOrDefault();
                    lField.SetValue(pScript, lConstructor?.Invoke(Array.ConvertAll(lConstructor.GetParameters(), lParameter => lParameter.ParameterType.IsValueType ? Activator.CreateInstance(lParameter.ParameterType) : null)));
                }
            }
        }
    }

    private static void Children(GameObject pParent, params string[] pNames)
    {
        foreach (string lName in pNames)
        {
            new GameObject(lName).transform.parent = pParent.transform;
        }
    }

    private static object Get(object pTarget, string pField)
    {
        // GetField on the runtime type does not find a private field declared on a base class. An
        // unknown name throws on the null FieldInfo.
        return pTarget.GetType().GetField(pField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(pTarget);
    }

    // Sets a serialised field as the scene file would.
    private static void Set(object pTarget, string pField, object pValue)
    {
        // The same lookup rule as Get applies. A value of the wrong type makes SetValue throw.
        pTarget.GetType().GetField(pField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(pTarget, pValue);
    }
}

// The game scene's goals: the mission pool, the goals end screen and the goals menu with its pages (missions, the daily
// word, the weekly hunt, the daily event), the daily rewards, the challenge rewards panel and the weekly hunt's prizes.
using System.Linq;
using UnityEngine;
using static Mission.EMissionType;
using static Mission.EObjectiveType;

public static partial class Program
{
    static partial void GoalsParts(GameObject pUIRoot)
    {
        // The missions that the groups are dealt from, and in which saved progress is found again by name: a short one earns
        // a point towards the next score multiplier, a medium one two, a long one three, a rare one a point and gems.
        GameObject.Find("MissionManager").GetComponent<MissionManager>().m_MissionPool = new[]
        {
            Goal("Skateboards", k_useSkateboards, Short, 3), Goal("DailyWord", k_completeDailyChallenge, Long, 1),
            Goal("Jumps", k_jump, Short, 20), Goal("JumpsInARun", k_jump, Medium, 10, true), Goal("SameLane", k_runInSameLane, Medium, 20, true),
            Goal("Bumps", k_softHitObstacle, Short, 5), Goal("Score", k_collectPoints, Short, 2500), Goal("ScoreInARun", k_collectPoints, Medium, 1000, true),
            Goal("Coins", k_collectCoins, Short, 100), Goal("CoinsInARun", k_collectCoins, Long, 50, true), Goal("CoinHoard", k_collectCoins, Rare, 250, pGems: 2),
            Goal("PowerUps", k_collectPickups, Short, 5), Goal("Magnets", k_collectSpeficicPickup, Medium, 3, pPickup: ePickups.Magnet),
            Goal("Rolls", k_roll, Short, 20), Goal("BoardRides", k_skateboardNoCrash, Medium, 3), Goal("MagnetCoins", k_coinMagnet, Medium, 100),
            Goal("MysteryBoxes", k_buyMysteryBox, Rare, 1, pGems: 1), Goal("SpendCoins", k_spendCoins, Medium, 500), Goal("SaveMes", k_triggerRevivals, Short, 2),
            Goal("BoostStarts", k_boostStart, Short, 2), Goal("GrindDistance", k_grindDistance, Medium, 200), Goal("GrindCombo", k_grindCombo, Long, 5, true),
            Goal("Rings", k_flyThroughRings, Medium, 10), Goal("Gifts", k_sendGifts, Rare, 1, pGems: 1), Goal("FriendCoins", k_collectFriendCoins, Short, 1),
            Goal("Pokes", k_pokeFriends, Short, 3), Goal("JumpObstacles", k_jumpSmallObstacles, Short, 10), Goal("DuckObstacles", k_duckSmallObstacles, Short, 10),
            Goal("HiddenRoutes", k_findHiddenRoutes, Long, 3), Goal("NoCoins", k_noCoinsDistance, Long, 300, true), Goal("TripOvers", k_tripOver, Short, 3)
        };

        // The prefabs that the goals' lists copy, out of the scene's sight as prefabs are.
        GameObject lPrefabs = new GameObject("Goals Prefabs");
        lPrefabs.SetActive(false);
        GameObject lCard = MissionCardPrefab(lPrefabs);

        // The goals end screen: the run's completed missions slide in as cards, then their points fly to the level's bar.
        GoalsEndScreen lGoalsEnd = pUIRoot.GetComponentInChildren<GoalsEndScreen>(true);
        MissionGroupDisplay lCompleted = (MissionGroupDisplay)Get(lGoalsEnd, "m_CompletedDisplay");
        Set(lCompleted, "m_MissionCardTemplate", lCard);
        Set(lCompleted, "m_Spacing", 110);
        TweenPosition lSlide = lCompleted.gameObject.AddComponent<TweenPosition>();
        lSlide.enabled = false;
        lSlide.onFinished.Add(new EventDelegate(lGoalsEnd, "IntroComplete"));
        // Its page of the active missions slides in once the points have flown; the level's bar stays in sight.
        Component lActive = (Component)Get(lGoalsEnd, "m_MissionPage");
        lActive.transform.parent = ((Component)Get(lGoalsEnd, "m_ActiveMissionsTween")).transform;
        MissionList(lActive, lCard, lCompleted.transform.parent);

        // The goals menu: a wheel of pages, each a window that the wheel's item of its name opens.
        Component lGoals = pUIRoot.GetComponentInChildren<GoalsMenu>(true);
        Transform lGoalsPanel = lGoals.transform.Find("InnerGoalsMenu");
        string[] lPages = { "Missions", "DailyChallenge", "WeeklyHunt", "DailyEvent" };
        Children(((FFGridWrap)Get(lGoals, "m_WheelGrid")).gameObject, lPages);
        Component lMissions = Child(lGoalsPanel.gameObject, "Missions", typeof(GameController).Assembly.GetType("MissionsPage"), true);
        MissionList(lMissions, lCard, lMissions.transform);
        Set(lMissions, "m_AllowSkip", true);
        Child(lGoalsPanel.gameObject, "DailyChallenge", typeof(DailyChallengePage), true);
        pUIRoot.transform.Find("WeeklyHunt").parent = lGoalsPanel;
        pUIRoot.transform.Find("DailyEvent").parent = lGoalsPanel;
        Set(lGoals, "m_ChildScreens", lPages.Select(lPage => lGoalsPanel.Find(lPage).gameObject.AddComponent<FFWindow>()).ToArray());

        // The daily word: the days' rewards, its page in the goals menu with a tile for each day, its end screen, the pause
        // menu's letters; the challenges' rewards are checked after the first run of a session.
        GameObject.Find("GameController").GetComponent<GameController>().dailyRewards = Enumerable.Range(1, 5).Select(i => new GameController.DailyBonusRewards { quantity = 250 * i }).ToArray();
        DailyChallengePage lDaily = lGoalsPanel.GetComponentInChildren<DailyChallengePage>(true);
        WordDisplay((Component)Get(lDaily, "m_WordDisplay"));
        for (int i = 1; i <= 5; i++)
        {
            Child(lDaily.gameObject, "Day" + i + " Block", typeof(DailyChallengeTile));
        }
        DailyChallengeEndScreen lDailyEnd = pUIRoot.GetComponentInChildren<DailyChallengeEndScreen>(true);
        Object.DestroyImmediate(((Component)Get(lDailyEnd, "m_ChallengeScreen")).gameObject);
        Set(lDailyEnd, "m_ChallengeScreen", lDaily);
        WordDisplay((Component)Get(lDailyEnd, "m_WordDisplay"));
        Counter((BlurCounter)Get(lDailyEnd, "m_CoinCounter"));
        // Its popup, shown once the word is complete, holds the reward and the buttons to collect it and to double it.
        GameObject lDailyPopup = (GameObject)Get(lDailyEnd, "m_CompletePopup");
        foreach (string lPart in new[] { "m_CollectButton", "m_DoubleButton", "m_Coin", "m_MysteryBox" })
        {
            ((GameObject)Get(lDailyEnd, lPart)).transform.parent = lDailyPopup.transform;
        }
        ((Component)Get(lDailyEnd, "m_CoinCounter")).transform.parent = lDailyPopup.transform;
        ((GameObject)Get(lDailyEnd, "m_CollectButton")).AddComponent<UIButton>().onClick.Add(new EventDelegate(lDailyEnd, "Collect"));
        ((GameObject)Get(lDailyEnd, "m_DoubleButton")).AddComponent<UIButton>().onClick.Add(new EventDelegate(lDailyEnd, "Double"));
        WordDisplay((Component)Get(pUIRoot.GetComponentInChildren<PauseMenu>(true), "m_DailyWord"));
        GameObject.Find("ChallengeManager").GetComponent<ChallengeManager>().m_CanShowRewards = true;
        ChallengeRewardScreen lRewards = Child(pUIRoot, "Reward", typeof(UIPanel)).gameObject.AddComponent<ChallengeRewardScreen>();
        lRewards.m_RewardTileTemplate = Child(lPrefabs, "RewardTile", typeof(ChallengeRewardTile)).gameObject;
        Widgets(lRewards, true);
        lRewards.m_RewardsGrid.transform.parent = Child(lRewards.gameObject, "ScrollView", typeof(UIScrollView)).transform;
        foreach (string lTotal in new[] { "Coins", "Gems", "Boards", "Boosts" })
        {
            Child(lRewards.gameObject, "ManagedLabel RewardTotal " + lTotal, typeof(UILabel));
        }

        // The weekly hunt: three weeks from a Monday, each with its prize for the week's tokens; its grand prize, the celebrity
        // scoop, a pack of the store, with the page's lines for it won and not yet; the tile for each week of its pages (in the
        // goals menu and on its end screen).
        WeeklyHuntManager lHunt = GameObject.Find("WeeklyHuntManager").GetComponent<WeeklyHuntManager>();
        lHunt.m_huntData = new[] { Prize("MysteryBox_Coin", "Icon_Graphic_Coin", 10, 500), Prize("MysteryBox_Board", "Icon_Graphic_Skateboard", 15, 3), Prize("Gem", "Icon_Graphic_Gem", 20, 5) };
        Set(lHunt, "HuntStartDateWorld", new DateTimeProperty(HuntStart()));
        ScoopPrizeData lScoop = new ScoopPrizeData { ItemName = "CelebrityScoop", ProductCategory = "BoostIAP", IsOutfit = true };
        Set(lScoop, "m_AvailableLocalization", LocalisationEnum.Celebrity_Scoop_Objective);
        Set(lScoop, "m_UnlockedLocalization", LocalisationEnum.You_Have_Won);
        Set(lHunt, "m_ScoopPrize", lScoop);
        Component lTile = Child(lPrefabs, "Weekly_Hunt_Tile", typeof(WeeklyHuntTile));
        Widgets(lTile, true);
        HuntPage(lGoalsPanel.GetComponentInChildren<WeeklyHuntPage>(true), lTile.gameObject);
        // The hunt's end screen: a hunt page of its own, whose bars fill before its prize popup, hidden until a prize is due,
        // holds the week's prize (its sprite and count) and the grand prize layouts.
        CelebrityScoopEndFlow lHuntEnd = pUIRoot.GetComponentInChildren<CelebrityScoopEndFlow>(true);
        HuntPage((WeeklyHuntPage)Child(lHuntEnd.transform.Find("InnerScoopEndFlow").gameObject, "WeeklyHunt", typeof(WeeklyHuntPage)), lTile.gameObject);
        GameObject lPopup = (GameObject)Get(lHuntEnd, "m_WeeklyPopup");
        lPopup.SetActive(false);
        foreach (string lLayout in new[] { "m_StandardLayout", "m_GrandPrizeLayout" })
        {
            ((GameObject)Get(lHuntEnd, lLayout)).transform.parent = lPopup.transform;
        }
        foreach (string lPrize in new[] { "m_WeeklyPrizeSprite", "m_WeeklyPrizeLabel" })
        {
            ((Component)Get(lHuntEnd, lPrize)).transform.parent = ((GameObject)Get(lHuntEnd, "m_StandardLayout")).transform;
        }

        // The daily event page's layouts: one picture, or a row of them.
        DailyEventPage lEvent = lGoalsPanel.GetComponentInChildren<DailyEventPage>(true);
        Widgets(lEvent.layoutRootSprite);
        Widgets(lEvent.layoutRootTexture);
        lEvent.layoutRootMultiSprite.layoutSprites = Enumerable.Range(0, 4).Select(i => (UISprite)Child(lEvent.layoutRootMultiSprite.gameObject, "Sprite" + i, typeof(UISprite))).ToArray();
        lEvent.layoutRootMultiTexture.layoutTextures = Enumerable.Range(0, 3).Select(i => (UITexture)Child(lEvent.layoutRootMultiTexture.gameObject, "Texture" + i, typeof(UITexture))).ToArray();

        // Last week's top run: its score counts up, then the troll shows the medal.
        TopRunResults lTopRun = pUIRoot.GetComponentInChildren<TopRunResults>(true);
        Counter((BlurCounter)Get(lTopRun, "m_ScoreLabel"));
        foreach (string lFocal in new[] { "m_FocalControllerRonaldo", "m_FocalControllerMiderel" })
        {
            GameObject lTweened = ((Transform)Get(lTopRun, lFocal)).gameObject;
            lTweened.AddComponent<TweenScale>();
            lTweened.AddComponent<TweenPosition>().onFinished.Add(new EventDelegate(lTopRun, "CharacterTransitionComplete"));
        }
    }

    // A week's prize of the hunt (coins, skateboards or gems), for its number of tokens.
    private static WeeklyHuntData Prize(string pId, string pSprite, int pTokens, int pQuantity)
    {
        return new WeeklyHuntData { m_Id = pId, m_atlasSprite = pSprite, m_tokenQuantity = pTokens, m_rewardQuantity = pQuantity };
    }

    // A page of the hunt: its tiles copy the tile, the labels of the pack's price, the buttons for the prize won (to collect,
    // then its prizes) and its line in the group shown once it is won; the line for the prize not yet won and the hunt's progress
    // bar and text in the group shown while the hunt runs.
    private static void HuntPage(WeeklyHuntPage pPage, GameObject pTile)
    {
        Widgets(pPage, true);
        Set(pPage, "m_TileTemplate", pTile);
        pPage.m_price = new[] { "Price", "PriceOutfit" }.Select(lPrice => (PriceRewardLabel)Child(pPage.gameObject, lPrice, typeof(PriceRewardLabel))).ToArray();
        foreach (string lButton in new[] { "m_OutfitWonCollect", "m_OutfitWonPrizes" })
        {
            ((GameObject)Get(pPage, lButton)).transform.parent = pPage.outiftAvailable.transform;
        }
        ((UILabel)Get(pPage, "m_CompleteLabel")).transform.parent = pPage.outiftAvailable.transform;
        foreach (Component lPart in new Component[] { (UILabel)Get(pPage, "m_AvailableLabel"), pPage.m_overallProgressBar, pPage.m_overallProgressText })
        {
            lPart.transform.parent = pPage.huntInProgress.transform;
        }
    }

    // The hunt that runs now: hunts of three weeks follow each other from Monday 7 December 2026.
    private static System.DateTime HuntStart()
    {
        System.DateTime lFirst = new System.DateTime(2026, 12, 7);
        return lFirst.AddDays(System.Math.Floor((System.DateTime.UtcNow - lFirst).TotalDays / 21) * 21);
    }

    // A counter that counts up to a score, with its labels (shown whole, faded while counting) and the sound of counting.
    private static void Counter(BlurCounter pCounter)
    {
        Widgets(pCounter);
        Set(pCounter, "m_AlphaNormal", 1f);
        Set(pCounter, "m_AlphaCounting", 0.5f);
        ((AudioSource)Get(pCounter, "m_ScoreCountStart")).clip = new AudioClip();
    }

    // The letters of the daily word: a table, the letter that it copies (grey, then gold once picked up), and the region that
    // the word fits.
    private static void WordDisplay(Component pDisplay)
    {
        Widgets(pDisplay);
        ((UIWidget)Get(pDisplay, "m_RegionWidget")).width = 600;
        foreach (string lState in new[] { "Uncollected", "Collected" })
        {
            UILabel lLetter = (UILabel)Child((GameObject)Get(pDisplay, "m_LetterTemplate"), lState, typeof(UILabel));
            lLetter.width = 60;
            lLetter.gameObject.AddComponent<TweenAlpha>();
            lLetter.gameObject.AddComponent<TweenScale>();
        }
    }

    // A mission of the pool: what it counts, up to its target, in one run or over several; a rare one's gems.
    private static Mission Goal(string pName, Mission.EObjectiveType pType, Mission.EMissionType pKind, int pTarget, bool pOneRun = false, int pGems = 0,
        ePickups pPickup = ePickups.Coin)
    {
        return new Mission { m_Name = pName, m_ObjectiveType = pType, m_MissionType = pKind, m_ScalingTarget = new[] { pTarget }, m_Param2 = (int)pPickup,
            m_MissionLength = pOneRun ? Mission.EMissionLength.k_oneSession : Mission.EMissionLength.k_multipleSessions,
            m_Bonus = pGems > 0 ? Mission.EMissionBonus.Gems : Mission.EMissionBonus.None, m_BonusCount = pGems };
    }

    // A mission card: its goal, progress bar and up to three point balls, and the gem corner of a rare mission. A ball and
    // the gem are what flies to the level's bar, each a sprite first.
    private static GameObject MissionCardPrefab(GameObject pPrefabs)
    {
        GameObject lCard = Child(pPrefabs, "MissionCard", typeof(UIPanel)).gameObject;
        MissionCard lScript = lCard.AddComponent<MissionCard>();
        Widgets(lScript, true);
        Widgets((Component)Get(lScript, "m_ProgressBar"));
        Transform lBalls = ((UIGrid)Get(lScript, "m_BallGrid")).transform;
        for (int i = 0; i < 3; i++)
        {
            GameObject lAnchor = new GameObject("BallAnchor");
            lAnchor.transform.parent = Child(lBalls.gameObject, "Ball" + i, typeof(UIWidget)).transform;
            PointBall(lAnchor);
        }
        PointBall((GameObject)Get(lScript, "m_RareCorner"));
        return lCard;
    }

    // What flies to the level's bar: a sprite, and the tweens that move it.
    private static void PointBall(GameObject pBall)
    {
        Child(pBall, "Sprite", typeof(UISprite));
        Widgets(pBall.AddComponent<MissionPointBall>());
    }

    // A page of the mission groups: a list of cards for each group, the level's label and its bar of points.
    private static void MissionList(Component pPage, GameObject pCard, Transform pLevelParent)
    {
        Widgets(pPage, true, pLevelParent);
        Set(pPage, "m_CardGroups", Enumerable.Range(0, 3).Select(i =>
        {
            MissionGroupDisplay lGroup = new GameObject("Group" + i).AddComponent<MissionGroupDisplay>();
            lGroup.transform.parent = pPage.transform;
            Set(lGroup, "m_MissionCardTemplate", pCard);
            Set(lGroup, "m_VisibleLimit", 3);
            Set(lGroup, "m_Spacing", 110);
            return lGroup;
        }).ToArray());
        Component lProgress = (Component)Get(pPage, "m_SegmentProgress");
        Widgets(lProgress);
        ((GameObject)Get(lProgress, "m_SegmentTemplate")).AddComponent<UISprite>();
    }
}

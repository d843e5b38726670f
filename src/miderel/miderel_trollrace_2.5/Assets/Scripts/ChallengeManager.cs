using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvneDor;
using CodeStage.AntiCheat.ObscuredTypes;
using EvneDor.MiderelTrollRace2;
using EvneDor.MiderelTrollRace2.Leaderboard;
using MiniJSON;
using EvneDor.MiderelTrollRace2.Challenge;
using EvneDor.MiderelTrollRace2.FriendChallenge;
using EvneDor.MiderelTrollRace2.EventChallengeLeaderboards;

//Contains and manages all event, daily and friend challenges for the game, including leaderboard exchanges.  Can also update stats and determine
//if an existing challenge is met, as well as generate the reward.
public class ChallengeManager : SingletonMonoBehaviour<ChallengeManager>
{
    //General constants
    public const string HAS_INITIALIZED_LOCAL_CACHE = "Cache_HasChallengeCacheInitialzed";
    public const string CACHED_EVENT_CHALLENGES_KEY = "Cache_EventChallenges";              //local cache for event challenge data
    public const string CACHED_DAILY_CHALLENGES_KEY = "Cache_DailyChallenges";              //local cache for daily challenge data
    public const string LAST_PLAYED_TICKS_KEY = "LastPlayed_Ticks";
    public const string DAILY_CHALLENGE_INDEX_KEY = "DailyChallenge_CurrentIndex";
    public const string CHALLENGE_BEST_PREFIX = "Challenge_Best_";

    //Not currently used.
    private const string INIT_EVENT_CACHE = "Cache_EventChallenges";
    private const string INIT_DAILY_CACHE = "Cache_DailyChallenges";

    public const int COIN_BAG_THRESHOLD = 2147483647;

    //Types of challenges, in order of priority when determining score
    public enum ChallengeType
    {
        Daily,
        Event,
        Friend
    };

    //available rewards 
    public enum ChallengeRewardType
    {
        Gems,
        Coins,
        Skateboards,
        Boosts,
    }

    //goals available
    public enum ChallengeGoalType
    {
        Score,
        Coins,
        Distance,
        Grind,
        Trains ,
        Air,
        Boards,
        Powerup,
        Sculla,
        Pipes,
        Obstacles,
    }

    public enum EventReward
    {
        Bronze,
        Silver,
        Gold,
    }

    private bool m_Initialised = false;
    [HideInInspector]
    public bool m_CanShowRewards;

    public List<SelnorelChallengeBasic> EventChallenges { get { return m_EventChallenges; } }
    public List<SelnorelChallengeBasic> DailyChallenges { get { return m_DailyChallenges; } }
    public List<FriendChallenge> FriendChallenges { get { return m_FriendChallenges; } }
    public FriendChallenge ActiveFriendChallenge { get { return m_ActiveFriendChallenge; } }
    public ObscuredInt DailyChallengeIndex { get; private set; }

    private AuthenticatedFuzzNetter m_Fuzznet;

    //maintaing lists of challenges
    private List<SelnorelChallengeBasic> m_EventChallenges;
    private List<SelnorelChallengeBasic> m_DailyChallenges;
    private List<FriendChallenge> m_FriendChallenges;
    private FriendChallenge m_ActiveFriendChallenge;
    private bool m_NeedToResetDailyStats;
    private List<string>[] m_ChallengedIdentifiers = new List<string>[Enum.GetNames(typeof(LeaderboardType)).Length];

    private static Texture2D m_StaticTempTexture;

    /// <summary>
    /// Gets the stats.
    /// </summary>
    /// <value>
    /// The stats.
    /// </value>
    public ChallengeStats Stats { get; private set; }

    //Initialise the challenges.  First retrieve collections from cache (required to attempt to restore states),
    //if this is the first time the player plays then ask for these from the server - wait until connected if necessary!
    private void Start()
    {
        m_EventChallenges = new List<SelnorelChallengeBasic>();
        m_DailyChallenges = new List<SelnorelChallengeBasic>();
        m_FriendChallenges = new List<FriendChallenge>();

        bool hasInitialised = false;
        SingletonMonoBehaviour<User>.Instance.GetSetting(HAS_INITIALIZED_LOCAL_CACHE, out hasInitialised);

        if (!hasInitialised)
        {
            Debug.LogWarning("First Run, initializing events from file cache.");
            _InitFromFileCache();
        }
        else
        {

            Debug.LogWarning("Attempting to load challenges from player prefs cache.");
            ChallengeResponse response = _GetCachedResponse(CACHED_EVENT_CHALLENGES_KEY);
            if(response != null)
            {
                m_EventChallenges = new List<SelnorelChallengeBasic>(response.m_Challenges);
            }
            else
            {
                Debug.LogWarning("Unable to locate cache for challenge key: " + CACHED_EVENT_CHALLENGES_KEY);
            }
            response = null;

            response = _GetCachedResponse(CACHED_DAILY_CHALLENGES_KEY);
            if (response != null && m_DailyChallenges.Count == 0)
            {
                m_DailyChallenges = new List<SelnorelChallengeBasic>(response.m_Challenges);
            }
            else
            {
                Debug.LogWarning("Unable to locate cache for challenge key: " + CACHED_DAILY_CHALLENGES_KEY);
                _InitFromFileCache();
            }
        }

        Stats = new ChallengeStats();

        if (m_NeedToResetDailyStats)
        {
            Stats.ResetDailyStats();
            m_NeedToResetDailyStats = false;
        }

        StartCoroutine(_DelayNetworkInit());
        m_Initialised = true;

        SingletonMonoBehaviour<GameController>.Instance.PauseCallback += ApplicationPause;
    }

    private void ApplicationPause(bool pauseState)
    {
        if (!pauseState && m_Initialised)
        {
        }
    }


    /// <summary>
    /// Gets the summary based on the reward level.  Currently used to determine reward text displayed at different bonus levels, base challenge 
    /// summary string must containe a "#" character which will be replaced with the correct reward level integer from the challenge.
    /// </summary>
    /// <returns>The summary.</returns>
    /// <param name="lChallenge">Event challenge template data.</param>
    /// <param name="lRewardLevel">Bronze, Silver or Gold</param>
    public string GetSummary(SelnorelEventChallenge lChallenge, EventReward lRewardLevel)
    {
        switch (lRewardLevel)
        {
            case EventReward.Bronze:
                return _GetSummaryString(lChallenge).Replace("#", lChallenge.m_TargetValueBronze.ToString());

            case EventReward.Silver:
                return _GetSummaryString(lChallenge).Replace("#", lChallenge.m_TargetValueSilver.ToString());

            case EventReward.Gold:
                return _GetSummaryString(lChallenge).Replace("#", lChallenge.m_TargetValue.ToString());
        }

        return _GetSummaryString(lChallenge);
    }

    public string GetSummary(SelnorelChallengeDaily lChallenge)
    {
        string summary = _GetSummaryString(lChallenge);
        summary = summary.Replace("#", lChallenge.m_TargetValue.ToString());
        return summary;
    }

    private string _GetSummaryString(SelnorelChallengeBasic lChallenge)
    {
        switch ((ChallengeGoalType)Enum.Parse(typeof(ChallengeGoalType), lChallenge.m_GoalType))
        {
            case ChallengeGoalType.Score:
                return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.ChallengeSummary_Score.ToString());
            case ChallengeGoalType.Coins:
                return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.ChallengeSummary_Coins.ToString());
            case ChallengeGoalType.Distance:
                return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.ChallengeSummary_Distance.ToString());
            case ChallengeGoalType.Trains:
                return "NEED_TRAINS_SUMMARY";
            case ChallengeGoalType.Air:
                return "NEED_AIR_SUMMARY";
            case ChallengeGoalType.Grind:
                return "NEED_GRIND_SUMMAY";
            case ChallengeGoalType.Boards:
                return "NEED_BOARDS_SUMMARY";
            case ChallengeGoalType.Powerup:
                return "NEED_POWERUP_SUMMARY";
            case ChallengeGoalType.Sculla:
                return "NEED_SCULLA_SUMMARY";
            case ChallengeGoalType.Pipes:
                return "NEED_PIPES_SUMMARY";
            case ChallengeGoalType.Obstacles:
                return "NEED_OBSTACLE_SUMMAY";
            default:
                return "NO_SUMMARY";
        }
    }
        
    #region Accessors to service instance data

    public int GetEventChallengeIndexByID(int lChallengeID)
    {
        return _GetChallengeIndexByID(lChallengeID, m_EventChallenges);
    }

    public SelnorelChallengeBasic GetEventChallengeByID(int lChallengeID)
    {
        return _GetChallengeByID(lChallengeID, m_EventChallenges);
    }

    private SelnorelChallengeBasic _GetChallengeByID(int lChallengeID, List<SelnorelChallengeBasic> lCollection)
    {
        int index = _GetChallengeIndexByID(lChallengeID, lCollection);
        return index != -1 ? lCollection[index] : null;
    }

    private int _GetChallengeIndexByID(int lChallengeID, List<SelnorelChallengeBasic> lCollection)
    {
        for (int i = 0; i < lCollection.Count; ++i)
        {
            if (lCollection[i].m_ChallengeID == lChallengeID)
            {
                return i;
            }
        }

        return -1;
    }
    
    #endregion

    // wait until the network (FuzzNet GameController) is initialised and a connection open, 
    private IEnumerator _DelayNetworkInit()
    {
        while (ConnectivityMonitor.Primary == null || 
               ConnectivityMonitor.Primary.CurrentlyOnline == false ||
               SingletonMonoBehaviour<GameController>.Instance.selnoRelter == null)
        {
            yield return null;
        }

        {
            m_Fuzznet = SingletonMonoBehaviour<GameController>.Instance.selnoRelter;
        }
    }
        
    /// <summary>
    /// Attempt to retrieve and sync Friend challenge data when connected.  Note that friend challenges are nontransferrable, and are of a lower priority
    /// than event/daily and will not replace them upon achievement.
    /// </summary>
    public void RequestFriendChallenges(Action<List<FriendChallenge>> lCallback = null)
    {
        //Check connection
        if (m_Fuzznet != null)
        {
            var request = new GetFriendChallenges();
            request.fuzznetRequestCompleteCallback = lRequest =>
            {
                if (lRequest.fuzznetError != null)
                {
                    Debug.LogError(lRequest.fuzznetError.message);
                }
                else
                {
                    var lResponse = lRequest.fuzznetResponse as GetFriendChallengesResponse;
                    if (lResponse != null)
                    {
                        if (lResponse.FriendChallenges != null)
                        {
                            m_FriendChallenges = new List<FriendChallenge>(lResponse.FriendChallenges);
                        }

                        if (lCallback != null)
                        {
                            lCallback(m_FriendChallenges);
                        }
                    }
                }
            };

            m_Fuzznet.Send(request);
        }
        else
        {
            //Notify UI of no challenges available on file
            if (lCallback != null)
            {
                lCallback(m_FriendChallenges);
            }
        }
    }

    /// <summary>
    /// Attempt to retrieve and sync Event Challenge data when connected.  Note that these challenges are of the highest priority, 
    /// meaning all stats will be calculated against the current event(s) running.
    /// </summary>
    public void RequestEventChallenges(Action<List<SelnorelChallengeBasic>> lCallback = null)
    {
        if (m_Fuzznet != null)
        {
            var request = new EventChallengeRequest();
            request.fuzznetRequestCompleteCallback = lRequest =>
            {
                if (lRequest.fuzznetError != null)
                {
                    Debug.LogError(lRequest.fuzznetError.message);
                }
                else
                {
                    var lResponse = lRequest.fuzznetResponse as ChallengeResponse;

                    if (lResponse.m_Challenges != null)
                    {
                        for (int i = 0; i < lResponse.m_Challenges.Length; ++i)
                        {
                            if (lResponse.m_Challenges[i] != null)
                            {
                                int currentChallengeIndex = _GetChallengeIndexByID(lResponse.m_Challenges[i].m_ChallengeID, m_EventChallenges);
                                if (currentChallengeIndex > -1)
                                {
                                    //Keep existing challenge instance information, and re-evalutate local stat count (is this required?)
                                    var old = m_EventChallenges[currentChallengeIndex] as SelnorelEventChallenge;
                                    var lChallenge = lResponse.m_Challenges[i] as SelnorelEventChallenge;

                                    lChallenge.m_BronzeReward.m_IsCollected = old.m_BronzeReward.m_IsCollected;
                                    lChallenge.m_SilverReward.m_IsCollected = old.m_SilverReward.m_IsCollected;
                                    lChallenge.m_GoldReward.m_IsCollected = old.m_GoldReward.m_IsCollected;
                                    lChallenge.m_IsBronzeComplete = old.m_IsBronzeComplete;
                                    lChallenge.m_IsSilverComplete = old.m_IsSilverComplete;
                                    lChallenge.m_IsComplete = old.m_IsComplete;
                                    old.FreeThumbnail();

                                    m_EventChallenges[currentChallengeIndex] = lChallenge; 
                                }
                                else
                                {
                                    //This is a brand new challenge event, hook it up and evaluate stats
                                    m_EventChallenges.Add(lResponse.m_Challenges[i]);
                                }
                            }
                        }

                        _CacheChallenges(m_EventChallenges.ToArray(), CACHED_EVENT_CHALLENGES_KEY);
                    }
                }

                if (lCallback != null)
                {
                    lCallback(m_EventChallenges);
                }
            };

            m_Fuzznet.Send(request);
        }
        else
        {
            //early out, just return what we've got
            if (lCallback != null)
            {
                lCallback(m_EventChallenges);
            }
        }
    }

    public void GetEventChallengeThumbnail(SelnorelEventChallenge lChallenge, Action<Texture2D> lCallback)
    {
        if(lCallback != null)
        {
            StartCoroutine(_LoadEventChallengeThumbnail(lChallenge, lCallback));
        }
        else
        {
            Debug.LogError("Unable to load event challenge thumbnail, must provide a callback method.");
        }
    }

    private IEnumerator _LoadEventChallengeThumbnail(SelnorelEventChallenge lChallenge, Action<Texture2D> lCallback)
    {
        yield return null;

        if (lChallenge != null && !string.IsNullOrEmpty(lChallenge.m_ImageURL))
        {
            if (lChallenge.m_CachedThumbnail != null)
            {
                lCallback(lChallenge.m_CachedThumbnail);
            }
            else
            {
                WWW getImageWWW = new WWW(lChallenge.m_ImageURL);

                yield return getImageWWW;

                if (!string.IsNullOrEmpty(getImageWWW.error))
                {
                    MoonBug.Log("[UI] Error downloading image at url:" + lChallenge.m_ImageURL + "  error: " + getImageWWW.error, false);
                }
                else
                {
                    m_StaticTempTexture = getImageWWW.textureNonReadable;
                    m_StaticTempTexture.name = "www_image_" + lChallenge.m_ChallengeName;

                    Texture2D profilePictureTexture = new Texture2D(m_StaticTempTexture.width, m_StaticTempTexture.height, TextureFormat.RGB565, false);
                    profilePictureTexture.name = "ProfilePic_" + lChallenge.m_ChallengeName;

                    getImageWWW.LoadImageIntoTexture(profilePictureTexture);
                    lChallenge.m_CachedThumbnail = profilePictureTexture;
                    lCallback(profilePictureTexture);

                    DestroyImmediate(m_StaticTempTexture);
                }

                getImageWWW.Dispose();
                getImageWWW = null;
            }
        }
        else
        {
            Debug.LogWarning("Attempting to load challenge thumbnail: EventImages/EventImage_" + lChallenge.m_GoalType);

            //Resort to Resources, in case we need internal data only
            Texture2D lTempImage = Resources.Load<Texture2D>("EventImages/EventImage_" + lChallenge.m_GoalType);

            if (lTempImage == null)
            {
                lTempImage = Resources.Load<Texture2D>("EventImages/EventImage_Trains");
            }
         
            lCallback(lTempImage);
        }
    }

    public void SaveChallengeCache()
    {
        _CacheChallenges(m_EventChallenges.ToArray(), CACHED_EVENT_CHALLENGES_KEY);
    }

   	private void _ClearCachedEvents(string lCacheKey) 
    {
        SingletonMonoBehaviour<User>.Instance.ClearSetting(lCacheKey);
    }

    //Cache a response (of challenge IDs) to local file store.  Used to determine which stats have met a challenge 
    private void _CacheChallenges(SelnorelChallengeBasic[] lChallenges, string lCacheKey)
    {
        Debug.Log("[ChallengeManager] Caching response for challenge key '" + lCacheKey);
        ChallengeResponse lResponse = new ChallengeResponse();
        lResponse.m_Challenges = lChallenges;

        string summaryTest = lResponse.Serialise();

        SingletonMonoBehaviour<User>.Instance.SetSetting(lCacheKey, summaryTest);
    }

    //Retrieve a cached response from local file store.
    private ChallengeResponse _GetCachedResponse(string lCacheKey)
    {
        Debug.Log("[ChallengeManager] Loading local cache for challenge key '" + lCacheKey + "'");

        string jsonString = "";
        if (SingletonMonoBehaviour<User>.Instance.GetSetting(lCacheKey, out jsonString))
        {
            var deserialised = Json.Deserialize(jsonString) as Dictionary<string, object>;
            var lResponse = new ChallengeResponse();

            try
            {
                lResponse.Deserialise(deserialised);
            }
            catch (Exception lException)
            {
                Debug.LogWarning("Error deserializing data from response. likely key not found, this will be remedied with the safer deserialize soon. \n" + lException.Message);
                return null;
            }

            return lResponse;
        }

        return null;
    }

    //Retrieve client stored data defining challenges and store in player prefs as cache.  This enables initial sync with the game to take place without
    //the need to obtain from fuznet - addresses client logic such as attempting friend challenges on first run.
    private void _InitFromFileCache()
    {
        var dailySummary = CacheManager.Instance.LoadCachedFile(CACHED_DAILY_CHALLENGES_KEY);
        
        if(dailySummary != null)
        {
            var deserialised = Json.Deserialize(dailySummary.text) as Dictionary<string, object>;
            var lResponse = new ChallengeResponse();

            lResponse.Deserialise(deserialised);

            m_DailyChallenges = new List<SelnorelChallengeBasic>(lResponse.m_Challenges);
            Debug.LogError("Caching Daily Challenges from init from file cache.");
            _CacheChallenges(m_DailyChallenges.ToArray(), CACHED_DAILY_CHALLENGES_KEY);
        }

        SingletonMonoBehaviour<User>.Instance.SetSetting(HAS_INITIALIZED_LOCAL_CACHE, true);
        Debug.LogWarning("Challenge Cache initialzed from file store.");
    }

    /// <summary>
    /// Checks the stats for rewards.  This method is used to determine if the current run - or daily stats - have allowed the player to attain an 
    /// event/daily challenge.  Friend Challenges are checked separately as they are of lower priority.
    /// </summary>
    public void CheckStatsForRewards()
    {
        var lRewardsList = new List<ChallengeRewardTile.DataPack>();

        //Cache and determine all current data
        if (m_ActiveFriendChallenge != null && ConnectivityMonitor.Primary.CurrentlyOnline)
        {
            LeaderboardType lType = (LeaderboardType)Enum.Parse(typeof(LeaderboardType), m_ActiveFriendChallenge.LeaderboardType);
            bool didWin = false;
            string winString = "";
            int submissionScore = 0;

            switch (lType)
            {
                case LeaderboardType.BestCoins:
                    submissionScore = (int)SingletonMonoBehaviour<UI>.Instance.m_Coins;
                    didWin = (int)SingletonMonoBehaviour<UI>.Instance.m_Coins > m_ActiveFriendChallenge.Result;
                    winString = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Challenge_ByBeatingCoins.ToString());
                    break;
                case LeaderboardType.BestDistance:
                    submissionScore = SingletonMonoBehaviour<UI>.Instance.m_Distance;
                    didWin = SingletonMonoBehaviour<UI>.Instance.m_Distance > m_ActiveFriendChallenge.Result;
                    winString = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Challenge_ByBeatingDistance.ToString());
                    break;
                case LeaderboardType.BestScore:
                    submissionScore = (int)SingletonMonoBehaviour<UI>.Instance.m_Score;
                    didWin = (int)SingletonMonoBehaviour<UI>.Instance.m_Score > m_ActiveFriendChallenge.Result;
                    winString = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Challenge_ByBeatingScore.ToString());
                    break;
            }

            if (didWin)
            {
                ChallengeRewardTile.DataPack lFriendReward = new ChallengeRewardTile.DataPack();
                lFriendReward.m_ChallengeName = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Challenge_Beat.ToString()) + " " + m_ActiveFriendChallenge.Challenger.DisplayName;
                lFriendReward.m_ChallengeSummary = winString;
                lFriendReward.m_WasFriendChallengeReward = true;
                lFriendReward.m_Reward = new SelnorelChallengeReward() { m_RewardType = ChallengeRewardType.Gems.ToString(), m_RewardValue = 1 };
                lRewardsList.Add(lFriendReward);
                m_ActiveFriendChallenge.State = ChallengeState.Attempted.ToString();
            }
            else
            {
                m_ActiveFriendChallenge.State = ChallengeState.Attempted.ToString();

                switch (lType)
                {
                    case LeaderboardType.BestCoins:
                        winString = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Challenge_FriendsFailedCoins.ToString());
                        break;
                    case LeaderboardType.BestDistance:
                        winString = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Challenge_FriendsFailedDistance.ToString());
                        break;
                    case LeaderboardType.BestScore:
                        winString = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Challenge_FriendsFailedScore.ToString());
                        break;
                }

                winString = winString.Replace("#", m_ActiveFriendChallenge.Challenger.DisplayName);
                UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Challenge_Beat.ToString()), winString, null, null);
            }

            // Submit the fact the leaderboard attempt has been completed to FuzzNet - this is required whether the friend challenge scores are beaten or not.
            var request = new CompleteFriendChallenge(m_ActiveFriendChallenge.ChallengeId, submissionScore);
            request.fuzznetRequestCompleteCallback = lRequest =>
            {
                return;
            };

            m_Fuzznet.Send(request);
        }

        SelnorelEventChallenge lEventChallenge = null;
        for (int i = 0; i < m_EventChallenges.Count; ++i)
        {
            lEventChallenge = m_EventChallenges[i] as SelnorelEventChallenge;

            //As we're looping anyway, take the opportunity to check the dates of event challenge, as they're also client side
            if (lEventChallenge != null && lEventChallenge.GetEndTime() > FuzzNetTime.UtcNow && lEventChallenge.GetStartTime() <= FuzzNetTime.UtcNow)
            {
                int lScore = GetStatScoreForChallenge(lEventChallenge, false);

                if (lEventChallenge.m_IsBronzeComplete == false && lScore >= lEventChallenge.m_TargetValueBronze)
                {
                    lRewardsList.Add(new ChallengeRewardTile.DataPack() { m_ChallengeName = lEventChallenge.m_ChallengeName, m_ChallengeSummary = GetSummary(lEventChallenge, EventReward.Bronze), m_Reward = lEventChallenge.m_BronzeReward });
                    lEventChallenge.m_IsBronzeComplete = true;
                }
                if (lEventChallenge.m_IsSilverComplete == false && lScore >= lEventChallenge.m_TargetValueSilver)
                {
                    lRewardsList.Add(new ChallengeRewardTile.DataPack() { m_ChallengeName = lEventChallenge.m_ChallengeName, m_ChallengeSummary = GetSummary(lEventChallenge, EventReward.Silver), m_Reward = lEventChallenge.m_SilverReward });
                    lEventChallenge.m_IsSilverComplete = true;
                }
                if (lEventChallenge.m_IsComplete == false && lScore >= lEventChallenge.m_TargetValue)
                {
                    lRewardsList.Add(new ChallengeRewardTile.DataPack() { m_ChallengeName = lEventChallenge.m_ChallengeName, m_ChallengeSummary = GetSummary(lEventChallenge, EventReward.Gold), m_Reward = lEventChallenge.m_GoldReward });
                    lEventChallenge.m_IsComplete = true;
                }

                m_EventChallenges[i] = lEventChallenge;

                //Check for and submit any leaderboard scores
                int lFinalScore = -1;
                switch ((ChallengeGoalType)Enum.Parse(typeof(ChallengeGoalType), lEventChallenge.m_GoalType))
                {
                    case ChallengeGoalType.Score:
                        lFinalScore = (int)SingletonMonoBehaviour<UI>.Instance.m_Score;
                        break;
                    case ChallengeGoalType.Coins:
                        lFinalScore = (int)SingletonMonoBehaviour<UI>.Instance.m_Coins;
                        break;
                    case ChallengeGoalType.Distance:
                        lFinalScore = SingletonMonoBehaviour<UI>.Instance.m_Distance;
                        break;
                }

                if (lFinalScore > 0)
                {
                    SubmitEntryToChallengeLeaderboard(lEventChallenge, lFinalScore);
                }
            }
        }

        Debug.Log("Checks complete, total rewards calculated as available: " + lRewardsList.Count);

        //Now ask the reward screen to display, it will remove duplicate challenges and clear if there is no valid data left.
        if (lRewardsList.Count > 0)
        {
            ChallengeRewardScreen.DisplayRewards(lRewardsList);
        }

        m_CanShowRewards = false;
    }

    //Called when a player dies, to reset stats for challenges deemed 'single run' only.
    public void ResetSingleRunStats()
    {
        for (int i = 0; i < m_EventChallenges.Count; ++i)
        {
            if (m_EventChallenges[i].m_InSingleRun == true)
            {
                Stats.RemoveChallenge(m_EventChallenges[i].m_ChallengeID.ToString());
            }
        }

        for (int i = 0; i < m_ChallengedIdentifiers.Length; ++i)
        {
            if (m_ChallengedIdentifiers[i] != null)
            {
                m_ChallengedIdentifiers[i].Clear();
            }
        }
    }

    //Called at midnight each day to clear daily challenge stats
    private void _ResetDailyStats()
    {
        if (Stats != null)
        {
            Stats.ResetDailyStats();
            return;
        }

        m_NeedToResetDailyStats = true;
    }

    /// <summary>
    /// Gets the stat score for the challenge.
    /// </summary>
    /// <returns>The stat score for the challenge.</returns>
    /// <param name="lChallenge">Challeneg to attempt</param>
    /// <param name="lIsDaily">Is the challeng a daily, or event?</param>
    public int GetStatScoreForChallenge(SelnorelChallengeBasic lChallenge, bool lIsDaily)
    {
        var lTargetDataKey = lIsDaily == true ? "DAILY" : "" + lChallenge.m_ChallengeID;
        int statValue = 0;

        if(GetChallengeCharacter(lChallenge) == GameController.Character.Any)
        {
            statValue = SingletonMonoBehaviour<ChallengeManager>.Instance.Stats.GetTotalStatValueForKeysContaining(lTargetDataKey, lChallenge.m_GoalType);
        }
        else
        {
            statValue = SingletonMonoBehaviour<ChallengeManager>.Instance.Stats.GetStatsValue(lTargetDataKey, lChallenge.m_GoalType + "_" + lChallenge.m_Character.ToString());
        }

        return statValue;
    }

    public void AddUserAsChallenged(LeaderboardType leaderboardType, string Identifier)
    {
        if(m_ChallengedIdentifiers[(int)leaderboardType] == null)
        {
            m_ChallengedIdentifiers[(int)leaderboardType] = new List<string>();
        }

        m_ChallengedIdentifiers[(int)leaderboardType].Add(Identifier);
    }

    public bool HasUserAlreadyBeenChallenged(LeaderboardType leaderboardType, string Identifier)
    {
        if (m_ChallengedIdentifiers[(int)leaderboardType] == null)
        {
            return false;
        }
        return m_ChallengedIdentifiers[(int)leaderboardType].Contains(Identifier);
    }

    //potential
    public void AttemptFriendChallenge(FriendChallenge lChallenge)
    {
    }

    //This is called if the player is online when attempting to submit a score.  There may be a scenario that the leaderboard was active when started the run, but became
    //disconnected - hence the need for this function to reattempt, utilising cached state data.
    public void ResubmitLeaderboardEntries()
    {
        SelnorelEventChallenge lEventChallenge = null;

        for (int i = 0; i < m_EventChallenges.Count; ++i)
        {
            lEventChallenge = m_EventChallenges[i] as SelnorelEventChallenge;

            //Check for and submit any leaderboard scores
            int lFinalScore = -1;
            switch ((ChallengeGoalType)Enum.Parse(typeof(ChallengeGoalType), lEventChallenge.m_GoalType))
            {
                case ChallengeGoalType.Score:
                    lFinalScore = (int)SingletonMonoBehaviour<UI>.Instance.m_Score;
                    break;
                case ChallengeGoalType.Coins:
                    lFinalScore = (int)SingletonMonoBehaviour<UI>.Instance.m_Coins;
                    break;
                case ChallengeGoalType.Distance:
                    lFinalScore = SingletonMonoBehaviour<UI>.Instance.m_Distance;
                    break;
            }

            if (lFinalScore > 0)
            {
                SubmitEntryToChallengeLeaderboard(lEventChallenge, lFinalScore, true);
            }
        }
    }

    public void RespondToFacebookLogout()
    {
        for (int i = 0; i < m_EventChallenges.Count; ++i)
        {
            SingletonMonoBehaviour<User>.Instance.ClearSetting(CHALLENGE_BEST_PREFIX + m_EventChallenges[i].m_ChallengeID);
        }

        m_FriendChallenges.Clear();
    }

    //Called when we're sure of the current alert count.
    public void UpdateAlertValue(int lOffset = 0)
    {
        int lAlertsCount = 0;

        for (int i = 0; i < m_EventChallenges.Count; ++i)
        {
            var evt = m_EventChallenges[i] as SelnorelEventChallenge;

            if (evt != null && evt.GetEndTime() <= FuzzNetTime.UtcNow)
            {
                ++lAlertsCount;
            }
        }

        _SetAlerts("MainMenu", lAlertsCount + lOffset);
        _SetAlerts("Result", lAlertsCount + lOffset);
    }

    private void _SetAlerts(string lMenuPage, int lAlertCount)
    {
        //Set the active status on the current Notifications spriteText, based on whether there are any expired event challienges
        var lBackground = SingletonMonoBehaviour<UI>.Instance.GetSprite("ManagedSprite " + lMenuPage + " Notifications");
        var lCounter = SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel " + lMenuPage + " Notifications");

        if (lBackground != null && lCounter != null)
        {
            if (lAlertCount > 0)
            {
                lBackground.gameObject.SetActive(true);
                lCounter.text = lAlertCount.ToString();
            }
            else
            {
                lBackground.gameObject.SetActive(false);
            }
        }
    }

    public void CollectReward(SelnorelChallengeReward lReward)
    {
        switch((ChallengeRewardType)Enum.Parse(typeof(ChallengeRewardType), lReward.m_RewardType))
        {
            case ChallengeRewardType.Boosts:
                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_BoostStart", lReward.m_RewardValue);
                break;
            case ChallengeRewardType.Coins:
                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Coins", lReward.m_RewardValue);
                break;
            case ChallengeRewardType.Gems:
                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Gems", lReward.m_RewardValue);
                break;
            case ChallengeRewardType.Skateboards:
                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_Skateboard", lReward.m_RewardValue);
                break;
        }

        lReward.m_IsCollected = true;

        SaveChallengeCache();
    }

    public void SubmitEntryToChallengeLeaderboard(SelnorelChallengeBasic lChallenge, int lResult, bool bypassPersonalBestCheck = false)
    {
        //First filter the submission by a locally cached personal best and only submit if the entry is a new best score.
        int personalBestScore = -1;

        string lBestScoreKey = CHALLENGE_BEST_PREFIX + lChallenge.m_ChallengeID;
        SingletonMonoBehaviour<User>.Instance.GetSetting(lBestScoreKey, out personalBestScore);

        if (lResult > personalBestScore || bypassPersonalBestCheck)
        {
            SingletonMonoBehaviour<User>.Instance.SetSetting(lBestScoreKey, lResult);

            //Send off new PB for leaderboard if available

            if (m_Fuzznet != null && ConnectivityMonitor.Primary.CurrentlyOnline)
            {
                var lRequest = new SubmitChallengeLeaderboardEntry() { ChallengeId = lChallenge.m_ChallengeID, Score = lResult };
                m_Fuzznet.Send(lRequest);
            }
        }
    }

    //Used to remove a challenge a player @max challenges or reached goal ahead of time;
    public void RemoveEventChallenge(SelnorelChallengeBasic lChallengeToRemove)
    {
        if (m_EventChallenges.Contains(lChallengeToRemove))
        {
            m_EventChallenges.Remove(lChallengeToRemove);
            if (lChallengeToRemove is SelnorelEventChallenge)
            {
                ((SelnorelEventChallenge)lChallengeToRemove).FreeThumbnail();
            }
        }

        SingletonMonoBehaviour<User>.Instance.ClearSetting(CHALLENGE_BEST_PREFIX + lChallengeToRemove.m_ChallengeID);

        SaveChallengeCache(); //make sure it's removed from cache
    }

    public GameController.Character GetChallengeCharacter(SelnorelChallengeBasic lChallenge)
    {
        try
        {
            return (GameController.Character)Enum.Parse(typeof(GameController.Character), lChallenge.m_Character);
        }
        catch(Exception e)
        {
            Debug.Log("Failed to convert challenge character specification '" + lChallenge.m_Character + "' to GameController.Character.\n" + e.Message);
            return GameController.Character.Any;
        }
    }

    //For mainmenu|result -> event tab, this method will add any extra score conditions to the string that would otherwise not show.  Eg. "score 300000 as Troll", or more likely
    //"score 4000 in a single run" 
    public string GetConditionalEventSummary(SelnorelEventChallenge lChallenge, bool lIncludeCharacterCondition = false)
    {
        var lSummary = lChallenge.m_ChallengeSummary;

        if (lChallenge.m_InSingleRun == true)
        {
            if (!lSummary.EndsWith("."))
            {
                lSummary += ".";
            }

            lSummary = lSummary + " " + SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Condition_SingleRun.ToString());
        }

        if(lIncludeCharacterCondition == true)
        {
            var lCharacter = GetChallengeCharacter(lChallenge);

            if(lCharacter != GameController.Character.Any)
            {
                if (!lSummary.EndsWith(".") && !lSummary.EndsWith(","))
                {
                    lSummary += ",";
                }

                lSummary = lSummary + " " + SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Condition_Character.ToString()).Replace("#", lCharacter.ToString()); 
            }
        }

        return lSummary;
    }
}

/*
 * Wraps an IAdManager created in Start and shows ads by named sector. Start wires plugin callbacks
 * and the game pause event, then a coroutine waits for GameController and PerformanceDetector
 * before initialising the manager with a level taken from device performance. DisplayAdvert is the
 * entry point: it applies a five-minute interstitial cooldown, records a start time for rewarded
 * sectors that CheckForRewardFailsafe reads later, may force one interstitial to fail when server
 * metadata asks, and otherwise calls showAd with the mapped sector name. Music is paused on
 * presentation of non-interstitial sectors and resumed in the completion wrapper.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BrivaRo.Adverts;
using AdPriority = EvneDor.AdPriority.AdPriority;

public class MiderelAdverts : SingletonMonoBehaviour<MiderelAdverts>
{
    public enum AdSector
    {
        INTERSTITIAL = 0,
        SAVE_ME = 1,
        START_BOOST = 2,
        MENU_OFFERS = 3,
        SKATEBOARD_OFFER = 4,
        WATERFALL = 5,
        DOUBLE_VIDEO = 6
    }
    /// <summary>
    /// Null until Start runs; every use below checks for null or tests the concrete type first.
    /// </summary>
    IAdManager _adManager;

    /// <summary>
    /// Set on each showAd call and read by the completion wrapper to decide whether to resume
    /// music. A second DisplayAdvert before the first completes overwrites it.
    /// </summary>
    private AdSector m_LastSector = AdSector.INTERSTITIAL;

    /// <summary>
    /// Set by _CustomMetaDataValidation and consumed by the next interstitial DisplayAdvert, which
    /// then reports NotReady once.
    /// </summary>
    private bool m_ForceFailInterstitial = false;
    private bool m_NeedToCheckInterstitialFlag = true;

    [SerializeField]
    private InterstitialBuletinPanel m_InterstitialPanel;

    /// <summary>
    /// Real time when a SAVE_ME or DOUBLE_VIDEO display began; CheckForRewardFailsafe measures from
    /// it and then resets it to 0.
    /// </summary>
    internal float RewardedStartTime;

    internal bool SaveMeWatched;

	/// <summary>
	/// True for the 300 seconds after an interstitial request while InterstitialTimer runs.
	/// </summary>
	bool _interstitialOnCooldown = false;
    /// <summary>
    /// True from the showAd call until the manager invokes its completion callback.
    /// </summary>
    public bool isTakeoverAdActive { get; private set; }

    private void Start()
    {
        _adManager = FuzzNetAdManager.CreateInstance(FuzzNetAdManager.LoggingMode.Silent);
        // Plain assignment replaces any earlier OnPluginCreated handler, whereas the next two
        // lines add handlers with +=.
        FuzzNetAdManager.OnPluginCreated = _OnProviderInit;
        FuzzNetAdManager.OnProcessServerFlags += _OnProcessServerFlags;
        FuzzNetAdManager.OnPresentSector += _OnAboutToShowSector;
        FuzzNetAdManager.CustomMetaDataValidationMethod = _CustomMetaDataValidation;
        SingletonMonoBehaviour<GameController>.Instance.PauseCallback += ApplicationPause;
        StartCoroutine(_DelayedInit());
    }

    private IEnumerator _DelayedInit()
    {
        while(SingletonMonoBehaviour<GameController>.Instance.selnoRelter == null
       		|| SingletonMonoBehaviour<PerformanceDetector>.Instance == null)
       	{
       		yield return null;
       	}

        if (_adManager is BrivaRo.Adverts.FuzzNetAdManager)
        {
            // UNKNOWN and HIGH map to 3, MEDIUM to 2 and LOW to 1. Any other value keeps 0.
            int fuzzLevel = 0;
            switch (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel)
            {
                case PerformanceDetector.PerformanceLevel.UNKNOWN:
                case PerformanceDetector.PerformanceLevel.HIGH:
                fuzzLevel=3;
                break;

                case PerformanceDetector.PerformanceLevel.MEDIUM:
                fuzzLevel=2;
                break;

                case PerformanceDetector.PerformanceLevel.LOW:
                fuzzLevel=1;
                break;
            }
            
            FuzzNetAdManager.Instance.Init(SingletonMonoBehaviour<GameController>.Instance.selnoRelter, "1.2.0.286", fuzzLevel);
        }
        else
        {
            DebugLog("[Advert] AdManager is not a FuzzNetAdManager");
        }

        DebugLog("Waiting for MessageManager.Instance");
        while(MessageManager.Instance == null)
        {
            yield return null;
        }
    }

    private void Update()
    {
        if (SingletonMonoBehaviour<GameController>.Instance != null)
	    {

	    }
    }

    private void ApplicationPause(bool pauseState)
    {
        // Only resume events (pauseState false) are forwarded, so handleActiveStateChange here
        // always receives false.
        if (_adManager != null && !pauseState)
        {
            _adManager.handleActiveStateChange(pauseState);
        }
    }

    private void _OnProviderInit(IAdProvider lProvider)
    {
    	Dictionary<string,object> config = new Dictionary<string, object>();
    	string providerName = lProvider.getName().ToLower();
		// Each provider is initialised with an empty config dictionary as soon as the plugin
		// reports it created.
		lProvider.init(config);
    }

    private void _OnProcessServerFlags(string[] lFlags)
    {
    	//REDUCED_ANALYTICS_IDX=%d
	    for (int i = 0; i < lFlags.Length; ++i)
	    {
	    	if ( lFlags[i].Contains("REDUCED_ANALYTICS_IDX=") )
	    	{
	    		// A flag such as "REDUCED_ANALYTICS_IDX=3" splits to "3". A non-numeric value
	    		// makes Convert.ToInt32 throw.
	    		int flagIdx = Convert.ToInt32( lFlags[i].Split('=')[1] );
	    		int curIdx = -1;
	    		SingletonMonoBehaviour<User>.Instance.GetSetting("ReducedAnalyticsIdx", out curIdx);
	    		// Example: with saved index 2 and flag 3, 3 is stored and ReducedAnalytics is set
	    		// false. With saved 3 and flag 3, nothing changes. A negative flag is always
	    		// stored.
	    		if ( curIdx < flagIdx || flagIdx < 0)
	    		{
		    		SingletonMonoBehaviour<User>.Instance.SetSetting("ReducedAnalyticsIdx", flagIdx);
		    		SingletonMonoBehaviour<User>.Instance.SetSetting("ReducedAnalytics", false);
		    	}
	    	}
	    }
    }

    IEnumerator InterstitialTimer()
    {
		_interstitialOnCooldown = true;
		// 300 seconds of scaled game time, so the cooldown stalls while Time.timeScale is 0.
		yield return new WaitForSeconds(5 * 60);
		_interstitialOnCooldown = false;
    }

    public bool CheckForRewardFailsafe()
    {
        float currentTime = Time.realtimeSinceStartup;
        // Example: rewarded start at 100 s and now at 120 s gives 20, which is over 14, so the
        // result is true. Because the start is reset to 0, a second call measures from startup and
        // returns the whole uptime.
        float effectiveTimeTaken = currentTime - RewardedStartTime;
        RewardedStartTime = 0;
        if (effectiveTimeTaken > 14)
        {
            Debug.LogError("Rewarded failsafe returns true: " + effectiveTimeTaken);
            return true;
        }
        else
        {
            Debug.LogError("Rewarded failsafe returns false: " + effectiveTimeTaken);
            return false;
        }
    }
    public void DisplayAdvert(AdSector sector, Action<AdvertDisplayResult> callback)
    {
        if (sector == AdSector.INTERSTITIAL)
        {
            if (_interstitialOnCooldown)
            {
                if (callback != null)
                {
                    callback(AdvertDisplayResult.NotReady);
                }
                return;
            }
            // The cooldown starts as soon as an interstitial is requested, before the forced-fail
            // and null-manager checks, so even a request that fails starts the 300-second timer.
            StartCoroutine(InterstitialTimer());
        }

        if (sector == MiderelAdverts.AdSector.SAVE_ME || sector == MiderelAdverts.AdSector.DOUBLE_VIDEO)
        {
            RewardedStartTime = Time.realtimeSinceStartup;
        }

        if (sector == AdSector.INTERSTITIAL && m_ForceFailInterstitial)
        {

            m_ForceFailInterstitial = false;

            if (callback != null)
            {
                callback(AdvertDisplayResult.NotReady);
                return;
            }
            return;
        }

        if (_adManager != null)
        {
            DebugLog("DisplayAdvert for sector: " + sector.ToString());
            m_LastSector = sector;
            isTakeoverAdActive = true;
            // The wrapper calls the caller's callback and then clears it, so a repeated completion
            // from the manager reaches the caller only once.
            _adManager.showAd(GetSectorName(sector), (AdvertDisplayResult lResult) =>
                {
                    Debug.Log("MiderelAdverts, ad complete wrapper entry.");
                    isTakeoverAdActive = false;
                    if (callback != null)
                    {
                        callback(lResult);
                        callback = null;
                    }
                    // Reads the shared m_LastSector field rather than this call's sector, so a
                    // later DisplayAdvert can change which branch runs here.
                    if (m_LastSector != AdSector.INTERSTITIAL && MusicBehaviour.Instance != null)
                    {
                        MusicBehaviour.Instance.PauseMusic(false);
                    }
                }
            );
        }
        else if (callback != null)
        {
            Debug.LogError("Admanager null?");
            callback(AdvertDisplayResult.Failed);
        }
    }

    public bool IsAdSectorAvailable(AdSector sector)
    {
        string strSector = GetSectorName(sector);
        return _adManager != null && _adManager.isAdSectorAvailable(strSector);
    }

    public string GetSectorName(AdSector lSector)
    {
        switch (lSector)
        {
            // The default label falls through into the INTERSTITIAL case, so any unlisted enum
            // value maps to "GeneralInterstitial".
            default:

            case AdSector.INTERSTITIAL:
                return "GeneralInterstitial";

		    case AdSector.MENU_OFFERS:
                return "MenuRewards";

       		case AdSector.SAVE_ME:
                return "SaveMe";

            case AdSector.START_BOOST:
                return "StartBoost";

            case AdSector.SKATEBOARD_OFFER:
                return "SkateboardOffer";

            case AdSector.WATERFALL:
                return "Waterfall";

            case AdSector.DOUBLE_VIDEO:
                return "DoubleVideo";
        }
    }

    private void _OnAboutToShowSector(FFAdSector lSector)
    {
        // The two unbraced ifs nest: music pauses only for non-interstitial sectors and only when
        // a MusicBehaviour instance exists.
        if (lSector.sectorType != FFAdSector.AdType.Interstitial)
        if (MusicBehaviour.Instance != null)
            MusicBehaviour.Instance.PauseMusic(true);
    }

    private bool _CustomMetaDataValidation(string lSectorName, AdPriority.AdSectorMetaData lMetaData)
    {
        DebugLog("_CustomMetaDataValidation called in MiderelAdverts for sector: " + lSectorName);

        // The flag is only cleared once IGNORE_FIRST_REQUEST is found, so the check repeats on
        // every GeneralInterstitial validation until it appears. The metadata itself is always
        // accepted.
        if (lSectorName.Equals("GeneralInterstitial", StringComparison.OrdinalIgnoreCase) && m_NeedToCheckInterstitialFlag)
        {
            //thiss the first time we've seen the interstitial be returned by the server
            if (lMetaData.additionalMisc.Contains("IGNORE_FIRST_REQUEST"))
            {
                m_ForceFailInterstitial = true;
                m_NeedToCheckInterstitialFlag = false;
            }

        }
        return true;
    }

    static void OnTapjoyPointsEarned(int lAmount)
    {
        DebugLog("[Advert]TapPoints Spent successfully, award player with coins: " + lAmount);
    }

    public FFAdSector GetSector(AdSector lSector)
    {
        // Returns null when the manager is null or is not a FuzzNetAdManager.
        if (_adManager is FuzzNetAdManager)
        {
            return (_adManager as FuzzNetAdManager).FindSector(GetSectorName(lSector));
        }

        return null;
    }

    public FuzzNetAdManager GetManagerHack()
    {
        if (_adManager is FuzzNetAdManager)
        {
            return _adManager as FuzzNetAdManager;
        }
        return null;
    }

    public int GetVideosViewedToday()
    {
        int day = 0;
        int counter = 0;

        int dailyViewCap = SingletonMonoBehaviour<GameController>.Instance.dailyVideoGemRewards;

        SingletonMonoBehaviour<User>.Instance.GetSetting("DailyVideoCounter", out counter);
        SingletonMonoBehaviour<User>.Instance.GetSetting("LastVideoDay", out day);

        // The stored day-of-year is compared with today. Example: stored 45 and today 46 resets
        // the counter to 0, saves 46 and returns 0.
        if (day != System.DateTime.Now.DayOfYear)
        {
            counter = 0;
            SingletonMonoBehaviour<User>.Instance.SetSetting("DailyVideoCounter", 0);
            SingletonMonoBehaviour<User>.Instance.SetSetting("LastVideoDay", System.DateTime.Now.DayOfYear);
        }
        return counter;
    }

    public void CountDailyVideoView()
    {
        // Does not check the day. The rollover reset happens only inside GetVideosViewedToday.
        SingletonMonoBehaviour<User>.Instance.IncrementSetting("DailyVideoCounter", 1);
    }

    /// <summary>
    /// Calls to these three helpers, including evaluation of their arguments, are removed unless
    /// the HUGOADVERTS_LOG symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("HUGOADVERTS_LOG")]
    static void DebugLog(string lLog)
    {
        Debug.Log(string.Format("[Advert]{0}", lLog));
    }

    [System.Diagnostics.Conditional("HUGOADVERTS_LOG")]
    static void DebugLogWarning(string lLog)
    {
        Debug.LogWarning(string.Format("[Advert]{0}", lLog));
    }

    [System.Diagnostics.Conditional("HUGOADVERTS_LOG")]
    static void DebugLogError(string lLog)
    {
        Debug.LogError(string.Format("[Advert]{0}", lLog));
    }
}

/*
 * Runs the timed revive offer shown when a run ends. ShowMenu hides the bottom buttons and logs,
 * once per game, whether a video revive is available. A frame later, ShowMenu_InvokeNextFrame lays
 * out the gems and video buttons, fills up to two side tiles with score goals and starts the
 * countdown that Update drives. The player can revive with gems, a video or a store purchase, and
 * each success goes through ResumeGame, which restores play and hides the screen. If time runs
 * out, the screen hides and hands over to the end-game flow. Reset must be called for each new
 * game to restore the gem cost and the video offer.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using BrivaRo;
using BrivaRo.Adverts;
using EvneDor;
using EvneDor.Store.Core;
using BrivaRo.Metrics;
using System.Linq;

public class SaveMeScreen : UISingletonScreen<SaveMeScreen>
{
    [Header("-= General =-")]
    [SerializeField]
    GameObject m_GemsContainer;
    /// <summary>
    /// Length of the countdown in seconds. ResetTime copies it into m_saveMeTimer, and Update
    /// divides by it to get the progress-bar fraction, so it must not be zero.
    /// </summary>
    [SerializeField]
    float m_SaveMeDuration = 4f;
    /// <summary>
    /// Seconds that SaveMeSkip removes from the countdown; at the default of 0 the back button does
    /// not shorten the countdown at all.
    /// </summary>
    [SerializeField]
    float m_SkipIncrement = 0;
    /// <summary>
    /// Bars that show the remaining time as a fraction falling from 1 to 0; bars that are inactive
    /// in the hierarchy are skipped.
    /// </summary>
    [SerializeField]
    ClippedProgressBar[] m_ProgressBars;

    [Header("-= Bottom Tiles =-")]
    [SerializeField]
    UIGrid m_BottomGrid;
    [SerializeField]
    GameObject m_GemsButton;
    [SerializeField]
    GameObject m_WatchVideoButton;
    [SerializeField]
    GameObject m_ChinaButton;
    [SerializeField]
    UILabel m_ChinaLabel;

    [Header("-= Side Tiles =-")]
    [SerializeField]
    UIGrid m_SideGrid;
    [SerializeField]
    SaveMeTile m_TopTile;
    [SerializeField]
    SaveMeTile m_BottomTile;

    [Header("-= Character Rendering =-")]
    [SerializeField]
    CharacterManager.WindowDisplayData m_DisplayData;
    [SerializeField]
    CharacterManager.WindowDisplayData m_DisplayDataCenter;

    /// <summary>
    /// Holds the layout picked in ShowMenu_InvokeNextFrame, which DisplayCharacter reads when
    /// showing the character.
    /// </summary>
    CharacterManager.WindowDisplayData m_DisplayDataChosen;

    /// <summary>
    /// Limits the video-availability event to one log per game, even if the screen is shown again,
    /// until Reset clears it.
    /// </summary>
    private bool m_loggedAvailabilityMetric;

    /// <summary>
    /// Seconds left on the countdown; Update ends the offer when it reaches 0.
    /// </summary>
    float m_saveMeTimer = 4;

    /// <summary>
    /// Set once a video revive is used, so the video button is not offered again in the same game.
    /// </summary>
    ObscuredBool m_WatchedSaveMeVideo = false;
    /// <summary>
    /// Gems charged for the next revive. It doubles after each paid revive (1, 2, 4 and so on)
    /// until Reset sets it back to 1.
    /// </summary>
    int SaveMeCount = 1;
    /// <summary>
    /// Gates the countdown in Update. It is cleared while a choice is being processed so the timer
    /// cannot expire in the middle of it.
    /// </summary>
    bool m_saveMeActive;
    /// <summary>
    /// Remembers where the watch-video button sat while it is detached from the grid, so it can be
    /// reattached when a video becomes available.
    /// </summary>
    Transform m_WatchVideoButtonParent;
    StoreItem m_SaveMeStoreItem;

    /// <summary>
    /// Drops the purchase handler so the store singleton does not keep calling into a destroyed
    /// screen.
    /// </summary>
    void OnDestroy ()
    {
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= _OnPurchaseSuccess;
    }



    protected override string m_ScreenName {
        get {
            return "SaveMeInternal";
        }
    }

    /// <summary>
    /// Pauses the music and hides all three bottom buttons; ShowMenu_InvokeNextFrame turns the
    /// right ones back on a frame later. The availability metric is sent only when no video revive
    /// has been used and it has not already been logged this game.
    /// </summary>
    public override void ShowMenu()
    {
        base.ShowMenu ();
        SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic (true);
        bool lIsVideoSaveMeAvailable = SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.SAVE_ME);
        if (!m_WatchedSaveMeVideo && !m_loggedAvailabilityMetric)
        {
            m_loggedAvailabilityMetric = true;

            MetricsManager.LogEvent("Adverts", "SaveMe_VideoAvailable", new Dictionary<string, object>
            {
                { "Available", lIsVideoSaveMeAvailable.ToString() }
            });
        }

        m_GemsButton.SetActive(false);
        m_WatchVideoButton.SetActive(false);
        m_ChinaButton.SetActive(false);
    }

    /// <summary>
    /// Builds the visible layout and starts the countdown. Detaching a button from its parent takes
    /// it out of the grid, so Reposition leaves no gap for it. The video button is shown only when
    /// the ad sector is available and no video revive has been used this game.
    /// </summary>
    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame ();

        // *** DISABLE THE 'CHINA' OPTION ***

        bool lIsVideoSaveMeAvailable = SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.SAVE_ME);

        m_ChinaButton.SetActive(false);
        m_ChinaButton.transform.parent = null;

        m_GemsButton.SetActive(true);

        if (!m_WatchedSaveMeVideo && lIsVideoSaveMeAvailable)
        {
            m_ChinaButton.SetActive(false);

            if (m_WatchVideoButton.transform.parent == null)
            {
                m_WatchVideoButton.transform.parent = m_WatchVideoButtonParent;
            }
            m_WatchVideoButton.SetActive(true);
        }
        else
        {
            //if we cant watch saveme video, then hide the watch video button.
            m_WatchVideoButton.gameObject.SetActive(false);

            if (m_WatchVideoButton.transform.parent != null)
            {
                m_WatchVideoButtonParent = m_WatchVideoButton.transform.parent;
                m_WatchVideoButton.transform.parent = null;
            }
        }

        // Shows the current gem cost on the label found by name under this screen.
        Transform_FindInChildren.FindInChildren(transform, "SaveMe Gems Cost").GetComponent<UILabel>().text = SaveMeCount.ToString();
        m_BottomGrid.Reposition();
        m_BottomGrid.repositionNow = true;

        m_saveMeActive = true;

        // Tries each tile kind in priority order (friend chase, next rank, high score) and gives
        // each success the next free tile, so at most two tiles show. For example, with no friend
        // chase but passing rank and high-score checks, the top tile gets the rank and the bottom
        // tile the high score.
        List<SaveMeTile> lSaveMeTileList = new List<SaveMeTile>() { m_TopTile, m_BottomTile };
        int lCount = lSaveMeTileList.Count;
        //disable both tiles by default first.
        for (int i = 0; i < lSaveMeTileList.Count; ++i)
        {
            lSaveMeTileList[i].gameObject.SetActive(false);
        }

        if (lSaveMeTileList.Count > 0 && SetTileAsFriendChase(lSaveMeTileList[0]))
        {
            lSaveMeTileList[0].gameObject.SetActive(true);
            lSaveMeTileList.RemoveAt(0);
        }
        if (lSaveMeTileList.Count > 0 && SetTileAsNextRank(lSaveMeTileList[0]))
        {
            lSaveMeTileList[0].gameObject.SetActive(true);
            lSaveMeTileList.RemoveAt(0);
        }
        if (lSaveMeTileList.Count > 0 && SetTileAsHighScore(lSaveMeTileList[0]))
        {
            lSaveMeTileList[0].gameObject.SetActive(true);
            lSaveMeTileList.RemoveAt(0);
        }
        if (lSaveMeTileList.Count > 0 && SetTileAsLogin(lSaveMeTileList[0]))
        {
            lSaveMeTileList[0].gameObject.SetActive(true);
            lSaveMeTileList.RemoveAt(0);
        }
        if (lSaveMeTileList.Count > 0 && SetTileAsGoOnline(lSaveMeTileList[0]))
        {
            lSaveMeTileList[0].gameObject.SetActive(true);
            lSaveMeTileList.RemoveAt(0);
        }

        // If the list still holds both tiles, none was filled, so the character is centred
        // instead.
        if (lSaveMeTileList.Count == lCount)
        {
            Debug.Log("Failed to populate save-me tiles");
            m_DisplayDataChosen = m_DisplayDataCenter;
        }
        else
        {
            m_DisplayDataChosen = m_DisplayData;
        }

        m_SideGrid.Reposition();

        DisplayCharacter(true);
    }

    /// <summary>
    /// Fills the tile only when the HUD has a friend to chase, showing the gap stored in
    /// m_FriendScore and that friend's name.
    /// </summary>
    private bool SetTileAsFriendChase(SaveMeTile lTile)
    {
        HUDEndlessPage lScreen = UISingletonScreen<HUDEndlessPage>.Instance;
        if (lScreen._friendChaser != null && lScreen._friendChaser.DisplayableFriendChase != null)
        {

            lTile.InitWithFriendChase(string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.VariableAway), lScreen.m_FriendScore),
                                    string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.FromBeating), lScreen._friendChaser.DisplayableFriendChase.DisplayName),
                                    lScreen._friendChaser.DisplayableFriendChase);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Requires a Facebook login and internet. A gap of zero or less from LeaderboardHelper means
    /// there is no next rank to reach, so the tile is left for the next option.
    /// </summary>
    private bool SetTileAsNextRank(SaveMeTile lTile)
    {
        if (FacebookLoginManager.Singleton.IsLoggedIn() && SingletonMonoBehaviour<GameController>.Instance.HasInternet)
        {
            int lScoreToNextRank = LeaderboardHelper.GetScoreToNextRank((int)UI.Instance.m_Score);
            if (lScoreToNextRank <= 0) return false;

            lTile.InitWithSprite(string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.VariableAway), lScoreToNextRank),
                                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.FromNextRank), "GPG_leaderboards");
            return true;
        }
        return false;
    }
    /// <summary>
    /// Offers the tile only when the current score is below the best score; for example, a best of
    /// 5000 and a current score of 4200 shows 800.
    /// </summary>
    private bool SetTileAsHighScore(SaveMeTile lTile)
    {
        int lBestScore = User.Instance.BestScore;
        int lScoreFromBest = lBestScore - (int)UI.Instance.m_Score;
        if (lScoreFromBest > 0)
        {
            lTile.InitWithSprite(string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.VariableAway), lScoreFromBest),
                                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.FromYourHighscore), "GPG_achievements");
            return true;
        }
        return false;
    }
    private bool SetTileAsLogin(SaveMeTile lTile)
    {
        return false; // wont using this tile at all.
    }
    private bool SetTileAsGoOnline(SaveMeTile lTile)
    {
        return false; // wont using this tile at all.
    }


    /// <summary>
    /// Unsubscribes all store and back-button handlers and restores a full countdown, so a later
    /// ShowMenu starts at the full duration.
    /// </summary>
    public override void HideMenu()
    {
        DisplayCharacter(false);

        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= _CancelButtonCallback;
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= _OnPurchaseSuccess;
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseFailed -= _OnPurchaseFailed;

        base.HideMenu ();

        ResetTime();
    }

    /// <summary>
    /// Called for each new game. It re-enables the video revive and the availability metric, sets
    /// the gem cost back to 1 and requests fresh leaderboard ranks for the next-rank tile.
    /// </summary>
    public void Reset ()
    {
        // We want to reset this every new game so that we reaccess the SaveMe system (Otherwise we could only The SaveMe system once per facebook login, not per game)
        
        Debug.Log ("[UI] Resetting the SaveMe count to 2, and re-enabling video save me.");
		m_WatchedSaveMeVideo = false;

        m_loggedAvailabilityMetric = false;

        SaveMeCount = 1;

        LeaderboardHelper.RequestServerRanksList ();
    }

    /// <summary>
    /// Counts down in unscaled time, so the timer keeps running even when the game's time scale is
    /// 0. On expiry it hides the screen, starts the end-game flow and stops counting. With a 4
    /// second duration and 1 second left, the bars are set to 0.25.
    /// </summary>
    public void Update()
    {
        if (m_saveMeActive)
        {
            m_saveMeTimer -= Time.unscaledDeltaTime;

            if (m_saveMeTimer <= 0)
            {
                m_saveMeTimer = 0;
                HideMenu();
                UiInstance.SetupEndGameFlow();
                m_saveMeActive = false;
            }

            UpdateProgressBars(m_saveMeTimer / m_SaveMeDuration);
        }
    }

    private void UpdateProgressBars(float lValue)
    {
        if (m_ProgressBars != null)
        {
            for (int i = 0; i < m_ProgressBars.Length; ++i)
            {
                if (m_ProgressBars[i].gameObject.activeInHierarchy) m_ProgressBars[i].SetValue(lValue);
            }
        }
    }

    public void ResetTime()
    {
        UpdateProgressBars(1f);
        m_saveMeTimer = m_SaveMeDuration;
    }

    /// <summary>
    /// Shortens the countdown by m_SkipIncrement; Update handles the expiry once the timer falls to
    /// 0 or below.
    /// </summary>
    public void SaveMeSkip()
    {
        m_saveMeTimer -= m_SkipIncrement;
    }

    /// <summary>
    /// Stops the countdown, then tries to take SaveMeCount gems. A result of 0 or more counts as
    /// paid: play resumes and the cost doubles, so the logged count is the next cost. Any other
    /// result restarts the countdown.
    /// </summary>
    public void SaveMeWithGems()
    {
        m_saveMeActive = false;
        if (User.Instance.DecrementSetting("Currency_Gems", SaveMeCount) >= 0)
        {
            Debug.Log("SaveMeWithGems");

            ResumeGame();

            SaveMeCount = SaveMeCount * 2;

            MetricsManager.LogEvent("Misc", "SaveMe_Gems", new Dictionary<string, object>{{ "SaveMeCount", SaveMeCount.ToString() }});

            MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_triggerRevivals, 1);
        }
        else
        {
            //Turn the ui back on once failed to pay in the gems.
            ResumeTimer();
        }
    }
    
    /// <summary>
    /// Restarts the countdown from where it stopped, without resetting the time.
    /// </summary>
    public void ResumeTimer()
    {
        //returning from store to this
        m_saveMeActive = true;
    }

    /// <summary>
    /// Runs only once per game. It pauses recording and the cutscene, hides the screen, marks the
    /// video as used, fades the screen to white and passes a Complete result to
    /// WatchVideoSaveMeCallback, which takes the revive path.
    /// </summary>
    public void SaveMeWithVideo()
    {
        if (!m_WatchedSaveMeVideo)
        {
            SingletonMonoBehaviour<MiderelVideoRecorder>.Instance.PauseRecording();
            HideMenu();

            SingletonMonoBehaviour<CutsceneManager>.Instance.PauseCutscene();

            m_saveMeActive = false;
            m_WatchedSaveMeVideo = true;

            SingletonMonoBehaviour<UI>.Instance.FadeScreen(true, Color.white);

            WatchVideoSaveMeCallback(AdvertDisplayResult.Complete);
        }
    }

    /// <summary>
    /// Each handler is removed before it is added, so repeated taps leave a single subscription.
    /// The countdown stops while the store handles m_SaveMeStoreItem, and the next resume skips its
    /// pause.
    /// </summary>
    public void SaveMeWithChinaPurchase()
    {
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= _OnPurchaseSuccess;
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += _OnPurchaseSuccess;
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseFailed -= _OnPurchaseFailed;
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseFailed += _OnPurchaseFailed;

        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= _CancelButtonCallback;
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += _CancelButtonCallback;

        SingletonMonoBehaviour<GameController>.Instance.SkipPauseOnNextResume(true);
        m_saveMeActive = false;
        SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_SaveMeStoreItem, null);
    }

    /// <summary>
    /// Also reached when the wait back button is pressed. It restarts the countdown and removes all
    /// three handlers.
    /// </summary>
    void _OnPurchaseFailed()
    {
        Debug.Log("SaveMeScreen _OnPurcahseFailed called.");
        m_saveMeActive = true;

        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseFailed -= _OnPurchaseFailed;
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= _OnPurchaseSuccess;
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= _CancelButtonCallback;
    }

    /// <summary>
    /// Ignores completions for other items. For the revive item it resumes play, doubles the gem
    /// cost and unsubscribes.
    /// </summary>
    void _OnPurchaseSuccess(object lSender, StoreItem lStoreItem)
    {
        if (lStoreItem == m_SaveMeStoreItem)
        {
            ResumeGame();
            SaveMeCount = SaveMeCount * 2;

            m_saveMeActive = false;

            MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_triggerRevivals, 1);

            SingletonMonoBehaviour<StoreManager>.Instance.PurchaseFailed -= _OnPurchaseFailed;
            SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= _OnPurchaseSuccess;
            SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= _CancelButtonCallback;
        }
    }



    // Callbacks /////////////////////////////////////////////////////////////////////////////////////

    void WatchVideoSaveMeCallback(AdvertDisplayResult lResult)
    {
		// Removes the fade, then revives if the result is Complete or the advert failsafe check
		// passes. Otherwise it resumes the cutscene, shows the offer again with a full countdown
		// and restarts the timer.
		SingletonMonoBehaviour<UI>.Instance.FadeScreen(false, Color.white);

        if (lResult == AdvertDisplayResult.Complete || SingletonMonoBehaviour<MiderelAdverts>.Instance.CheckForRewardFailsafe())
        {
            MetricsManager.LogEvent("Misc", "SaveMe_Video", new Dictionary<string, object>{{ "SaveMeCount", SaveMeCount.ToString() }});

            MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_triggerRevivals, 1);

            SingletonMonoBehaviour<MiderelAdverts>.Instance.SaveMeWatched = true;

            ResumeGame();
        }
        else
        {
            SingletonMonoBehaviour<CutsceneManager>.Instance.ResumeCutscene();

            UISingletonScreen<SaveMeScreen>.Instance.ShowMenu();
            m_saveMeActive = true;
        }
    }

    void _CancelButtonCallback()
    {
        _OnPurchaseFailed();
    }



    // Helpers ///////////////////////////////////////////////////////////////////////////////////////

    void ResumeGame()
    {
        // Restores play in this order: stop the cutscene, resume the character and the recording,
        // resume the game and the music, then hide this screen, which also resets the countdown.
        SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
        SingletonMonoBehaviour<MiderelController>.Instance.SaveMeResumeGame();
        SingletonMonoBehaviour<MiderelController>.Instance.StartMiderelRecovery();
        SingletonMonoBehaviour<MiderelVideoRecorder>.Instance.ResumeOrRestartRecording();
        SingletonMonoBehaviour<GameController>.Instance.SaveMeResume();
        SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(false);

        HideMenu();

        DisplayPanel("FlashDeath", true);//So dont just see black from screen blinking during save me transition

        DisplayPanel("Resume", true);
    }

    /// <summary>
    /// The back button shortens the countdown rather than closing the screen.
    /// </summary>
    protected override void BackButton()
    {
        SaveMeSkip (); // Skip out of the save-me instead
    }

    /// <summary>
    /// Showing uses the layout picked in ShowMenu_InvokeNextFrame and plays the EndRun animation
    /// instantly from the outfit animation set.
    /// </summary>
    void DisplayCharacter(bool lShow)
    {
        if (lShow)
        {
            CharacterManager.Instance.DisplayCharacterWindow(m_DisplayDataChosen);
            MiderelController.Instance.AnimationPrefix = MiderelController.eAnimationPrefix.Outfits;
            MiderelController.Instance.PlayAnimationInstant("EndRun");
        }
        else
        {
            CharacterManager.Instance.StopDisplayCharacterWindow();
        }
    }
}

// The panel manager of the NGUI screens (panels, labels, sprites from UIBase), the run's
// counters that the HUD and the end screens show (score, coins, distance, boosts), and the moves between loading, main
// menu, run, pause and end of run. Nothing animates: a fade or a camera move lands at once.
using System;
using System.Collections.Generic;
using EvneDor.Store.Core;
using UnityEngine;

public class UI : UIBase<UI>
{
    public delegate void WaitBackButtonPressedDelegate();

    public event WaitBackButtonPressedDelegate OnWaitBackButtonPressed;

    public GameObject m_MainCameraGO;
    public Transform m_IntroCharacterPosition;
    public UILabel[] m_GrindComboLabel;
    public Color m_ComboStartColor = Color.white;
    public Color m_ComboEndColor = Color.red;
    public int m_ComboColorScale = 10;

    // The run's counters.
    public int m_Score;
    public int m_Coins;
    public int m_Distance;
    public int m_Tokens;
    public int m_GrindDistance;
    public int m_SubGrindDistance;
    public bool m_DoubleCoinIAP;

    // The boosts the player holds (Boost_* settings of User).
    public int m_Skateboards;
    public int m_BoostStarts;
    public int m_ScoreBoosts;

    public int PickupCounter { get; set; }
    public int MagnetCoins { get; set; }
    public int BoostCoins { get; set; }
    public int UsedSkateboards { get; set; }

    private GameController.backButtonDelegate m_BackButtonBeforeWait;
    private bool m_Waiting;
    private string m_TutorialPanel;
    private bool m_VersionChecked;

    public HUDEndlessPage GetHUDEndlessPage
    {
        get { return UISingletonScreen<HUDEndlessPage>.Instance; }
    }

    #region Game flow
    // The game scene has started: the HUD's pools fill, and the loading screen shows while the track is built.
    public void BeginGame()
    {
        UpdateValues();
        GetHUDEndlessPage.Initialise();
        UISingletonScreen<LoadingScreen>.Instance.ShowMenu();
    }

    // The track is built: on to the main menu.
    public void LoadingEndCallback()
    {
        SingletonMonoBehaviour<GameController>.Instance.UpdateMusicMainMenu();
        UISingletonScreen<LoadingScreen>.Instance.HideMenu();
        FadeScreen(false, Color.black);
        UISingletonScreen<MainMenuScreen>.Instance.ShowMenu();
        StarterPackPromoPopup.CreateMessage();
        DoubleCoinsPromoPopup.InitialMainMenuTrigger();
    }

    public void InitStore(StoreFront[] pStoreFronts)
    {
        SingletonMonoBehaviour<StoreManager>.Instance.SetStoreFronts(pStoreFronts);
        StoreItem lDoubleCoins = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("BoostIAP", "DoubleCoins");
        m_DoubleCoinIAP = lDoubleCoins != null && SingletonMonoBehaviour<User>.Instance.CheckPurchase(lDoubleCoins.ItemId);
        UpdateValues();
    }

    // The play button of the main menu: a message open over the menu closes, the troll's run counters and the upgrades bought
    // start again, the track's first pieces are laid, then a run starts (the intro, then the run, where Miderel shows the HUD
    // and leaps in under the theme's start camera before the follow camera takes him).
    public void PlayEndlessStartCallback()
    {
        UIScreen.ClearStack(true);
        ResetValues();
        UISingletonScreen<SaveMeScreen>.Instance.Reset();
        SingletonMonoBehaviour<PickupManager>.Instance.PreparePickups();
        SingletonMonoBehaviour<MiderelController>.Instance.NewGame();
        UpdateValues();
        SingletonMonoBehaviour<MessageManager>.Instance.OnNewRunStarted();
        GameController lGame = SingletonMonoBehaviour<GameController>.Instance;
        lGame.StartCoroutine(lGame.FinishInitialisingTrack(() =>
        {
            lGame.GameIntro();
            lGame.StartEndless();
            SingletonMonoBehaviour<MiderelController>.Instance.StartRunningStartDelay();
        }));
    }

    // The save-me chance has passed: the music that save-me paused goes on, and the end-of-run screens show, the score last.
    public void SetupEndGameFlow()
    {
        SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(false);
        SingletonMonoBehaviour<GameController>.Instance.Result();
        UIScreen.ClearStack(true);
        List<UIScreen> lPages = new List<UIScreen>();
        if (UISingletonScreen<GoalsEndScreen>.Instance.NeedToShow())
        {
            lPages.Add(UISingletonScreen<GoalsEndScreen>.Instance);
        }
        if (UISingletonScreen<DailyChallengeEndScreen>.Instance.NeedToShow())
        {
            lPages.Add(UISingletonScreen<DailyChallengeEndScreen>.Instance);
        }
        if (UISingletonScreen<CelebrityScoopEndFlow>.Instance.NeedToShow())
        {
            lPages.Add(UISingletonScreen<CelebrityScoopEndFlow>.Instance);
        }
        // The mystery boxes picked up in the run open before the score, unless the goals screen opens them.
        if (SingletonMonoBehaviour<MiderelController>.Instance.MysteryBoxesCollected > 0 && !lPages.Contains(UISingletonScreen<GoalsEndScreen>.Instance))
        {
            lPages.Add(UISingletonScreen<MysteryBoxRewardsPage>.Instance);
        }
        // The gift boxes picked up in the run open before the score too, each to give or skip.
        if (SingletonMonoBehaviour<MiderelController>.Instance.GiftBoxesCollected > 0)
        {
            lPages.Add(UISingletonScreen<GiftBoxPage>.Instance);
        }
        lPages.Add(UISingletonScreen<ScoreEndFlow>.Instance);
        for (int i = lPages.Count - 1; i > 0; i--)
        {
            UIScreen.PushWithoutShowing(lPages[i]);
        }
        lPages[0].ShowMenu();
    }

    // A new run once the track is rebuilt (play again).
    public void RestartGameTrackBuilt()
    {
        FadeScreen(false, Color.black);
        PlayEndlessStartCallback();
    }

    // Back at the main menu once the track is rebuilt (home).
    public void EndGameCompleteRestartMainMenu()
    {
        ResetValues();
        FadeScreen(false, Color.black);
        UISingletonScreen<MainMenuScreen>.Instance.ShowMenu();
        FrontendCharacterUpdate();
        StarterPackPromoPopup.CreateMessage();
    }

    public void Pause()
    {
        Time.timeScale = 0f;
        if (SingletonMonoBehaviour<MusicBehaviour>.Instance != null)
        {
            SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(true);
        }
    }

    public void Unpause(bool pResumeMusic)
    {
        Time.timeScale = 1f;
        if (pResumeMusic && SingletonMonoBehaviour<MusicBehaviour>.Instance != null)
        {
            SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(false);
        }
    }

    public void PauseMenuRestartYesCallback()
    {
        LeaveRun();
        SingletonMonoBehaviour<GameController>.Instance.RestartGame(RestartGameTrackBuilt);
    }

    public void PauseMenuExitYesCallback()
    {
        LeaveRun();
        SingletonMonoBehaviour<GameController>.Instance.ExitGame(EndGameCompleteRestartMainMenu);
    }

    // The back button at the top menus: asks whether to quit.
    public void ExitApplicationCallback()
    {
        LocalisationManager lText = SingletonMonoBehaviour<LocalisationManager>.Instance;
        UISingletonScreen<Message>.Instance.DisplayYesNoMessage(lText.GetLocalisation("Quit"), lText.GetLocalisation("QuitMessage"), Application.Quit);
    }

    // Asked once a session: whether to look for content new to this version.
    public bool CheckVersion()
    {
        bool lFirst = !m_VersionChecked;
        m_VersionChecked = true;
        return lFirst;
    }

    private void LeaveRun()
    {
        UISingletonScreen<PauseMenu>.Instance.HideMenu();
        Unpause(true);
        UIScreen.ClearStack(true);
        SingletonMonoBehaviour<PickupManager>.Instance.ClearPickups();
        SingletonMonoBehaviour<MiderelController>.Instance.EndGame();
    }
    #endregion

    #region Run counters
    public void ResetValues()
    {
        m_Score = 0;
        m_Coins = 0;
        m_Distance = 0;
        m_Tokens = 0;
        m_GrindDistance = 0;
        m_SubGrindDistance = 0;
        PickupCounter = 0;
        MagnetCoins = 0;
        BoostCoins = 0;
        UsedSkateboards = 0;
        SetLabel("ManagedLabel HUDScore", "0");
    }

    // Reads the boosts the player holds and shows them.
    public void UpdateValues()
    {
        User lUser = SingletonMonoBehaviour<User>.Instance;
        lUser.GetSetting("Boost_Skateboard", out m_Skateboards);
        lUser.GetSetting("Boost_BoostStart", out m_BoostStarts);
        lUser.GetSetting("Boost_ScoreBoost", out m_ScoreBoosts);
        SetLabel("ManagedLabel MainMenuBoards", m_Skateboards.ToString());
    }

    public void AddScore(int pScore)
    {
        m_Score += pScore;
        SetLabel("ManagedLabel HUDScore", m_Score.ToString());
        SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_collectPoints, pScore);
    }

    // Score for distance run, times the current score multiplier.
    public void AddScoreMultiplier(int pScore)
    {
        AddScore(pScore * SingletonMonoBehaviour<MiderelController>.Instance.CurrentScoreMultiplier);
    }

    public void AddCoins(int pCoins)
    {
        if (m_DoubleCoinIAP)
        {
            pCoins *= 2;
        }
        m_Coins += pCoins;
        PickupManager lPickups = SingletonMonoBehaviour<PickupManager>.Instance;
        if (lPickups != null && lPickups.Boosting)
        {
            BoostCoins += pCoins;
        }
        MissionManager lMissions = SingletonMonoBehaviour<MissionManager>.Instance;
        lMissions.IncrementMissionScore(Mission.EObjectiveType.k_collectCoins, pCoins);
        if (lPickups != null && lPickups.Magnet)
        {
            lMissions.IncrementMissionScore(Mission.EObjectiveType.k_coinMagnet, pCoins);
        }
        lMissions.CoinCollected();
    }

    // Uses one of the player's skateboards; false when there is none.
    public bool UseSkateboard()
    {
        if (m_Skateboards <= 0)
        {
            return false;
        }
        SingletonMonoBehaviour<User>.Instance.DecrementSetting("Boost_Skateboard", 1);
        m_Skateboards--;
        UsedSkateboards++;
        return true;
    }

    public PickupBar CreatePickupBar(ePickups pPickup, float pTime)
    {
        return GetHUDEndlessPage.CreatePickupBar(pPickup, pTime);
    }

    private void Update()
    {
        GameController lGame = SingletonMonoBehaviour<GameController>.Instance;
        if (lGame != null && lGame.state == GameController.State.Endless && SingletonMonoBehaviour<MiderelController>.Instance != null)
        {
            m_Distance = (int)SingletonMonoBehaviour<MiderelController>.Instance.Distance;
        }
    }
    #endregion

    #region Panels
    public UIPanel DisplayPanel(string pName)
    {
        return DisplayPanel(pName, true);
    }

    // Shows or hides the wait panel; while it shows, the back button cancels through OnWaitBackButtonPressed.
    public void DisplayWaitPanelWithCancelButton(bool pShow)
    {
        DisplayPanel("Wait", pShow);
        GameController lGame = SingletonMonoBehaviour<GameController>.Instance;
        if (lGame == null)
        {
            return;
        }
        if (pShow && !m_Waiting)
        {
            m_BackButtonBeforeWait = lGame.BackButtonFN;
            lGame.BackButtonFN = WaitBackButtonPressed;
        }
        else if (!pShow && m_Waiting)
        {
            lGame.BackButtonFN = m_BackButtonBeforeWait;
        }
        m_Waiting = pShow;
    }

    // The wait is cancelled: its listeners are told, and the wait ends.
    private void WaitBackButtonPressed()
    {
        if (OnWaitBackButtonPressed != null)
        {
            OnWaitBackButtonPressed();
        }
        DisplayWaitPanelWithCancelButton(false);
    }

    // Hides the active panels but the one named; the caller shows them again later.
    public List<UIPanel> GetAndDisableActivePanels(string pKeep)
    {
        List<UIPanel> lPanels = new List<UIPanel>();
        foreach (string lName in GetActivePanels().ToArray())
        {
            if (lName != pKeep)
            {
                lPanels.Add(DisplayPanel(lName, false));
            }
        }
        return lPanels;
    }

    // Covers (pCover) or uncovers the screen with the colour of the "Fade" panel.
    public void FadeScreen(bool pCover, Color pColour, Action pOnComplete = null)
    {
        UIPanel lPanel = DisplayPanel("Fade", pCover);
        UISprite lSprite = lPanel != null ? lPanel.GetComponentInChildren<UISprite>(true) : null;
        if (lSprite != null)
        {
            lSprite.color = pColour;
        }
        if (pOnComplete != null)
        {
            pOnComplete();
        }
    }

    public void SetSprite(UISprite pSprite, string pSpriteName)
    {
        if (pSprite != null)
        {
            pSprite.spriteName = pSpriteName;
        }
    }

    // Shows the tutorial panel named after the tutorial trigger that was hit, in place of the last one.
    public void TutorialDisplay(string pTrigger)
    {
        if (m_TutorialPanel != null)
        {
            DisplayPanel(m_TutorialPanel, false);
        }
        m_TutorialPanel = GetPanel(pTrigger) != null ? pTrigger : null;
        if (m_TutorialPanel != null)
        {
            DisplayPanel(m_TutorialPanel, true);
        }
    }

    // Puts the tweens of a screen back to their start.
    public void ResetAnimators(GameObject pRoot)
    {
        foreach (UITweener lTween in pRoot.GetComponentsInChildren<UITweener>(true))
        {
            lTween.ResetToBeginning();
        }
    }

    public void NewCameraPosition(Transform pTarget, float pTime)
    {
        if (m_MainCameraGO != null && pTarget != null)
        {
            m_MainCameraGO.transform.position = pTarget.position;
            m_MainCameraGO.transform.rotation = pTarget.rotation;
        }
    }

    // Dresses the menu character again after an outfit, board or character change.
    public void FrontendCharacterUpdate()
    {
        SingletonMonoBehaviour<CharacterManager>.Instance.ReloadCharacter();
    }

    private void SetLabel(string pName, string pText)
    {
        UILabel lLabel = GetLabel(pName);
        if (lLabel != null)
        {
            lLabel.text = pText;
        }
    }
    #endregion
}

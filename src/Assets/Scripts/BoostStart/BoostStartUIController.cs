/*
 * Drives the boost offer shown at the start of an endless run. On entering Active it loads the
 * player's start-boost and score-boost counts from user settings and shows buttons to spend them;
 * the offer closes when its window lapses, when the boost ends, or when the game leaves endless
 * play. Spending a start boost, from inventory or through the video path, goes through
 * TriggerBoost, which counts the boost, advances the gauge, fires the BoostStart pickup and
 * switches to Boosting. Each frame, Update turns the pickup's lifetime into panel state and panel
 * visibility, and every visibility change asks the table layout to reposition.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using BrivaRo.Adverts;

public class BoostStartUIController : SingletonMonoBehaviour<BoostStartUIController>
{
    /// <summary>
    /// While Boosting, the buttons stay visible only while the running BoostStart pickup has more
    /// than this many seconds left.
    /// </summary>
    [SerializeField] private float repeatMinTimeLeft = 2.0f;
    public UITable m_tableLayout;
    private GameObject m_StartBoostPanel;
    private GameObject m_StartBoostPanelGauge;
    private GameObject m_ScoreBoost;
    private GameObject m_WatchVideoButton;
    private GameObject m_LabelBoostStarts;
    /// <summary>
    /// Gauge slots for the first, second and third boost of a run. UpdateStartBoostPanelGauge
    /// indexes them 0–2, so at least three must be assigned.
    /// </summary>
    [SerializeField] private GameObject[] m_BoostStartGuages;

    /// <summary>
    /// Inactive hides everything and makes Update return at once. Active is the timed offer window.
    /// Boosting follows a running BoostStart pickup.
    /// </summary>
    public enum PanelState
    {
        Inactive,
        Active,
        Boosting,
    }
    private PanelState panelState;
    /// <summary>
    /// Seconds left in the Active window; set to 5 on entering Active.
    /// </summary>
    float m_SelectabilityCountdown;
    int m_BoostsUsedThisRun;
    int m_ScoreBoostsUsedThisRun;
    /// <summary>
    /// Counts read from user settings on entering Active, kept as ObscuredInt so the values are not
    /// held plainly in memory.
    /// </summary>
    ObscuredInt m_BoostInventory = 0;
    ObscuredInt m_ScoreBoostInventory = 0;
    /// <summary>
    /// Set when a video result arrives. It is consumed only by an Update that is not Inactive,
    /// because the early return comes first.
    /// </summary>
    bool m_UnpauseNextFrame = false;
    ObscuredBool m_WatchedVideoThisRun = false;

    void Start()
    {
        m_StartBoostPanel = Transform_FindInChildren.FindInChildren(transform, "BoostStart").gameObject;
        m_StartBoostPanelGauge = SingletonMonoBehaviour<UI>.Instance.GetPanel("BoostStartGauge").gameObject;
        m_ScoreBoost = Transform_FindInChildren.FindInChildren(transform, "ScoreBoost").gameObject;
        m_WatchVideoButton = Transform_FindInChildren.FindInChildren(m_StartBoostPanel.transform, "WatchVideo").gameObject;
        m_LabelBoostStarts = Transform_FindInChildren.FindInChildren(m_StartBoostPanel.transform, "Label BoostStarts").gameObject;

        // Going through Inactive first hides every panel. Active then loads the inventory counts,
        // which only the Active branch does.
        SetState(PanelState.Inactive);

        m_tableLayout.repositionNow = true;

        SingletonMonoBehaviour<GameController>.Instance.OnDidBeginState += OnGameStateChanged;

        SetState(PanelState.Active);
    }

    /// <summary>
    /// Only Inactive and Active have side effects; Boosting just records the state. Entering Active
    /// resets the per-run counters, so each run again allows up to three start boosts and one score
    /// boost.
    /// </summary>
    public void SetState(PanelState pNewState)
    {
        if (pNewState == PanelState.Inactive)
        {
            m_StartBoostPanel.SetActive(false);
            m_StartBoostPanelGauge.SetActive(false);
            m_ScoreBoost.SetActive(false);
            m_tableLayout.repositionNow = true;
        }
        else if (pNewState == PanelState.Active)
        {
            m_SelectabilityCountdown = 5.0f;
            m_BoostsUsedThisRun = 0;
            m_ScoreBoostsUsedThisRun = 0;
            m_WatchedVideoThisRun = false;
            
            int boostStart;
            // Reads the saved counts and mirrors them into the UI counters shown on the buttons.
            SingletonMonoBehaviour<User>.Instance.GetSetting("Boost_BoostStart", out boostStart);
            int scoreBoostStart;
            SingletonMonoBehaviour<User>.Instance.GetSetting("Boost_ScoreBoost", out scoreBoostStart);
            m_BoostInventory = boostStart;
            m_ScoreBoostInventory = scoreBoostStart;
            SingletonMonoBehaviour<UI>.Instance.m_BoostStarts = boostStart;
            SingletonMonoBehaviour<UI>.Instance.m_ScoreBoosts = scoreBoostStart;
        }
        panelState = pNewState;
    }

    /// <summary>
    /// Shared by the inventory and video paths. The run counter must be raised before the gauge
    /// update, because the gauge lights the slot that matches the new count.
    /// </summary>
    void TriggerBoost()
    {
        m_BoostsUsedThisRun++;
        SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_boostStart, 1);

        UpdateStartBoostPanelGauge();

        // Enabling the BoostStart pickup is what Update later sees through IsPickupEnabled.
        SingletonMonoBehaviour<PickupManager>.Instance.OnPickup(null, "Pickup_BoostStart", true);

        SetState(PanelState.Boosting);
    }

    /// <summary>
    /// Example: on the second boost of a run, slot 1 restarts its scale tween and is shown, slot 2
    /// is hidden, and slot 0 is left as it was, so earlier slots stay lit.
    /// </summary>
    void UpdateStartBoostPanelGauge()
    {
        for (int index = 1; index <= 3; index++)
        {
            if (index == m_BoostsUsedThisRun)
            {
                TweenScale tweenScale = m_BoostStartGuages[index - 1].transform.GetChild(0).GetComponent<TweenScale>();
                tweenScale.ResetToBeginning();
                tweenScale.enabled = true;

                m_BoostStartGuages[index - 1].SetActive(index == m_BoostsUsedThisRun);
            }
            else if (index > m_BoostsUsedThisRun)
            {
                m_BoostStartGuages[index - 1].SetActive(false);
            }
        }
    }

    void Update()
    {
        if (panelState == PanelState.Inactive)
        {
            return;
        }
        if (m_UnpauseNextFrame)
        {
            // Unpauses only when time is still stopped.
            if (Time.timeScale <= 0.0f)
            {
                SingletonMonoBehaviour<UI>.Instance.Unpause(true);
            }
            m_UnpauseNextFrame = false;
        }
        switch(panelState)
        {
            case PanelState.Active:
                // A boost started by any route moves the panel to Boosting. Otherwise the window
                // counts down and closes after 5 seconds with no boost.
                if (SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled(ePickups.BoostStart))
                {
                    SetState(PanelState.Boosting);
                }
                else
                {
                    m_SelectabilityCountdown -= Time.deltaTime;
                    if (m_SelectabilityCountdown <= 0.0f)
                    {
                        SetState(PanelState.Inactive);
                        return;
                    }
                }
                break;
            case PanelState.Boosting:
                // Closes the offer as soon as the pickup runs out.
                if (!SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled(ePickups.BoostStart))
                {
                    SetState(PanelState.Inactive);
                    return;
                }
                break;
        }

        // While paused, all panels are hidden; the logic below shows them again on the next
        // unpaused frame.
        if (Time.timeScale <= 0.0f)
        {
            m_StartBoostPanel.SetActive(false);
            m_StartBoostPanelGauge.SetActive(false);
            m_ScoreBoost.SetActive(false);
            m_tableLayout.repositionNow = true;
            return;
        }

        // update pickup availability
        bool shouldShowWatchVideoOnly = false;
        // In Active the pickup handler is never queried, because the || short-circuits. In
        // Boosting the buttons stay up while more than repeatMinTimeLeft seconds remain, so
        // another boost can be spent while one is running.
        if (panelState == PanelState.Active || SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.BoostStart).TimeLeft > repeatMinTimeLeft)
        {
            // At most three start boosts per run, and only while stock remains.
            if (m_BoostsUsedThisRun < 3 && (shouldShowWatchVideoOnly || m_BoostInventory > 0))
            {
                // boost is available
                m_StartBoostPanel.SetActive(true);
                if (shouldShowWatchVideoOnly && m_BoostInventory <= 0)
                {
                    if(!m_WatchVideoButton.activeInHierarchy)
                    {
                        m_WatchVideoButton.SetActive(true);
                        m_LabelBoostStarts.SetActive(false);
                    }
                }
                else if(m_WatchVideoButton.activeInHierarchy)
                {
                    m_WatchVideoButton.SetActive(false);
                    m_LabelBoostStarts.SetActive(true);
                }
                m_tableLayout.repositionNow = true;
            }
            else if (m_StartBoostPanel.activeInHierarchy)
            {
                m_StartBoostPanel.SetActive(false);
                m_tableLayout.repositionNow = true;
            }

            // The score boost can be used once per run. ActivateScoreBoost raises
            // m_ScoreBoostsUsedThisRun, which keeps the button hidden for the rest of the run.
            if (m_ScoreBoostInventory > 0 && m_ScoreBoostsUsedThisRun < 1)
            {
                // score boost inventory is available
                if(!m_ScoreBoost.activeInHierarchy)
                {
                    m_ScoreBoost.SetActive(true);
                    m_tableLayout.repositionNow = true;
                }
            }
            else if (m_ScoreBoost.activeInHierarchy)
            {
                m_ScoreBoost.SetActive(false);
                m_tableLayout.repositionNow = true;
            }
        }
        else if (m_StartBoostPanel.activeInHierarchy)
        {
            m_StartBoostPanel.SetActive(false);
            m_ScoreBoost.SetActive(false);
            m_tableLayout.repositionNow = true;
        }

        // The gauge follows the pickup directly, whatever the buttons above are doing.
        bool shouldBeVisible = SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled(ePickups.BoostStart);
        if (m_StartBoostPanelGauge.activeInHierarchy != shouldBeVisible)
        {
            m_StartBoostPanelGauge.SetActive(shouldBeVisible);
        }
    }

    /// <summary>
    /// With stock available, the intro cutscene spends one boost from inventory.
    /// </summary>
    public void IntroCutsceneBoost1Callback()
    {
        bool showWatchVideoOnlyForBootstrap = false;

        // open up panel
        if (m_BoostInventory > 0)
        {
            OnButtonBoostInventory();
            return;
        }
        else if (showWatchVideoOnlyForBootstrap)
        {
            OnButtonBoostVideo();
        }
    }

    public void IntroCutsceneBoost2Callback()
    {
        OnButtonBoostVideo();
    }

    /// <summary>
    /// Spends one saved score boost and adds 5 to the HUD score multiplier. The local
    /// m_ScoreBoostInventory is left unchanged; only the used-this-run count hides the button.
    /// </summary>
    public void ActivateScoreBoost()
    {
        m_ScoreBoostsUsedThisRun++;
        SingletonMonoBehaviour<User>.Instance.DecrementSetting("Boost_ScoreBoost", 1);
        
        // update UI
        m_ScoreBoost.SetActive(false);
        m_tableLayout.repositionNow = true;
        
        SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage.AddToScoreMultiplier(5);
    }

    /// <summary>
    /// Entering endless play from Death keeps the offer closed. Entering it from any other state
    /// opens the offer only if the tutorial is complete. Moving to any non-endless state closes it.
    /// </summary>
    private void OnGameStateChanged(GameController.State pPrev, GameController.State pNewState)
    {
        if (pNewState == GameController.State.Endless)
        {
            if (pPrev == GameController.State.Death)
            {
                SetState(PanelState.Inactive);
                return;
            }
            else if (SingletonMonoBehaviour<GameController>.Instance.tutorialComplete)
            {
                SetState(PanelState.Active);
                return;
            }
            SetState(PanelState.Inactive);
            return;
        }
        if (panelState != PanelState.Inactive)
        {
            SetState(PanelState.Inactive);
        }
    }

    /// <summary>
    /// Does nothing with no stock. Otherwise it lowers the saved setting, the local count and the
    /// UI counter together, then triggers the boost.
    /// </summary>
    public void OnButtonBoostInventory()
    {
        if (m_BoostInventory > 0)
        {
            SingletonMonoBehaviour<User>.Instance.DecrementSetting("Boost_BoostStart", 1);
            m_BoostInventory--;
            SingletonMonoBehaviour<UI>.Instance.m_BoostStarts--;
            TriggerBoost();
        }
    }

    /// <summary>
    /// Pauses the game, marks the pause to be skipped on the next resume, then runs the
    /// completed-video path at once.
    /// </summary>
    public void OnButtonBoostVideo()
    {
        SingletonMonoBehaviour<UI>.Instance.Pause();
        SingletonMonoBehaviour<GameController>.Instance.SkipPauseOnNextResume(true);
        OnVideoWatched(BrivaRo.Adverts.AdvertDisplayResult.Complete);
    }

    /// <summary>
    /// Both outcomes request an unpause on the next frame. On completion it restores the time
    /// scale, logs an event, records the video and triggers a boost. Any other result shows a no-ad
    /// message and restores the time scale when the message is dismissed.
    /// </summary>
    public void OnVideoWatched(AdvertDisplayResult pResult)
    {
        m_UnpauseNextFrame = true;
        if (pResult == AdvertDisplayResult.Complete)
        {
            Time.timeScale = 1.0f;
            BrivaRo.Metrics.MetricsManager.LogEvent("Adverts", "BoostStart_Video");
            m_WatchedVideoThisRun = true;
            TriggerBoost();
        }
        else
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title),
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.NoAd),
                () =>
                {
                    Time.timeScale = 1.0f;
                });
        }
    }
}

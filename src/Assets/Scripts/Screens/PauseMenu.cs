/*
 * Shows and runs the in-game pause screen. ShowMenu hides four named panels, sends the back button
 * to PauseMenuBackCallback and pauses the game through UiInstance. The next-frame setup reads
 * LetterPickupManager's current word and progress to pick between the daily-available and
 * daily-unavailable views. Update then rewrites the daily timer label every frame while the screen
 * is active. Restart and quit each open a localised yes/no dialog whose yes handlers live on
 * UiInstance.
 */
using System;
using UnityEngine;

public class PauseMenu : UISingletonScreen<PauseMenu>
{
    public override void ShowMenu()
    {
        base.ShowMenu();
        DisplayPanel("Resume", false);
        DisplayPanel("Crack", false);
        DisplayPanel("Flash", false);
        DisplayPanel("FlashDeath", false);
        // Pressing back while paused runs the same path as the exit button: hide this screen, then
        // unpause.
        SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = PauseMenuBackCallback;
        UiInstance.Pause();
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        // Falls back to searching the children when the serialized reference was not set, and
        // caches the result for later shows.
        if(m_DailyWord == null)
        {
            m_DailyWord = GetComponentInChildren<DailyWordDisplay>();
        }

        // A null or empty word means there is no daily challenge, so only the unavailable view is
        // shown and the word display is left untouched.
        if (string.IsNullOrEmpty(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord))
        {
            m_DailyAvailable.SetActive(false);
            m_DailyUnavailable.SetActive(true);
        }
        else
        {
            m_DailyAvailable.SetActive(true);
            m_DailyUnavailable.SetActive(false);
            m_DailyWord.SetWord(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord, SingletonMonoBehaviour<LetterPickupManager>.Instance.Progress, false, 0);
            // The comparison ignores case, so "miderel" also hides the timer. Update only checks
            // the label for null, so it keeps writing text to the hidden label.
            if (SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord.Equals("MIDEREL", StringComparison.OrdinalIgnoreCase))
            {
                m_DailyTimer.gameObject.SetActive(false);
            }
            else
            {
                m_DailyTimer.gameObject.SetActive(true);
            }
        }
    }

    protected override string m_ScreenName
    {
        get { return "PauseInternal"; }
    }

    public void PauseMenuBackCallback()
    {
        Debug.Log("[AdvertTest] Pause menu Exit");
        // The screen is hidden before Unpause runs, so the unpause happens with this menu already
        // gone.
        HideMenu();
        UiInstance.Unpause(true);
    }
    public void PauseMenuRestartCallback()
    {
        UISingletonScreen<Message>.Instance.DisplayYesNoMessage(
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Restart"),
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("RestartMessage"),
            UiInstance.PauseMenuRestartYesCallback);
    }
    public void PauseMenuExitCallback()
    {
        UISingletonScreen<Message>.Instance.DisplayYesNoMessage(
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Quit"),
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("QuitMessage"), 
            UiInstance.PauseMenuExitYesCallback,
            () => {
                SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
                SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = PauseMenuExitCallback;
            });
    }
    public void PauseMenuSettingsCallback()
    {
        UISingletonScreen<SettingsScreen>.Instance.ShowMenu();
    }

    [SerializeField] UILabel m_DailyTimer;

    [SerializeField] DailyWordDisplay m_DailyWord;

    [SerializeField] GameObject m_DailyAvailable;
    [SerializeField] GameObject m_DailyUnavailable;

    /// <summary>
    /// The remaining time is fetched and written every frame, not only when it changes. That only
    /// happens while the screen is active and the label is assigned.
    /// </summary>
    public void Update()
    {
        if (IsScreenActive)
        {
            if (m_DailyTimer != null)
            {
                m_DailyTimer.text = SingletonMonoBehaviour<LetterPickupManager>.Instance.GetDailyChallengeTimeRemain();
            }
        }
    }
}

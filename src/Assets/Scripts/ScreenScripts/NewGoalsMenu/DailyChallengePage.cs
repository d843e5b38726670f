/*
 * Builds a five-day daily word challenge panel from the letter pickup manager each time it is
 * enabled, and refreshes a countdown label every frame. Setup either shows only the unavailable
 * panel when no word is set, or switches between the active and complete word views and configures
 * each of the five day tiles. Each tile's configuration comes from the current challenge index and
 * the game controller's reward list.
 */
using UnityEngine;

public class DailyChallengePage : MonoBehaviour
{
    [SerializeField] private GameObject m_wordActive;
    [SerializeField] private GameObject m_wordComplete;
    [SerializeField] private bool m_SetWordDisplay = true;
    [SerializeField] private DailyWordDisplay m_WordDisplay;
    [SerializeField] private UILabel m_MenuTimer;
    [SerializeField] private GameObject m_Unavailable;
    public Color m_CurrentDayColour;
    public Color m_RegularDayColour;
    private bool m_RepositionWord;
    private System.DateTime _targetTime;

    void OnEnable()
    {
        SetupDailyChallengeMenu();        
        m_RepositionWord = true;
    }

    public void SetupDailyChallengeMenu()
    {
        // When m_Unavailable is assigned and there is no current word, only the unavailable panel
        // is shown and the method returns early, so the word views and day tiles are left
        // untouched.
        if (m_Unavailable != null && string.IsNullOrEmpty(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord))
        {
            m_Unavailable.SetActive(true);
            return;
        }
        else if (m_Unavailable != null)
        {
            m_Unavailable.SetActive(false);
        }

        // Until the reward has been given, the active view shows the current word and its
        // progress. After that, the complete view replaces it.
        if (!SingletonMonoBehaviour<LetterPickupManager>.Instance.HasRewardBeenGiven)
        {
            m_wordComplete.SetActive(false);
            m_wordActive.SetActive(true);

            if(m_SetWordDisplay)
            {
                m_WordDisplay.SetWord(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord, SingletonMonoBehaviour<LetterPickupManager>.Instance.Progress, true);
            }
        }
        else
        {
            m_wordComplete.SetActive(true);
            m_wordActive.SetActive(false);
        }

        for (int i = 0; i < 5; ++i)
        {
            // Tiles are found by child name, so the hierarchy needs objects named Day1 Block to
            // Day5 Block, each with a DailyChallengeTile. dailyRewards must also hold at least
            // five entries.
            DailyChallengeTile day = Transform_FindInChildren.FindInChildren(this.transform, string.Format("Day{0} Block", (i + 1))).GetComponent<DailyChallengeTile>();
            
            //Set up colour
            Color txtCol = (SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe != i ? m_RegularDayColour : m_CurrentDayColour);

            //Set up the day text
            string dayTxt = (SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe != i ?
                string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Day_X"), (i + 1)) :
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Today"));

            bool IsToday = SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe == i;
            
            // The fifth argument marks a day finished: earlier days are always finished, and today
            // only once the word is no longer active. With an index of 2, tiles 0 and 1 are
            // finished and tile 2 depends on WordActive.
            day.Init(
                dayTxt,
                (SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe == i),
                SingletonMonoBehaviour<GameController>.Instance.dailyRewards[i].quantity,
                txtCol,
                (i < SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe || ((i == SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe) && !SingletonMonoBehaviour<LetterPickupManager>.Instance.WordActive)),
                IsToday
                );
        }
    }

    public void Update()
    {
        if(m_MenuTimer != null)
        {
            // Rewritten every frame so the remaining time stays current while the page is shown.
            m_MenuTimer.text = SingletonMonoBehaviour<LetterPickupManager>.Instance.GetDailyChallengeTimeRemain();
        }
    }
}

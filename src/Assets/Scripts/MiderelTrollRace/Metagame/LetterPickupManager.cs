/*
 * Tracks the player's progress spelling a word one letter per pickup, and keeps that progress and
 * the daily-challenge streak in User settings so both survive restarts. GetWordFromServer picks
 * either the fixed bonus-character word or the daily word, sets its expiry, and resets or restores
 * progress when the challenge day changes. It also caps LetterPickup spawns to the word length,
 * and runs again from the pause callback that Start registers each time the app resumes.
 * LetterCollected advances the shared progress counter. ApplyDailyReward, guarded by a persisted
 * rewarded flag, pays coins or a super mystery box, then either unlocks the bonus character or
 * records a completion that the next day's GetWordFromServer reads to extend the streak.
 * GetCurrentLetter, LetterCollected and ApplyDailyReward index CurrentWord, so GetWordFromServer
 * must have set it first.
 */
using System;
using System.Text;
using System.Collections.Generic;
using EvneDor;
using UnityEngine;

class LetterPickupManager : SingletonMonoBehaviour<LetterPickupManager>
{
    /// <summary>
    /// Written only in the bonus-character branch of GetWordFromServer, so WordAvailable stays
    /// false for the daily word.
    /// </summary>
    bool m_wordReady = false;
    /// <summary>
    /// Number of letters of CurrentWord collected so far, which is also the index of the next
    /// letter. It is persisted as LetterPickupProgress.
    /// </summary>
    int m_letterProgress = 0;
    private UILabel m_frontendText;
    private UILabel m_menuTimer;

    public bool CollectedLetterThisRun { get { return m_CollectedThisRun; } }
    /// <summary>
    /// Set by LetterCollected and cleared only by ResetPerRunValues.
    /// </summary>
    private bool m_CollectedThisRun = false;
    /// <summary>
    /// Streak day count restored from DailyChallenge_CurrentIndex, or -1 while the bonus-character
    /// word is running.
    /// </summary>
    public int DailyChallengeIndex = 0;

    const string REWARDED_KEY = "HasAwardedDailyPrize";
    const string BONUS_UNLOCK_KEY = "BonusCharacterUnlockDayStart";
    public AudioClip m_WordCompleteSound;
    public AudioClip m_ChallengeCompleteSound;

    public int DailyChallengeIndexSafe
    {
        // Keeps the -1 bonus flag and over-long streaks inside dailyRewards. With 7 rewards, -1
        // maps to 0 and 10 maps to 6.
        get { return Mathf.Clamp(DailyChallengeIndex, 0, SingletonMonoBehaviour<GameController>.Instance.dailyRewards.Length - 1);  }
    }
    private string m_currentWord;

    public string CurrentWord 
    {
        get { return m_currentWord; }
        set { m_currentWord = value; }
    }
    public int Progress { get { return m_letterProgress; } }

    public int DailyChallengeDaysCompleted
    {
        get 
        {
            // A finished word counts the current day, so index 2 with the word done gives 3.
            return TodayComplete ? this.DailyChallengeIndex+1:this.DailyChallengeIndex;
        }
    }


    /// <summary>
    /// Also true when CurrentWord is null, because WordActive returns false then.
    /// </summary>
    public bool TodayComplete { get { return WordActive == false; } }
    public bool WordActive 
    { 
        get 
        {
            if (CurrentWord == null)
            {
                return false;
            }
            // For "MIDEREL" (length 7), progress 7 makes the word inactive.
            return m_letterProgress < CurrentWord.Length; 
        } 
    }
    public bool WordAvailable { get { return m_wordReady; } }
    public DateTime WordExpiryTime { get; set; }

    public bool HasRewardBeenGiven
    {
        get
        {
            bool result = false;
            SingletonMonoBehaviour<User>.Instance.GetSetting(REWARDED_KEY, out result);
            return result;
        }
    }

    public void Start()
    {
        // Resuming the app reruns GetWordFromServer so the word and expiry follow the clock.
        SingletonMonoBehaviour<GameController>.Instance.PauseCallback += ApplicationPause;
    }
    public void GetWordFromServer()
    {
        long firstPlayedDate = 0;
        bool day1PromoActive = false;

        // The day-1 offer check needs both settings and does not affect the word logic below it.
        if (SingletonMonoBehaviour<User>.Instance.GetSetting("FirstPlayedDate", out firstPlayedDate) &&
            SingletonMonoBehaviour<User>.Instance.GetSetting("Day1IncentiveValid", out day1PromoActive))
        {
            if (day1PromoActive)
            {
                // The three windows run from the install instant to 23:59:59 that day, then the
                // next day up to 19:54:59, then from 19:55:00 to 23:59:59.
                var offerStart = FuzzNetTime.EpochToDateTime(firstPlayedDate);
                DateTime offerEnd = new DateTime(offerStart.Year, offerStart.Month, offerStart.Day, 23, 59, 59);
                DateTime offerStart2 = offerEnd.AddSeconds(1);
                DateTime offerEnd2 = new DateTime(offerStart2.Year, offerStart2.Month, offerStart2.Day, 19, 54, 59);
                DateTime offerStart3 = offerEnd2.AddSeconds(1);
                DateTime offerEnd3 = new DateTime(offerStart3.Year, offerStart3.Month, offerStart3.Day, 23, 59, 59);

                // Inside the install-day window the flag is kept true, and inside the third window
                // the message is created. Any other time, including the second window, sets the
                // flag false, so later calls log "not eligible".
                if (DateTime.Now >= offerStart && DateTime.Now <= offerEnd)
                {
                    MoonBug.Log("Day 1 Offer - first install window");
                    SingletonMonoBehaviour<User>.Instance.SetSetting("Day1IncentiveValid", true);

                }
                else if (DateTime.Now >= offerStart3 && DateTime.Now <= offerEnd3)
                {
                    MoonBug.Log("Day 1 Offer - valid time window");
                    SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("SkateboardDay1");
                }
                else
                {
                    MoonBug.Log("Day 1 Offer - invalid window {0}".F(DateTime.Now.ToShortTimeString()));
                    SingletonMonoBehaviour<User>.Instance.SetSetting("Day1IncentiveValid", false);
                }
            }

            else
            {
                MoonBug.Log("Day 1 Offer - not eligible");
            }
        }
        
            
       
        // Until the bonus character is unlocked, the fixed word replaces the daily flow, and no
        // day reset or request happens.
        if (SingletonMonoBehaviour<CharacterManager>.Instance.IsBonusCharacterUnlocked() == false)
        {
            CurrentWord = "MIDEREL";
            m_wordReady = true;
            // Progress is restored without any day check, so the fixed word carries over from day
            // to day.
            SingletonMonoBehaviour<User>.Instance.GetSetting("LetterPickupProgress", out m_letterProgress);

            // Limits letter pickups to one per letter of the word.
            SingletonMonoBehaviour<PlaceholderPickupMgr>.Instance.OverrideMaxPickups(ePickups.LetterPickup, CurrentWord.Length);

            DailyChallengeIndex = -1; //flag that we are running the bonus character challenge

            this.WordExpiryTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            SingletonMonoBehaviour<User>.Instance.SetSetting("WordExpiry", FuzzNetTime.GetEndOfDay(this.WordExpiryTime));

            return;
        }


        long wordExpiry;
        SingletonMonoBehaviour<User>.Instance.GetSetting("WordExpiry", out wordExpiry);
        MoonBug.Log("Getting new daily word from server");
        EvneDor.MiderelTrollRace2.DailyChallenge.DailyChallengeRequest request = new EvneDor.MiderelTrollRace2.DailyChallenge.DailyChallengeRequest();
        CurrentWord = DailyWordGenerator.GetDailyWord();

        // The daily word rolls over at 08:00 local time. At 07:30 it expires today at 08:00; at
        // 09:00 it expires tomorrow at 08:00.
        if (DateTime.Now.Hour < 8)
        {
            WordExpiryTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0);
        }
        else
        {
            var yesterday = DateTime.Now.AddDays(1);
            WordExpiryTime = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 8, 0, 0);
        }
        WordExpiryTime.ToUniversalTime();
        SingletonMonoBehaviour<User>.Instance.SetSetting("WordExpiry",FuzzNetTime.DateTimeToEpoch(WordExpiryTime));

        // Shifting back 8 hours aligns the day number with the 08:00 rollover, so 07:30 on day 100
        // counts as day 99.
        var dayofyear = DateTime.Now.AddHours(-8).DayOfYear;
        if (!SingletonMonoBehaviour<User>.Instance.GetSetting("DailyChallenge_CurrentIndex", out DailyChallengeIndex))
        {
            DailyChallengeIndex = 0;
        }

        int lastcompleteddayofyear;
        SingletonMonoBehaviour<User>.Instance.GetSetting("LetterPickupDay", out lastcompleteddayofyear);

        // Runs once per challenge day, the first time a new day number is seen.
        if (dayofyear != lastcompleteddayofyear)
        {
            //reset the rewardgiven flag for the day challenge so we dont require a client upgrade - if the rewarded setting nolonger exists
            SingletonMonoBehaviour<User>.Instance.SetSetting(REWARDED_KEY, false);

            BrivaRo.Metrics.MetricsManager.LogEvent("Misc", "DailyWord_Start");

            //reset the progress
            //do streak on the new word only
            bool dailyChallengecomplete;
            if (!SingletonMonoBehaviour<User>.Instance.GetSetting("DailyChallengeComplete", out dailyChallengecomplete))
            {
                dailyChallengecomplete = false;
            }
            long dailyChallengeCompelteTime;
            if (!SingletonMonoBehaviour<User>.Instance.GetSetting("DailyChallengeCompleteTime", out dailyChallengeCompelteTime))
            {
                dailyChallengeCompelteTime = 0;
            }

            // ApplyDailyReward stores GetEndOfDay of the expiry in force at completion. A word
            // finished in the window ending day 100 08:00 stores day 100's end. Today's expiry of
            // day 101 08:00 minus one day matches that, so the streak grows; a skipped day fails
            // the match and the streak resets.
            if (dailyChallengecomplete && dailyChallengeCompelteTime == FuzzNetTime.GetEndOfDay(WordExpiryTime.AddDays(-1)))
            {
                DailyChallengeIndex++;
                SingletonMonoBehaviour<User>.Instance.SetSetting("DailyChallenge_CurrentIndex", DailyChallengeIndex);
            }
            else
            {
                // Logs the length of the broken streak before zeroing it.
                BrivaRo.Metrics.MetricsManager.LogEvent("DailyChallengeStreak", "LastStreakDays", new Dictionary<string, object>{ { "LastStreakDays", DailyChallengeIndex } });

                //reset
                DailyChallengeIndex = 0;
                SingletonMonoBehaviour<User>.Instance.SetSetting("DailyChallenge_CurrentIndex", DailyChallengeIndex);
            }

            // Cleared so the streak only continues if today's word is also finished.
            SingletonMonoBehaviour<User>.Instance.SetSetting("DailyChallengeComplete", false);

            //store the word we completed and cleared if it hasnt been cleared
            SingletonMonoBehaviour<User>.Instance.SetSetting("LetterPickupDay", dayofyear);
            SingletonMonoBehaviour<User>.Instance.SetSetting("LetterPickupProgress", 0);
            m_letterProgress = 0;

            // Refreshes the daily challenge menu if that panel exists, so it shows the reset
            // state.
            var dailyChallengePanel = SingletonMonoBehaviour<UI>.Instance.GetPanel("DailyChallenge");
            if (dailyChallengePanel != null)
            {
                var page = dailyChallengePanel.GetComponent<DailyChallengePage>();
                if (page != null)
                {
                    page.SetupDailyChallengeMenu();
                }
            }
            
        }
        else
        {
            // Same challenge day: resume the saved progress.
            SingletonMonoBehaviour<User>.Instance.GetSetting("LetterPickupProgress", out m_letterProgress);
        }
        

        // Runs for the daily word on both new and resumed days.
        SingletonMonoBehaviour<PlaceholderPickupMgr>.Instance.OverrideMaxPickups(ePickups.LetterPickup, CurrentWord.Length);

        // Sends the request built earlier; CurrentWord itself comes from DailyWordGenerator, not
        // from this request.
        SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(request, new EvneDor.BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true });
    }

    /// <summary>
    /// Wraps the collected prefix in a colour tag and spaces the letters. "ABC" with progress 2
    /// gives "[FAB600]A B [-]C ". When every letter is collected, no closing tag is appended.
    /// </summary>
    string WordToHUD(string currentWord)
    {
        bool collectedSoFar = false;
        var sb = new StringBuilder();
        for (var i = 0; i < currentWord.Length; i++)
        {
            if (collectedSoFar == false && m_letterProgress > i)
            {
                collectedSoFar = true;
                sb.Append("[FAB600]");
            }
            else if (collectedSoFar == true && m_letterProgress <= i)
            {
                sb.Append("[-]");
                collectedSoFar = false;
            }

            sb.Append(currentWord[i] + " ");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Requires progress below the word length, otherwise indexing throws.
    /// </summary>
    public char GetCurrentLetter()
    {
        return CurrentWord[m_letterProgress];
    }

    /// <summary>
    /// No bound check here; once progress passes the word length, the Substring calls below throw.
    /// </summary>
    internal void LetterCollected()
    {
        m_CollectedThisRun = true;
        m_letterProgress++;

        var currentWord = this.CurrentWord;
        // The toast text inserts a colour tag after the collected part, e.g. "MID[ffffff01]EREL"
        // at progress 3. The completion sound is attached only on the last letter.
        SingletonMonoBehaviour<ToastManager>.Instance.QueueToast(ToastMessageData.CreateDailyWord(
            currentWord.Substring(0, m_letterProgress) + "[ffffff01]" + currentWord.Substring(m_letterProgress),
            currentWord,
            null,
            (m_letterProgress >= CurrentWord.Length) ? m_WordCompleteSound : null)
        );

        MoonBug.Log("Current word progress : " + CurrentWord.Substring(0, m_letterProgress));

        // Saved after each letter so a restart resumes mid-word.
        SingletonMonoBehaviour<User>.Instance.SetSetting("LetterPickupProgress", m_letterProgress);
    }

    /// <summary>
    /// Returns -1 for any non-coin reward.
    /// </summary>
    public int GetRewardValue()
    {
        if (SingletonMonoBehaviour<GameController>.Instance.dailyRewards[DailyChallengeIndexSafe].rewardType == GameController.DailyBonusRewards.ERewardType.kRewardCoins)
        {
            return SingletonMonoBehaviour<GameController>.Instance.dailyRewards[DailyChallengeIndexSafe].quantity;
        }
        return -1;
    }

    /// <summary>
    /// Paid at most once per challenge day through REWARDED_KEY, which GetWordFromServer clears on
    /// a new day. The flag is set at the end even when the word is unfinished, so any call marks
    /// the day rewarded.
    /// </summary>
    public void ApplyDailyReward(bool lDouble)
    {
        if (HasRewardBeenGiven)
        {
            return;
        }
        if (m_letterProgress >= CurrentWord.Length)
        {
            if (SingletonMonoBehaviour<GameController>.Instance.dailyRewards[DailyChallengeIndexSafe].rewardType == GameController.DailyBonusRewards.ERewardType.kRewardCoins)
            {
                // A quantity of 50 pays 100 when doubled.
                int reward = SingletonMonoBehaviour<GameController>.Instance.dailyRewards[DailyChallengeIndexSafe].quantity * (lDouble ? 2 : 1);
                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Coins", reward);
            }
            else
            {
                SingletonMonoBehaviour<MiderelController>.Instance.SuperMysteryBoxesCollected++;
                SingletonMonoBehaviour<MiderelController>.Instance.MysteryBoxesCollected++;
                MysteryBoxRewardsPage.SetType(MysteryBoxManager.EMysteryBoxType.Super);
                UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
            }

            // Finishing the fixed word unlocks the bonus character; otherwise the daily completion
            // is recorded for the streak check.
            if (SingletonMonoBehaviour<CharacterManager>.Instance.IsBonusCharacterUnlocked() == false)
            {
                var group = eAvatar.MonkeyKing;
                GooglePlay.CompleteAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
                // The item name is "Character" plus the avatar's enum value in two digits, e.g.
                // value 5 gives "Character05".
                var obj = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Character", string.Format("Character{0:d2}", (int)group));

                SingletonMonoBehaviour<CharacterManager>.Instance.SetBonusCharacterUnlocked();

                UISingletonScreen<MainMenuScreen>.Instance.AddMiderelBadge(obj);

                SingletonMonoBehaviour<User>.Instance.SetSetting(BONUS_UNLOCK_KEY, FuzzNetTime.GetEndOfDay(this.WordExpiryTime));
            }
			else
			{
                BrivaRo.Metrics.MetricsManager.LogEvent("Misc", "DailyWord_Complete");
				SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_completeDailyChallenge, 1);
                SingletonMonoBehaviour<User>.Instance.SetSetting("DailyChallengeComplete", true);
                // Read back by GetWordFromServer on the next day to decide the streak.
                SingletonMonoBehaviour<User>.Instance.SetSetting("DailyChallengeCompleteTime", FuzzNetTime.GetEndOfDay(this.WordExpiryTime));
			}
        }
        SingletonMonoBehaviour<User>.Instance.SetSetting(REWARDED_KEY, true);
    }

    public void ResetPerRunValues()
    {
        m_CollectedThisRun = false;
    }

    public bool MiderelChallengeActive()
    {
        var bonusCharacterUnlocked = SingletonMonoBehaviour<CharacterManager>.Instance.IsBonusCharacterUnlocked();

        // Reduces to: not unlocked, or index still -1. The -1 remains after unlocking until
        // GetWordFromServer loads the daily index.
        if (bonusCharacterUnlocked == false || (bonusCharacterUnlocked && DailyChallengeIndex == -1))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pausing does nothing; only resuming reloads the word.
    /// </summary>
    void ApplicationPause(bool pauseState)
    {
        if (pauseState == false)
        {
            this.GetWordFromServer();
        }
    }


    public string GetDailyChallengeTimeRemain()
    {
        return string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("DailyChallenge_TimeVar"), GetTimeStringWithoutPrefix());
    }

    public string GetTimeStringWithoutPrefix()
    {
        // A negative remainder after expiry is clamped to zero.
        var timeLeft = SingletonMonoBehaviour<LetterPickupManager>.Instance.WordExpiryTime.ToUniversalTime() - FuzzNetTime.UtcNow;
        if (timeLeft.TotalSeconds <= 0)
        {
            timeLeft = new TimeSpan(0);
        }


        // Adding the span to MinValue allows clock formatting, but spans of 24 hours or more wrap,
        // so 25 hours shows "01:00:00".
        var time = DateTime.MinValue.Add(timeLeft);
        return time.ToString(@"HH\:mm\:ss");
    }



}

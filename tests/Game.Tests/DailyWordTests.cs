using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The daily word, from the host's scene 1, for a player who has won the bonus character: the day's word's
    // letters picked up in a run show on the end screen, which pays the day's reward once the word is complete, and once
    // only; the goals menu's page shows the word done, and the next day's word the streak's next day, unless a day was
    // skipped. A word's day runs from 8 in the morning.
    public class DailyWordTests : HostGame
    {
        private const string kCollectButton = "DailyEndInner/CompletePopup/CollectButton";

        private static void StartRun()
        {
            PlayerPrefs.SetString("OwnedItems", "{\"Items\":[490]}");
            // Set before the start, so the game loads it with the run.
            PlayerPrefs.SetInt("UnlockedCharacter_EndFlow_Miderel", 1);
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
        }

        // Letters picked up: what the letter pickup's own code sends to the troll.
        private static void PickUpLetters(int pCount)
        {
            for (int i = 0; i < pCount; i++)
            {
                Send("Miderel", "PickupCollect_LetterPickup");
            }
        }

        // Letters picked up in a run that then ends at the barrier: its end screen, once the word has shown.
        private static void EndScreenAfter(int pLetters)
        {
            PickUpLetters(pLetters);
            Swipe(-1f);
            Assert.True(StepUntil(() => UISingletonScreen<DailyChallengeEndScreen>.Instance.IsScreenActive, 600));
            // 30 steps per letter plus 60, e.g. 210 steps for a 5-letter word.
            Step(30 * LetterPickupManager.Instance.CurrentWord.Length + 60);
        }

        // At noon, and before 8 in the morning, when the day's word is still the one that began the day before.
        [Theory]
        [InlineData(12)]
        [InlineData(6)]
        public void TheWordsLettersPickedUpInARunPayTheDaysRewardOnceTheWordIsComplete(int pHour)
        {
            AtHour(pHour, WordDoneAndTheStreak);
        }

        private static void WordDoneAndTheStreak()
        {
            StartRun();
            // The word of the day that its letters are saved under (before 8 in the morning, the day before).
            string lWord = LetterPickupManager.Instance.CurrentWord.ToUpper();
            int lWordDay = Setting("LetterPickupDay");
            // The word list wraps: a day index past the list's end starts again from its first
            // word.
            Assert.Equal(DailyWordGenerator.wordList[lWordDay % DailyWordGenerator.wordList.Count].ToUpper(), lWord);
            EndScreenAfter(lWord.Length);
            Transform lTable = GameObject.Find("DailyEndInner").transform.Find("WordDisplay/Table");
            Assert.Equal(lWord, Letters(lTable));
            // 250 is the first day's reward.
            Assert.Equal("250", Field<UILabel>(Field<BlurCounter>(UISingletonScreen<DailyChallengeEndScreen>.Instance, "m_CoinCounter"), "m_PrimaryLabel").text);
            // The time left to the next word, to 8 in the morning here.
            TimeSpan lLeft = TimeSpan.Parse(Field<UILabel>(UISingletonScreen<DailyChallengeEndScreen>.Instance, "m_TimeToTomorrow").text);
            // The next word comes at 8 today if it is before 8, else at 8 tomorrow (24 + 8 = 32
            // hours), within 2 seconds.
            Assert.InRange((DateTime.Today.AddHours(DateTime.Now.Hour < 8 ? 8 : 32) - DateTime.Now - lLeft).TotalSeconds, -2, 2);

            // The collect button's tap pays it, and the button goes with its popup.
            Send(kCollectButton, "OnClick");
            // The button goes with its popup once the reward is paid.
            Assert.Null(GameObject.Find(kCollectButton));
            Assert.Equal(250, Setting("Currency_Coins"));
            Send("DailyChallengeEndScreen", "Next");
            Assert.True(StepUntil(() => UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive, 30));
            Step(150);
            // 256 is the 250 reward plus the run's 6 coins.
            Assert.Equal(256, Setting("Currency_Coins"));

            Send("ScoreEndFlow", "HomePressed");
            Step(30);
            Send("GoalsMenu", "ShowMenuWithTarget", "DailyChallenge");
            Step(2);
            DailyChallengePage lPage = UI.Instance.GetPanel("DailyChallenge").GetComponent<DailyChallengePage>();
            Assert.True(Field<GameObject>(lPage, "m_wordComplete").activeSelf);
            Assert.Equal("250", lPage.transform.Find("Day1 Block/QuantityLabel").GetComponent<UILabel>().text);

            // The save of a word done a day earlier: the next day's word is Day 2 of the streak; two days earlier, a day
            // was skipped and the streak starts again at Day 1.
            User.Instance.GetSetting("DailyChallengeCompleteTime", out long lDeadline);
            foreach ((int lDaysEarlier, string lToday) in new[] { (1, "Day2 Block"), (2, "Day1 Block") })
            {
                User.Instance.SetSetting("DailyChallengeComplete", true);
                // Deadline, completion flag and word day all move back together, as a save from
                // that many days earlier would hold them.
                User.Instance.SetSetting("DailyChallengeCompleteTime", lDeadline - lDaysEarlier * 86400000L);
                User.Instance.SetSetting("LetterPickupDay", lWordDay - lDaysEarlier);
                NextStart();
                Send("GoalsMenu", "ShowMenuWithTarget", "DailyChallenge");
                Step(2);
                lPage = UI.Instance.GetPanel("DailyChallenge").GetComponent<DailyChallengePage>();
                Assert.Equal(LocalisationManager.Instance.GetLocalisation("Today"), lPage.transform.Find(lToday + "/DayLabel").GetComponent<UILabel>().text);
            }
        }

        // A run that leaves the word a letter short: its end screen has no reward to collect.
        [Fact]
        public void AnUnfinishedWordsEndScreenHasNoRewardToCollect()
        {
            StartRun();
            EndScreenAfter(LetterPickupManager.Instance.CurrentWord.Length - 1);
            Assert.Null(GameObject.Find(kCollectButton));
        }

        // The clock at the given hour, whatever the hour, by the time zone (the western one where two have it): a word's day
        // runs from 8 in the morning, and a streak goes on from a word to the next.
        private static void AtHour(int pHour, Action pPlay)
        {
            string lZone = Environment.GetEnvironmentVariable("TZ");
            // Hours ahead of UTC that put the local clock at pHour, kept in 0 to 23 when the
            // difference is negative, e.g. hour 6 at 20 UTC gives 10.
            int lOffset = ((pHour - DateTime.UtcNow.Hour) % 24 + 24) % 24;
            // Folds into -12 to 11, so an offset of 12 becomes -12, the western zone, and 14
            // becomes -10.
            lOffset = lOffset >= 12 ? lOffset - 24 : lOffset;
            // Etc/GMT signs run opposite to the offset: Etc/GMT-3 is 3 hours ahead of UTC.
            Environment.SetEnvironmentVariable("TZ", lOffset == 0 ? "Etc/GMT" : "Etc/GMT" + (lOffset > 0 ? "-" : "+") + Math.Abs(lOffset));
            // Clears the cached local zone, so the new TZ takes effect.
            TimeZoneInfo.ClearCachedData();
            try
            {
                pPlay();
            }
            finally
            {
                // Restored even when the test fails; a null zone removes TZ again.
                Environment.SetEnvironmentVariable("TZ", lZone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        private static string Letters(Transform pTable)
        {
            string lLetters = "";
            foreach (Transform lLetter in pTable)
            {
                // Every slot must show its letter as collected.
                Assert.True(lLetter.Find("Collected").gameObject.activeSelf);
                lLetters += lLetter.Find("Collected").GetComponent<UILabel>().text;
            }
            return lLetters;
        }
    }
}

using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 10, the daily word, from the host's scene 1, for a player who has won the bonus character: the day's word's
    // letters picked up in a run show on the end screen, which pays the day's reward once the word is complete, and once
    // only; the goals menu's page shows the word done. A word's day runs from 8 in the morning.
    public class DailyWordTests : HostGame
    {
        private static void StartRun()
        {
            PlayerPrefs.SetString("OwnedItems", "{\"Items\":[490]}");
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

        [Fact]
        public void TheWordsLettersPickedUpInARunPayTheDaysRewardOnceTheWordIsComplete()
        {
            StartRun();
            string lWord = DailyWordGenerator.GetDailyWord().ToUpper();
            PickUpLetters(lWord.Length);
            Swipe(-1f);
            Assert.True(StepUntil(() => UISingletonScreen<DailyChallengeEndScreen>.Instance.IsScreenActive, 600));
            Step(30 * lWord.Length + 60);
            Transform lTable = GameObject.Find("DailyEndInner").transform.Find("WordDisplay/Table");
            Assert.Equal(lWord, Letters(lTable));
            Assert.Equal("250", Field<UILabel>(Field<BlurCounter>(UISingletonScreen<DailyChallengeEndScreen>.Instance, "m_CoinCounter"), "m_PrimaryLabel").text);

            Send("DailyChallengeEndScreen", "Collect");
            Send("DailyChallengeEndScreen", "Collect");
            Assert.Equal(250, Setting("Currency_Coins"));
            Send("DailyChallengeEndScreen", "Next");
            Assert.True(StepUntil(() => UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive, 30));
            Step(150);
            Assert.Equal(256, Setting("Currency_Coins"));

            Send("ScoreEndFlow", "HomePressed");
            Step(30);
            Send("GoalsMenu", "ShowMenuWithTarget", "DailyChallenge");
            Step(2);
            DailyChallengePage lPage = UI.Instance.GetPanel("DailyChallenge").GetComponent<DailyChallengePage>();
            Assert.True(Field<GameObject>(lPage, "m_wordComplete").activeSelf);
            Assert.Equal("250", lPage.transform.Find("Day1 Block/QuantityLabel").GetComponent<UILabel>().text);
        }

        private static string Letters(Transform pTable)
        {
            string lLetters = "";
            foreach (Transform lLetter in pTable)
            {
                Assert.True(lLetter.Find("Collected").gameObject.activeSelf);
                lLetters += lLetter.Find("Collected").GetComponent<UILabel>().text;
            }
            return lLetters;
        }
    }
}

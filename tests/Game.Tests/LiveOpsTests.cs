using System;
using System.Collections.Generic;
using System.Reflection;
using EvneDor.MiderelTrollRace2.DailyEventBulletins;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Jobs 10, 11 and 12: the daily word, the weekly hunt and the daily events that run around the runs.
    public class LiveOpsTests : Player
    {
        private GameObject m_Managers;
        private User m_User;

        // The game scene's managers that these jobs read, the game at its main menu; GameController and
        // CharacterManager hold their state only (their own Start builds the track and the avatar).
        private void Scene(Action<GameObject> pScreens = null, params string[] pPanels)
        {
            m_Managers = new GameObject("Managers");
            m_User = m_Managers.AddComponent<User>();
            m_Managers.AddComponent<MoonBug>();
            GameController lGame = m_Managers.AddComponent<GameController>();
            lGame.enabled = false;
            typeof(GameController).GetField("m_GameState", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lGame, GameController.State.MainMenu);
            m_Managers.AddComponent<CharacterManager>().enabled = false;
            m_Managers.AddComponent<LocalisationManager>();
            GameObject lRoot = new GameObject("UI Root");
            foreach (string lPanel in pPanels)
            {
                Child(lRoot, lPanel).AddComponent<UIPanel>();
            }
            if (pScreens != null)
            {
                pScreens(lRoot);
            }
            Child(lRoot, "UI").AddComponent<UI>();
            m_Managers.AddComponent<BadgeManager>();
        }

        private static GameObject Child(GameObject pParent, string pName)
        {
            GameObject lChild = new GameObject(pName);
            lChild.transform.parent = pParent.transform;
            return lChild;
        }

        // A scene object as the editor wires it: each unset component or GameObject field that the script serialises
        // gets a child of its own, named after the field (the game's own scripts there wired in turn). The object
        // wakes when its parent is activated.
        private static T Wired<T>(GameObject pParent, string pName) where T : MonoBehaviour
        {
            T lScript = Child(pParent, pName).AddComponent<T>();
            Wire(lScript);
            return lScript;
        }

        private static void Wire(Component pScript)
        {
            foreach (FieldInfo lField in pScript.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type lType = lField.FieldType;
                bool lSerialised = lField.IsPublic || lField.IsDefined(typeof(SerializeField));
                if (lSerialised && lField.GetValue(pScript) == null && (lType == typeof(GameObject) || typeof(Component).IsAssignableFrom(lType)))
                {
                    GameObject lChild = Child(pScript.gameObject, lField.Name);
                    Component lPart = lType == typeof(GameObject) ? null : lChild.AddComponent(lType);
                    lField.SetValue(pScript, lPart == null ? lChild : (object)lPart);
                    if (lPart != null && lType.Assembly == typeof(UI).Assembly)
                    {
                        Wire(lPart);
                    }
                }
            }
        }

        private static void Frames(int pCount)
        {
            for (int i = 0; i < pCount; i++)
            {
                PlayerLoop.Step(1f / 30f);
            }
        }

        // The daily word's managers, the bonus character (whose word comes first) already won.
        private LetterPickupManager DailyWordScene()
        {
            Scene();
            m_User.Purchase(490);
            new GameObject("FuzzNet").AddComponent<FuzzNetWWWSpool>();
            GameController.Instance.selnoRelter = new EvneDor.AuthenticatedFuzzNetter(new List<string>());
            m_Managers.AddComponent<PlaceholderPickupMgr>();
            m_Managers.AddComponent<ToastManager>();
            MissionManager lMissions = m_Managers.AddComponent<MissionManager>();
            lMissions.m_GroupCount = 1;
            lMissions.m_MissionPool = new[] { new Mission { m_Name = "Daily", m_ObjectiveType = Mission.EObjectiveType.k_completeDailyChallenge, m_ScalingTarget = new[] { 1 } } };
            m_Managers.AddComponent<MiderelController>().enabled = false;
            return m_Managers.AddComponent<LetterPickupManager>();
        }

        [Fact]
        public void TheDailyWordCollectedLetterByLetterPaysTheDaysRewardOnce()
        {
            LetterPickupManager lLetters = DailyWordScene();
            MiderelController lMiderel = MiderelController.Instance;
            MissionManager lMissions = MissionManager.Instance;

            // What MiderelController's Start asks for.
            lLetters.GetWordFromServer();
            lMissions.GetFromServer();
            string lWord = DailyWordGenerator.GetDailyWord();
            Assert.Equal(lWord, lLetters.CurrentWord);
            Assert.True(lLetters.WordActive);
            for (int i = 0; i < lWord.Length - 1; i++)
            {
                lMiderel.SendMessage("PickupCollect_LetterPickup");
            }
            lLetters.GetWordFromServer();
            Assert.Equal(lWord.Length - 1, lLetters.Progress);
            lMiderel.SendMessage("PickupCollect_LetterPickup");
            Assert.True(lLetters.TodayComplete);

            // The daily challenge page, opened from the goals menu: the word, collected, and the five days' rewards.
            GameObject lPageRoot = new GameObject("DailyChallenge");
            lPageRoot.SetActive(false);
            DailyChallengePage lPage = Wired<DailyChallengePage>(lPageRoot, "Page");
            Transform lDisplay = lPage.transform.Find("m_WordDisplay");
            lDisplay.Find("m_RegionWidget").GetComponent<UIWidget>().width = 300;
            GameObject lLetter = lDisplay.Find("m_LetterTemplate").gameObject;
            foreach (string lState in new[] { "Uncollected", "Collected" })
            {
                GameObject lLabel = Child(lLetter, lState);
                lLabel.AddComponent<UILabel>();
                lLabel.AddComponent<TweenAlpha>();
                lLabel.AddComponent<TweenScale>();
            }
            for (int i = 1; i <= 5; i++)
            {
                GameController.Instance.dailyRewards[i - 1].quantity = 250 * i;
                // The tile's sparkle is an effect of its own, left out.
                UnityEngine.Object.DestroyImmediate(Wired<DailyChallengeTile>(lPage.gameObject, "Day" + i + " Block").transform.Find("m_RazelDazzel").gameObject);
            }
            lPageRoot.SetActive(true);
            Frames(30 * lWord.Length + 5);
            Transform lTable = lDisplay.transform.Find("m_Table");
            Assert.True(lPage.transform.Find("m_wordActive").gameObject.activeSelf);
            Assert.Equal(lWord.Length, lTable.childCount);
            for (int i = 0; i < lWord.Length; i++)
            {
                Assert.True(lTable.GetChild(i).Find("Collected").gameObject.activeSelf);
                Assert.Equal(lWord.Substring(i, 1).ToUpper(), lTable.GetChild(i).Find("Collected").GetComponent<UILabel>().text);
            }
            Assert.Equal("750", lPage.transform.Find("Day3 Block/m_QuantityLabel").GetComponent<UILabel>().text);
            Assert.True(lPage.transform.Find("Day1 Block/m_DayLabel").gameObject.activeSelf);

            lLetters.ApplyDailyReward(false);
            lLetters.ApplyDailyReward(true);
            int lCoins;
            m_User.GetSetting("Currency_Coins", out lCoins);
            Assert.Equal(250, lCoins);
            Assert.True(lLetters.HasRewardBeenGiven);
            lPageRoot.SetActive(false);
            lPageRoot.SetActive(true);
            Assert.True(lPage.transform.Find("m_wordComplete").gameObject.activeSelf);
            Assert.False(lPage.transform.Find("m_wordActive").gameObject.activeSelf);
            Assert.Equal(1, (int)lMissions.GetActiveMissions()[0].TopMission.CurrentCounter);
        }

        // A word's day runs from 8 in the morning: one started before 8 keeps its letters from run to run until then.
        [Fact]
        public void AWordStartedBeforeEightInTheMorningKeepsItsLettersFromRunToRun()
        {
            string lZone = Environment.GetEnvironmentVariable("TZ");
            int lOffset = ((3 - DateTime.UtcNow.Hour) % 24 + 24) % 24;
            lOffset = lOffset > 12 ? lOffset - 24 : lOffset;
            Environment.SetEnvironmentVariable("TZ", lOffset == 0 ? "Etc/GMT" : "Etc/GMT" + (lOffset > 0 ? "-" : "+") + Math.Abs(lOffset));
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.True(DateTime.Now.Hour < 8);
                LetterPickupManager lLetters = DailyWordScene();
                lLetters.GetWordFromServer();
                MiderelController.Instance.SendMessage("PickupCollect_LetterPickup");
                lLetters.GetWordFromServer();
                Assert.Equal(1, lLetters.Progress);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", lZone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void TheWeeksTokensCountOnTheHUDUpToItsTargetAndPayItsPrize()
        {
            Scene(pRoot =>
            {
                GameObject lHUD = Child(pRoot, "HUD");
                lHUD.AddComponent<HUDEndlessPage>().m_tokenHUDRef = Child(lHUD, "Tokens");
                Child(lHUD, "ManagedLabel Tokens").AddComponent<UILabel>();
            });
            m_User.SetSetting("HuntStart", 1);
            m_User.SetSetting("HuntCount1", 3);
            MiderelController lMiderel = m_Managers.AddComponent<MiderelController>();
            lMiderel.enabled = false;
            WeeklyHuntManager lHunt = m_Managers.AddComponent<WeeklyHuntManager>();
            lHunt.m_huntData = new[]
            {
                new WeeklyHuntData { m_Id = "Gem", m_tokenQuantity = 2, m_rewardQuantity = 5 }, new WeeklyHuntData(), new WeeklyHuntData()
            };
            Frames(1);
            UILabel lLabel = UI.Instance.GetLabel("ManagedLabel Tokens");

            Assert.Equal("0 / 2", lLabel.text);
            for (int i = 0; i < 3; i++)
            {
                lMiderel.SendMessage("PickupCollect_Token");
            }
            int lSaved, lGems, lGemsBefore;
            m_User.GetSetting("HuntCount1", out lSaved);
            Assert.Equal("2 / 2", lLabel.text);
            Assert.Equal(2, lSaved);
            Assert.Equal(3, UI.Instance.m_Tokens);
            Assert.True(lHunt.WaitingToAwardPrize);
            m_User.GetSetting("Currency_Gems", out lGemsBefore);
            lHunt.CollectPrize();
            m_User.GetSetting("Currency_Gems", out lGems);
            Assert.Equal(lGemsBefore + 5, lGems);
            Assert.False(lHunt.WaitingToAwardPrize);
        }

        [Fact]
        public void TheSavedDailyEventStartsAtTheMainMenuAndOpensTheEventJackpot()
        {
            Scene(null, "DailyEvent");
            m_User.Purchase(490);
            m_User.SetSetting("AccountVersion", 1);
            long lNow = FuzzNetTime.DateTimeToEpoch(DateTime.UtcNow);
            DailyEventMysteryBoxBonus lSaved = new DailyEventMysteryBoxBonus { Identifier = "Jackpot day", StartTimestamp = lNow - 3600000, EndTimestamp = lNow + 3600000 };
            m_User.SetSetting("DailyEventManager Event", lSaved.Serialise());
            Child(UI.Instance.GetPanel("DailyEvent").gameObject, "Page").AddComponent<DailyEventPage>();
            DailyEventManager lEvents = m_Managers.AddComponent<DailyEventManager>();
            Frames(2);

            Assert.Equal(eDailyEventType.MysteryBoxBonus, lEvents.currentEvent.type);
            Assert.Equal("Jackpot day", lEvents.currentEvent.bulletin.Identifier);
            Assert.True(BadgeManager.Instance.HasMatchingPath(BadgeManager.Instance.AddPath("MainMenu", "DailyEvent", BadgeManager.EBadgeType.BasicBadge)));
            MysteryBoxPrizeDistribution.Rarities lJackpot = new MysteryBoxPrizeDistribution.Rarities { jackpotType = MysteryBoxPrizeDistribution.eJackPotType.DailyEventJackpot };
            MysteryBoxPrizeDistribution.Rarities lNormal = new MysteryBoxPrizeDistribution.Rarities { jackpotType = MysteryBoxPrizeDistribution.eJackPotType.NormalJackpot };
            Assert.False(lJackpot.ShouldBeIgnored());
            Assert.True(lNormal.ShouldBeIgnored());
        }
    }
}

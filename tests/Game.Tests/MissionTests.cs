using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: missions dealt from the scene's pool count a run's events; a run that completes
    // one goes through the goals end screen, which pays its points and gems, before the score screen saves the run; the
    // missions and points are found again at the next start, and the goals menu shows them.
    public class MissionTests : HostGame
    {
        // A player's saved missions, by name, each with its progress.
        private static void SaveMissions(params (string, float)[][] pGroups)
        {
            for (int i = 0; i < pGroups.Length; i++)
            {
                string lMissions = string.Join(",", pGroups[i].Select(lMission => "{\"m_Name\":\"" + lMission.Item1 + "\",\"m_Counter\":" + lMission.Item2.ToString("0.0")
                    + ",\"m_Complete\":false}"));
                PlayerPrefs.SetString("MissionGroup" + i, "{\"kVersion\":1,\"m_debugName\":\"Group" + i + "\",\"m_missions\":[" + lMissions + "]}");
            }
        }

        private static string[] Missions(int pGroup)
        {
            return MissionManager.Instance.GetActiveMissions()[pGroup].Missions.Select(lMission => lMission.m_Name).ToArray();
        }

        // A run that completes the rare mission at the top of the first group (its coins 248 of 250) and, of the second group's
        // coins (pCoins of 100), no other unless told, up to the goals end screen.
        private static void RunToTheGoalsScreen(float pCoins = 0f)
        {
            SaveMissions(new[] { ("CoinHoard", 248f), ("Jumps", 3f), ("Rolls", 0f) }, new[] { ("Coins", pCoins), ("Pokes", 0f), ("Score", 0f) },
                new[] { ("MysteryBoxes", 0f), ("Rings", 0f), ("Bumps", 0f) });
            StartGame();
            Assert.Equal(new[] { "CoinHoard", "Jumps", "Rolls" }, Missions(0));
            Assert.Equal(3f, MissionManager.Instance.GetActiveMissions()[0].Missions[1].CurrentCounter);
            Run();
        }

        // A run that ends at the coin lane's barrier, up to the goals end screen.
        private static void Run()
        {
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Swipe(-1f);
            Assert.True(StepUntil(() => UISingletonScreen<GoalsEndScreen>.Instance.IsScreenActive, 600));
            Assert.False(UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive);
        }

        [Fact]
        public void ARunThatCompletesAMissionPaysItOnTheGoalsScreenBeforeTheScoreScreenSavesTheRun()
        {
            RunToTheGoalsScreen();

            // The card's point flies to the level's bar, then the rare mission's gem: its point and its two gems.
            Step(60);
            Assert.Equal(new[] { 7, 1, 0 }, new[] { Setting("Currency_Gems"), Setting("MissionScore"), Setting("Currency_Coins") });
            Send("GoalsEndFlowInner/FullScreenButton", "OnClick");
            Assert.True(UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive);
            Assert.Equal(6, Setting("Currency_Coins"));
            Assert.Equal("Jumps", Missions(0)[0]);
            PlayerLoop.Quit();

            // The next start: another life of the game, which forgot this one, from the saved file alone.
            string lNext = Path.Combine(Application.persistentDataPath, "next");
            Directory.CreateDirectory(lNext);
            File.Copy(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), Path.Combine(lNext, "PlayerPrefs.json"));
            PlayerLoop.Reset();
            typeof(Player).GetMethod("ForgetTheLastGame", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Application.persistentDataPath = lNext;
            StartGame();
            Assert.Equal(new[] { "Jumps", "Rolls" }, Missions(0).Take(2));
            Assert.Equal(3f, MissionManager.Instance.GetActiveMissions()[0].TopMission.CurrentCounter);
            Assert.Equal(1, MissionManager.Instance.CurrentScore);

            // The goals menu opens on the missions: a card for each group's mission, the top one with its progress.
            Send("GoalsMenu", "ShowMenu");
            Step(2);
            Assert.True(Shown("Missions"));
            Assert.Equal("3/20", GameObject.Find("Mission_Jumps").GetComponent<MissionCard>().transform.Find("ProgressLabel").GetComponent<UILabel>().text);

            // A card's skip, confirmed, costs 5 gems and pays the mission's point; too few gems open the need-more popup.
            Send("Mission_Jumps/SkipButton", "OnClick");
            Send("Message", "OnTickPressed");
            Assert.Equal(new[] { 2, 2 }, new[] { Setting("Currency_Gems"), Setting("MissionScore") });
            Assert.Equal("Rolls", Missions(0)[0]);
            Send("Mission_Rolls/SkipButton", "OnClick");
            Send("Message", "OnTickPressed");
            Assert.True(Shown("NeedMorePopup"));
            Assert.Equal("Rolls", Missions(0)[0]);
        }

        // Tapped through while the mission's gem flies, the screen pays what is left at once, as much as watched, and the mission
        // leaves its group once.
        [Fact]
        public void TappingThroughTheGoalsScreenPaysTheMissionOnce()
        {
            RunToTheGoalsScreen();
            Send("GoalsEndFlowInner/FullScreenButton", "OnClick");
            Assert.True(StepUntil(() => Field<int>(UISingletonScreen<GoalsEndScreen>.Instance, "m_PointCounter") == 2, 30));
            Send("GoalsEndFlowInner/FullScreenButton", "OnClick");
            Step(30);
            Send("GoalsEndFlowInner/FullScreenButton", "OnClick");
            Assert.True(UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive);
            Assert.Equal(new[] { 7, 1 }, new[] { Setting("Currency_Gems"), Setting("MissionScore") });
            Assert.Equal(new[] { "Jumps", "Rolls" }, Missions(0).Take(2));
        }

        // A tap as the first of two missions' cards goes, before the next one's slide ends, pays the second in full.
        [Fact]
        public void ATapBetweenTwoMissionsPaysTheSecondInFull()
        {
            RunToTheGoalsScreen(99f);
            GoalsEndScreen lScreen = UISingletonScreen<GoalsEndScreen>.Instance;
            Field<MissionGroupDisplay>(lScreen, "m_CompletedDisplay").OnCardSlideComplete += () =>
            {
                if (Field<bool>(lScreen, "m_ExpectingCardSlideEvent"))
                {
                    lScreen.Next();
                }
            };
            Step(60);
            Assert.Equal(new[] { 7, 2 }, new[] { Setting("Currency_Gems"), Setting("MissionScore") });
        }

        // A game closed after a run that completed missions, before the goals end screen paid them, leaves them complete at the
        // top of their groups (one done in one run saved before it is marked so): the next start owes them, and the next goals
        // end screen pays and replaces them; closed again once it has paid, the game owes nothing.
        [Fact]
        public void MissionsLeftCompleteByClosingTheGameArePaidOnceAtTheNextGoalsScreen()
        {
            SaveMissions(new[] { ("CoinHoard", 250f), ("Jumps", 3f), ("Rolls", 0f) }, new[] { ("JumpsInARun", 10f), ("Pokes", 0f), ("Score", 0f) });
            StartGame();
            Assert.Equal(new[] { "CoinHoard", "JumpsInARun" }, MissionManager.Instance.GetCompletedLastRun().Select(lMission => lMission.m_Name));
            Assert.Equal(10f, MissionManager.Instance.GetActiveMissions()[1].TopMission.CurrentCounter);
            Run();
            Step(120);
            Assert.Equal(new[] { 7, 0, 2 }, new[] { Setting("Currency_Gems"), Setting("MissionScore"), Setting("ScoreMultiplier") });
            NextStart();
            Assert.Equal(new[] { "Jumps", "Pokes" }, new[] { Missions(0)[0], Missions(1)[0] });
            Assert.Empty(MissionManager.Instance.GetCompletedLastRun());
        }

        // Under a language that writes a decimal comma, the saved missions are still JSON and read back with their progress.
        [Fact]
        public void MissionsSavedUnderADecimalCommaReadBackWithTheirProgress()
        {
            SaveMissions(new[] { ("CoinHoard", 248.5f), ("Jumps", 3f), ("Rolls", 0f) });
            CultureInfo lCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                StartGame();
                MissionManager.Instance.SaveActiveMissionGroups(true);
                MissionGroup lGroup = new MissionGroup();
                Assert.True(lGroup.FromJSON(PlayerPrefs.GetString("MissionGroup0")));
                Assert.Equal(248.5f, lGroup.Missions[0].CurrentCounter);
            }
            finally
            {
                CultureInfo.CurrentCulture = lCulture;
            }
        }

        // A bump into the wall on a board counts once; the chase that starts a run is no bump. The bump waits for a stretch
        // without the section whose wall beside the right lane a board rides.
        [Fact]
        public void ABumpIntoTheWallOnABoardCountsOnceAndARunsStartNone()
        {
            SaveMissions(new[] { ("Bumps", 0f), ("Jumps", 0f), ("Rolls", 0f) });
            StartGame();
            Mission lBumps = MissionManager.Instance.GetActiveMissions()[0].TopMission;
            Send("MainMenuScreen", "Callback_StartGame");
            Step(330);
            Assert.Equal(0f, lBumps.CurrentCounter);
            Assert.True(StepUntil(() => GameController.Instance.endlessController.currentNode is TrackNode lNode && new[] { lNode, lNode.GetAnyChildNode() }.All(lSection
                => lSection.GetLayerMgr(TrackNode.LayerMgrId.LaneItem).layerMeta?.layerPath != "Prefabs/Track Layers/LaneItems/Multipliers.prefab"), 9000));
            Swipe(1f);
            Step(15);
            Swipe(0f);
            Swipe(0f);
            Step(10);
            Swipe(0f, 1f);
            Step(8);
            Swipe(1f);
            Assert.True(StepUntil(() => MiderelController.Instance.m_MiderelAnimationManager.CurrentAnimation == "Board_BounceR", 5));
            Step(60);
            Assert.Equal(1f, lBumps.CurrentCounter);
        }
    }
}

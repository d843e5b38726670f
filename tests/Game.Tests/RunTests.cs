using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // The start's run through the host's own scenes: the play button lays the theme's track, a swipe moves the troll into
    // the lane of coins, he picks them up, crashes into the barrier after them, and the end screen shows the run's score
    // and coins, which User saves.
    public class RunTests : Player
    {
        private const float kFrame = 1f / 30f;

        public RunTests()
        {
            // As in the player: what the game adds at run time keeps its null fields.
            PlayerLoop.AddedComponentsAreSceneContent = false;
        }

        [Fact]
        public void ARunPicksUpTheCoinsInTheSwipedLaneAndEndsAtTheBarrierWithItsScoreSaved()
        {
            PlayerLoop.RegisterScene(0, "Landing", Program.BuildLandingScene);
            PlayerLoop.RegisterScene(1, "Game", Program.BuildGameScene);
            SceneManager.LoadScene(0);
            Step(120);
            Assert.Equal(GameController.State.MainMenu, GameController.Instance.state);

            GameObject.Find("MainMenu").SendMessage("Callback_StartGame");
            Step(30);
            Assert.Equal(GameController.State.Endless, GameController.Instance.state);
            Assert.Equal(0f, MiderelController.Instance.InterpolatedLanePosition.x);
            Swipe(-1f);
            Step(15);
            Assert.Equal(-3f, MiderelController.Instance.InterpolatedLanePosition.x);

            for (int i = 0; i < 600 && GameController.Instance.state != GameController.State.Result; i++)
            {
                PlayerLoop.Step(kFrame);
            }
            Step(90);
            Assert.Equal(GameController.State.Result, GameController.Instance.state);
            Assert.True(UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive);
            int lScore = UI.Instance.m_Score;
            Assert.True(lScore > 0);
            Assert.Equal(6, UI.Instance.m_Coins);
            Assert.Equal("6", Counter("m_GoldLabel").text);
            Assert.Equal(lScore.ToString(), Counter("m_ScoreLabel").text);
            User.Instance.GetSetting("Currency_Coins", out int lCoins);
            User.Instance.GetSetting("BestScore", out int lBest);
            Assert.Equal(new[] { 6, lScore }, new[] { lCoins, lBest });
        }

        private static void Step(int pFrames)
        {
            for (int i = 0; i < pFrames; i++)
            {
                PlayerLoop.Step(kFrame);
            }
        }

        // A finger across a quarter of the screen, a frame each for down, moved and up, as the host feeds it.
        private static void Swipe(float pX)
        {
            Vector2 lCentre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Vector2 lEnd = lCentre + new Vector2(pX * Screen.height / 4f, 0f);
            foreach ((TouchPhase lPhase, Vector2 lAt) in new[] { (TouchPhase.Began, lCentre), (TouchPhase.Moved, lEnd), (TouchPhase.Ended, lEnd) })
            {
                Input.SetTouches(new Touch { phase = lPhase, position = lAt });
                PlayerLoop.Step(kFrame);
            }
        }

        // The label of one of the end screen's counters.
        private static UILabel Counter(string pField)
        {
            const BindingFlags lPrivate = BindingFlags.Instance | BindingFlags.NonPublic;
            object lCounter = typeof(ScoreEndFlow).GetField(pField, lPrivate).GetValue(UISingletonScreen<ScoreEndFlow>.Instance);
            return (UILabel)typeof(BlurCounter).GetField("m_PrimaryLabel", lPrivate).GetValue(lCounter);
        }
    }
}

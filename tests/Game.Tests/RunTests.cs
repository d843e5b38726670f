using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The start's run through the host's own scenes: the play button lays the theme's track, a swipe moves the troll into
    // the lane of coins, he picks them up, crashes into the barrier after them, and the end screen shows the run's score
    // and coins, which User saves, and its tile the new best.
    public class RunTests : HostGame
    {
        [Fact]
        public void ARunPicksUpTheCoinsInTheSwipedLaneAndEndsAtTheBarrierWithItsScoreSaved()
        {
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Assert.Equal(GameController.State.Endless, GameController.Instance.state);
            Assert.Equal(0f, MiderelController.Instance.InterpolatedLanePosition.x);
            Swipe(-1f);
            Step(15);
            Assert.Equal(-3f, MiderelController.Instance.InterpolatedLanePosition.x);

            StepUntil(() => GameController.Instance.state == GameController.State.Result, 600);
            Step(90);
            Assert.True(UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive);
            int lScore = UI.Instance.m_Score;
            Assert.True(lScore > 0);
            Assert.Equal(6, UI.Instance.m_Coins);
            Assert.Equal("6", Counter("m_GoldLabel").text);
            Assert.Equal(lScore.ToString(), Counter("m_ScoreLabel").text);
            Assert.Equal(1f, Counter("m_ScoreLabel").alpha);
            Assert.Equal(new[] { 6, lScore }, new[] { Setting("Currency_Coins"), Setting("BestScore") });
            // Past the old best of none, the end screen's tile group shows the new best's tile alone.
            Assert.True(StepUntil(() => UISingletonScreen<ScoreEndFlow>.Instance.GetComponentsInChildren<SaveMeTile>().Length == 1, 300));
            SaveMeTile lTile = UISingletonScreen<ScoreEndFlow>.Instance.GetComponentInChildren<SaveMeTile>();
            Assert.Equal(new[] { "New high score!", "Congratulations!" }, new[] { Field<UILabel>(lTile, "m_TopLabel").text, Field<UILabel>(lTile, "m_BottomLabel").text });
        }

        // The label of one of the end screen's counters.
        private static UILabel Counter(string pField)
        {
            return Field<UILabel>(Field<BlurCounter>(UISingletonScreen<ScoreEndFlow>.Instance, pField), "m_PrimaryLabel");
        }

        // Home from the end screen dresses the menu's troll again: his model and its animation manager are swapped, not doubled.
        [Fact]
        public void HomeAfterARunLeavesTheTrollOneModel()
        {
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Swipe(-1f);
            Assert.True(StepUntil(() => UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive, 900));
            Send("ScoreEndFlow", "HomePressed");
            Assert.True(StepUntil(() => GameController.Instance.state == GameController.State.MainMenu, 300));
            Step(1);

            Assert.Single(Object.FindObjectsOfType<AnimationManager>());
            Assert.Single(MiderelController.Instance.m_MiderelTransform.GetComponentsInChildren<Transform>(true), lBone => lBone.name == "SquashStretchRoot");
        }
    }
}

using Xunit;

namespace Game.Tests
{
    // Job 7, save me, from the host's scene 1: after a crash the save-me screen offers to go on for gems.
    public class SaveMeTests : HostGame
    {
        [Fact]
        public void WithTooFewGemsTheCountdownGoesOnToTheScoreScreenWhichSavesTheCoins()
        {
            StartGame();
            User.Instance.SetSetting("Currency_Gems", 0);
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Swipe(-1f);
            Assert.True(StepUntil(() => UISingletonScreen<SaveMeScreen>.Instance.IsScreenActive, 600));

            Send("SaveMeScreen", "SaveMeWithGems");
            Assert.Equal(0, Setting("Currency_Gems"));
            Assert.True(UISingletonScreen<SaveMeScreen>.Instance.IsScreenActive);
            Assert.True(StepUntil(() => UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive, 300));
            Step(90);
            Assert.Equal(GameController.State.Result, GameController.Instance.state);
            Assert.Equal(6, Setting("Currency_Coins"));
        }
    }
}

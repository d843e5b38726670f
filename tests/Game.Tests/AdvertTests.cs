using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: no advert is ever shown, so doubling the end screen's coins with a video tells the
    // player so; the message closes over the end screen, which has paid the run once.
    public class AdvertTests : HostGame
    {
        [Fact]
        public void DoublingTheRunsCoinsWithNoAdvertSaysSoAndPaysTheRunOnce()
        {
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            // This swipe ends the run at a barrier, as the other runs here do.
            Swipe(-1f);
            Assert.True(StepUntil(() => UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive, 900));
            Step(90);
            // The run alone pays 6 coins; the same count after the message shows that closing it
            // paid nothing more.
            Assert.Equal(6, Setting("Currency_Coins"));

            Send("ScoreEndFlow", "DoubleNowPressed");
            Assert.True(Shown("Message"));
            Assert.Equal(LocalisationManager.Instance.GetLocalisation("NoAd"), UI.Instance.GetLabel("ManagedLabel MessageMessage").text);
            Send("Message", "OnTickPressed");
            // Gives the message time to close over the end screen.
            Step(90);
            Assert.False(Shown("Message"));
            Assert.True(UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive);
            Assert.Equal(6, Setting("Currency_Coins"));
        }
    }
}

using Xunit;

namespace Game.Tests
{
    // The start: the host's two scenes, from the landing scene through the loading screen to the main menu; the
    // settings that the first start writes are read back, not written again, by the next start.
    public class StartTests : HostGame
    {
        [Fact]
        public void TheGameLoadsToTheMainMenuAndTheNextStartReadsTheSavedSettings()
        {
            StartGame();
            Assert.True(UISingletonScreen<MainMenuScreen>.Instance.IsScreenActive);
            Assert.False(UISingletonScreen<LoadingScreen>.Instance.IsScreenActive);
            Assert.Equal(1f, Field<ClippedProgressBar>(UISingletonScreen<LoadingScreen>.Instance, "progressBar").value);
            // Compared after the next start: an equal value shows that the first start's date is
            // kept, not rewritten.
            User.Instance.GetSetting("FirstPlayedDate", out long lFirstPlayed);
            Assert.Equal(new[] { 4, 5 }, new[] { Setting("Boost_Skateboard"), Setting("Currency_Gems") });
            // Changed from the default 4, so reading 3 next time shows the saved value was loaded,
            // not the default written again.
            User.Instance.SetSetting("Boost_Skateboard", 3);

            NextStart();
            User.Instance.GetSetting("FirstPlayedDate", out long lFirstPlayedAgain);
            Assert.Equal(lFirstPlayed, lFirstPlayedAgain);
            Assert.Equal(new[] { 3, 5 }, new[] { Setting("Boost_Skateboard"), Setting("Currency_Gems") });
        }
    }
}

using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 26 from the host's scene 1: the first commit never opens the rating prompt; its buttons, sent to the screen, still
    // answer: later asks again another time, no marks the app rated.
    public class RateTheAppTests : HostGame
    {
        [Fact]
        public void LaterLeavesTheAppUnratedAndNoMarksItRated()
        {
            StartGame();
            Send("RateMeScreen", "RateLaterCallback");
            Assert.NotEqual(1, PlayerPrefs.GetInt("HAS_RATED_APP"));

            Send("RateMeScreen", "RateNoCallback");
            Assert.Equal(1, PlayerPrefs.GetInt("HAS_RATED_APP"));
            Assert.True(Shown("MainMenu"));
        }
    }
}

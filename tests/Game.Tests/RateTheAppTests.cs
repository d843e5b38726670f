using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: the first commit never opens the rating prompt; its buttons, sent to the screen, still
    // answer: later closes it and tells the metrics so, leaving the app to be asked again another time; no marks the app rated.
    public class RateTheAppTests : HostGame
    {
        [Fact]
        public void LaterLeavesTheAppUnratedAndNoMarksItRated()
        {
            StartGame();
            TextWriter lConsole = Console.Out;
            StringWriter lLog = new StringWriter();
            Console.SetOut(lLog);
            Send("RateMeScreen", "RateLaterCallback");
            Console.SetOut(lConsole);
            Assert.Contains("'Rate_Later'", lLog.ToString());
            Assert.NotEqual(1, PlayerPrefs.GetInt("HAS_RATED_APP"));

            Send("RateMeScreen", "RateNoCallback");
            Assert.Equal(1, PlayerPrefs.GetInt("HAS_RATED_APP"));
            Assert.True(Shown("MainMenu"));
        }
    }
}

using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 26: rate the app.
    public class RateTheAppTests : Player
    {
        [Fact]
        public void AsksForARatingOnceTheRunsReachTheThresholdAndNeverAfterRating()
        {
            int lPrompts = 0;
            for (int i = 0; i < RateThisApp.runsBeforePrompt; i++)
            {
                RateThisApp.OpenOrResume(() => lPrompts++);
            }
            Assert.Equal(0, lPrompts);

            RateThisApp.OpenOrResume(() => lPrompts++);
            Assert.Equal(1, lPrompts);
            Assert.Equal(0, PlayerPrefs.GetInt("APP_RUN_COUNT"));

            RateThisApp.UserHasRated();
            for (int i = 0; i <= RateThisApp.runsBeforePrompt; i++)
            {
                RateThisApp.OpenOrResume(() => lPrompts++);
            }
            Assert.Equal(1, lPrompts);
        }
    }
}

using System;
using System.Collections.Generic;
using BrivaRo.Adverts;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 22: adverts and video rewards. The ad priority list ships with no sector, and the server is gone, so no advert shows.
    public class AdvertTests : Player
    {
        [Fact]
        public void AVideoRewardAskedForEndsWithNoAdvertShown()
        {
            new GameObject("User").AddComponent<User>();
            new GameObject("FuzzNet").AddComponent<FuzzNetWWWSpool>();
            GameObject lGame = new GameObject("GameController");
            lGame.AddComponent<MoonBug>();
            lGame.AddComponent<GameController>().enabled = false;
            GameController.Instance.selnoRelter = new EvneDor.AuthenticatedFuzzNetter(new List<string>());
            new GameObject("PerformanceDetector").AddComponent<PerformanceDetector>();
            MiderelAdverts lAdverts = new GameObject("Adverts").AddComponent<MiderelAdverts>();
            for (int i = 0; i < 3; i++)
            {
                PlayerLoop.Step(1f / 30f);
            }

            int lInitDay;
            Assert.True(User.Instance.GetSetting("FuzzyAds_LastInit", out lInitDay));
            Assert.Equal(DateTime.Now.DayOfYear, lInitDay);
            Assert.Same(FuzzNetAdManager.Instance, lAdverts.GetManagerHack());
            Assert.False(lAdverts.IsAdSectorAvailable(MiderelAdverts.AdSector.DOUBLE_VIDEO));
            Assert.Null(lAdverts.GetSector(MiderelAdverts.AdSector.SAVE_ME));

            List<AdvertDisplayResult> lResults = new List<AdvertDisplayResult>();
            lAdverts.DisplayAdvert(MiderelAdverts.AdSector.DOUBLE_VIDEO, lResults.Add);
            lAdverts.DisplayAdvert(MiderelAdverts.AdSector.INTERSTITIAL, lResults.Add);
            lAdverts.DisplayAdvert(MiderelAdverts.AdSector.INTERSTITIAL, lResults.Add);
            Assert.Equal(new[] { AdvertDisplayResult.Failed, AdvertDisplayResult.Failed, AdvertDisplayResult.NotReady }, lResults);
            Assert.False(lAdverts.isTakeoverAdActive);
        }
    }
}

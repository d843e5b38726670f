using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Pickups and power-ups, from the host's scene 1: the start boost's button and the placeholders that the sections lay
    // give the troll every kind of pickup in a run, each with its effect.
    public class PickupTests : HostGame
    {
        [Fact]
        public void ARunGivesEveryKindOfPickupWithItsEffectAndEachPowerUpEndsAfterItsUpgradedTime()
        {
            StartGame();
            // One start boost in stock for the boost button to spend; it is back to 0 once used.
            User.Instance.SetSetting("Boost_BoostStart", 1);
            // The magnet upgrade sets the 12.5 seconds checked at the end.
            User.Instance.SetSetting("Upgrade_Magnet", 1);
            PickupManager lPickups = PickupManager.Instance;
            MiderelController lTroll = MiderelController.Instance;
            // Each pickup as the troll takes it; the time each power-up ran; the coins that each coin added under a multiplier.
            HashSet<ePickups> lTaken = new HashSet<ePickups>();
            Dictionary<ePickups, float> lStarted = new Dictionary<ePickups, float>();
            Dictionary<ePickups, float> lRan = new Dictionary<ePickups, float>();
            List<int> lDoubled = new List<int>();
            int lCoins = 0;
            float lHighest = 0f;
            for (ePickups lKind = ePickups.Coin; lKind < ePickups.Count; lKind++)
            {
                lPickups.AddPickupEventDelegate(lKind, (pKind, pBegan) =>
                {
                    if (pKind == ePickups.Coin && lPickups.CoinMultipler)
                    {
                        // lCoins is refreshed on every event, so this is what one coin added: 2
                        // under the multiplier.
                        lDoubled.Add(UI.Instance.m_Coins - lCoins);
                    }
                    lCoins = UI.Instance.m_Coins;
                    if (pBegan)
                    {
                        lTaken.Add(pKind);
                        lStarted[pKind] = Time.time;
                    }
                    else
                    {
                        // Run time is from the kind's begin event to its end event, in game
                        // seconds.
                        lRan[pKind] = Time.time - lStarted[pKind];
                    }
                });
            }
            int lBoards = Setting("Boost_Skateboard");
            int lGems = Setting("Currency_Gems");

            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Send("BoostStartUIController", "OnButtonBoostInventory");
            Assert.Equal(0, Setting("Boost_BoostStart"));
            // Every kind is taken, the laid board kept, a coin drawn in by the magnet and one taken under the coin multiplier; the
            // magnet and the rocket have ended.
            ePickups[] lKinds = { ePickups.BoostStart, ePickups.CointRing, ePickups.Gem, ePickups.Token, ePickups.LetterPickup, ePickups.Magnet,
                ePickups.CoinMultiplier, ePickups.ScoreMultiplier, ePickups.Rocket, ePickups.DoubleJump, ePickups.CoinJump, ePickups.CoinBag };
            // The loop ends only when every kind has been taken and both power-ups have ended.
            Func<bool> lAllTaken = () => lTaken.IsSupersetOf(lKinds) && Setting("Boost_Skateboard") > lBoards && UI.Instance.MagnetCoins > 0 && lDoubled.Count > 0
                && lRan.ContainsKey(ePickups.Magnet) && lRan.ContainsKey(ePickups.Rocket);
            // Once the rocket has run, the troll keeps to the right lane, which is empty there, through the section that lays it, so
            // that no other rocket flies him over the sections that lay the rest.
            bool lDodging = false;
            // Whether the troll runs again as he lands from the coin jump.
            bool? lLanded = null;
            // Up to 6000 frames, two hundred seconds of game time.
            for (int i = 0; i < 6000 && !lAllTaken(); i++)
            {
                // Height is read before the step, so a landing shows as above 0 before and exactly
                // 0 after.
                float lHeight = lTroll.m_MiderelTransform.position.y;
                // Only heights while boosting count toward the rocket's peak.
                lHighest = Mathf.Max(lHighest, lPickups.Boosting ? lTroll.m_MiderelTransform.position.y : 0f);
                bool lDodge = lRan.ContainsKey(ePickups.Rocket) && GameController.Instance.endlessController.currentNode.GetLayerMgr(TrackNode.LayerMgrId.LaneItem).layerMeta?.layerPath
                    == "Prefabs/Track Layers/LaneItems/Jumps.prefab";
                // Swipes only when the choice changes: right on entering the section, back left on
                // leaving it.
                if (lDodge != lDodging)
                {
                    lDodging = lDodge;
                    Swipe(lDodge ? 1f : -1f);
                }
                Step(1);
                // Recorded once, at the first landing after the coin jump was taken.
                if (lLanded == null && lTaken.Contains(ePickups.CoinJump) && lHeight > 0f && lTroll.m_MiderelTransform.position.y == 0f)
                {
                    lLanded = lTroll.IsAnimationOfTypePlaying("Cycle");
                }
            }
            Assert.True(lAllTaken());
            Assert.True(lLanded);

            Assert.All(lDoubled, pAdded => Assert.Equal(2, pAdded));
            Assert.True(Setting("Currency_Gems") > lGems && UI.Instance.m_Tokens > 0 && Setting("LetterPickupProgress") > 0);
            // The rocket flew at the sky coins' height for its time and to the end of the track piece where it ran out; the
            // magnet ran for its time with the player's upgrade.
            Assert.Equal(lTroll.m_SkyCoins_Height, lHighest, 1);
            // At least 5 seconds, plus up to the time to finish a 50-long piece at
            // m_RocketBoostSpeed, plus a frame. At speed 25, the rocket runs 5 to about 7.03
            // seconds.
            Assert.InRange(lRan[ePickups.Rocket], 5f, 5f + 50f / lTroll.m_RocketBoostSpeed + kFrame);
            // To one decimal.
            Assert.Equal(12.5f, lRan[ePickups.Magnet], 1);
        }
    }
}

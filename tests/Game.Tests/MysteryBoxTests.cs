using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 16: mystery boxes, their prize drawn from the scene's distribution and paid to the player.
    public class MysteryBoxTests : Player
    {
        private static MysteryBoxPrizeDistribution.Rarities Rarity(float pProbability, MysteryBoxPrizeDistribution.eJackPotType pJackpot, string pPrize, int pQuantity)
        {
            return new MysteryBoxPrizeDistribution.Rarities
            {
                probability = pProbability, jackpotType = pJackpot,
                prizes = new List<MysteryBoxPrizeDistribution.MysteryBoxPrize>
                {
                    new MysteryBoxPrizeDistribution.MysteryBoxPrize { m_Id = pPrize, probability = 2f, quantityMin = pQuantity, quantityMax = pQuantity + 1 }
                }
            };
        }

        [Fact]
        public void AStandardBoxPaysItsPrizeAndKeepsTheEventJackpotForDailyEventDays()
        {
            GameObject lScene = new GameObject("Managers");
            User lUser = lScene.AddComponent<User>();
            GameObject lUI = new GameObject("UI");
            lUI.transform.parent = new GameObject("UI Root").transform;
            lUI.AddComponent<UI>();
            lScene.AddComponent<DailyEventManager>().enabled = false;
            CharacterManager lCharacters = lScene.AddComponent<CharacterManager>();
            lCharacters.enabled = false;
            lCharacters.m_CharacterIndex = 0;
            MysteryBoxManager lBoxes = lScene.AddComponent<MysteryBoxManager>();
            lBoxes.mysteryBoxPrizes.m_rarities = new List<MysteryBoxPrizeDistribution.Rarities>
            {
                Rarity(3f, MysteryBoxPrizeDistribution.eJackPotType.None, "MysteryBox_Coin", 150),
                Rarity(1f, MysteryBoxPrizeDistribution.eJackPotType.DailyEventJackpot, "MysteryBox_Jackpot", 5000)
            };
            PlayerLoop.Step(1f / 30f);

            Assert.Equal(0.75f, lBoxes.mysteryBoxPrizes.m_rarities[0].probability);
            Assert.Equal(1f, lBoxes.mysteryBoxPrizes.m_rarities[0].prizes[0].probability);
            for (int i = 0; i < 20; i++)
            {
                MysteryBoxPrizeDistribution.MysteryBoxPrize lPrize = lBoxes.GenerateRandomPrize();
                Assert.Equal("MysteryBox_Coin", lPrize.m_Id);
                lBoxes.RewardPlayerForPrize(lPrize);
            }
            int lCoins;
            lUser.GetSetting("Currency_Coins", out lCoins);
            Assert.Equal(20 * 150, lCoins);
        }
    }
}

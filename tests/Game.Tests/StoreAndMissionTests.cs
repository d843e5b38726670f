using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The shop's purchases with coins.
    public class StoreAndMissionTests : Player
    {
        private static T Add<T>() where T : MonoBehaviour
        {
            GameObject lObject = new GameObject(typeof(T).Name);
            return lObject.AddComponent<T>();
        }

        private static int Coins()
        {
            int lCoins;
            User.Instance.GetSetting("Currency_Coins", out lCoins);
            return lCoins;
        }

        private static StoreItem Upgrade(int pId, int pLevel, int pCoins)
        {
            return new StoreItem
            {
                ItemId = pId, Name = "Magnet", ItemEnabled = true,
                Costs = new StoreCostPackage[] { new CoinPackage { Coins = pCoins } },
                Rewards = new StoreRewardPackage[] { new MagnetUpgrade { Level = pLevel } }
            };
        }

        [Fact]
        public void BuysAnUpgradeWithCoinsAndRefusesWhenTheCoinsFallShort()
        {
            Add<User>().SetSetting("Currency_Coins", 800);
            StoreManager lStore = Add<StoreManager>();
            StoreItem lLevel1 = Upgrade(201, 1, 300);
            StoreItem lLevel2 = Upgrade(202, 2, 600);
            lStore.SetStoreFronts(new[] { new StoreFront { Name = "Upgrades", Items = new[] { lLevel1, lLevel2 } } });
            List<StoreItem> lCompleted = new List<StoreItem>();
            lStore.PurchaseComplete += (pSender, pItem) => lCompleted.Add(pItem);

            Assert.Same(lLevel2, lStore.FindItemUpgrade(lStore.FindStoreFront("Upgrades"), "Magnet", 2));
            lStore.ShopBuyCallback(lLevel1, "Upgrades");
            int lLevel;
            User.Instance.GetSetting("Upgrade_Magnet", out lLevel);
            Assert.Equal(500, Coins());
            Assert.Equal(1, lLevel);
            Assert.Equal(new[] { lLevel1 }, lCompleted);
            Assert.True(User.Instance.CheckPurchase(201));

            lStore.ShopBuyCallback(lLevel2, "Upgrades");
            User.Instance.GetSetting("Upgrade_Magnet", out lLevel);
            Assert.Equal(500, Coins());
            Assert.Equal(1, lLevel);
            Assert.Single(lCompleted);
            Assert.False(User.Instance.CheckPurchase(202));
        }
    }
}

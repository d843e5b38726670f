using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The shop's purchases with coins, and missions counted from a run's events.
    public class StoreAndMissionTests : Player
    {
        private static T Add<T>(Transform pParent = null) where T : MonoBehaviour
        {
            GameObject lObject = new GameObject(typeof(T).Name);
            lObject.transform.parent = pParent;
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

        [Fact]
        public void CountsARunsEventsIntoTheActiveMissionOnly()
        {
            Add<User>();
            Add<LocalisationManager>();
            Add<ToastManager>();
            UI lUI = Add<UI>(new GameObject("UI Root").transform);
            MissionManager lMissions = Add<MissionManager>();
            lMissions.m_GroupCount = 1;
            lMissions.m_MissionPool = new[]
            {
                new Mission { m_Name = "Jump3", m_ObjectiveType = Mission.EObjectiveType.k_jump, m_ScalingTarget = new[] { 3 } },
                new Mission { m_Name = "Coins50", m_ObjectiveType = Mission.EObjectiveType.k_collectCoins, m_ScalingTarget = new[] { 50 } },
                new Mission { m_Name = "Points1000", m_ObjectiveType = Mission.EObjectiveType.k_collectPoints, m_ScalingTarget = new[] { 1000 } }
            };
            MissionGroup lGroup = lMissions.GetActiveMissions()[0];
            Mission lActive = lGroup.TopMission;
            Mission lCompleted = null;
            lMissions.OnMissionComplete += (pDone, pNext) => lCompleted = pDone;

            // The run: three jumps, 50 coins, 1000 points, each reaching the manager the way the game sends it.
            for (int i = 0; i < 3; i++)
            {
                lMissions.IncrementMissionScore(Mission.EObjectiveType.k_jump, 1);
            }
            for (int i = 0; i < 5; i++)
            {
                lUI.AddCoins(10);
            }
            lUI.AddScore(400);
            lUI.AddScore(600);

            Assert.Equal(50, lUI.m_Coins);
            Assert.Equal(1000, lUI.m_Score);
            Assert.Equal(lActive.GetScaledTarget(), (int)lActive.CurrentCounter);
            Assert.Equal(new[] { lActive }, lMissions.GetCompletedLastRun());
            foreach (Mission lQueued in lGroup.Missions)
            {
                Assert.Equal(lQueued == lActive ? lActive.GetScaledTarget() : 0, (int)lQueued.CurrentCounter);
            }

            // The end of the run: the mission leaves its group and its point goes to the level.
            lMissions.PostGameComplete(lActive);
            lMissions.IncreaseMissionScore(lActive.GetPoints());
            lMissions.ClearSessionList();
            Assert.Same(lActive, lCompleted);
            Assert.NotSame(lActive, lGroup.TopMission);
            Assert.Equal(1, lMissions.CurrentScore);
            Assert.Empty(lMissions.GetCompletedLastRun());
        }
    }
}

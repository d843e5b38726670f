using System;
using System.Collections.Generic;
using System.Reflection;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 15: the sales that run around the runs.
    public class LiveOpsTests : Player
    {
        private GameObject m_Managers;
        private User m_User;

        // The game scene's managers that these jobs read, the game at its main menu; GameController and
        // CharacterManager hold their state only (their own Start builds the track and the avatar).
        private void Scene(Action<GameObject> pScreens = null)
        {
            m_Managers = new GameObject("Managers");
            m_User = m_Managers.AddComponent<User>();
            m_Managers.AddComponent<MoonBug>();
            GameController lGame = m_Managers.AddComponent<GameController>();
            lGame.enabled = false;
            typeof(GameController).GetField("m_GameState", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lGame, GameController.State.MainMenu);
            m_Managers.AddComponent<CharacterManager>().enabled = false;
            m_Managers.AddComponent<LocalisationManager>();
            GameObject lRoot = new GameObject("UI Root");
            if (pScreens != null)
            {
                pScreens(lRoot);
            }
            Child(lRoot, "UI").AddComponent<UI>();
            m_Managers.AddComponent<BadgeManager>();
        }

        private static GameObject Child(GameObject pParent, string pName)
        {
            GameObject lChild = new GameObject(pName);
            lChild.transform.parent = pParent.transform;
            return lChild;
        }

        // Sets a serialised field of a sale popup's base as the scene file would.
        private static T Set<T>(object pTarget, string pField, T pValue)
        {
            pTarget.GetType().BaseType.GetField(pField, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pTarget, pValue);
            return pValue;
        }

        private static void Frames(int pCount)
        {
            for (int i = 0; i < pCount; i++)
            {
                PlayerLoop.Step(1f / 30f);
            }
        }

        [Fact]
        public void TheSavedFlashSaleComesBackInItsPopupAndItsButtonBuysAtTheSalePrice()
        {
            FlashSalePopup lPopup = null;
            UILabel lQuantity = null;
            Scene(pRoot =>
            {
                lPopup = Child(pRoot, "FlashSalePopup").AddComponent<FlashSalePopup>();
                foreach (string lLabel in new[] { "m_SaveLabel", "m_NameLabel", "m_Quantity" })
                {
                    lQuantity = Set(lPopup, lLabel, Child(lPopup.gameObject, lLabel).AddComponent<UILabel>());
                }
                Set(lPopup, "m_NewCost", Child(lPopup.gameObject, "NewCost").AddComponent<PriceRewardLabel>());
                Set(lPopup, "m_OldCost", Child(lPopup.gameObject, "OldCost").AddComponent<PriceRewardLabel>());
                Set(lPopup, "m_BuyButton", Child(lPopup.gameObject, "Buy").AddComponent<UIButton>());
                Child(pRoot, "Shop").AddComponent<ShopPage>();
            });
            m_User.SetSetting("AccountVersion", 1);
            m_User.SetSetting("Currency_Coins", 1000);
            StoreItem lGems = new StoreItem
            {
                ItemId = 301, Name = "GemPack", ItemEnabled = true, Consumable = true,
                Costs = new StoreCostPackage[] { new CoinPackage { Coins = 200 } }, Rewards = new StoreRewardPackage[] { new GemRewardPackage { Gems = 10 } }
            };
            SalesBulletin lSale = new SalesBulletin
            {
                Identifier = "Gem sale", RewardItem = lGems, OldCosts = new StoreCostPackage[] { new CoinPackage { Coins = 400 } },
                EndTimestamp = FuzzNetTime.DateTimeToEpoch(DateTime.UtcNow) + 3600000
            };
            m_User.SetSetting("ActiveFlashSaleV2", lSale.Serialise());
            m_Managers.AddComponent<StoreManager>();
            m_Managers.AddComponent<InAppPurchaseManager>();
            FlashSaleMgr lSales = m_Managers.AddComponent<FlashSaleMgr>();
            Frames(1);

            Assert.True(lSales.HasActiveSale());
            Assert.Equal("Gem sale", lSales.activeSale.Identifier);
            Assert.Equal("x10", lQuantity.text);
            int lGemsBefore, lGemsAfter, lCoins;
            m_User.GetSetting("Currency_Gems", out lGemsBefore);
            lPopup.transform.Find("Buy").gameObject.SendMessage("OnClick");
            m_User.GetSetting("Currency_Gems", out lGemsAfter);
            m_User.GetSetting("Currency_Coins", out lCoins);
            Assert.Equal(800, lCoins);
            Assert.Equal(lGemsBefore + 10, lGemsAfter);
        }

        [Fact]
        public void APushSaleOfferedAgainFromTheSaveIsMarkedSeenWhenItsPopupCloses()
        {
            Scene(pRoot => Child(pRoot, "PushSalePopup").AddComponent<PushSalePopup>());
            m_Managers.AddComponent<StoreManager>();
            m_Managers.AddComponent<InAppPurchaseManager>();
            m_Managers.AddComponent<MessageManager>().MessageTypes = new List<MessageManager.MessageTypePriority>
            {
                new MessageManager.MessageTypePriority { typeName = "PushSale", panelName = "PushSale" }
            };
            PushSalesBulletin lSale = new PushSalesBulletin { Identifier = "Starter sale", EndTimestamp = FuzzNetTime.DateTimeToEpoch(DateTime.UtcNow) + 3600000 };
            m_User.SetSetting("PushSale", lSale.Serialise());
            m_Managers.AddComponent<PushSaleMgr>();
            Frames(1);

            UISingletonScreen<PushSalePopup>.Instance.HideMenu();
            string lSeen;
            m_User.GetSetting("PushSale LastSeen", out lSeen);
            Assert.Equal("Starter sale", lSeen);
        }

        [Fact]
        public void TheDayOneSkateboardOfferPaysNothingWhenNoVideoIsShown()
        {
            SkateboardDay1Offer lOffer = null;
            Scene(pRoot =>
            {
                Child(pRoot, "ManagedLabel MessageMessage").AddComponent<UILabel>();
                Child(pRoot, "ManagedLabel MessageTitle").AddComponent<UILabel>();
                Message lMessage = Child(pRoot, "Message").AddComponent<Message>();
                lMessage.m_SimpleGroup = Child(lMessage.gameObject, "Simple");
                lMessage.m_YesNoGroup = Child(lMessage.gameObject, "YesNo");
                lMessage.m_FacebookOrCancelGroup = Child(lMessage.gameObject, "Facebook");
                lMessage.m_MessageIcon = Child(lMessage.gameObject, "Icon").AddComponent<UISprite>();
                lOffer = Child(pRoot, "SkateboardDay1").AddComponent<SkateboardDay1Offer>();
            });
            m_Managers.AddComponent<MiderelAdverts>();
            m_User.SetSetting("Day1IncentiveValid", true);
            Frames(1);

            lOffer.WatchVideo();
            int lBoards;
            bool lValid;
            m_User.GetSetting("Boost_Skateboard", out lBoards);
            m_User.GetSetting("Day1IncentiveValid", out lValid);
            Assert.Equal(0, lBoards);
            Assert.True(lValid);
            Assert.True(UISingletonScreen<Message>.Instance.IsScreenActive);
            Assert.Equal(LocalisationManager.Instance.GetLocalisation("NoAd"), UI.Instance.GetLabel("ManagedLabel MessageMessage").text);
        }
    }
}

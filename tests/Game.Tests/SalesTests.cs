using System;
using System.Linq;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: the sales and offers that the main menu shows, and the messages that offer them.
    public class SalesTests : HostGame
    {
        // A sale that the server sent last session, as the player's settings keep it: a gem pack for coins, half price.
        private static T Sale<T>(string pIdentifier) where T : SalesBulletin, new()
        {
            return new T
            {
                Identifier = pIdentifier, EndTimestamp = FuzzNetTime.DateTimeToEpoch(DateTime.UtcNow) + 3600000, OldCosts = new StoreCostPackage[] { new CoinPackage { Coins = 400 } },
                RewardItem = new StoreItem { ItemId = 802, Name = "Gems_2", ItemEnabled = true, Consumable = true,
                    Costs = new StoreCostPackage[] { new CoinPackage { Coins = 200 } }, Rewards = new StoreRewardPackage[] { new GemRewardPackage { Gems = 10 } } }
            };
        }

        [Fact]
        public void TheSavedFlashSaleShowsOnTheMainMenuAndItsPopupBuysAtTheSalePrice()
        {
            PlayerPrefs.SetInt("AccountVersion", 1);
            PlayerPrefs.SetString("ActiveFlashSaleV2", Sale<SalesBulletin>("Gem sale").Serialise());
            StartGame();
            Assert.True(Field<GameObject>(UISingletonScreen<MainMenuScreen>.Instance, "m_flashSale").activeInHierarchy);
            User.Instance.SetSetting("Currency_Coins", 1000);
            int lGems = Setting("Currency_Gems");

            Send("MainMenuScreen", "OpenFlashSale");
            Assert.True(Shown("FlashSale"));
            Assert.True(Shown("MainMenu"));
            Assert.Equal(new[] { ("200", "Icon_Graphic_Coin"), ("400", "Icon_Graphic_Coin") }, Prices(UISingletonScreen<FlashSalePopup>.Instance));
            Send("BuyButton", "OnClick");
            Assert.Equal(new[] { 800, lGems + 10 }, new[] { Setting("Currency_Coins"), Setting("Currency_Gems") });
        }

        // Offline its store prices never come, so the offer waits; its popup shows its prices and, once closed, marks it seen.
        [Fact]
        public void APushSaleOfferedAgainFromTheSaveIsMarkedSeenWhenItsPopupCloses()
        {
            PlayerPrefs.SetString("PushSale", Sale<PushSalesBulletin>("Starter sale").Serialise());
            StartGame();
            Assert.Equal("Starter sale", PushSaleMgr.Instance.activeSale.Identifier);
            Assert.False(Shown("PushSale"));

            Send("PushSalePopup", "ShowMenu");
            Assert.True(Shown("MainMenu"));
            Assert.Equal(new[] { ("200", "Icon_Graphic_Coin"), ("400", "Icon_Graphic_Coin") }, Prices(UISingletonScreen<PushSalePopup>.Instance));
            Send("PushSalePopup", "TryHideMenu");
            Send("Message", "OnTickPressed");
            Assert.False(Shown("PushSale"));
            User.Instance.GetSetting("PushSale LastSeen", out string lSeen);
            Assert.Equal("Starter sale", lSeen);
        }

        [Fact]
        public void TheDayOneSkateboardOfferPaysNothingWhenNoVideoIsShown()
        {
            StartGame();
            int lBoards = Setting("Boost_Skateboard");
            Send("SkateboardDay1Offer", "ShowMenu");
            Assert.True(Shown("MainMenu"));
            Send("SkateboardDay1Offer", "WatchVideo");
            User.Instance.GetSetting("Day1IncentiveValid", out bool lValid);
            Assert.True(lValid);
            Assert.Equal(lBoards, Setting("Boost_Skateboard"));
            Assert.True(Shown("Message"));
            Assert.Equal(LocalisationManager.Instance.GetLocalisation("NoAd"), UI.Instance.GetLabel("ManagedLabel MessageMessage").text);
        }

        // The starter pack waits for a run; back at the main menu after one it is the message shown, and its purchase ends
        // unpaid: the store's failure closes its wait and gives nothing.
        [Fact]
        public void TheStarterPackIsOfferedAtTheMainMenuAfterARunAndItsPurchaseEndsUnpaid()
        {
            PlayerPrefs.SetInt("TutorialComplete", 1);
            StartGame();
            Step(10);
            Assert.Null(MessageManager.Instance.GetActiveMessage());

            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Send("HUDEndlessPage", "ButtonPause");
            Send("PauseMenu", "PauseMenuExitCallback");
            Send("Message", "OnTickPressed");
            Assert.True(StepUntil(() => Shown("StarterPackPromo"), 300));
            Assert.True(TheMainMenuStaysWithTheTroll());
            Assert.Equal("StarterPackPromo", MessageManager.Instance.GetActiveMessage().messageTypeName);
            Assert.Equal(1, Setting("NumberOfRuns"));

            int lGems = Setting("Currency_Gems");
            Send("StarterPackPromoPopup", "PurchaseProduct");
            Assert.False(Shown("Wait"));
            Assert.Equal(lGems, Setting("Currency_Gems"));
            Assert.False(User.Instance.CheckPurchase(701));
        }

        // The double coins offer opens over the main menu from its test message (the debug window's way in); once it has shown, the
        // main menu's tile shows it at the next start while its timer runs.
        [Fact]
        public void TheDoubleCoinsOfferOpensAndItsTileShowsAtTheNextStartWhileItsTimerRuns()
        {
            StartGame();
            Assert.False(Field<GameObject>(UISingletonScreen<MainMenuScreen>.Instance, "m_DoubleCoinTimerTile").activeInHierarchy);
            Send("MessageManager", "TestMessage", "DoubleCoinsPromo");
            Assert.True(StepUntil(() => Shown("DoubleCoinsPromo"), 30));
            Assert.True(TheMainMenuStaysWithTheTroll());
            Send("DoubleCoinsPromoPopup", "HideMenu");

            NextStart();
            Assert.True(Field<GameObject>(UISingletonScreen<MainMenuScreen>.Instance, "m_DoubleCoinTimerTile").activeInHierarchy);
        }

        // A sale popup's new and old prices, as their labels and icons show them.
        private static (string, string)[] Prices(UIScreen pPopup)
        {
            return new[] { "m_NewCost", "m_OldCost" }.Select(lCost => Field<PriceRewardLabel>(pPopup, lCost))
                .Select(lPrice => (Field<UILabel>(lPrice, "m_SoftCurrencyCostLabel").text, Field<UISprite>(lPrice, "m_Sprite").spriteName)).ToArray();
        }

        // A message shows over the main menu, which stays shown, the troll's layer with it.
        private static bool TheMainMenuStaysWithTheTroll()
        {
            return Shown("MainMenu") && (CameraController.Instance.mainCamera.cullingMask & 1 << 13) != 0;
        }
    }
}

using System.Linq;
using Xunit;

namespace Game.Tests
{
    // Jobs 13, 14 and 17 from the host's scene 1 and the shipped catalogue: the shop buys upgrades and boosts with coins, the
    // in-app purchases end unpaid behind the billing stand-in, and the character screen buys and equips a board.
    public class ShopTests : HostGame
    {
        private static void OpenShop()
        {
            Send("CoinsContainer", "OnClick");
            Step(2);
            Assert.True(Shown("Shop"));
        }

        [Fact]
        public void CoinsBuyAnUpgradeForTheNextRunAndABoardInTheShopAndTooFewOpenTheNeedMorePopupTakingNothing()
        {
            // The shop after a run.
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Swipe(-1f);
            Assert.True(StepUntil(() => UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive, 900));
            Send("ScoreEndFlow", "HomePressed");
            User.Instance.SetSetting("Currency_Coins", 12);
            int lBoards = Setting("Boost_Skateboard");
            OpenShop();

            Send("Magnet", "BuyButtonPressed");
            Send("Boosts_600", "BuyButtonPressed");
            Assert.Equal(new[] { 2, 1, lBoards + 1 }, new[] { Setting("Currency_Coins"), Setting("Upgrade_Magnet"), Setting("Boost_Skateboard") });

            // The magnet's next level costs more than is left: the need-more popup offers the shipped coin pack.
            Send("Magnet", "BuyButtonPressed");
            Assert.Equal(new[] { 2, 1 }, new[] { Setting("Currency_Coins"), Setting("Upgrade_Magnet") });
            Assert.True(Shown("NeedMorePopup"));
            Assert.Equal("Coins_1", UISingletonScreen<NeedMorePopup>.Instance.m_ItemTile.StoreItem.Name);

            // The next run's magnet lasts as long as the upgrade makes it.
            Send("NeedMorePopup", "HideMenu");
            Send("ShopPage", "HideMenu");
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Assert.Equal(12.5f, PickupManager.Instance.GetUpgradedDuration(ePickups.Magnet));
        }

        // Unibill starts with the catalogue's products; a gem pack's purchase fails through the game's own failure path, and
        // one that a store reported paid still waits on the server's receipt check, which offline never answers.
        [Fact]
        public void UnibillStartsWithTheCataloguesProductsAndAGemPackPurchaseEndsUnpaid()
        {
            StartGame();
            Assert.Equal(new[] { "celebrityscoop", "coins_stack", "double_coins", "gem_pile", "skateboard_pack", "starter_pack" }, Unibiller.AllPurchasableItems.Select(lItem => lItem.Id).OrderBy(lId => lId));
            int lGems = Setting("Currency_Gems");
            bool lFailed = false;
            StoreManager.Instance.PurchaseFailed += () => lFailed = true;
            OpenShop();
            Send("RadialGrid", "CenterOnChild", "ShopButton");

            Send("Currency_801", "BuyButtonPressed");
            Assert.True(lFailed);
            Assert.False(Shown("Wait"));
            Unibiller.CompletePurchaseForTest("gem_pile", "receipt");
            Step(30);
            Assert.Equal(lGems, Setting("Currency_Gems"));
        }

        // Job 17: a board chosen on the character screen's wheel and bought is equipped and saved, and it is the board that
        // the character manager puts under the troll for the next run.
        [Fact]
        public void ABoardBoughtOnTheCharacterScreenIsEquippedSavedAndRiddenInTheNextRun()
        {
            StartGame();
            User.Instance.SetSetting("Currency_Coins", 10);
            Send("Character", "ShowMenu");
            Step(2);
            Send("SkateboardGrid", "CenterOnChild", "Skateboard_401");
            Send("Character", "Skateboard_BuyCallback");
            Assert.Equal(0, Setting("Currency_Coins"));
            Assert.True(User.Instance.CheckPurchase(401));
            User.Instance.GetSetting("Outfit_Miderel_Skateboard", out string lBoard);
            Assert.Equal("Skateboard01", lBoard);

            Send("Character", "HideMenu");
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Assert.Equal(GameController.State.Endless, GameController.Instance.state);
            Assert.Equal("Skateboard01_Upgrade0(Clone)", MiderelController.Instance.Skateboard.transform.parent.name);
        }
    }
}

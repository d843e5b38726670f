using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1 and the shipped catalogue: the shop buys upgrades and boosts with coins and the
    // mini shop offers the currency packs, the in-app purchases end unpaid behind the billing stand-in, and the character screen
    // buys and equips a board.
    public class ShopTests : HostGame
    {
        /// <summary>
        /// The coins counter opens the shop. The shop is checked as shown after two frames, so
        /// callers can press its buttons straight away.
        /// </summary>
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
            // StepUntil gives up after 900 frames, so the run must end and the score screen show
            // within that.
            Assert.True(StepUntil(() => UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive, 900));
            Send("ScoreEndFlow", "HomePressed");
            // Set after the run has ended, so coins picked up during it do not enter the sums
            // below. With 12 coins, the first magnet level and the board pack together cost 10,
            // leaving 2.
            User.Instance.SetSetting("Currency_Coins", 12);
            // Read rather than assumed, because the start already grants boards (StartTests
            // expects four).
            int lBoards = Setting("Boost_Skateboard");
            OpenShop();

            Send("Magnet", "BuyButtonPressed");
            Send("Boosts_600", "BuyButtonPressed");
            Assert.Equal(new[] { 2, 1, lBoards + 1 }, new[] { Setting("Currency_Coins"), Setting("Upgrade_Magnet"), Setting("Boost_Skateboard") });

            // The magnet's next level costs more than is left: the need-more popup offers the shipped coin pack.
            Send("Magnet", "BuyButtonPressed");
            Assert.Equal(new[] { 2, 1 }, new[] { Setting("Currency_Coins"), Setting("Upgrade_Magnet") });
            Assert.True(Shown("NeedMorePopup"));
            Assert.True(Shown("Shop"));
            Assert.Equal("Coins_1", UISingletonScreen<NeedMorePopup>.Instance.m_ItemTile.StoreItem.Name);

            // The mini shop offers the catalogue's currency packs.
            Send("NeedMorePopup", "HideMenu");
            // The grid's tiles are read after two frames. The sequence is compared in order, so
            // Coins_1 must come before Gems_2.
            Send("MiniShopPopup", "ShowMenu");
            Step(2);
            Assert.Equal(new[] { "Coins_1", "Gems_2" }, MiniShopPopup.Instance.m_storeGrid.GetComponentsInChildren<StoreItemTile>().Select(lTile => lTile.StoreItem.Name));

            // The next run's magnet lasts as long as the upgrade makes it.
            Send("MiniShopPopup", "HideMenu");
            Send("ShopPage", "HideMenu");
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            // The magnet is at level 1 and no outfit or hat is worn, which gives the base 12.5 s.
            Assert.Equal(12.5f, PickupManager.Instance.GetUpgradedDuration(ePickups.Magnet));
        }

        // A gem pack's purchase fails through the game's own failure path, and one that a store reported paid still waits on the
        // server's receipt check, which offline never answers.
        [Fact]
        public void AGemPackPurchaseEndsUnpaid()
        {
            StartGame();
            int lGems = Setting("Currency_Gems");
            bool lFailed = false;
            // Subscribed before the press. The assert follows the press with no frame stepped, so
            // the failure has to be raised within the press itself.
            StoreManager.Instance.PurchaseFailed += () => lFailed = true;
            OpenShop();
            Send("RadialGrid", "CenterOnChild", "ShopButton");

            Send("Currency_801", "BuyButtonPressed");
            Assert.True(lFailed);
            Assert.False(Shown("Wait"));
            // The store reports a paid purchase with a receipt. Thirty frames on, the gems must
            // still equal the count read before the press.
            Unibiller.CompletePurchaseForTest("gem_pile", "receipt");
            Step(30);
            Assert.Equal(lGems, Setting("Currency_Gems"));
        }

        // The board offer shows the board pack's price in coins, and so does the popup of an item that the saved coins
        // afford; on the character screen's wheel only a board still to buy shows its lock; a board chosen on the wheel and
        // bought is equipped and saved, its window then offers its upgrade, and it is the board that the character manager
        // puts under the troll for the next run, upgraded, with its powers: the invincibility that it gives while ridden. An
        // outfit and a hat bought with their upgrades give their powers too: the magnet and the rocket, upgraded, run longer.
        // The outfit wheel holds Miderel's outfits, not the scoop's: Ronaldo's, hidden until its pack gives it.
        [Fact]
        public void ABoardAnOutfitAndAHatBoughtOnTheCharacterScreenAreWornInTheNextRunWithTheirPowers()
        {
            // Written to PlayerPrefs before the start, so the loaded save holds 30 coins and the
            // can-afford popup picks its item by that amount.
            PlayerPrefs.SetInt("Currency_Coins", 30);
            StartGame();
            Send("SkateboardPopup", "ShowMenu");
            SkateboardPopup lOffer = UISingletonScreen<SkateboardPopup>.Instance;
            Assert.Equal(("5", "Icon_Graphic_Coin"), (lOffer.priceTag.text, lOffer.priceIcon.spriteName));
            Send("SkateboardPopup", "HideMenu");
            Send("CanAffordPopup", "ShowMenu");
            PriceRewardLabel lPrice = Field<PriceRewardLabel>(UISingletonScreen<CanAffordPopup>.Instance, "m_PriceLabel");
            Assert.Equal(("10", "Icon_Graphic_Coin"), (Field<UILabel>(lPrice, "m_SoftCurrencyCostLabel").text, Field<UISprite>(lPrice, "m_Sprite").spriteName));
            Send("CanAffordPopup", "HideMenu");
            // 50 coins cover three pairs: board 10, its upgrade 10, outfit and upgrade 20, hat and
            // upgrade 10. That runs 50, 40, 30, 10, 0, as the asserts below check.
            User.Instance.SetSetting("Currency_Coins", 50);
            Send("Character", "ShowMenu");
            Step(2);
            // GameObject.Find sees only active objects, so each false means that mark is hidden.
            // Board 400 shows no lock, daily-event mark or discount; only 401 shows its lock.
            Assert.Equal(new[] { false, false, false, true }, new[] { "Skateboard_400/Sprite Locked", "Skateboard_400/Sprite DailyEvent", "Skateboard_400/Label Discount",
                "Skateboard_401/Sprite Locked" }.Select(lMark => GameObject.Find("SkateboardGrid/" + lMark) != null));
            // The buy and upgrade callbacks act on the board the wheel is centred on, so the
            // centring must come first.
            Send("SkateboardGrid", "CenterOnChild", "Skateboard_401");
            Send("Character", "Skateboard_BuyCallback");
            Assert.Equal(40, Setting("Currency_Coins"));
            Assert.True(User.Instance.CheckPurchase(401));
            // The equipped board is saved per character under this setting.
            User.Instance.GetSetting("Outfit_Miderel_Skateboard", out string lBoard);
            Assert.Equal("Skateboard01", lBoard);
            Send("Character", "Skateboard_UpgradeBuyCallback");
            Assert.Equal(30, Setting("Currency_Coins"));
            Assert.True(User.Instance.CheckPurchase(403));
            Send("Character", "NavButton_Right");
            // Cast over the transform walks only direct children, in order, so the wheel must hold
            // exactly these two tiles.
            Assert.Equal(new[] { "Gear_200", "Gear_201" }, GameObject.Find("GearGrid").transform.Cast<Transform>().Select(lTile => lTile.name));
            Assert.True(CharacterManager.CheckHidden(StoreManager.Instance.FindItemID(2002)));
            Send("GearGrid", "CenterOnChild", "Gear_201");
            Send("Character", "Outfit_BuyCallback");
            Send("Character", "Outfit_UpgradeBuyCallback");
            Assert.Equal(10, Setting("Currency_Coins"));
            Assert.True(User.Instance.CheckPurchase(202));
            Send("Character", "NavButton_Top");
            Send("HeadgearGrid", "CenterOnChild", "Headgear_301");
            Send("Character", "Accessory_BuyCallback");
            Send("Character", "Accessory_UpgradeBuyCallback");
            Assert.Equal(0, Setting("Currency_Coins"));
            Assert.True(User.Instance.CheckPurchase(302));

            Send("Character", "HideMenu");
            // Set directly, so the durations below differ from the level-1 values only by what is
            // worn.
            User.Instance.SetSetting("Upgrade_Magnet", 1);
            User.Instance.SetSetting("Upgrade_Rocket", 1);
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Assert.Equal(GameController.State.Endless, GameController.Instance.state);
            // Unity names an instantiated copy with "(Clone)". The Upgrade1 prefab shows that the
            // upgraded board was the one spawned.
            Assert.Equal("Skateboard01_Upgrade1(Clone)", MiderelController.Instance.Skateboard.transform.parent.name);
            Assert.True(PickupManager.Instance.Invincibility);
            // 12.5 s and 6.25 s without them.
            Assert.Equal((12.75f, 6.375f), (PickupManager.Instance.GetUpgradedDuration(ePickups.Magnet), PickupManager.Instance.GetUpgradedDuration(ePickups.Rocket)));
        }

        // An info window closed by leaving the character screen stays closed when it is left again.
        [Fact]
        public void LeavingTheCharacterScreenTwiceDoesNotReopenItsClosedInfoWindow()
        {
            StartGame();
            Send("Character", "ShowMenu");
            Step(2);
            // The first HideMenu closes the info window; the second is the case under test and
            // must leave it closed.
            Send("Character", "HideMenu");
            Send("Character", "HideMenu");
            Assert.False(Field<bool>(Character.Instance, "m_SkateboardInfoWindowOpen"));
        }
    }
}

using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Jobs 13, 14 and 17: the shop's popups buying with gems, the in-app purchases behind the billing that answers
    // unpaid, and the characters, outfits and boards chosen.
    public class ShopTests : UIStage
    {
        // The pool of window frames that the scene keeps for the FFWindows of the screens.
        private static void Windows()
        {
            GameObject lManager = new GameObject("FFWindowManager");
            lManager.SetActive(false);
            GameObject lWindow = Child(lManager, "Window");
            lWindow.AddComponent<UIPanel>();
            GameObject lBackground = Child(lWindow, "Background");
            lBackground.AddComponent<UISprite>();
            Child(lBackground, "FadeBackground").AddComponent<UIButton>();
            Child(lBackground, "BlurredBackground").AddComponent<UIButton>();
            GameObject lFrame = Child(lWindow, "Texture Frame");
            lFrame.AddComponent<UISprite>();
            lFrame.AddComponent<BoxCollider2D>();
            Child(lFrame, "Texture Decal").AddComponent<UITexture>().mainTexture = new Texture2D(64, 64, TextureFormat.ARGB32, false);
            lManager.AddComponent<FFWindowManager>();
            lManager.SetActive(true);
        }

        private static StoreItem Item(int pId, string pName, StoreCostPackage pCost, StoreRewardPackage pReward)
        {
            return new StoreItem { ItemId = pId, Name = pName, ItemEnabled = true, Consumable = true, Costs = new[] { pCost }, Rewards = new[] { pReward } };
        }

        // Job 13 and 14: out of gems, the need-more popup offers a gem pack whose buy button goes to the billing, which
        // answers unpaid; a purchase reported paid waits on the server's receipt check, which offline never answers.
        [Fact]
        public void TheSkateboardPopupBuysWithGemsAndTheGemPackItOffersIsNeverPaid()
        {
            UI lUI = Stage("SkateboardPopup", "NeedMorePopup", "Shop", "Wait");
            FuzzNetWWWSpool lSpool = FuzzNetWWWSpool.Singleton;
            GameObject lBilling = new GameObject("InAppPurchase");
            lBilling.AddComponent<GooglePlayInAppPurchasePlatform>();
            lBilling.AddComponent<InAppPurchaseManager>();
            lBilling.AddComponent<InAppPurchaseRewardManager>();
            User.Instance.SetSetting("Currency_Gems", 25);
            StoreItem lPack = Item(301, "Skateboard_1", new GemPackage { Gems = 10 }, new SkateboardRewardPackage { Count = 3 });
            StoreItem lGems = Item(401, "Gems_2", new InAppPurchaseCost { GooglePlay = "gem_pile" }, new GemRewardPackage { Gems = 50 });
            GameController.Instance.OnStoreDataCacheManagerReady(new GetStoreFrontsResponse { StoreFronts = new[] {
                new StoreFront { Name = "Boosts", Items = new[] { lPack } }, new StoreFront { Name = "Currency", Items = new[] { lGems } } } });
            m_Root.transform.Find("Shop").gameObject.AddComponent<ShopPage>();
            SkateboardPopup lPopup = Screen<SkateboardPopup>("SkateboardPopup", "quantityRemain", "priceTag");
            lPopup.priceIcon = lPopup.gameObject.AddComponent<UISprite>();
            NeedMorePopup lNeedMore = Screen<NeedMorePopup>("NeedMorePopup", "m_title", "m_msg");
            lNeedMore.m_dialogIcon = lNeedMore.gameObject.AddComponent<UISprite>();
            lNeedMore.m_ItemTile = Built<StoreItemTile>(Child(lNeedMore.gameObject, "Tile"));
            UIButton lBuy = Child(lNeedMore.m_ItemTile.transform.Find("m_NonExpandableGroup/m_SingleButton").gameObject, "Buy").AddComponent<UIButton>();
            bool lFailed = false;
            StoreManager.Instance.PurchaseFailed += () => lFailed = true;

            lPopup.ShowMenu();
            Assert.Equal("10", lPopup.priceTag.text);
            Assert.Equal("0", lPopup.quantityRemain.text);
            lPopup.PurchaseProduct();
            lPopup.PurchaseProduct();
            Assert.Equal(5, Setting("Currency_Gems"));
            Assert.Equal(6, Setting("Boost_Skateboard"));
            Assert.Equal("6", lPopup.quantityRemain.text);
            Assert.Equal("6", lUI.GetLabel("ManagedLabel MainMenuBoards").text);

            lPopup.PurchaseProduct();
            Assert.Equal(5, Setting("Currency_Gems"));
            Assert.True(lNeedMore.IsScreenActive);
            Assert.Equal("Icon_Graphic_Gem", lNeedMore.m_dialogIcon.spriteName);
            Assert.Same(lGems, lNeedMore.m_ItemTile.StoreItem);

            lBuy.SendMessage("OnClick");
            Assert.True(lFailed);
            Assert.False(lUI.GetPanel("Wait").gameObject.activeSelf);
            int lQueued = lSpool.Count;
            Unibiller.CompletePurchaseForTest("gem_pile", "receipt");
            Assert.Equal(lQueued + 1, lSpool.Count);
            Assert.Equal(5, Setting("Currency_Gems"));
            Assert.Equal(6, Setting("Boost_Skateboard"));
            Assert.True(lNeedMore.IsScreenActive);
        }

        // Job 17: the tokens that a character gathers unlock, as they reach each price, that character's outfits, each with a toast.
        [Fact]
        public void TokensUnlockTheCurrentCharactersOutfitsAsTheyReachTheirPrice()
        {
            UI lUI = Stage("Character", "ToastMessage", "MainMenu", "MenuButtons", "CharacterScreenRight");
            m_Root.transform.Find("Character").gameObject.AddComponent<Character>();
            new GameObject("ToastManager").AddComponent<ToastManager>();
            new GameObject("BadgeManager").AddComponent<BadgeManager>();
            new GameObject("CharacterManager").AddComponent<CharacterManager>().m_CharacterIndex = (int)eAvatar.Miderel;
            MiderelController lMiderel = new GameObject("Miderel").AddComponent<MiderelController>();
            StoreItem lCool = Item(501, "MiderelCharacter_Cool", new TokenPackage { Tokens = 5 }, new ObjectTagRewardPackage { Tag = "Miderel" });
            StoreItem lAgent = Item(502, "MiderelCharacter_Agent", new TokenPackage { Tokens = 10 }, new ObjectTagRewardPackage { Tag = "Miderel" });
            StoreItem lRon = Item(503, "RonCharacter_Agent", new TokenPackage { Tokens = 3 }, new ObjectTagRewardPackage { Tag = "Ronaldo" });
            lUI.InitStore(new[] { new StoreFront { Name = "Gear", Items = new[] { lAgent, lCool, lRon } } });

            lMiderel.AddTokens(6, true);
            Assert.Equal(6, Setting("Tokens_Miderel"));
            Assert.True(User.Instance.CheckPurchase(501));
            Assert.False(User.Instance.CheckPurchase(502));
            Assert.False(User.Instance.CheckPurchase(503));
            Assert.True(lUI.GetPanel("ToastMessage").gameObject.activeSelf);

            lMiderel.AddTokens(4, true);
            Assert.True(User.Instance.CheckPurchase(502));
            Assert.False(User.Instance.CheckPurchase(503));
        }

        // Job 13: the shop opens on its boosts tab, which lists the next level of each upgrade; the tile's buy button buys it
        // with coins and the tile moves on to the level after.
        [Fact]
        public void TheShopListsTheNextUpgradeAndItsTileBuysIt()
        {
            UI lUI = Stage("ShopScreen/Shop", "Shop Window", "Shop Menu");
            new GameObject("HTR2GlobalConfig").AddComponent<HTR2GlobalConfig>();
            User.Instance.SetSetting("Currency_Coins", 800);
            StoreItem lLevel1 = Item(201, "Magnet", new CoinPackage { Coins = 300 }, new MagnetUpgrade { Level = 1 });
            StoreItem lLevel2 = Item(202, "Magnet", new CoinPackage { Coins = 600 }, new MagnetUpgrade { Level = 2 });
            lUI.InitStore(new[] { new StoreFront { Name = "Upgrades", Items = new[] { lLevel1, lLevel2 } } });
            GameObject lScreen = m_Root.transform.Find("ShopScreen").gameObject;
            lScreen.SetActive(false);
            ShopPage lShop = Built<ShopPage>(lScreen);
            lShop.m_storeGrid.gameObject.AddComponent<FFGrid>();
            Child(lShop.m_RadialGrid.gameObject, "BoostsButton");
            Child(lShop.m_storeHeadingPrefab, "Title").AddComponent<UILabel>();
            lShop.m_StoreItemTemplate = Built<StoreItemTile>(new GameObject("StoreItemTemplate")).gameObject;
            Windows();
            lScreen.SetActive(true);

            lShop.ShowMenu();
            PlayerLoop.Step(1f / 30f);
            StoreItemTile lTile = lShop.m_storeGrid.transform.Find("Magnet").GetComponent<StoreItemTile>();
            Assert.Same(lLevel1, lTile.StoreItem);

            lTile.BuyButtonPressed();
            Assert.Equal(500, Setting("Currency_Coins"));
            Assert.Equal(1, Setting("Upgrade_Magnet"));
            Assert.Same(lLevel2, lTile.StoreItem);
        }
    }
}

// The store's part of the game scene: the shop, the character screen, the mystery boxes, the sales and the messages.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Program
{
    static partial void StoreParts(GameObject pUIRoot)
    {
        // The main menu's character wheel: a tile with its thumbnail for each character, in a scroll view; the coins
        // counter, whose button opens the shop.
        MainMenuScreen lMenu = pUIRoot.GetComponentInChildren<MainMenuScreen>(true);
        Child(lMenu.m_ChracterSubPanel, "Thumbnail", typeof(UITexture));
        lMenu.m_ChracterGrid.gameObject.AddComponent<UIScrollView>();
        CoinsContainer lCoins = (CoinsContainer)Child(lMenu.GetComponentInChildren<UIPanel>(true).gameObject, "CoinsContainer", typeof(CoinsContainer));
        lCoins.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(lCoins, "AddCoinsCallback"));
        // The main menu's tiles of the offers running out, each with its timer.
        foreach (string lTile in new[] { "m_flashSale", "m_StarterPackTile", "m_DoubleCoinTimerTile", "m_OutfitTimerTile" })
        {
            Child((GameObject)Get(lMenu, lTile), "Timer", typeof(UILabel));
        }
        // The double coins offer's tile shows only while the offer runs.
        ((GameObject)Get(lMenu, "m_DoubleCoinTimerTile")).SetActive(false);

        // The shop: its wheel of tabs; it and the mini shop each have a grid of tiles with its headings, and the tile that
        // each item gets.
        ShopPage lShop = pUIRoot.GetComponentInChildren<ShopPage>(true);
        Children(lShop.m_RadialGrid.gameObject, "BoostsButton", "ShopButton");
        foreach (ShopBase lShopBase in new ShopBase[] { lShop, pUIRoot.GetComponentInChildren<MiniShopPopup>(true) })
        {
            lShopBase.m_storeGrid.gameObject.AddComponent<FFGrid>();
            Child(lShopBase.m_storeHeadingPrefab, "Title", typeof(UILabel));
            lShopBase.m_StoreItemTemplate.SetActive(false);
            StoreTile(lShopBase.m_StoreItemTemplate.AddComponent<StoreItemTile>());
        }
        StoreTile(pUIRoot.GetComponentInChildren<NeedMorePopup>(true).m_ItemTile);

        // The character screen: a wheel each of boards, outfits and hats (in the order of its panels) on a side panel that
        // slides in, with a tile for each item, its thumbnail and its marks; an info window each, whose buy button shows the
        // price beside the panels of the fully upgraded, the token price and the item without upgrades.
        Character lCharacter = pUIRoot.GetComponentInChildren<Character>(true);
        Child(lCharacter.gameObject, "CharacterScreenLeft", typeof(UIPanel));
        (lCharacter.m_ItemGrids, lCharacter.m_ItemPenels, lCharacter.m_SubCameraPosition) = (new Transform[3], new GameObject[3], new Transform[3]);
        lCharacter.m_StickerColorList = new[] { Color.white, Color.green, Color.yellow };
        string[] lFronts = { "Skateboard", "Gear", "Headgear" };
        string[] lWindows = { "Skateboard", "Outfit", "Accessory" };
        string[] lSides = { "CharacterScreenBottom", "CharacterScreenRight", "CharacterScreenTop" };
        string[] lButtons = { "SkateboardBuyUpgrade", "GearBuyUpgrade", "HeadGearBuyUpgrade" };
        for (int i = 0; i < 3; i++)
        {
            GameObject lSide = Child(lCharacter.gameObject, lSides[i], typeof(UIPanel)).gameObject;
            GameObject lWheel = Child(Child(lSide, "Anchor", typeof(TweenPosition)).gameObject, "Wheel", typeof(TweenPosition)).gameObject;
            lWheel.AddComponent<UIScrollView>();
            lCharacter.m_ItemGrids[i] = Child(lWheel, lFronts[i] + "Grid", typeof(FFGridWrap)).transform;
            GameObject lTile = lCharacter.m_ItemPenels[i] = new GameObject(lFronts[i] + "Tile");
            lTile.transform.parent = lCharacter.transform;
            lTile.AddComponent<UITexture>();
            lTile.AddComponent<BadgeComponent>();
            Children(lTile, "Sprite Locked", "Sprite DailyEvent");
            Child(lTile, "Label Discount", typeof(UILabel));
            // Its marks (locked, the daily event's, a discount) are hidden until the item's tile shows those that apply.
            foreach (Transform lMark in lTile.transform)
            {
                lMark.gameObject.SetActive(false);
            }
            lCharacter.m_SubCameraPosition[i] = new GameObject(lFronts[i] + "Camera").transform;
            lCharacter.m_SubCameraPosition[i].parent = lCharacter.transform;
            GameObject lWindow = Child(lCharacter.gameObject, lWindows[i] + " InfoWindow", typeof(UIPanel)).gameObject;
            lWindow.AddComponent<FFWindow>();
            Transform lBuy = pUIRoot.transform.Find("Managed/ManagedButton " + lButtons[i]);
            lBuy.parent = Child(lWindow, "Buy", typeof(UIWidget)).transform;
            Children(lBuy.parent.gameObject, "FullyUpgraded", "NoUpgrades");
            // The upgrade points: each filled when its upgrade is owned, with its power's icon, timer and amount.
            GameObject lPoints = Child(Child(Child(lWindow, "Window", typeof(UIWidget)).gameObject, "Upgrades", typeof(UIWidget)).gameObject, "UpgradesWidget", typeof(UIWidget)).gameObject;
            for (int j = 0; j < 3; j++)
            {
                GameObject lPoint = Child(lPoints, "Upgrade_" + j, typeof(UIWidget)).gameObject;
                Children(lPoint, "UpgradePoint_GreenFill", "UpgradePoint_Timer");
                Child(lPoint, "UpgradePoint_SpritePower", typeof(UISprite));
                Child(lPoint, "UpgradePoint_AmountLabel", typeof(UILabel));
            }
            GameObject lTokens = Child(lBuy.parent.gameObject, "Tokens", typeof(UIWidget)).gameObject;
            Child(lTokens, "Label Tokens", typeof(UILabel));
            Child(lTokens, "Sprite Icon", typeof(UISprite));
            Child(lBuy.gameObject, "BuyUpgradeLabel", typeof(UILabel));
            GameObject lPrice = Child(lBuy.gameObject, "PriceInfo", typeof(UIWidget)).gameObject;
            Children(lPrice, "Label Collect", "Label Trial", "LabelFree");
            Child(lPrice, "Label Cost", typeof(UILabel));
            Child(lPrice, "Label DiscountCost", typeof(UILabel));
            Child(lPrice, "Sprite Icon", typeof(UISprite));
        }

        // The messages of the main menu, one a visit, in the order they come first: each type that the game creates, the
        // panel that shows it, and how often and how soon it may show; the starter pack's view of each character.
        MessageManager lMessages = GameObject.Find("MessageManager").GetComponent<MessageManager>();
        lMessages.m_MaxTriggersPerScreen = 1;
        lMessages.MessageTypes = new List<MessageManager.MessageTypePriority>();
        foreach ((string lType, string lPanel, float lRuns) in new[] { ("NewContent", "NewContent", 0f), ("PushSale", "PushSale", 0f), ("FlashSale", "FlashSale", 0f),
            ("StarterPackPromo", "StarterPackPromo", 1f), ("SkateboardDay1", "SkateboardDay1Reward", 1f), ("DoubleCoinsPromo", "DoubleCoinsPromo", 2f),
            ("MeetCharacter", "MeetCharacter", 2f), ("CanAffordPopup", "CanAffordPopup", 1f), ("GiftRequest", "GiftRequest", 0f), ("Interstitial", "MenuInterstitial", 3f),
            ("RateThisApp", "RateThisApp", 5f) })
        {
            lMessages.MessageTypes.Add(new MessageManager.MessageTypePriority { typeName = lType, panelName = lPanel, firstShownRuns = lRuns, allowOnFirstBoot = lRuns == 0f,
                displayBlackout = 24f, activeScreens = new List<string> { "MainMenu" } });
        }

        // A message box, the save-me gems offer, the run's board offer and the need-more popup show over the screen that asks,
        // which stays as it is beneath (the end screen is not shown and paid again when the box closes, nor the shop or a sale
        // opened again, nor the HUD hidden).
        pUIRoot.GetComponentInChildren<Message>(true).m_Popup = true;
        pUIRoot.GetComponentInChildren<SaveMeGemsPopup>(true).m_Popup = true;
        pUIRoot.GetComponentInChildren<SkateboardUpsellPopup>(true).m_Popup = true;
        pUIRoot.GetComponentInChildren<NeedMorePopup>(true).m_Popup = true;
        // The main menu's messages show over it too, and close back to it as it was.
        foreach (string lMessage in new[] { "StarterPackPromoPopup", "CanAffordPopup", "FlashSalePopup", "PushSalePopup", "SkateboardDay1Offer", "MeetCharacterPopup", "NewContent", "GiftRequestPopup", "DoubleCoinsPromoPopup" })
        {
            pUIRoot.transform.Find(lMessage).GetComponent<UIScreen>().m_Popup = true;
        }

        // The mystery boxes: the boxes that the box screen shows by name, the effect of opening one, and the prizes of
        // each kind of box by rarity, each with its model.
        GameObject lBoxes = GameObject.Find("Miderel").GetComponent<MiderelController>().m_CutsceneMysteryBox;
        Children(lBoxes, "Mystery_Box", "Mystery_Box_Green", "Mystery_Box_Gold", "GiftBox");
        Child(lBoxes, "OpenEffect", typeof(ParticleSystem));
        MysteryBoxManager lPrizes = GameObject.Find("MysteryBoxManager").GetComponent<MysteryBoxManager>();
        lPrizes.mysteryBoxPrizes.m_rarities = new List<MysteryBoxPrizeDistribution.Rarities> { PrizeRarity("Common", 4f, ("Coin", "LootBag", 50, 100)), PrizeRarity("Rare", 1f, ("Board", "skateboard", 1, 3), ("Gem", "Gems", 1, 3)) };
        lPrizes.mysteryBoxLite.m_rarities = new List<MysteryBoxPrizeDistribution.Rarities> { PrizeRarity("Common", 1f, ("Coin", "LootBag", 20, 50), ("Board", "skateboard", 1, 2)) };
        lPrizes.superMysteryBox.m_rarities = new List<MysteryBoxPrizeDistribution.Rarities> { PrizeRarity("Common", 3f, ("Coin", "LootBag", 200, 500)), PrizeRarity("Rare", 1f, ("Gem", "Gems", 5, 10)) };
        lPrizes.giftMysteryBox.m_rarities = new List<MysteryBoxPrizeDistribution.Rarities> { PrizeRarity("Common", 1f, ("Coin", "LootBag", 50, 100)) };
        // The prizes popup: a grid for each rarity in its scroll view, the row of prizes that a grid holds, and a prize with its
        // icon and label.
        MysteryBoxPrizePopup lPrizePopup = pUIRoot.GetComponentInChildren<MysteryBoxPrizePopup>(true);
        for (int i = 0; i < lPrizePopup.grids.Length; i++)
        {
            lPrizePopup.grids[i] = (UIGrid)Child(((Component)Get(lPrizePopup, "m_scrollView")).gameObject, "Grid" + i, typeof(UIGrid));
            lPrizePopup.grids[i].gameObject.AddComponent<UIWidget>();
        }
        lPrizePopup.prizeGridItem.AddComponent<UIGrid>().maxPerLine = 3;
        lPrizePopup.categoryItemPrefab.AddComponent<UIWidget>();
        Child(lPrizePopup.categoryItemPrefab, "Sprite", typeof(UISprite));
        Child(lPrizePopup.categoryItemPrefab, "Label", typeof(UILabel));

        // The popups' prices, each built as a shop tile's: its sprite and its coin/gem or in-app label.
        foreach (string lPopup in new[] { "CanAffordPopup", "FlashSalePopup", "PushSalePopup", "CelebrityScoopUpsellPopup" })
        {
            foreach (PriceRewardLabel lPrice in pUIRoot.transform.Find(lPopup).GetComponentsInChildren<PriceRewardLabel>(true))
            {
                StoreWidgets(lPrice);
            }
        }

        // The popups that show the troll beside what they offer: the starter pack for each character, the item that the
        // player can now afford, and the troll met in his cool outfit.
        pUIRoot.GetComponentInChildren<StarterPackPromoPopup>(true).m_CharacterData = new[] { new CharacterManager.WindowDisplayData(), new CharacterManager.WindowDisplayData(), new CharacterManager.WindowDisplayData() };
        Set(pUIRoot.GetComponentInChildren<CanAffordPopup>(true), "m_DisplayData", new[] { new CanAffordPopup.CharacterInfo() });
        Set(pUIRoot.GetComponentInChildren<MeetCharacterPopup>(true), "m_MiderelData", new MeetCharacterPopup.CharacterData { characterId = eAvatar.Miderel, titleText = "Character_Meet_Title",
            bodyText = "Character_Meet_Message", displayData = new CharacterManager.WindowDisplayData(), outfit = "Cool" });
    }

    // A rarity of mystery box prizes: each prize's kind (MysteryBox_<kind>), its icon, its model and how many it gives.
    private static MysteryBoxPrizeDistribution.Rarities PrizeRarity(string pName, float pProbability, params (string, string, int, int)[] pPrizes)
    {
        return new MysteryBoxPrizeDistribution.Rarities { m_Id = pName, probability = pProbability, prizes = new List<(string, string, int, int)>(pPrizes).ConvertAll(lPrize =>
            new MysteryBoxPrizeDistribution.MysteryBoxPrize { m_Id = "MysteryBox_" + lPrize.Item1,
                m_atlasSprite = "Icon_Graphic_" + (lPrize.Item1 == "Board" ? "Skateboard" : lPrize.Item1), m_rewardModel = Resources.Load<GameObject>("MysteryBox/" + lPrize.Item2), probability = 1f,
                quantityMin = lPrize.Item3, quantityMax = lPrize.Item4 }) };
    }

    // A store item tile: its expandable layout (boosts, upgrades), whose main button buys, and its plain layout
    // (in-app purchases), whose button the shop sets.
    private static void StoreTile(StoreItemTile pTile)
    {
        StoreWidgets(pTile);
        ((GameObject)Get(Get(pTile, "m_ExpandableGroup"), "m_PrimaryButton")).AddComponent<UIButton>().onClick.Add(new EventDelegate(pTile, "BuyButtonPressed"));
        ((GameObject)Get(Get(pTile, "m_NonExpandableGroup"), "m_SingleButton")).AddComponent<UIButton>();
    }

    // A script with its widgets, and the game's own scripts among them with theirs.
    private static void StoreWidgets(Component pScript)
    {
        Widgets(pScript, true);
        foreach (FieldInfo lField in pScript.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (lField.GetValue(pScript) is MonoBehaviour lPart && lPart.GetType().Assembly == typeof(GameController).Assembly && lPart.transform.parent == pScript.transform)
            {
                StoreWidgets(lPart);
            }
        }
    }
}

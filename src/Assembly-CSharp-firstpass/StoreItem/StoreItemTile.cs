/*
 * Drives one tile in the in-game store list, which can show a priced store item, an earn-by-link
 * offer, a timed video-ad reward, a Facebook prompt or a sponsored video. One of the Init
 * overloads or InitAsFacebook/InitAsSponsoredVideo picks the tile type. Each setup routine turns
 * on either the expandable or the non-expandable layout and fills it with localised text, icons,
 * counts and colours. BuyButtonPressed and ExtraButtonPressed then act according to the stored
 * type. After a store purchase, every sibling tile redraws through RefreshDisplay, and a static
 * reference keeps at most one tile open at a time as the user toggles them.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;
using BrivaRo.Adverts;
using System.Linq;
using EvneDor.MiderelTrollRace2.StoreItems;
using System;

public class StoreItemTile : MonoBehaviour
{
    /// <summary>
    /// Null for tiles set up through the earn, waterfall, Facebook or sponsored-video paths,
    /// because only Init(StoreItem, string) assigns it.
    /// </summary>
    public StoreItem StoreItem { get { return m_StoreItem; } }



    /// <summary>
    /// Expanded state, changed only by Toggle. Init resets it to false, so RefreshDisplay saves and
    /// restores it around its own Init call.
    /// </summary>
    public bool IsOpen
    {
        get;
        private set;
    }

    /// <summary>
    /// Shared by every tile so that opening one closes whichever tile was open before; see Toggle.
    /// </summary>
    private static StoreItemTile m_OpenTile;

    [Header("-= Modes / Triggers =-")]
    [SerializeField] ExpandableLayout m_ExpandableGroup;
    [SerializeField] NonExpandableLayout m_NonExpandableGroup;

    [Header("-= Expansion =-")]
    [SerializeField] UIButton[] m_DisableIfClosed;
    [SerializeField] List<EventDelegate> m_OnToggle;

    [Header("-= Earning Colours =-")]
    [SerializeField] Color m_SkateboardColour;
    [SerializeField] Color m_GemColour;
    [SerializeField] Color m_CoinColour;
    [SerializeField] Color m_ScoreBoostColour;
    [SerializeField] Color m_MiderelColour;
    [SerializeField] Color m_RonaldoColour;
    [SerializeField] Color m_MonkeyColour;

    /// <summary>
    /// Chooses what BuyButtonPressed and RefreshDisplay do. It keeps its last value when Init
    /// matches no store-item case.
    /// </summary>
    UIDragScrollView m_DragScrollView;
    enum TileType
    {
        IAP,
        Boost,
        Upgrade,
        Earn,
        Facebook,
        SponsoredVideo
    }
    TileType m_Type = TileType.IAP;

    /// <summary>
    /// Upgrade level read from the user setting "Upgrade_&lt;item name&gt;". The next level's item
    /// is looked up at this value plus one.
    /// </summary>
    int m_UpgradeLevel;
    StoreItem m_StoreItem;
    string m_StoreFront;
    /// <summary>
    /// Set only by the earn overload of Init; BuyButtonPressed checks it before the waterfall data
    /// to tell the two Earn variants apart.
    /// </summary>
    ShopBase.EarnCoinsData m_EarnData = null;
    ShopBase.EarnCoinsWaterfall m_WaterfallData = null;
    /// <summary>
    /// True while the waterfall reward can be claimed, meaning the stored cooldown end time is
    /// before now.
    /// </summary>
    bool m_WaterfallActive = false;

    /// <summary>
    /// Polls the cooldown each frame while a waterfall tile is waiting. It shows the remaining time
    /// as the tile name until the stored end time passes. Then it re-runs Init, which sets
    /// m_WaterfallActive again and stops this polling.
    /// </summary>
    private void Update()
    {
        if(m_WaterfallData != null && m_WaterfallActive == false)
        {
            long lEndTime = 0;
            // The key carries the waterfall's uniqueID, so each waterfall offer keeps its own
            // cooldown end time in epoch form.
            SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("Waterfall_{0}", m_WaterfallData.uniqueID), out lEndTime);

            long lCurrentTime = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);

            if(lEndTime > lCurrentTime)
            {
                DateTime endDateTime = FuzzNetTime.EpochToDateTime(lEndTime, true);
                m_NonExpandableGroup.SetName((endDateTime-FuzzNetTime.UtcNow).ToReadableStringWithDays());
            }
            else
            {
                // The cooldown has ended. Rebuilding the tile recomputes m_WaterfallActive as true
                // and restores the claim button.
                Init(m_WaterfallData);
            }
        }
    }

    void OnDestroy()
    {
        // Removes the handler that BuyButtonPressed adds, so the store manager does not call back
        // into a destroyed tile.
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= _OnPurchaseSuccess;
    }

    /// <summary>
    /// Sets the tile up for a store item. The order of tests matters: a Tutorial tag or an in-app
    /// first cost makes it an IAP tile before the storefront name is checked. The item's Rewards
    /// array is enumerated directly here, so it must not be null. When the storefront is neither
    /// "Boosts" nor "Upgrades", no setup runs.
    /// </summary>
    public void Init(StoreItem lStoreItem, string lStoreFront)
    {
        IsOpen = false;

        m_StoreItem = lStoreItem;
        m_StoreFront = lStoreFront;

        // Tutorial item check
        ObjectTagRewardPackage tutorialObjTag = null;

        if(lStoreItem.Rewards.Any(i => i.GetType() == typeof(ObjectTagRewardPackage)))
        {
            tutorialObjTag = lStoreItem.Rewards.First(i => i.GetType() == typeof(ObjectTagRewardPackage)) as ObjectTagRewardPackage;
        }

        // Determine type
        if((tutorialObjTag != null && tutorialObjTag.Tag == "Tutorial") || 
           (_HasCost(lStoreItem) && lStoreItem.Costs[0] is InAppPurchaseCost))
        {
            _SetupAsIAP();
        }
        else if(m_StoreFront.Equals("Boosts"))
        {
            _SetupAsBoost();
        }
        else if(m_StoreFront.Equals("Upgrades"))
        {
            // Starts at -1 before the stored level is read from "Upgrade_<item name>".
            // _SetupAsUpgrade then looks up the item for this level plus one.
            m_UpgradeLevel = -1;
            SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("Upgrade_{0}", m_StoreItem.Name), out m_UpgradeLevel);
            _SetupAsUpgrade(m_UpgradeLevel);
        }
    }

    /// <summary>
    /// Sets the tile up as a one-off earn offer. BuyButtonPressed opens the offer's URL and credits
    /// its reward.
    /// </summary>
    public void Init(ShopBase.EarnCoinsData lEarnData)
    {
        m_EarnData = lEarnData;
        _SetupAsEarnCoinsData();
    }

    /// <summary>
    /// Sets the tile up as a repeatable video-ad reward with a daily cooldown. It is also called
    /// again whenever the cooldown state may have changed.
    /// </summary>
    public void Init(ShopBase.EarnCoinsWaterfall lWaterfallData)
    {
        m_WaterfallData = lWaterfallData;
        _SetupAsEarnWaterfall();
    }

    /// <summary>
    /// Shows a two-button tile. The extra button opens the Facebook upsell popup through
    /// ExtraButtonPressed.
    /// </summary>
    public void InitAsFacebook()
    {
        m_ExpandableGroup.gameObject.SetActive(false);
        m_NonExpandableGroup.gameObject.SetActive(true);
        m_NonExpandableGroup.SetupDoubleButton(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.EarnCoins_Facebook),
                                                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.EarnCoins_FacebookDesc),
                                             "Icon_Facebook",
                                             SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Prizes),
                                             SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Collect));
        m_NonExpandableGroup.SetIconCount("");

        m_Type = TileType.Facebook;
    }

    /// <summary>
    /// Rebuilds the sponsored-video tile. AdDisplayCallback calls it again after an ad, so the
    /// shown reward switches once today's gem video has been used.
    /// </summary>
    public void InitAsSponsoredVideo()
    {
        m_ExpandableGroup.gameObject.SetActive(false);
        m_NonExpandableGroup.gameObject.SetActive(true);

        string lImageName = "";
        int lReward = 0;
        int lLastVideoDay = 0 ;
        SingletonMonoBehaviour<User>.Instance.GetSetting("LastGemVideo", out lLastVideoDay);
        // Packs today's UTC date as year*10000 + month*100 + day, so a plain integer comparison
        // with the stored "LastGemVideo" value follows calendar order.
        int lTodayValue = DateTime.UtcNow.Year * 10000 + DateTime.UtcNow.Month * 100 + DateTime.UtcNow.Day;

        // A stored day earlier than today means today's gem video has not been watched yet, so
        // gems are offered. Otherwise the tile offers one mystery box.
        if(lLastVideoDay < lTodayValue)
        {
            lImageName = "Icon_Graphic_Gem";
            lReward = SingletonMonoBehaviour<GameController>.Instance.dailyVideoGemRewards;
        }
        else
        {
            lImageName = "Icon_Graphic_MysteryBox_green";
            lReward = 1;
        }

        m_NonExpandableGroup.SetupSingleButton(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.EarnCoins_Video),
                                               SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.EarnCoins_VideoDesc),
                                               "ButtonIcon_Watch",
                                               null,
                                               lImageName,
                                               lReward);
        m_NonExpandableGroup.SetIconCount("");

        m_Type = TileType.SponsoredVideo;
    }

    /// <summary>
    /// Points every drag component under this tile at the list's scroll view, so dragging on a tile
    /// scrolls the list instead of being swallowed by the tile.
    /// </summary>
    public void SetDragControl(UIScrollView lScrollView)
    {
        foreach(UIDragScrollView lDragScrollView in this.GetComponentsInChildren<UIDragScrollView>())
        {
            lDragScrollView.scrollView = lScrollView;
        }
    }

    /// <summary>
    /// Fills the non-expandable layout for a purchasable item. When the first reward is coins or
    /// gems, the explicit "Store_&lt;name&gt;_Description" text is skipped and the description is
    /// built from the rewards instead.
    /// </summary>
    void _SetupAsIAP()
    {
        m_ExpandableGroup.gameObject.SetActive(false);
        m_NonExpandableGroup.gameObject.SetActive(true);
        bool lShowPurchase = true;
        if(m_StoreItem.Rewards != null && m_StoreItem.Rewards.Length > 0)
        {
            if(m_StoreItem.Rewards[0] is CoinRewardPackage || m_StoreItem.Rewards[0] is GemRewardPackage)
                lShowPurchase = false;
        }

        m_NonExpandableGroup.SetupIAP(
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(string.Format("Store_{0}", m_StoreItem.Name)),
            GetRegularDescritpion(m_StoreItem, m_StoreItem.Name, lShowPurchase),
            m_StoreItem.GetSpriteName(),
            m_StoreItem,
            m_StoreFront);
        // _GetAmount returns the owned count only for names starting with Skateboard, BoostStart
        // or ScoreBoost. For other items it returns an empty string.
        m_NonExpandableGroup.SetIconCount(_GetAmount());

        m_Type = TileType.IAP;
    }

    /// <summary>
    /// Fills the single-button layout for an earn offer. Coin offers use
    /// "&lt;localisationID&gt;Desc" as their reward text, and gem offers use the generic video
    /// description.
    /// </summary>
    void _SetupAsEarnCoinsData()
    {
        m_ExpandableGroup.gameObject.SetActive(false);
        m_NonExpandableGroup.gameObject.SetActive(true);

        // Earn Video
        string lReward = "";
        string lIcon = "";

        if(m_EarnData.rewardType == ShopBase.EarnCoinsData.ERewardType.Coins)
        {
            lIcon = "Icon_Graphic_Coin";
            lReward = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_EarnData.localisationID + "Desc");
        }
        else
        {
            lIcon = "Icon_Graphic_Gem";
            lReward = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("EarnCoins_VideoDesc");
        }

        // Both reward types get the coin colour. This writes into the shared earn data object, not
        // a copy held by the tile.
        m_EarnData.colour = m_CoinColour;

        m_NonExpandableGroup.SetupSingleButton(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_EarnData.localisationID),
                                               lReward,
                                               "Icon_Graphic_Earn",
                                               null,
                                               lIcon,
                                               m_EarnData.reward,
                                               m_EarnData.colour
                                               );
        m_NonExpandableGroup.SetIconCount("");

        m_Type = TileType.Earn;
    }

    /// <summary>
    /// Builds the waterfall tile in one of two states. When the cooldown has passed, it shows the
    /// reward icon and the video description. Otherwise it shows the no-rewards text and puts the
    /// remaining time in the name slot, which Update keeps refreshing. The buy button is shown only
    /// in the active state.
    /// </summary>
    void _SetupAsEarnWaterfall()
    {
        m_ExpandableGroup.gameObject.SetActive(false);
        m_NonExpandableGroup.gameObject.SetActive(true);

        long lEndTime = 0;
        SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("Waterfall_{0}", m_WaterfallData.uniqueID), out lEndTime);

        long lCurrentTime = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);

        // A stored end time at or after the current epoch time keeps the offer inactive. For
        // example, an end time 3600 ahead of now gives false and an hour-long countdown.
        m_WaterfallActive = lCurrentTime > lEndTime;

        // Earn Video
        string lIcon = "";
        string lDescription = "";
        string lReward = "";

        if(m_WaterfallActive)
        {
            lReward = "";
            if(m_WaterfallData.rewardType.Equals("Token"))
            {
                // Token rewards use the current character's token graphic. Every other type maps
                // to "Icon_Graphic_<rewardType>", for example "Icon_Graphic_Gem".
                lIcon = SingletonMonoBehaviour<CharacterManager>.Instance.TokenGraphicName;
            }
            else
            {
            lIcon = string.Format("Icon_Graphic_{0}", m_WaterfallData.rewardType);
            }
            lDescription = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("EarnCoins_VideoDesc");
        }
        else
        {
            lDescription = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("EarnCoins_NoRewards");
            TimeSpan endTimeSpan = FuzzNetTime.EpochToDateTime(lEndTime, true) - FuzzNetTime.UtcNow;
            lReward = endTimeSpan.ToReadableStringWithDays();
        }

        // Picks the reward colour from the serialized fields. Reward types with no case here, such
        // as BoostStart, keep whatever colour the data already had.
        switch(m_WaterfallData.rewardType)
        {
            case "Gem":
                m_WaterfallData.colour = m_GemColour;
                break;
            case "Coin":
                m_WaterfallData.colour = m_CoinColour;
                break;
            case "Skateboard":
                m_WaterfallData.colour = m_SkateboardColour;
                break;
            case "ScoreBoost":
                m_WaterfallData.colour = m_ScoreBoostColour;
                break;
            case "Token":
                // The token colour follows the character currently selected. Other characters
                // leave the colour unchanged.
                switch ((eAvatar)SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex)
                {
                    case eAvatar.Miderel:
                        m_WaterfallData.colour = m_MiderelColour;
                        break;
                    case eAvatar.MonkeyKing:
                        m_WaterfallData.colour = m_MonkeyColour;
                        break;
                    case eAvatar.Ronaldo:
                        m_WaterfallData.colour = m_RonaldoColour;
                        break;
                    default:
                        break;
                }
                break;
            default:
                break;
        }

        // Name, Desc, prize topline, prize image, icon, prize.
        m_NonExpandableGroup.SetupSingleButton(lReward,
                                               lDescription,
                                               lIcon,
                                               null,
                                               lIcon,
                                               m_WaterfallData.reward,
                                               m_WaterfallData.colour
                                               );
        m_NonExpandableGroup.SetIconCount("");
        // Hides the claim button during the cooldown on both layouts, so only the countdown shows.
        SetBuyButtonVisible(m_WaterfallActive);

        m_Type = TileType.Earn;
    }

    /// <summary>
    /// Fills the expandable layout for a boost item. Mystery boxes, detected by sprite name, show
    /// their reward description, no count and a second Prizes button. Other boosts show how many
    /// the player owns and the reward package count as the icon number.
    /// </summary>
    void _SetupAsBoost()
    {
        m_ExpandableGroup.gameObject.SetActive(true);
        m_NonExpandableGroup.gameObject.SetActive(false);
        bool isMysterybox = m_StoreItem.GetSpriteName().Equals("Icon_Graphic_MysteryBox");
        string lLongDescriptionString = string.Format("LongStoreDescription_{0}", m_StoreItem.Name);
        string content = "";
        // Some long-description keys are renamed through m_LongDescriptionMapping. For example,
        // item "Skateboard_5" builds "LongStoreDescription_Skateboard_5", which maps to
        // "LongStoreDescription_Board5". Unmapped keys are used as built.
        if(m_LongDescriptionMapping.ContainsKey(lLongDescriptionString))
        {    
            lLongDescriptionString = m_LongDescriptionMapping[lLongDescriptionString];
        }
        if(isMysterybox)
        {
            content = GetRegularDescritpion(m_StoreItem, m_StoreItem.Name, true);
        }
        else
        {
            content = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.YouHave_X), _GetAmount());
        }
        m_ExpandableGroup.Setup(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(string.Format("Store_{0}", m_StoreItem.Name)),
                                content,
                                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lLongDescriptionString),
                                m_StoreItem.GetSpriteName(),
                                m_StoreItem);
        m_ExpandableGroup.SetIconCount(isMysterybox ? "" : _GetRewardCount().ToString());

        if(isMysterybox)
        {
            m_ExpandableGroup.SetSecondButton(true, SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Prizes));
        }

        m_Type = TileType.Boost;
    }

    /// <summary>
    /// Fills the expandable layout for an upgrade at the given level. The item counts as fully
    /// upgraded when the storefront has no item for the next level. For example, at level 2 a
    /// missing level-3 item hides the Upgrade button and shows the FullyUpgraded text.
    /// </summary>
    void _SetupAsUpgrade(int lCurrentLevel)
    {
        m_ExpandableGroup.gameObject.SetActive(true);
        m_NonExpandableGroup.gameObject.SetActive(false);

        bool lFullyUpgraded = SingletonMonoBehaviour<StoreManager>.Instance.FindItemUpgrade(SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(m_StoreFront), m_StoreItem.Name, lCurrentLevel + 1) == null;

        string lDescription = "";
        if(lFullyUpgraded)
        {
            lDescription = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.FullyUpgraded);
        }
        else
        {
            lDescription = GetRegularDescritpion(m_StoreItem, m_StoreItem.Name);
        }
			
        m_ExpandableGroup.Setup(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(string.Format("Store_{0}", m_StoreItem.Name)),
                                lCurrentLevel,
                                lDescription,
                                m_StoreItem.GetSpriteName(),
                                m_StoreItem,
                                lFullyUpgraded);
        m_ExpandableGroup.SetPrimaryButton(!lFullyUpgraded, SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Upgrade));
        m_ExpandableGroup.SetIconCount("");

        m_Type = TileType.Upgrade;
    }

    /// <summary>
    /// Runs the action for the tile's type. Store items go through the store manager's buy flow,
    /// earn offers open their URL and pay out, waterfall tiles request a video ad, and sponsored
    /// tiles start the video path.
    /// </summary>
    public void BuyButtonPressed()
    {
        switch (m_Type)
        {
            case TileType.IAP:
            case TileType.Boost:
            case TileType.Upgrade:
                {
                    // Removing before adding keeps exactly one subscription, however many times
                    // the button is pressed. _OnPurchaseSuccess therefore refreshes the siblings
                    // once per completed purchase.
                    SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= _OnPurchaseSuccess;
                    SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += _OnPurchaseSuccess;
                    SingletonMonoBehaviour<StoreManager>.Instance.ShopBuyCallback(m_StoreItem, m_StoreFront);
                    break;
                }
            case TileType.Earn:
                if(m_EarnData != null)
                {
                    // With no network reachability, an offline message is shown and nothing is
                    // credited.
                    if(Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.OfflineMsgTitle.ToString()),
                                                                                 SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.OfflineMsgBody.ToString()),
                                                                                 null,
                                                                                 null);
                    }
                    else
                    {
                        // The frame counter is static and shared by all tiles. A press is accepted
                        // only when more than five frames have passed since the last accepted
                        // press on any tile, so a quick repeat cannot credit the reward twice.
                        if(Time.frameCount - m_HackyClickStopper > 5)
                        {
                            m_HackyClickStopper = Time.frameCount;
                            // The reward is credited as soon as the URL is opened. Nothing checks
                            // whether the linked offer was completed.
                            Application.OpenURL(m_EarnData.url);
                            if(m_EarnData.rewardType == ShopBase.EarnCoinsData.ERewardType.Coins)
                            {
                                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Coins", m_EarnData.reward);
                            }
                            else
                            {
                                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Gems", m_EarnData.reward);
                            }

                            // Stores true under the offer's localisationID to mark it as claimed.
                            SingletonMonoBehaviour<User>.Instance.SetSetting(m_EarnData.localisationID, true);

                            // The tile removes itself once the offer is claimed. OnDestroy then
                            // drops its purchase subscription.
                            Destroy(this.gameObject);
                        }
                    }
                }
                else if(m_WaterfallData != null)
                {
                    ShowWaterfallVideoAd();
                }
                break;
            case TileType.SponsoredVideo:
                ShowVideoAd();
                break;
        }
    }

    /// <summary>
    /// Frame number of the last accepted earn-offer press, shared across all tiles because it is
    /// static.
    /// </summary>
    static int m_HackyClickStopper;

    /// <summary>
    /// Handles the secondary button. Mystery-box items open the prize popup, other store items open
    /// the Facebook upsell, and tiles with no store item open the upsell only when they are
    /// Facebook tiles.
    /// </summary>
    public void ExtraButtonPressed()
    {
        Debug.Log("ExtraButtonPressed");
        if(m_StoreItem != null)
        {
            if(m_StoreItem.GetSpriteName().Equals("Icon_Graphic_MysteryBox"))
            {
                UISingletonScreen<MysteryBoxPrizePopup>.Instance.ShowMenu();
            }
            else
            {
                UISingletonScreen<FacebookUpsellPopup>.Instance.ShowMenu();
            }
        }
        else if(m_Type == TileType.Facebook)
        {
            UISingletonScreen<FacebookUpsellPopup>.Instance.ShowMenu();
        }
    }

    /// <summary>
    /// Runs when the store manager reports a completed purchase. Every StoreItemTile under the same
    /// parent, including this one, redraws, so owned counts and upgrade levels stay current across
    /// the whole list.
    /// </summary>
    void _OnPurchaseSuccess(object lSender, StoreItem lStoreItem)
    {
        if(transform != null && transform.parent != null)
        {
            StoreItemTile[] lSiblingTiles = transform.parent.GetComponentsInChildren<StoreItemTile>();
            if(lSiblingTiles != null)
            {
                for(int i = 0; i < lSiblingTiles.Length; ++i)
                {
                    lSiblingTiles[i].RefreshDisplay();
                }
            }
        }
    }

    /// <summary>
    /// Updates the tile after a purchase according to its type. Non-consumable IAP items the user
    /// already owns lose their buy button. Boosts refresh their owned count, and upgrades move on
    /// to the next level's item.
    /// </summary>
    void RefreshDisplay()
    {
        switch(m_Type)
        {
            case TileType.IAP:
            {
                if(m_StoreItem != null && m_StoreItem.Consumable == false && SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_StoreItem.ItemId))
                {
                    //Disable the buy button
                    m_NonExpandableGroup.SetBuyButtonVisible(false);
                }
            }
            break;
            case TileType.Boost:
            if(!m_StoreItem.GetSpriteName().Equals("Icon_Graphic_MysteryBox"))
            {
                m_ExpandableGroup.SetShortDescription(string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.YouHave_X), _GetAmount()));
            }
            break;
            case TileType.Upgrade:
            {
                // Re-reads the stored level, because the purchase that triggered this refresh may
                // have raised it.
                SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("Upgrade_{0}", m_StoreItem.Name), out m_UpgradeLevel);
                m_ExpandableGroup.SetUpgradeLevel(true, m_UpgradeLevel);

                StoreItem lUpgradeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemUpgrade(SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(m_StoreFront), m_StoreItem.Name, m_UpgradeLevel + 1);
                if(lUpgradeItem != null)
                {
                    // Switches the tile to the next level's item so the price and description
                    // shown match the next upgrade. At max level it keeps the current item, and
                    // Init then shows it as fully upgraded.
                    m_StoreItem = lUpgradeItem;
                }

                // Init resets IsOpen to false, so the open state is saved first and restored after
                // the rebuild, keeping an expanded tile expanded.
                bool lOpenState = IsOpen;
                Init(m_StoreItem, m_StoreFront);
                IsOpen = lOpenState;
            }
            break;
        }
    }

    public void ShowVideoAd()
    {
        SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.MENU_OFFERS);
    }

    /// <summary>
    /// Handles the result of a sponsored ad. A failed display shows a no-ad message, and a
    /// successful one gives the daily video reward through the mystery box manager. In both cases
    /// the tile is rebuilt so its offered reward matches the updated state.
    /// </summary>
    void AdDisplayCallback(AdvertDisplayResult obj)
    {
        if (obj != AdvertDisplayResult.Success)
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Error_Title"), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("NoAd"));
        }
        else
        {
            SingletonMonoBehaviour<MysteryBoxManager>.Instance.RewardDailyVideoAd();
        }
        InitAsSponsoredVideo();
    }

    /// <summary>
    /// Shows a no-ad message when the waterfall ad sector reports that no ad is available.
    /// </summary>
    public void ShowWaterfallVideoAd()
    {
        if(!SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.WATERFALL))
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Error_Title"), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("NoAd"));
        }
    }

    /// <summary>
    /// Pays out a watched waterfall ad and starts its cooldown. Each reward type increments its own
    /// user setting, tokens are clamped to the character's cap, and unknown types are only logged.
    /// The end time is then set to the next UTC midnight and the tile is rebuilt, which puts it
    /// into the countdown state.
    /// </summary>
    private void WaterfallDisplayCallback(AdvertDisplayResult advertDisplayResult)
    {
        DateTime lUTCNow, lDayAfterNow;


        Debug.LogWarning("Waterfall ad compelte with result: " + advertDisplayResult);
        if(advertDisplayResult == AdvertDisplayResult.Success)
        {
            switch(m_WaterfallData.rewardType)
            {
                case "Coin":
                    SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Coins", m_WaterfallData.reward);
                    break;
                case "Gem":
                    SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Gems", m_WaterfallData.reward);
                    break;
                case "Skateboard":
                    SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_Skateboard", m_WaterfallData.reward);
                    break;
                case "BoostStart":
                    SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_BoostStart", m_WaterfallData.reward);
                    break;
                case "ScoreBoost":
                    SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_ScoreBoost", m_WaterfallData.reward);
                    break;
                case "Token":
                    // Tokens have a different cap, so use that as a limit.
                    int lCurrentTokens = 0;
                    SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("Tokens_{0}", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName), out lCurrentTokens);
                    // Adds only as many tokens as fit under the cap. For example, a reward of 3
                    // with 8 held and a cap of 10 adds 2.
                    int lToAdd = Mathf.Min(m_WaterfallData.reward, SingletonMonoBehaviour<CharacterManager>.Instance.MaxTokens - lCurrentTokens);
                    SingletonMonoBehaviour<MiderelController>.Instance.AddTokens(lToAdd, true);
                    break;
                default:
                    Debug.LogError("Unhandled reward type " + m_WaterfallData.rewardType);
                    break;
            }

            lUTCNow = FuzzNetTime.UtcNow;
            // Midnight at the start of the next UTC day. For example, a claim at 15:30 stores the
            // midnight eight and a half hours later, so the offer becomes claimable again when the
            // next day begins.
            lDayAfterNow = new DateTime(lUTCNow.Year, lUTCNow.Month, lUTCNow.Day).AddDays(1.0);
            SingletonMonoBehaviour<User>.Instance.SetSetting(string.Format("Waterfall_{0}", m_WaterfallData.uniqueID), FuzzNetTime.DateTimeToEpoch(lDayAfterNow));
            Init(m_WaterfallData);
        }
    }

    /// <summary>
    /// Returns the Count of the first GenericRewardPackage in the item's rewards, or 0 when there
    /// is none or no item. The boost tile shows this as its icon number.
    /// </summary>
    int _GetRewardCount()
    {
        if(m_StoreItem != null)
        {
            for(int i = 0; i < m_StoreItem.Rewards.Length; ++i)
            {
                if(m_StoreItem.Rewards[i] is GenericRewardPackage)
                {
                    return (m_StoreItem.Rewards[i] as GenericRewardPackage).Count;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Maps built long-description keys to the keys actually used for localisation. _SetupAsBoost
    /// consults it before looking the text up.
    /// </summary>
    Dictionary<string,string> m_LongDescriptionMapping = new Dictionary<string, string>()
    {
        {"LongStoreDescription_Skateboard_1", "LongStoreDescription_Board1" },
        {"LongStoreDescription_Skateboard_5", "LongStoreDescription_Board5" },
        {"LongStoreDescription_Skateboard_20", "LongStoreDescription_Board20" },
        {"LongStoreDescription_ScoreBoost_1", "LongStoreDescription_ScoreBoost" },
        {"LongStoreDescription_BoostStart_1", "LongStoreDescription_StartBoost" }
    };

    /// <summary>
    /// Returns the explicit "Store_&lt;name&gt;_Description" text when it is allowed and exists.
    /// Otherwise it builds a description from the coin, gem, skateboard and boost-start rewards in
    /// order. A coin or gem entry replaces the whole text so far with its own formatted line. A
    /// skateboard or boost-start entry is joined onto the text through the format chosen for its
    /// position.
    /// </summary>
    public static string GetRegularDescritpion(StoreItem lItem, string lItemName, bool lAllowExplicitNamedLoc = true)
    {
        if(lAllowExplicitNamedLoc && SingletonMonoBehaviour<LocalisationManager>.Instance.HasLocalisation(string.Format("Store_{0}_Description", lItemName)))
        {
            return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(string.Format("Store_{0}_Description", lItemName));
        }
        else
        {
            string lDescription = "";

            // Filtering uses exact type equality, so subclasses of these reward packages are not
            // picked up.
            StoreRewardPackage[] lRewards = lItem.Rewards.Where(r =>
                                                                r.GetType() == typeof(CoinRewardPackage)
                                                            ||  r.GetType() == typeof(GemRewardPackage)
                                                            ||  r.GetType() == typeof(SkateboardRewardPackage)
                                                            ||  r.GetType() == typeof(BoostStartRewardPackage)
                                                            ).ToArray();
            for(int i = 0; i < lRewards.Length; ++i)
            {
                // The first entry uses "{0}{1}", which just appends to the empty start. Middle
                // entries use ", ". When there is more than one entry, the last one uses the
                // localised Store_JoinWord format. For example, two skateboard-style rewards give
                // "<first>" and then the join word applied to "<first>" and "<second>".
                string lStringFormat = "{0}, {1}";
                if(lRewards.Length > 1 && i == lRewards.Length - 1)
                {
                    lStringFormat = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Store_JoinWord");
                }
                else if( i == 0 )
                {
                    lStringFormat = "{0}{1}";
                }
                string lCurrentPart = "";
                if(lRewards[i] is CoinRewardPackage)
                {
                    CoinRewardPackage lCoins = lRewards[i] as CoinRewardPackage;
                    lDescription = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.IAP_Reward_Coins), string.Format("{0:n0}", lCoins.Coins));
                }
                else if(lRewards[i] is GemRewardPackage)
                {
                    GemRewardPackage lGems = lRewards[i] as GemRewardPackage;
                    lDescription = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.IAP_Reward_Gems), string.Format("{0:n0}", lGems.Gems));
                }
                else
                {
                    if(lRewards[i] is SkateboardRewardPackage)
                    {
                        SkateboardRewardPackage lSkateboards = lRewards[i] as SkateboardRewardPackage;
                        // Formats the count with thousands separators and pairs it with the
                        // singular or plural board word chosen for that count.
                        lCurrentPart = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("MysteryBox_Prize"), string.Format("{0:n0}", lSkateboards.Count), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationPlural("MysteryBox_Board", lSkateboards.Count));
                    }
                    else if(lRewards[i] is BoostStartRewardPackage)
                    {
                        BoostStartRewardPackage lBoostStart = lRewards[i] as BoostStartRewardPackage;
                        lCurrentPart = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("MysteryBox_Prize"), string.Format("{0:n0}", lBoostStart.Count), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationPlural("MysteryBox_StartBoost", lBoostStart.Count));
                    }
                    lDescription = string.Format(lStringFormat, lDescription, lCurrentPart);
                }
            }
            return lDescription;
            
        }
    }

    /// <summary>
    /// Looks up "LongStoreDescription_&lt;item name&gt;" using the tile's own item name, and
    /// returns an empty string when the localised text contains "MISSING".
    /// </summary>
    string _GetLongDescription(StoreItem lItem , string lItemName)
    {
        string lDesc = "";

        if(lItemName.Split('_')[0].Equals("Skateboard"))
        {
            lDesc = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(string.Format("LongStoreDescription_{0}", m_StoreItem.Name));
        }
        else
        {
            lDesc = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(string.Format("LongStoreDescription_{0}", m_StoreItem.Name));
        }

        if(lDesc.Contains("MISSING"))
        {
            lDesc = "";
        }

        return lDesc ?? "";
    }

    /// <summary>
    /// Null-safe test that the item exists and has at least one cost, so Init can safely check
    /// Costs[0].
    /// </summary>
    bool _HasCost(StoreItem lStoreItem)
    {
        return lStoreItem != null &&
               lStoreItem.Costs != null &&
               lStoreItem.Costs.Length > 0;
    }

    /// <summary>
    /// Returns the player's held count for boost-type items, keyed by the item name before its
    /// first underscore. For example, "ScoreBoost_1" reads the UI's m_ScoreBoosts. Any other
    /// prefix, or no item, gives an empty string.
    /// </summary>
    protected string _GetAmount()
    {
        if(m_StoreItem == null)
        {
            return "";
        }

        string lPreParse = m_StoreItem.Name.Split('_')[0];
        switch(lPreParse)
        {
            case "Skateboard":
                return SingletonMonoBehaviour<UI>.Instance.m_Skateboards.ToString();
            case "BoostStart":
                return SingletonMonoBehaviour<UI>.Instance.m_BoostStarts.ToString();
            case "ScoreBoost":
                return SingletonMonoBehaviour<UI>.Instance.m_ScoreBoosts.ToString();
        }
        return "";
    }
    /// <summary>
    /// Flips this tile's open state while keeping at most one tile open. If another tile is open,
    /// m_OpenTile is cleared before that tile's Toggle is called, so the nested call closes it
    /// without trying to toggle this tile in turn. Then this tile flips and the shared reference is
    /// updated.
    /// </summary>
    public void Toggle()
    {
        if(m_OpenTile != null && m_OpenTile != this)
        {
            StoreItemTile lTileToToggle = m_OpenTile;
            m_OpenTile = null;
            lTileToToggle.Toggle();
        }

        IsOpen = !IsOpen;

        if(IsOpen)
        {
            m_OpenTile = this;
        }
        else
        {
            // Clears the shared reference only when it still points here, so closing this tile
            // never forgets a different open tile.
            if(m_OpenTile == this)
            {
                m_OpenTile = null;
            }
        }

        // Each listed button needs a BoxCollider2D on its GameObject. The button's colour state is
        // reset to Normal so a closed tile does not keep a pressed or hover tint.
        for(int i = 0; i < m_DisableIfClosed.Length; ++i)
        {
            m_DisableIfClosed[i].enabled = IsOpen;
            m_DisableIfClosed[i].SetState(UIButtonColor.State.Normal, true);
            m_DisableIfClosed[i].GetComponent<BoxCollider2D>().enabled = IsOpen;
        }

        // Runs the inspector-assigned toggle callbacks after the state and button changes are
        // applied, so the callbacks see the new IsOpen value.
        EventDelegate.Execute(m_OnToggle);
    }

    /// <summary>
    /// Applies the visibility to both layouts, whichever one is active, so it holds even if the
    /// tile later switches layout.
    /// </summary>
    public void SetBuyButtonVisible(bool lVisible)
    {
        m_ExpandableGroup.SetBuyButtonVisible(lVisible);
        m_NonExpandableGroup.SetBuyButtonVisible(lVisible);
    }
}

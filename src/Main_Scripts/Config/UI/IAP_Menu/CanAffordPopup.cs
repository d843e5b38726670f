/*
 * Picks one store item the player can now afford and shows it as a queued popup. CreateMessage
 * runs CheckForAffordableItem, which scans the Gear and Skateboard storefronts and sorts unowned,
 * affordable items into coin, gem and token lists. It then takes the first non-empty list in
 * m_CurrencyPriority order and picks an item from it according to m_Mode. The chosen item travels
 * as message data and comes back into m_Item through MessageSetup; ShowMenu and RefreshDisplay
 * read it to fill the labels, icon, buy sound and preview character. BuyButtonPressed buys m_Item,
 * stores it as the avatar's outfit setting and hides the popup, which resets the preview
 * character.
 */
using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;

public class CanAffordPopup : UISingletonScreen<CanAffordPopup>, IMessage
{
    /// <summary>
    /// Pairs an avatar with the window display data its preview uses; GetDisplayData searches an
    /// array of these pairs.
    /// </summary>
    [Serializable]
    public class CharacterInfo
    {
        [SerializeField]
        private eAvatar m_Character;

        [SerializeField]
        private CharacterManager.WindowDisplayData displayData;

        public eAvatar Character
        {
            get
            {
                return m_Character;
            }
        }

        public CharacterManager.WindowDisplayData Display
        {
            get
            {
                return displayData;
            }
        }
    }
    /// <summary>
    /// Decides how SelectItem picks one item from the winning currency list, with costs compared
    /// through GetCurrencyInt.
    /// </summary>
    public enum eSelectionMode
    {
        Random,
        Priciest,
        Cheapest,
    }
    /// <summary>
    /// Currency buckets that m_CurrencyPriority orders; GetItemList maps each value to its list.
    /// </summary>
    public enum CostPriorityType
    {
        Coins,
        Gems,
        Tokens,
    }

    [Header("-= Item Selection Mode =-")]
    [SerializeField] private eSelectionMode m_Mode = eSelectionMode.Priciest;
    /// <summary>
    /// Checked front to back by CheckForAffordableItem, and the first currency with at least one
    /// candidate wins, so with this default order any affordable token item beats every gem or coin
    /// item.
    /// </summary>
    [SerializeField] private CostPriorityType[] m_CurrencyPriority = new CostPriorityType[]
    {
        CostPriorityType.Tokens,
        CostPriorityType.Gems,
        CostPriorityType.Coins
    };

    [Header("-= Textures =-")]
    [SerializeField] private UITexture m_IconTexture;

    [Header("-= Audio =-")]
    [SerializeField] private UIPlaySound m_BuySound;
    [SerializeField] private AudioClip m_CoinPurchase;
    [SerializeField] private AudioClip m_GemPurchase;
    [SerializeField] private AudioClip m_TokenPurchase;

    [Header("-= Other =-")]
    [SerializeField] private PriceRewardLabel m_PriceLabel;
    [SerializeField] private UILabel m_DescriptionLabel;
    [SerializeField] private UILabel m_BuyLabel;
    [SerializeField] private CharacterInfo[] m_DisplayData;

    /// <summary>
    /// The item that is shown and bought. CheckForAffordableItem or MessageSetup sets it, and null
    /// means there is nothing to show.
    /// </summary>
    private StoreItem m_Item = null;
    private PopupCharacterHandler m_CharacterHandler = new PopupCharacterHandler();

    /// <summary>
    /// Candidate buckets that are cleared and rebuilt on each CheckForAffordableItem call;
    /// StorePotentialItem keeps duplicates out of each one.
    /// </summary>
    private List<StoreItem> m_CoinItems = new List<StoreItem>();
    private List<StoreItem> m_GemItems = new List<StoreItem>();
    private List<StoreItem> m_TokenItems = new List<StoreItem>();

    public StoreItem CurrentItem { get { return this.m_Item; } }

    protected override string m_ScreenName { get { return "CanAffordPopup"; } }

    public override void ShowMenu()
    {
        base.ShowMenu();
        RefreshDisplay();
    }

    /// <summary>
    /// Does nothing until m_Item is set, so the labels, icon and preview keep whatever they last
    /// held.
    /// </summary>
    public void RefreshDisplay()
    {
        if (m_Item == null)
        {
            return;
        }
        SetButtonSound();
        m_PriceLabel.SetFromItem(m_Item);
        // The icon path depends on the current character index as well as on the item.
        m_IconTexture.mainTexture = Resources.Load<Texture2D>(m_Item.GetClothingItemTexturePath(CharacterManager.Instance.CharacterIndex));

        string itemTypeDescription = "";
        // The item kind is decided only by whether its name contains "Skateboard"; the same test
        // below routes the name into the preview.
        if (m_Item.Name.Contains("Skateboard"))
        {
            itemTypeDescription = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Skateboard);
        }
        else
        {
            itemTypeDescription = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.OutfitGeneric);
        }
        // The body format string receives three arguments in this order: the currency name, the
        // localised item name and the item kind.
        m_DescriptionLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.YouCanNowAfford_Item_Body), GetCurrencyString(m_Item), LocalisationManager.Instance.GetLocalisation(m_Item.Name), itemTypeDescription);
        m_BuyLabel.text = GetBuyString(m_Item);
        string lWindow = "";
        string lSkateboard = "";
        // A skateboard name goes into the skateboard argument of the preview setup and any other
        // name goes into lWindow, so the preview wears the offered item.
        if (m_Item.Name.Contains("Skateboard"))
        {
            lSkateboard = m_Item.Name;
        }
        else
        {
            lWindow = m_Item.Name;
        }
        eAvatar lAvatar = (eAvatar)CharacterManager.Instance.CharacterIndex;
        // GetDisplayData returns null when m_DisplayData has no entry for this avatar.
        this.m_CharacterHandler.SetupCharacterForPopup(this.GetDisplayData(lAvatar), lAvatar, lWindow, "", lSkateboard);
    }

    public override void HideMenu()
    {
        // Resets the preview character before the base class hides the screen.
        this.m_CharacterHandler.ResetCharacter();
        base.HideMenu();
    }

    /// <summary>
    /// Runs only when a MessageManager exists. The selection runs first so that the message carries
    /// its result, which is null when nothing qualifies.
    /// </summary>
    public static void CreateMessage()
    {
        if (MessageManager.Instance != null)
        {
            CanAffordPopup.Instance.CheckForAffordableItem();
            MessageManager.Instance.CreateMessage(CanAffordPopup.Instance.m_ScreenName, CanAffordPopup.Instance.m_Item);
        }
    }

    public void BuyButtonPressed()
    {
        // The purchase route is chosen only from the type of the first cost.
        if (m_Item.Costs[0] is TokenPackage)
        {
            // Token purchases go straight through the user, without a storefront
            User.Instance.Purchase(m_Item.ItemId);
        }
        else
        {
            StoreManager.Instance.Purchase(m_Item, null);
        }

        eAvatar currentAvatar = (eAvatar)CharacterManager.Instance.CharacterIndex;
        // Records the item as this avatar's choice under a key built from the avatar and the
        // storefront found by item id; for example, Ronaldo buying from "Gear" writes the key
        // "Outfit_Ronaldo_Gear".
        User.Instance.SetSetting(string.Format("Outfit_{0}_{1}", currentAvatar.ToString(), StoreManager.Instance.FindStoreFront(m_Item.ItemId).Name), m_Item.Name);
        HideMenu();
    }

    /// <summary>
    /// Linear search that returns the first entry for the avatar, or null when none matches.
    /// </summary>
    public CharacterManager.WindowDisplayData GetDisplayData(eAvatar lCharacter)
    {
        for(int n=0; n<m_DisplayData.Length; n++)
        {
            if (m_DisplayData[n].Character == lCharacter)
            {
                return m_DisplayData[n].Display;
            }
        }
        return null;
    }

    /// <summary>
    /// Clears m_Item and all three buckets first, so a run that finds no candidates leaves m_Item
    /// null.
    /// </summary>
    public void CheckForAffordableItem()
    {
        m_CoinItems.Clear();
        m_GemItems.Clear();
        m_TokenItems.Clear();
        eAvatar currentAvatar = (eAvatar)CharacterManager.Instance.CharacterIndex;
        m_Item = null;
        StoreFront lGear = StoreManager.Instance.FindStoreFront("Gear");
        if (lGear != null)
        {
            for (int i = 0; i < lGear.Items.Length; i++)
            {
                // A gear item qualifies when it is unowned, usable by the current avatar,
                // affordable and priced above zero. CanAfford runs before GetCurrencyInt, so items
                // without costs are rejected before Costs[0] is read.
                if (User.Instance.CheckPurchase(lGear.Items[i].ItemId) == false && new List<eAvatar>(lGear.Items[i].GetCharacters()).Contains(currentAvatar) && CanAfford(lGear.Items[i]) && GetCurrencyInt(lGear.Items[i]) > 0)
                {
                    StorePotentialItem(lGear.Items[i]);
                }
            }
        }
        StoreFront lSkateboard = StoreManager.Instance.FindStoreFront("Skateboard");
        if (lSkateboard != null)
        {
            // Unlike gear, skateboards are not filtered by the current avatar.
            for (int i = 0; i< lSkateboard.Items.Length; i++)
            {
                // Skip any skateboard that has an underscore (eg, starter skateboards)
                if (!(lSkateboard.Items[i].Name.Contains("_")) && User.Instance.CheckPurchase(lSkateboard.Items[i].ItemId) == false && CanAfford(lSkateboard.Items[i]) && GetCurrencyInt(lSkateboard.Items[i]) > 0)
                {
                    StorePotentialItem(lSkateboard.Items[i]);
                }
            }
        }
        List<StoreItem> lList = null;
        // Stops at the first non-empty bucket. For example, with priority Tokens, Gems, Coins and
        // only coin and gem candidates, the gem list is used.
        for (int i = 0; i < m_CurrencyPriority.Length; i++)
        {
            lList = GetItemList(i);
            if (lList != null && lList.Count > 0)
            {
                m_Item = SelectItem(lList, m_Mode);
                return;
            }
        }
    }

    /// <summary>
    /// Returns the bucket for the currency at this position in m_CurrencyPriority, or null for an
    /// index outside the array.
    /// </summary>
    private List<StoreItem> GetItemList(int lPriority)
    {
        if (lPriority >= 0 && lPriority < m_CurrencyPriority.Length)
        {
            switch (m_CurrencyPriority[lPriority])
            {
                case CostPriorityType.Coins:
                    return m_CoinItems;
                case CostPriorityType.Gems:
                    return m_GemItems;
                case CostPriorityType.Tokens:
                    return m_TokenItems;
            }
        }
        return null;
    }

    /// <summary>
    /// Files an item by the type of its first cost; an item whose first cost is none of the three
    /// types is not stored.
    /// </summary>
    private void StorePotentialItem(StoreItem lItem)
    {
        if (lItem.Costs[0] is CoinPackage && m_CoinItems.Contains(lItem) == false)
        {
            m_CoinItems.Add(lItem);
        }
        else if (lItem.Costs[0] is GemPackage && m_GemItems.Contains(lItem) == false)
        {
            m_GemItems.Add(lItem);
        }
        else if (lItem.Costs[0] is TokenPackage && m_TokenItems.Contains(lItem) == false)
        {
            m_TokenItems.Add(lItem);
        }
    }

    /// <summary>
    /// Returns null for an empty list. Priciest and Cheapest compare with strict &gt; and &lt;, so
    /// ties keep the earlier item; for example, costs 50, 80, 80 give the item at index 1 under
    /// Priciest.
    /// </summary>
    private StoreItem SelectItem(List<StoreItem> lFromList, eSelectionMode lMode)
    {
        StoreItem lBestOption = null;
        if (lFromList.Count > 0)
        {
            switch (lMode)
            {
                case eSelectionMode.Random:
                    // The int overload of Range excludes the upper bound, so any index from 0 to
                    // Count-1 can be picked.
                    lBestOption = lFromList[UnityEngine.Random.Range(0, lFromList.Count)];
                    break;
                case eSelectionMode.Priciest:
                    lBestOption = lFromList[0];
                    int lCost = GetCurrencyInt(lBestOption);
                    for (int i = 1; i < lFromList.Count; i++)
                    {
                        int lBest = GetCurrencyInt(lFromList[i]);
                        if (lBest > lCost)
                        {
                            lCost = lBest;
                            lBestOption = lFromList[i];
                        }
                    }
                    break;
                case eSelectionMode.Cheapest:
                    lBestOption = lFromList[0];
                    int lBestCost = GetCurrencyInt(lBestOption);
                    for (int i = 1; i < lFromList.Count; i++)
                    {
                        int lBest = GetCurrencyInt(lFromList[i]);
                        if (lBest < lBestCost)
                        {
                            lBestCost = lBest;
                            lBestOption = lFromList[i];
                        }
                    }
                    break;
            }
        }
        return lBestOption;
    }

    /// <summary>
    /// A first cost that is neither coins nor gems gets the token sound.
    /// </summary>
    private void SetButtonSound()
    {
        if (m_Item != null)
        {
            if (m_Item.Costs[0] is CoinPackage)
            {
                m_BuySound.audioClip = m_CoinPurchase;
            }
            else if (m_Item.Costs[0] is GemPackage)
            {
                m_BuySound.audioClip = m_GemPurchase;
            }
            else
            {
                m_BuySound.audioClip = m_TokenPurchase;
            }
        }
    }

    /// <summary>
    /// Compares the player's balance with the first cost only. An item with no costs, or with an
    /// unknown first cost type, counts as unaffordable.
    /// </summary>
    private bool CanAfford(StoreItem lItem)
    {
        if (lItem.Costs != null && lItem.Costs.Length > 0)
        {
            if (lItem.Costs[0] is CoinPackage)
            {
                int lCoins = 0;
                User.Instance.GetSetting("Currency_Coins", out lCoins);
                return lCoins >= (lItem.Costs[0] as CoinPackage).Coins;
            }
            else if (lItem.Costs[0] is GemPackage)
            {
                int lGems = 0;
                User.Instance.GetSetting("Currency_Gems", out lGems);
                return lGems >= (lItem.Costs[0] as GemPackage).Gems;
            }
            else if (lItem.Costs[0] is TokenPackage)
            {
                // Tokens are held per character, and the balance checked is that of the first
                // character the item lists.
                eAvatar lAvatar = lItem.GetCharacters()[0];
                return CharacterManager.Instance.GetCharacterTokens(lAvatar.ToString()) >= (lItem.Costs[0] as TokenPackage).Tokens;
            }
        }
        return false;
    }

    private string GetCurrencyString(StoreItem lItem)
    {
        if (lItem.Costs[0] is CoinPackage)
        {
            return LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Coins);
        }
        else if (lItem.Costs[0] is GemPackage)
        {
            return LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Gems);
        }
        else if (lItem.Costs[0] is TokenPackage)
        {
            return LocalisationManager.Instance.GetLocalisation(LocalisationEnum.MysteryBox_Tokens);
        }
        // Fallback text for a first cost of any other type.
        return "ERROR";
    }

    private string GetBuyString(StoreItem lItem)
    {
        if (lItem.Costs[0] is TokenPackage)
        {
            return LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Unlock);
        }
        else
        {
            return LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Buy);
        }
    }

    /// <summary>
    /// Gives the price of the first cost in its own currency, or 0 for other types, so the &gt; 0
    /// test in CheckForAffordableItem also drops those items.
    /// </summary>
    private int GetCurrencyInt(StoreItem lItem)
    {
        if (lItem.Costs[0] is CoinPackage)
        {
            return (lItem.Costs[0] as CoinPackage).Coins;
        }
        else if (lItem.Costs[0] is GemPackage)
        {
            return (lItem.Costs[0] as GemPackage).Gems;
        }
        else if (lItem.Costs[0] is TokenPackage)
        {
            return (lItem.Costs[0] as TokenPackage).Tokens;
        }
        return 0;
    }

    /// <summary>
    /// Takes the item from the message payload. A null payload leaves m_Item unchanged, and a
    /// payload that is not a StoreItem sets it to null.
    /// </summary>
    public void MessageSetup(MessageManager.MessageData pMsg)
    {
        if (pMsg.messageData != null)
        {
            this.m_Item = pMsg.messageData as StoreItem;
        }
    }

    /// <summary>
    /// The popup is ready only while an item is set.
    /// </summary>
    public bool ReadyToDisplayMessage()
    {
        return (m_Item != null);
    }

    public void OnMessageManagerWillShow()
    {

    }

    /// <summary>
    /// Supplies a fixed Gear item for the current avatar, with a shared default for avatars other
    /// than Ronaldo and MonkeyKing.
    /// </summary>
    public void OnTestMessage(out object pMessageData)
    {
        eAvatar lAvatar = (eAvatar)CharacterManager.Instance.CharacterIndex;
        switch (lAvatar)
        {
            case eAvatar.Ronaldo:
                pMessageData = StoreManager.Instance.FindItemName("Gear", "RonCharacter_Agent");
                break;
            case eAvatar.MonkeyKing:
                pMessageData = StoreManager.Instance.FindItemName("Gear", "MonkeyCharacter_Football");
                break;
            default:
                pMessageData = StoreManager.Instance.FindItemName("Gear", "MiderelCharacter_Cool");
                break;
        }
    }
}

// The shop's store fronts and items. It finds items, buys them with the coins,
// gems and tokens that User keeps (refusing when they fall short), hands out their rewards, remembers what is owned,
// and passes real-money purchases to the in-app purchase platform, whose answer comes back through ApplyInAppPurchase.
using System;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;

/// <summary>
/// Purchase checks and spends currency, ShopBuyCallback then hands out rewards and raises
/// PurchaseComplete, and in-app items leave through BeginInAppPurchase and return through
/// ApplyInAppPurchase or OnInAppPurchaseFailure. Every lookup returns null until SetStoreFronts has
/// filled StoreFrontList.
/// </summary>
public class StoreManager : SingletonMonoBehaviour<StoreManager>
{
    public enum StoreLocation
    {
        Unknown,
        Menu_Store,
        Results_Store,
        Popup
    }

    public delegate void PurchaseCompleteHandler(object sender, StoreItem item);

    public event PurchaseCompleteHandler PurchaseComplete;
    public event Action PurchaseFailed;

    public StoreLocation ActiveStoreLocation { get; set; }

    public StoreFront[] StoreFrontList { get; private set; }

    // Called by UI.InitStore once the store data has come (from the cache or the server).
    public void SetStoreFronts(StoreFront[] pStoreFronts)
    {
        StoreFrontList = pStoreFronts;
        if (InAppPurchaseManager.Instance != null)
        {
            // Removing before adding keeps a single subscription when SetStoreFronts runs more
            // than once, so one failure is not reported twice.
            InAppPurchaseManager.Instance.OnPurchaseFailure -= OnInAppPurchaseFailure;
            InAppPurchaseManager.Instance.OnPurchaseFailure += OnInAppPurchaseFailure;
        }
    }

    #region Finding
    public StoreFront FindStoreFront(string pName)
    {
        if (StoreFrontList != null)
        {
            foreach (StoreFront lFront in StoreFrontList)
            {
                // When names repeat, the earlier front in the list is returned.
                if (lFront.Name == pName)
                {
                    return lFront;
                }
            }
        }
        return null;
    }

    // The store front that holds the item.
    public StoreFront FindStoreFront(int pItemId)
    {
        if (StoreFrontList != null)
        {
            foreach (StoreFront lFront in StoreFrontList)
            {
                // The first front holding the id wins; FindItemIndex gives -1 for a front without
                // it.
                if (FindItemIndex(lFront, pItemId) >= 0)
                {
                    return lFront;
                }
            }
        }
        return null;
    }

    public StoreItem FindItemName(string pName)
    {
        return Find(null, lItem => lItem.Name == pName);
    }

    public StoreItem FindItemName(string pStoreFront, string pName)
    {
        return Find(pStoreFront, lItem => lItem.Name == pName);
    }

    public StoreItem FindItemID(int pItemId)
    {
        return Find(null, lItem => lItem.ItemId == pItemId);
    }

    public StoreItem FindItemID(string pStoreFront, int pItemId)
    {
        return Find(pStoreFront, lItem => lItem.ItemId == pItemId);
    }

    public int FindItemIndex(string pStoreFront, int pItemId)
    {
        return FindItemIndex(FindStoreFront(pStoreFront), pItemId);
    }

    // The item of an upgrade line (all its levels share the name) that raises it to the level.
    public StoreItem FindItemUpgrade(StoreFront pStoreFront, string pName, int pLevel)
    {
        if (pStoreFront == null)
        {
            return null;
        }
        foreach (StoreItem lItem in pStoreFront.Items)
        {
            // Both name and reward level must match: e.g. name "Magnet" with level 3 picks the
            // item whose GenericUpgrade reward has Level 3.
            if (lItem.Name == pName && Array.Exists(lItem.Rewards, lReward => lReward is GenericUpgrade && ((GenericUpgrade)lReward).Level == pLevel))
            {
                return lItem;
            }
        }
        return null;
    }

    public StoreItem FindItemFromReference(ItemReferenceReward pReference)
    {
        // Tries the front the reference names first, then every front; null when neither has the
        // item.
        return FindItemName(pReference.StoreRef, pReference.ItemRef) ?? FindItemName(pReference.ItemRef);
    }

    private StoreItem Find(string pStoreFront, Predicate<StoreItem> pMatch)
    {
        if (StoreFrontList != null)
        {
            foreach (StoreFront lFront in StoreFrontList)
            {
                // A null front name searches every front in list order; otherwise only fronts with
                // that name.
                if (pStoreFront == null || lFront.Name == pStoreFront)
                {
                    StoreItem lItem = Array.Find(lFront.Items, pMatch);
                    if (lItem != null)
                    {
                        return lItem;
                    }
                }
            }
        }
        return null;
    }

    private static int FindItemIndex(StoreFront pStoreFront, int pItemId)
    {
        return pStoreFront == null ? -1 : Array.FindIndex(pStoreFront.Items, lItem => lItem.ItemId == pItemId);
    }
    #endregion

    #region Buying
    // Buys the item with what it costs. True when it is bought (or owned already, or free). When coins or gems fall short
    // nothing is taken, the "need more" popup offers a pack and buys the item on success through pRetryPurchase.
    // A real-money item is handed to the in-app purchase platform: false now, PurchaseComplete when it is paid.
    public bool Purchase(StoreItem pItem, Action pRetryPurchase = null)
    {
        if (pItem == null)
        {
            return false;
        }
        User lUser = SingletonMonoBehaviour<User>.Instance;
        // Consumables can be bought again; an owned non-consumable returns true without charging.
        if (!pItem.Consumable && lUser.CheckPurchase(pItem.ItemId))
        {
            return true;
        }
        int lCoins = 0;
        int lGems = 0;
        int lTokens = 0;
        // Costs add up over all packages: e.g. a CoinPackage of 100 and another of 50 give lCoins
        // 150.
        foreach (StoreCostPackage lCost in pItem.Costs ?? new StoreCostPackage[0])
        {
            // An in-app cost ends the purchase here without charging any other cost; the
            // platform's answer arrives later.
            if (lCost is InAppPurchaseCost)
            {
                BeginInAppPurchase(pItem, (InAppPurchaseCost)lCost);
                return false;
            }
            // A Facebook-cost item cannot be bought without a logged-in session; nothing is spent.
            if (lCost is FacebookPackage && (FacebookLoginManager.Singleton == null || !FacebookLoginManager.Singleton.IsLoggedIn()))
            {
                return false;
            }
            lCoins += lCost is CoinPackage ? ((CoinPackage)lCost).Coins : 0;
            lGems += lCost is GemPackage ? ((GemPackage)lCost).Gems : 0;
            lTokens += lCost is TokenPackage ? ((TokenPackage)lCost).Tokens : 0;
        }
        int lHaveCoins;
        int lHaveGems;
        lUser.GetSetting("Currency_Coins", out lHaveCoins);
        lUser.GetSetting("Currency_Gems", out lHaveGems);
        // Both balances are checked before anything is taken, so coins are never spent on a
        // purchase that then fails for gems.
        if (lHaveCoins < lCoins || lHaveGems < lGems)
        {
            Debug.Log(string.Format("[Store] Cannot afford {0}: {1}/{2} coins, {3}/{4} gems", pItem.Name, lHaveCoins, lCoins, lHaveGems, lGems));
            if (SingletonMonoBehaviour<UI>.Instance != null)
            {
                // When both fall short the popup asks for coins: e.g. 50 of 100 coins and 0 of 5
                // gems shows the coins popup for 100.
                bool lCoinsShort = lHaveCoins < lCoins;
                NeedMorePopup.Instance.DisplayPanel(lCoinsShort ? NeedMorePopup.ECurrencyType.Coins : NeedMorePopup.ECurrencyType.Gems, lCoinsShort ? lCoins : lGems, pRetryPurchase);
            }
            return false;
        }
        // Tokens are checked only after coins and gems, and a shortfall returns false without a
        // popup.
        if (lTokens > 0 && SingletonMonoBehaviour<CharacterManager>.Instance.GetCharacterTokens() < lTokens)
        {
            return false;
        }
        if (lCoins > 0)
        {
            lUser.DecrementSetting("Currency_Coins", lCoins);
            // Coins spent count toward active spend-coins missions by the amount spent.
            SingletonMonoBehaviour<MissionManager>.Instance?.IncrementMissionScore(Mission.EObjectiveType.k_spendCoins, lCoins);
        }
        if (lGems > 0)
        {
            lUser.DecrementSetting("Currency_Gems", lGems);
        }
        if (!pItem.Consumable)
        {
            // Only non-consumables are recorded as owned; that record is what the ownership check
            // above reads.
            MarkAsPurchased(pItem);
        }
        Debug.Log(string.Format("[Store] Bought {0} for {1} coins, {2} gems", pItem.Name, lCoins, lGems));
        return true;
    }

    // A shop button: buys the item and, once bought, hands out its rewards and tells the listeners.
    public void ShopBuyCallback(StoreItem pItem, string pStoreFront)
    {
        // The retry action calls this same method, so after the popup succeeds the checks, rewards
        // and notification all run again.
        if (Purchase(pItem, () => ShopBuyCallback(pItem, pStoreFront)))
        {
            // Rewards come only when Purchase returns true; an in-app item returns false here and
            // gets its rewards in ApplyInAppPurchase.
            RewardDispatch(pStoreFront, pItem);
            OnPurchaseComplete(pItem);
        }
    }

    // The billing platform reports the item paid for.
    public void ApplyInAppPurchase(StoreItem pItem)
    {
        Debug.Log("[Store] In-app purchase paid: " + pItem.Name);
        ShowWait(false);
        // The platform reports only the item, so its front is looked up by id; a null front name
        // is passed when no front holds it.
        StoreFront lFront = FindStoreFront(pItem.ItemId);
        RewardDispatch(lFront != null ? lFront.Name : null, pItem);
        if (!pItem.Consumable)
        {
            MarkAsPurchased(pItem);
        }
        OnPurchaseComplete(pItem);
    }

    public void MarkAsPurchased(StoreItem pItem)
    {
        if (pItem != null)
        {
            SingletonMonoBehaviour<User>.Instance.Purchase(pItem.ItemId);
            // Owning a pack owns the items that it references.
            foreach (StoreRewardPackage lReward in pItem.Rewards ?? new StoreRewardPackage[0])
            {
                if (lReward is ItemReferenceReward)
                {
                    // Recursive: referenced items are marked owned along with their own
                    // references; a reference that finds no item stops at the null check.
                    MarkAsPurchased(FindItemFromReference((ItemReferenceReward)lReward));
                }
            }
        }
    }

    // Gives an item that was won rather than bought (a redeemed code).
    public void ProcessItemRewards(StoreItem pItem)
    {
        StoreFront lFront = FindStoreFront(pItem.ItemId);
        RewardDispatch(lFront != null ? lFront.Name : null, pItem);
        if (!pItem.Consumable)
        {
            MarkAsPurchased(pItem);
        }
    }

    // Hands out what the item gives: currency, boosts, upgrade levels, referenced items, a mystery box.
    public void RewardDispatch(string pStoreFront, StoreItem pItem)
    {
        User lUser = SingletonMonoBehaviour<User>.Instance;
        foreach (StoreRewardPackage lReward in pItem.Rewards ?? new StoreRewardPackage[0])
        {
            if (lReward is CoinRewardPackage)
            {
                lUser.IncrementSetting("Currency_Coins", ((CoinRewardPackage)lReward).Coins);
            }
            else if (lReward is GemRewardPackage)
            {
                lUser.IncrementSetting("Currency_Gems", ((GemRewardPackage)lReward).Gems);
            }
            else if (lReward is SkateboardRewardPackage)
            {
                lUser.IncrementSetting("Boost_Skateboard", ((GenericRewardPackage)lReward).Count);
            }
            else if (lReward is BoostStartRewardPackage)
            {
                lUser.IncrementSetting("Boost_BoostStart", ((GenericRewardPackage)lReward).Count);
            }
            else if (lReward is ScoreMultiplierBooster)
            {
                lUser.IncrementSetting("Boost_ScoreBoost", ((GenericRewardPackage)lReward).Count);
            }
            else if (lReward is GenericUpgrade)
            {
                int lLevel;
                lUser.GetSetting("Upgrade_" + pItem.Name, out lLevel);
                // Max keeps the higher level, so a lower-level item never lowers a saved upgrade:
                // saved 3 with a reward of 2 stays 3.
                lUser.SetSetting("Upgrade_" + pItem.Name, Mathf.Max(lLevel, ((GenericUpgrade)lReward).Level));
            }
            else if (lReward is ItemReferenceReward)
            {
                MarkAsPurchased(FindItemFromReference((ItemReferenceReward)lReward));
            }
        }
        // Checked after every reward package is handed out, once per item.
        if (pItem.Name.StartsWith("MysteryBox"))
        {
            SingletonMonoBehaviour<MissionManager>.Instance?.IncrementMissionScore(Mission.EObjectiveType.k_buyMysteryBox, 1);
            MysteryBoxManager.EMysteryBoxType lType;
            if (SingletonMonoBehaviour<UI>.Instance != null)
            {
                // Parses the text after the first underscore; a name with no underscore, like
                // "MysteryBox", parses the whole name, fails, and falls back to Standard.
                MysteryBoxRewardsPage.SetType(Enum.TryParse(pItem.Name.Substring(pItem.Name.IndexOf('_') + 1), out lType) ? lType : MysteryBoxManager.EMysteryBoxType.Standard);
                UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
            }
        }
        if (SingletonMonoBehaviour<UI>.Instance != null)
        {
            // Refreshes the shown values once, after all rewards are applied.
            SingletonMonoBehaviour<UI>.Instance.UpdateValues();
        }
    }

    private void BeginInAppPurchase(StoreItem pItem, InAppPurchaseCost pCost)
    {
        Debug.Log("[Store] In-app purchase started: " + pItem.Name);
        if (InAppPurchaseManager.Instance != null)
        {
            // The wait panel stays up until ApplyInAppPurchase or OnInAppPurchaseFailure hides it;
            // without the manager nothing starts.
            ShowWait(true);
            InAppPurchaseManager.Instance.PerformPurchase(pCost);
        }
    }

    private void OnInAppPurchaseFailure()
    {
        Debug.Log("[Store] In-app purchase failed");
        ShowWait(false);
        if (PurchaseFailed != null)
        {
            // Listeners learn only that a purchase failed, not which item.
            PurchaseFailed();
        }
    }

    private void OnPurchaseComplete(StoreItem pItem)
    {
        if (PurchaseComplete != null)
        {
            PurchaseComplete(this, pItem);
        }
    }

    private static void ShowWait(bool pShow)
    {
        if (SingletonMonoBehaviour<UI>.Instance != null)
        {
            SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(pShow);
        }
    }
    #endregion
}

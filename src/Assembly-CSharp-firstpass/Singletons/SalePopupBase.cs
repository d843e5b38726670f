/*
 * Fills a sale popup from a SalesBulletin and keeps it in step with the store. A bulletin arrives
 * through MessageSetup, or GetDebugBulletin when testing. SetupFromBulletin writes its name,
 * icons, quantity and prices into the labels and records the end time, and Update closes the
 * screen once that time passes. ShowMenu subscribes to the store and in-app purchase completion
 * events and HideMenu removes those handlers, so the two calls are expected in pairs. An old IAP
 * price arrives later through a callback, which fills oldCostFound and reruns the saving
 * calculation.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;

/// <summary>
/// Base screen for sale popups that are set up from a sales bulletin sent by the server
/// </summary>
public abstract class SalePopupBase<T> : UISingletonScreen<T>, IMessage where T : class
{
    [Header("Sale Popup Base Variables")]
    [SerializeField]
    private UILabel m_SaveLabel;
    [SerializeField]
    private UISprite m_PopupIcon;
    [SerializeField]
    private UILabel m_NameLabel;
    [SerializeField]
    private UISprite m_ProductIcon;
    [SerializeField]
    private PriceRewardLabel m_NewCost;
    [SerializeField]
    private PriceRewardLabel m_OldCost;
    [SerializeField]
    private UIButton m_BuyButton;
    [SerializeField]
    private UILabel m_Quantity;
    /// <summary>
    /// JSON taken from a server sales bulletin and read only by GetDebugBulletin, which logs an
    /// error when it is empty but still passes it to the parser.
    /// </summary>
    [SerializeField]
    [Multiline]
    private string debugSalesBulletinJSON;

    private string newCostFound;

    /// <summary>
    /// Localised price string of the old IAP cost; it stays empty until the store lookup started in
    /// SetupFromBulletin calls back.
    /// </summary>
    private string oldCostFound;

    protected DateTime _targetTime;

    protected SalesBulletin _activeSale;

    /// <summary>
    /// Called when the window for this singleton is about to be shown
    /// </summary>
    public override void ShowMenu()
    {
        m_SaveLabel.text = "";
        CheckReadyToUpdatePanelPrices();
        StoreManager.Instance.PurchaseComplete += PurchaseComplete;
        InAppPurchaseManager.Instance.OnPurchaseSuccess += InAppPurchaseComplete;
        // Rebuilding from the stored bulletin resets both cost strings and, for an IAP old cost,
        // starts a new price lookup.
        if (_activeSale != null)
        {
            SetupFromBulletin(_activeSale);
        }
        base.ShowMenu();
    }

    /// <summary>
    /// Called when the window for this singleton is about to be hidden
    /// </summary>
    public override void HideMenu()
    {
        base.HideMenu();
        StoreManager.Instance.PurchaseComplete -= PurchaseComplete;
        InAppPurchaseManager.Instance.OnPurchaseSuccess -= InAppPurchaseComplete;
    }

    private void InAppPurchaseComplete(string productId, string countryCode, double price, string receipt, string signature)
    {
        PurchaseComplete(null, null);
    }

    private void PurchaseComplete(object sender, StoreItem item)
    {
        // Hiding removes both event handlers before the popup is rebuilt from the still-active
        // bulletin.
        HideMenu();
        if (_activeSale != null)
        {
            SetupFromBulletin(_activeSale);
        }
    }

    /// <summary>
    /// Works out the saving percentage once both the old and the new cost are known
    /// </summary>
    private void CheckReadyToUpdatePanelPrices()
    {
        Debug.Log("[FLASHSALE] CheckReadyToShow");
        if (ReadyToDisplayMessage())
        {
            Debug.Log("[FLASHSALE] Got old and new cost so making visible");
            // Prices of different kinds, such as coins against an IAP price, cannot be compared,
            // so no saving is shown.
            if (_activeSale.RewardItem.Costs[0].GetType() != _activeSale.OldCosts[0].GetType())
            {
                m_SaveLabel.text = "";
                return;
            }

            decimal oldCost;
            // Currency symbols and other text are stripped, keeping only digits, '.', ',' and '-';
            // the parse then uses the current culture.
            bool oldCostParsed = decimal.TryParse(Regex.Replace(oldCostFound, @"[^0-9.,\-]", ""), out oldCost);
            decimal newCost;
            bool newCostParsed = decimal.TryParse(Regex.Replace(newCostFound, @"[^0-9.,\-]", ""), out newCost);
            if (oldCostParsed & newCostParsed)
            {
                // The saving is the share of the old price taken off, rounded to a whole percent:
                // an old cost of 4.99 and a new cost of 2.49 give (1 - 2.49/4.99) * 100 = 50.1,
                // shown as 50.
                int savePercent = Mathf.RoundToInt((float)((1.0m - newCost / oldCost) * 100.0m));
                m_SaveLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation("SavePercent").Replace('\n', ' '), savePercent);
                return;
            }
            m_SaveLabel.text = "";
        }
    }

    public bool IsReadyToDisplay()
    {
        // Only checks that both strings are non-null, which holds after any SetupFromBulletin;
        // ReadyToDisplayMessage applies the stricter test.
        return oldCostFound != null && newCostFound != null;
    }

    public virtual void Update()
    {
        if (!IsScreenActive)
        {
            return;
        }

        // Close the popup once the sale has run out
        if (_targetTime < FuzzNetTime.UtcNow)
        {
            HideMenu();
            _activeSale = null;
        }
    }

    public virtual void MessageSetup(MessageManager.MessageData pMsg)
    {
        if (pMsg != null)
        {
            if (pMsg.messageData == null)
            {
                Debug.LogError("[SalePopupBase] Expected some server data with the MessageManager MessageData for:" + base.name, base.gameObject);
                return;
            }
            _activeSale = pMsg.messageData as SalesBulletin;
            SetupFromBulletin(_activeSale);
            CheckReadyToUpdatePanelPrices();
        }
    }

    public void OnTestMessage(out object pMessageData)
    {
        pMessageData = GetDebugBulletin();
    }

    /// <summary>
    /// Builds a sales bulletin from the debug JSON that runs for the next hour
    /// </summary>
    public virtual SalesBulletin GetDebugBulletin()
    {
        SalesBulletin bulletin = new SalesBulletin();
        if (string.IsNullOrEmpty(debugSalesBulletinJSON))
        {
            Debug.LogError("Debug sales bulletin is empty in " + base.name + " set this with JSON from the Server to test", base.gameObject);
        }
        bulletin.Deserialise((Dictionary<string, object>)MiniJSON.Json.Deserialize(debugSalesBulletinJSON));
        // Start and end are overwritten with the local time now and one hour later, so the test
        // sale is live whatever dates the JSON holds.
        bulletin.StartTimestamp = FuzzNetTime.DateTimeToEpoch(DateTime.Now, false);
        bulletin.EndTimestamp = FuzzNetTime.DateTimeToEpoch(DateTime.Now + new TimeSpan(0, 60, 0), false);
        return bulletin;
    }

    /// <summary>
    /// Fills in the popup from the given sales bulletin. Returns false if the sale has already ended
    /// </summary>
    public virtual bool SetupFromBulletin(SalesBulletin sb)
    {
        _activeSale = sb;
        newCostFound = "";
        oldCostFound = "";
        // An ended sale clears _activeSale and returns false without touching any label.
        _targetTime = FuzzNetTime.EpochToDateTime(_activeSale.EndTimestamp, false);
        if (_targetTime < FuzzNetTime.UtcNow)
        {
            _activeSale = null;
            return false;
        }

        string productName = ShopBase.RemapIAP(_activeSale.RewardItem.Name);
        m_NewCost.SetFromItem(_activeSale.RewardItem);

        // Only the first old cost is shown; coin and gem amounts are written at once, while an IAP
        // price needs an asynchronous store lookup.
        if (_activeSale.OldCosts[0] is CoinPackage)
        {
            m_OldCost.Set(((CoinPackage)_activeSale.OldCosts[0]).Coins.ToString(), PriceRewardLabel.PriceRewardType.Coins, null);
        }
        else if (_activeSale.OldCosts[0] is GemPackage)
        {
            m_OldCost.Set(((GemPackage)_activeSale.OldCosts[0]).Gems.ToString(), PriceRewardLabel.PriceRewardType.Gems, null);
        }
        else if (_activeSale.OldCosts[0] is InAppPurchaseCost)
        {
            m_OldCost.Set(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Loading.ToString()), PriceRewardLabel.PriceRewardType.IAP, null);
            Debug.Log("[FLASHSALE] Looking up old cost");
            InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)_activeSale.OldCosts[0], delegate(string costString)
            {
                Debug.Log("[FLASHSALE] Found old cost " + costString);
                // This is the only place oldCostFound gets a value, so coin and gem old costs
                // leave ReadyToDisplayMessage false.
                oldCostFound = costString;
                m_OldCost.Set(oldCostFound, PriceRewardLabel.PriceRewardType.IAP, null);
                CheckReadyToUpdatePanelPrices();
            });
        }

        m_NameLabel.text = LocalisationManager.Instance.GetLocalisation(string.Format("Store_{0}", productName));
        m_Quantity.text = "";
        // Quantity and popup icon come from the first reward only; a reward that is neither coins
        // nor gems leaves the quantity blank and the icon unchanged.
        if (_activeSale.RewardItem.Rewards[0] is CoinRewardPackage)
        {
            m_Quantity.text = "x" + ((CoinRewardPackage)_activeSale.RewardItem.Rewards[0]).Coins.ToString();
            UI.Instance.SetSprite(m_PopupIcon, "Icon_Graphic_Coin");
        }
        else if (_activeSale.RewardItem.Rewards[0] is GemRewardPackage)
        {
            m_Quantity.text = "x" + ((GemRewardPackage)_activeSale.RewardItem.Rewards[0]).Gems.ToString();
            UI.Instance.SetSprite(m_PopupIcon, "Icon_Graphic_Gem");
        }

        UI.Instance.SetSprite(m_ProductIcon, StoreItemExtensions.GetSpriteName(_activeSale.RewardItem));
        ShopBaseSingleton<ShopPage>.Instance.SetupBuyButtonFull(m_BuyButton, _activeSale.RewardItem, "FlashSale", null);
        return true;
    }

    public bool ReadyToDisplayMessage()
    {
        // True only after the IAP old cost lookup has returned a non-empty string and the new cost
        // label reports that it has its costs.
        return !string.IsNullOrEmpty(oldCostFound) && m_NewCost.HasReceivedCosts;
    }

    public void OnMessageManagerWillShow()
    {
    }
}

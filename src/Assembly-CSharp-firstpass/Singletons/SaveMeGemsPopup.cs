/*
 * Offers a gem pack in a popup that pauses play. ShowMenu(int) stores the time scale and sets it
 * to zero, picks a pack from the Currency store front in GetPriceFromStore, then shows the screen.
 * The screen shows either a friend-chase upsell or the current and best scores. The buy button
 * routes to the store's ShopBuyCallback, and a completed purchase hides the popup, restores the
 * time scale and calls SaveMeWithGems on the SaveMe screen. Closing or cancelling resumes the
 * SaveMe timer instead.
 */
using UnityEngine;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;

public class SaveMeGemsPopup : UISingletonScreen<SaveMeGemsPopup>
{
    /// <summary>
    /// The name of the screen that this UI singleton controls
    /// </summary>
    protected override string m_ScreenName
    {
        get
        {
            return "SaveMeGemsInternal";
        }
    }

    public GameObject friendChase;

    public UILabel description;

    public UILabel quantity;

    public UILabel priceLabel;

    public UIButton buyButton;

    public UILabel descriptionTwo;

    private StoreItem _storeItem;

    /// <summary>
    /// Time scale captured by ShowMenu(int) and restored by HideMenu; opening through the
    /// parameterless ShowMenu leaves whatever value was stored last.
    /// </summary>
    private float lastTimeScale;

    private int _required;

    private string _purchaseID;

    /// <summary>
    /// Callback when this singleton controlled window will be shown
    /// </summary>
    public override void ShowMenu()
    {
        // Call the base functionality
        base.ShowMenu();
        HUDEndlessPage page = UISingletonScreen<HUDEndlessPage>.Instance;
        // The friend-chase text is used only when the HUD has a friend to chase; otherwise the
        // popup shows the run score against the saved best score.
        if (page._friendChaser != null && page._friendChaser.DisplayableFriendChase != null)
        {
            friendChase.SetActive(true);
            UITexture tex = friendChase.GetComponentInChildren<UITexture>();

            description.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.SaveMeGemIAP_Upsell1.ToString()), page._friendChaser.DisplayableScoreDifference, page._friendChaser.DisplayableFriendChase.DisplayName.ToUpper());
            descriptionTwo.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.SaveMeGemIAP_Upsell3.ToString());
        }
        else
        {
            friendChase.SetActive(false);

            int bestScore = 0;
            User.Instance.GetSetting("BestScore", out bestScore);

            description.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.YourScore.ToString()), UI.Instance.m_Score, bestScore);
            descriptionTwo.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.BuyNowAndSkate.ToString());
        }
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
    }

    
    public void ShowMenu(int cost)
    {
        lastTimeScale = Time.timeScale;
        // Setup Pause Time
        Time.timeScale = 0f;
        _required = cost;
        GetPriceFromStore();
        ShowMenu();
    }


    /// <summary>
    /// Called when the window for this singleton is about to be hidden
    /// </summary>
    public override void HideMenu()
    {
        // Called the base functionality
        base.HideMenu();
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
        Time.timeScale = lastTimeScale;

        StoreManager.Instance.PurchaseComplete -= Instance_PurchaseComplete;
    }

    private void GetPriceFromStore()
    {
        // Holds the gem count of the smallest pack found so far that covers the shortfall, not a
        // shortfall itself.
        int shortFallAmount = int.MaxValue;
        int current;
        _storeItem = null;
        StoreItem largestItem = null;
        int largestGems = int.MinValue;
       

        User.Instance.GetSetting("Currency_Gems", out current);
        StoreFront lFront = null;
        lFront = StoreManager.Instance.FindStoreFront("Currency");
        for (int i = 0; i < lFront.Items.Length; ++i)
        {
            if (lFront.Items[i].ItemEnabled)
            {
                StoreItem lPotentialItem = lFront.Items[i];
                if (lPotentialItem.Rewards[0] is GemRewardPackage)
                {
                    GemRewardPackage gem = lPotentialItem.Rewards[0] as GemRewardPackage;
                    // Example: a cost of 30 with 10 gems held needs 20, so from packs of 10, 25
                    // and 100 the 25 pack wins. On a tie the first enabled item found is kept, and
                    // when the gems held already cover the cost, the smallest gem pack is chosen.
                    if (gem.Gems >= (_required - current) && gem.Gems < shortFallAmount)
                    {
                        shortFallAmount = gem.Gems;
                        _storeItem = lPotentialItem;
                    }
                    if (gem.Gems > largestGems)
                    {
                        largestGems = gem.Gems;
                        largestItem = lPotentialItem;
                    }
                }
            }
        }

        // When no pack covers the shortfall, the largest gem pack is offered instead, for example
        // 100 when 500 are needed.
        if (_storeItem == null)
        {
            _storeItem = largestItem;
        }

        string correctString = _storeItem.Name;
        // iapMapping is read as pairs, where a name at an even index is replaced by the entry
        // after it; the scan continues after a match, so a replacement that appears later as an
        // even entry is replaced again.
        for (int i = 0; i < ShopBase.iapMapping.Length; ++i)
        {
            if (correctString == ShopBase.iapMapping[i])
            {
                if ((i % 2) == 0 && ((i + 1) < ShopBase.iapMapping.Length))
                {
                    correctString = ShopBase.iapMapping[i + 1];
                }
            }
        }
        _purchaseID = correctString;

        EventDelegate lDelegate = new EventDelegate(StoreManager.Instance, "ShopBuyCallback");
        lDelegate.parameters[0].value = _storeItem;
        lDelegate.parameters[1].value = "Currency";

        StoreManager.Instance.PurchaseComplete -= Instance_PurchaseComplete;
        StoreManager.Instance.PurchaseComplete += Instance_PurchaseComplete;

        // Assigning a new list drops any click handlers set earlier, so the button calls only
        // ShopBuyCallback with this item and the Currency front name.
        buyButton.onClick = new System.Collections.Generic.List<EventDelegate>{lDelegate};

        Debug.Log("[STOREBASE] Looking up cost");
        if (_storeItem.Costs[0] is CoinPackage)
        {
            priceLabel.text = ((CoinPackage)_storeItem.Costs[0]).Coins.ToString();
        }
        else if (_storeItem.Costs[0] is GemPackage)
        {
            priceLabel.text = ((GemPackage)_storeItem.Costs[0]).Gems.ToString();
        }
        else
        {
            // Any cost that is not coins or gems is treated as an in-app purchase; the label keeps
            // its previous text until the store returns the price string.
            InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)_storeItem.Costs[0], delegate(string costString)
            {
                this.priceLabel.text = costString;
            });
        }

        GemRewardPackage lPackage = (_storeItem.Rewards[0] as GemRewardPackage);
        quantity.text = string.Format("x{0}", lPackage.Gems);
    }

    public void PurchaseProduct()
    {
        Debug.Log("PurchaseProduct");
        UI.Instance.OnWaitBackButtonPressed += cancelButtonCallback;

        StoreManager.Instance.PurchaseComplete += Instance_PurchaseComplete;

        StoreManager.Instance.Purchase(_storeItem, PurchaseProduct);
    }

    public void cancelButtonCallback()
    {
        Debug.Log("cancelButtonCallback");
        UI.Instance.DisplayWaitPanelWithCancelButton(false);
        UI.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
        // Cancelling the wait panel restarts the SaveMe countdown without hiding this popup.
        UISingletonScreen<SaveMeScreen>.Instance.ResumeTimer();
    }

    public void CloseButtonPressed()
    {
        UISingletonScreen<SaveMeScreen>.Instance.ResumeTimer();
        HideMenu();
    }

    private void Instance_PurchaseComplete(object sender, StoreItem item)
    {
        Debug.Log("Instance_PurchaseComplete");
        // Hiding first restores the saved time scale, and both handlers are then removed so that a
        // later purchase elsewhere does not trigger this save.
        HideMenu();
        StoreManager.Instance.PurchaseComplete -= Instance_PurchaseComplete;
        UI.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
        MiderelController.Instance.SetSkateboardCallback();
        UISingletonScreen<SaveMeScreen>.Instance.SaveMeWithGems();
    }
}

/*
 * Runs a popup that sells a double-coins in-app item. On show it looks up the store item once and
 * fills the price label asynchronously. While the popup is open it sets the store location to
 * Popup, and on hide it resets it to Unknown. PurchaseProduct subscribes to purchase completion
 * and to the wait panel's back button before starting the purchase. Completion hides the popup and
 * removes both handlers, while cancel hides the wait panel and removes the back-button handler.
 */
using UnityEngine;

public class DoubleCoinPopup : UISingletonScreen<DoubleCoinPopup>
{
	public UILabel 					priceTag;

	private EvneDor.Store.Core.StoreItem	_storeItem;
	
    /// <summary>
    /// Invoked with this popup on every hide, after the store location has been reset.
    /// </summary>
    public System.Action<DoubleCoinPopup> OnHidden;                                         // So the shop page can implement its own "on hide" actions

    #region UIScreens implementation
    protected override string m_ScreenName
    {
        
            get
            {
                return "DoubleCoinsPopup";
            }
    }
    #endregion

    #region implemented abstract members of UIScreens
    public override void ShowMenu()
    {
        base.ShowMenu();

		// The item and price are fetched only on the first show; later shows keep the cached item
		// and label.
		if(_storeItem == null)
        {
        	GetPriceFromStore();
        }
        
        SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
    }

    public override void HideMenu()
    {
        base.HideMenu();

        SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
        if (OnHidden != null) OnHidden(this);
    }
		#endregion

	

	// Pricetag
	void GetPriceFromStore()
	{
		_storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("BoostIAP", "DoubleCoins");
		// The label shows the localised Buy text until the store's cost callback replaces it with
		// the price string.
		priceTag.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString());
		InAppPurchaseManager.Instance.GetCostOfItem(_storeItem.Costs[0] as EvneDor.Store.Core.InAppPurchaseCost, costString => priceTag.text = costString);
    }

    // Main UI Buttons
    public void PurchaseProduct()
    {
        Debug.Log("PurchaseProduct");

        // Setup Back Button
        GameController.backButtonDelegate cachedCB = SingletonMonoBehaviour<GameController>.Instance.BackButtonFN;
        SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = cachedCB;
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += cancelButtonCallback;

        // Subscribed on each purchase attempt; Instance_PurchaseComplete removes this handler
        // again when the purchase completes.
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += Instance_PurchaseComplete;
        SingletonMonoBehaviour<StoreManager>.Instance.Purchase(_storeItem, PurchaseProduct);
    }

    void Instance_PurchaseComplete (object sender, EvneDor.Store.Core.StoreItem item)
    {
        Debug.Log("Instance_PurchaseComplete");
        HideMenu();
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= Instance_PurchaseComplete;
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
    }

    public void cancelButtonCallback()
    {
        Debug.Log("cancelButtonCallback");

        // Cancelling hides the wait panel and detaches only this back-button handler.
        SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
    }
}

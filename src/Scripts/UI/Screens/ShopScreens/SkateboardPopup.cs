/*
 * Popup for buying a single skateboard boost, showing its price and how many boards the player
 * holds. The store item is looked up on the first show and cached in _storeItem, and its first
 * cost's type picks the price label and icon. GotoStore hides the popup, opens the shop on its
 * Shop tab and registers a hide callback that reopens this popup one frame after the shop closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvneDor.Store.Core;

public class SkateboardPopup : UISingletonScreen<SkateboardPopup>
{
    public UILabel quantityRemain;
    public UILabel priceTag;
    public UISprite priceIcon;

    protected override string m_ScreenName { get { return "SkateboardPopup"; } }

    public override void ShowMenu()
    {
        base.ShowMenu();
        if(_storeItem == null)
        {
            GetPriceFromStore();
        }
        quantityRemain.text = SingletonMonoBehaviour<UI>.Instance.m_Skateboards.ToString();
		
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
    }

	public override void HideMenu()
	{
		base.HideMenu();
		
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
	}

    private StoreItem _storeItem;

    public void GotoStore()
    {
        HideMenu();
        ShopBaseSingleton<ShopPage>.Instance.ShowMenuOnTab( ShopBase.ETabs.Shop );
        ShopBaseSingleton<ShopPage>.Instance.SetOnHideCallback( _ReturnFromShop );
    }

    private void _ReturnFromShop()
    {
        StartCoroutine( _WaitThenShow() );
    }
    
    private IEnumerator _WaitThenShow()
    {
        yield return null;
        ShowMenu();
    }

    private void GetPriceFromStore()
    {
        _storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Boosts", "Skateboard_1");
        // Only the first cost is examined; a cost that is neither a coin nor a gem package leaves
        // the price label unchanged.
        if (_storeItem.Costs[0] is EvneDor.MiderelTrollRace2.StoreItems.CoinPackage)
        {
            priceTag.text = ((EvneDor.MiderelTrollRace2.StoreItems.CoinPackage)_storeItem.Costs[0]).Coins.ToString();
            priceIcon.spriteName = "Icon_Graphic_Coin";
        }
        else if (_storeItem.Costs[0] is EvneDor.MiderelTrollRace2.StoreItems.GemPackage)
        {
            priceTag.text = ((EvneDor.MiderelTrollRace2.StoreItems.GemPackage)_storeItem.Costs[0]).Gems.ToString();
            priceIcon.name = "Icon_Graphic_Gem";

        }
    }

    public void PurchaseProduct()
    {
        // After a successful purchase the reward is dispatched, and both this popup's count and
        // the main menu board label are refreshed from the UI's skateboard count.
        if (SingletonMonoBehaviour<StoreManager>.Instance.Purchase(_storeItem, PurchaseProduct))
        {
            SingletonMonoBehaviour<StoreManager>.Instance.RewardDispatch("Boosts", _storeItem);
            quantityRemain.text = SingletonMonoBehaviour<UI>.Instance.m_Skateboards.ToString();
            GetLabel("ManagedLabel MainMenuBoards").text = UiInstance.m_Skateboards.ToString();
        }
    }
}

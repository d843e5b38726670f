/*
 * Upsell popup for an in-app skateboard pack, shown over gameplay with the thumbnail of the
 * equipped skateboard. ShowMenuWhenReady looks the pack up on its first call and lets the
 * asynchronous price query call ShowMenu; later calls show the popup directly. Showing pauses the
 * game and, one frame later, asks the controller to skip the pause on the next resume, and a pause
 * hook repeats that on every unpause while the popup is active. Purchasing subscribes to purchase
 * completion and to the wait panel's cancel, and completion removes both, hides the popup and sets
 * the skateboard callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EvneDor.Store.Core;
using BrivaRo.Adverts;

public class SkateboardUpsellPopup : UISingletonScreen<SkateboardUpsellPopup>
{
    [SerializeField]
    private UITexture m_SkateboardTexture;
    [SerializeField]
    private UILabel m_PriceLabel;
    [SerializeField]
    public UILabel m_QuantityLabel;

    protected override string m_ScreenName { get { return "SkateboardUpsell"; } }
    private StoreItem _storeItem;
    private float lastTimeScale;

    public override void ShowMenu()
    {
        base.ShowMenu();

		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
		
        SingletonMonoBehaviour<UI>.Instance.Pause();
        string skateboardName = "";

        // Character index 0 reads the first outfit setting and every other index reads the second;
        // the setting's value names a texture under Resources/Thumbnails.
        if (SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex == 0)
        {
            SingletonMonoBehaviour<User>.Instance.GetSetting("Outfit_Miderel_Skateboard", out skateboardName);
        }
        else
        {
            SingletonMonoBehaviour<User>.Instance.GetSetting("Outfit_Ronaldo_Skateboard", out skateboardName);
        }

        m_SkateboardTexture.mainTexture = Resources.Load<Texture2D>("Thumbnails/" + skateboardName);
        StartCoroutine(_Delay());

        if (!m_PauseHookSet)
        {
            SingletonMonoBehaviour<GameController>.Instance.PauseCallback += delegate(bool lPaused)
            {
				if(!lPaused && gameObject.activeInHierarchy)
				{
	                StartCoroutine(_Delay());
				}
            };
            m_PauseHookSet = true;
        }
    }

    /// <summary>
    /// Static, so the pause hook is added once for the type however often ShowMenu runs; the hook
    /// stays subscribed after hiding, which is why it checks activeInHierarchy.
    /// </summary>
    static bool m_PauseHookSet = false;

    public override void HideMenu()
    {
        base.HideMenu();

        // If the pause menu is open, control goes back to it instead of unpausing the game.
        if (!UISingletonScreen<PauseMenu>.Instance.IsScreenActive)
        {
            SingletonMonoBehaviour<UI>.Instance.Unpause(true);
        }
        else
        {
            UISingletonScreen<PauseMenu>.Instance.PauseMenuBackCallback();
        }
		
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
		
		SingletonMonoBehaviour<GameController>.Instance.SkipPauseOnNextResume(false);
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();
    }

    IEnumerator _Delay()
    {
        yield return null;
        SingletonMonoBehaviour<GameController>.Instance.SkipPauseOnNextResume(true);
    }

    public void ShowMenuWhenReady()
    {
        // The first call only starts the lookup and returns; the popup appears when the price
        // callback succeeds.
        if (_storeItem == null)
        {
            GetPriceFromStore();
            return;
        }
        ShowMenu();
    }

    private void GetPriceFromStore()
    {
        _storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("StandaloneIAP", "SkateboardPack");
        Debug.Log("[STOREBASE] Looking up cost");
        InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)_storeItem.Costs[0], delegate(String costString)
        {
            // A cost string of "ERROR" leaves the popup hidden.
            if (costString != "ERROR")
            {
                m_PriceLabel.text = costString;
                ShowMenu();
            }
        });

        // The quantity comes from the first reward, cast to a skateboard reward package, and is
        // set right away, before the price arrives.
        EvneDor.MiderelTrollRace2.StoreItems.SkateboardRewardPackage skateboardRewardPackage = _storeItem.Rewards[0] as EvneDor.MiderelTrollRace2.StoreItems.SkateboardRewardPackage;
        m_QuantityLabel.text = String.Format("x{0}", skateboardRewardPackage.Count);
    }

    public void PurchaseProduct()
    {
        Debug.Log("PurchaseProduct");

        GameController.backButtonDelegate currentFunction = SingletonMonoBehaviour<GameController>.Instance.BackButtonFN;
        SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = currentFunction;

        // Both handlers are added on each purchase attempt and removed in
        // Instance_PurchaseComplete; cancelButtonCallback removes only its own handler and hides
        // the wait panel.
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += cancelButtonCallback;
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += new StoreManager.PurchaseCompleteHandler(Instance_PurchaseComplete);
        SingletonMonoBehaviour<StoreManager>.Instance.Purchase(_storeItem, PurchaseProduct);
    }

    public void cancelButtonCallback()
    {
        Debug.Log("cancelButtonCallback");
        SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
    }

    void Instance_PurchaseComplete(object sender, StoreItem item)
    {
        Debug.Log("Instance_PurchaseComplete");

        HideMenu();
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= Instance_PurchaseComplete;
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;


        SingletonMonoBehaviour<MiderelController>.Instance.SetSkateboardCallback();
    }
}

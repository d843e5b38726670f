/*
 * Shows a prompt when the player lacks coins or gems and offers one currency pack to buy.
 * DisplayPanel sets the labels and icon for the currency, reads the balance, then scans the
 * enabled packs of the "Currency" storefront. It picks the smallest pack larger than the
 * shortfall, or the largest pack if none is, shows it in the tile and subscribes to
 * PurchaseComplete. A completed purchase unsubscribes, hides the popup, logs a metric and invokes
 * the retry callback; HideMenu also unsubscribes.
 */
using EvneDor.MiderelTrollRace2.StoreItems;
using BrivaRo.Metrics;
using System.Collections.Generic;

public class NeedMorePopup : UISingletonScreen<NeedMorePopup>
{
	public enum ECurrencyType
	{
		Coins,
		Gems
	}

	public UISprite m_dialogIcon;

	public UILabel m_title;

	public UILabel m_msg;

	private string _purchaseID;

	public StoreItemTile m_ItemTile;

	/// <summary>
	/// Action to repeat the blocked purchase; it is cleared when no pack covers the shortfall, so
	/// buying the largest pack does not trigger a retry.
	/// </summary>
	private System.Action _retryPurchaseCallback;

	private string _currentButtonName;

	protected override string m_ScreenName
	{
		get
		{
			return "NeedMorePopup";
		}
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
	}

	public override void HideMenu()
	{
		base.HideMenu();
		// Unsubscribing here means closing the popup without buying leaves no handler attached.
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
	}

	public void DisplayPanel(ECurrencyType pType, int required, System.Action retryPurchaseCallback)
	{
		string currencyName = "";
		string iconSprite = "";
		string balanceKey = "";
		switch (pType)
		{
		case ECurrencyType.Coins:
			currencyName = "Coins";
			iconSprite = "Icon_Graphic_Coin";
			balanceKey = "Currency_Coins";
			break;
		case ECurrencyType.Gems:
			currencyName = "Gems";
			iconSprite = "Icon_Graphic_Gem";
			balanceKey = "Currency_Gems";
			break;
		}
		_retryPurchaseCallback = retryPurchaseCallback;
		int balance = 0;
		SingletonMonoBehaviour<User>.Instance.GetSetting(balanceKey, out balance);
		m_title.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.BuyMoreGeneric), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(currencyName));
		m_msg.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.NotEnoughCoins));
		m_dialogIcon.spriteName = iconSprite;
		EvneDor.Store.Core.StoreItem cheapestEnoughPack = null;
		// int.MaxValue is the starting value, so the first pack that covers the shortfall always
		// counts as the cheapest.
		int cheapestEnoughAmount = int.MaxValue;
		EvneDor.Store.Core.StoreItem largestPack = null;
		int largestAmount = 0;
		EvneDor.Store.Core.StoreFront storeFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Currency");
		for (int i = 0; i < storeFront.Items.Length; i++)
		{
			if (!storeFront.Items[i].ItemEnabled)
			{
				continue;
			}
			EvneDor.Store.Core.StoreItem pack = storeFront.Items[i];
			if (pType == ECurrencyType.Gems && pack.Rewards[0] is GemRewardPackage)
			{
				GemRewardPackage gemRewardPackage = pack.Rewards[0] as GemRewardPackage;
				// The pack must be strictly larger than the shortfall. For example, required 500
				// and balance 200 give a shortfall of 300; among packs of 300, 400 and 1000, the
				// 400 pack is picked, while the largest stays 1000.
				if (gemRewardPackage.Gems > required - balance && gemRewardPackage.Gems < cheapestEnoughAmount)
				{
					cheapestEnoughAmount = gemRewardPackage.Gems;
					cheapestEnoughPack = pack;
				}
				if (gemRewardPackage.Gems > largestAmount)
				{
					largestAmount = gemRewardPackage.Gems;
					largestPack = pack;
				}
			}
			else if (pType == ECurrencyType.Coins && pack.Rewards[0] is CoinRewardPackage)
			{
				CoinRewardPackage coinRewardPackage = pack.Rewards[0] as CoinRewardPackage;
				if (coinRewardPackage.Coins > required - balance && coinRewardPackage.Coins < cheapestEnoughAmount)
				{
					cheapestEnoughAmount = coinRewardPackage.Coins;
					cheapestEnoughPack = pack;
				}
				if (coinRewardPackage.Coins > largestAmount)
				{
					largestAmount = coinRewardPackage.Coins;
					largestPack = pack;
				}
			}
		}
		// If no pack covers the shortfall, the largest pack is offered instead; it is still null
		// only when no enabled pack of this currency exists, and then the tile is not set up.
		if (cheapestEnoughPack == null)
		{
			cheapestEnoughPack = largestPack;
			_retryPurchaseCallback = null;
		}
		if (cheapestEnoughPack != null)
		{
			m_ItemTile.Init(cheapestEnoughPack, "Currency");
			// Removing the handler before adding it keeps a single subscription when DisplayPanel
			// is called again while the popup is open.
			SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;
			SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += OnPurchaseComplete;
		}
		ShowMenu();
	}

	private void OnPurchaseComplete(object sender, EvneDor.Store.Core.StoreItem item)
	{
		// The handler is removed before the popup hides, so the purchase is handled once.
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;
		HideMenu();
		string category = "Economy";
		string eventName = "NeedMorePurchase";
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("Item", _purchaseID);
		MetricsManager.LogEvent(category, eventName, dictionary);
		// The retry callback runs last, after the popup has closed and the event has been logged.
		if (_retryPurchaseCallback != null)
		{
			_retryPurchaseCallback();
		}
	}
}

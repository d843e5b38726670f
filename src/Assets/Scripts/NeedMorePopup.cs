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
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
	}

	public void DisplayPanel(ECurrencyType pType, int required, System.Action retryPurchaseCallback)
	{
		string text = "";
		string text2 = "";
		string text3 = "";
		switch (pType)
		{
		case ECurrencyType.Coins:
			text = "Coins";
			text2 = "Icon_Graphic_Coin";
			text3 = "Currency_Coins";
			break;
		case ECurrencyType.Gems:
			text = "Gems";
			text2 = "Icon_Graphic_Gem";
			text3 = "Currency_Gems";
			break;
		}
		_retryPurchaseCallback = retryPurchaseCallback;
		int setting = 0;
		SingletonMonoBehaviour<User>.Instance.GetSetting(text3, out setting);
		m_title.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.BuyMoreGeneric), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(text));
		m_msg.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.NotEnoughCoins));
		m_dialogIcon.spriteName = text2;
		EvneDor.Store.Core.StoreItem storeItem = null;
		int num = int.MaxValue;
		EvneDor.Store.Core.StoreItem storeItem2 = null;
		int num2 = 0;
		EvneDor.Store.Core.StoreFront storeFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Currency");
		for (int i = 0; i < storeFront.Items.Length; i++)
		{
			if (!storeFront.Items[i].ItemEnabled)
			{
				continue;
			}
			EvneDor.Store.Core.StoreItem storeItem3 = storeFront.Items[i];
			if (pType == ECurrencyType.Gems && storeItem3.Rewards[0] is GemRewardPackage)
			{
				GemRewardPackage gemRewardPackage = storeItem3.Rewards[0] as GemRewardPackage;
				if (gemRewardPackage.Gems > required - setting && gemRewardPackage.Gems < num)
				{
					num = gemRewardPackage.Gems;
					storeItem = storeItem3;
				}
				if (gemRewardPackage.Gems > num2)
				{
					num2 = gemRewardPackage.Gems;
					storeItem2 = storeItem3;
				}
			}
			else if (pType == ECurrencyType.Coins && storeItem3.Rewards[0] is CoinRewardPackage)
			{
				CoinRewardPackage coinRewardPackage = storeItem3.Rewards[0] as CoinRewardPackage;
				if (coinRewardPackage.Coins > required - setting && coinRewardPackage.Coins < num)
				{
					num = coinRewardPackage.Coins;
					storeItem = storeItem3;
				}
				if (coinRewardPackage.Coins > num2)
				{
					num2 = coinRewardPackage.Coins;
					storeItem2 = storeItem3;
				}
			}
		}
		if (storeItem == null)
		{
			storeItem = storeItem2;
			_retryPurchaseCallback = null;
		}
		if (storeItem != null)
		{
			m_ItemTile.Init(storeItem, "Currency");
			SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;
			SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += OnPurchaseComplete;
		}
		ShowMenu();
	}

	private void OnPurchaseComplete(object sender, EvneDor.Store.Core.StoreItem item)
	{
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= OnPurchaseComplete;
		HideMenu();
		string text = "Economy";
		string text2 = "NeedMorePurchase";
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("Item", _purchaseID);
		MetricsManager.LogEvent(text, text2, dictionary);
		if (_retryPurchaseCallback != null)
		{
			_retryPurchaseCallback();
		}
	}
}

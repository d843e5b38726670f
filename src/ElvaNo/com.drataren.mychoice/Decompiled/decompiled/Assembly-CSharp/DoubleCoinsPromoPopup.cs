/*
 * Presents a time-limited discounted double-coins purchase as a message popup and as a main-menu
 * tile. Two store items are looked up when first needed and cached in static fields: the
 * discounted one that is bought, and the non-discounted one whose reward is dispatched and marked
 * purchased. A reveal tick saved in user settings when the message manager is about to show the
 * popup starts a countdown. IsTimerValid, ItemsPurchased and InitialMainMenuTrigger combine that
 * countdown with purchase state to decide whether the menu tile is visible. Buying subscribes to
 * store and back-button events, and both completion and cancel close the popup, which removes
 * those subscriptions.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using EvneDor.Store.Core;
using BrivaRo.Adverts;
using BrivaRo.Metrics;
using UnityEngine;

public class DoubleCoinsPromoPopup : UISingletonScreen<DoubleCoinsPromoPopup>, IMessage
{
	protected override string m_ScreenName
	{
		get
		{
			return "DoubleCoinsPromo";
		}
	}

	public void Update()
	{
		if (IsScreenActive)
		{
			// Recomputes the remaining time each frame the popup is active; m_Prefix is the
			// localised time-left text set in ShowMenu.
			this.m_TimerLabel.text = this.m_Prefix + DoubleCoinsPromoPopup.GetTimeRemainingAsString();
		}
	}

	public bool ReadyToDisplayMessage()
	{
		DoubleCoinsPromoPopup.DebugLog("Processing conditions.");
		DoubleCoinsPromoPopup.GetItemIfNull();
		bool result;
		// A missing store item blocks display even when the conditions are being skipped.
		if (DoubleCoinsPromoPopup.m_StoreItem == null)
		{
			DoubleCoinsPromoPopup.DebugLog("[DoubleCoinsPromo] Could not find storeitem");
			result = false;
		}
		else if (this.m_SkipConditions)
		{
			// A test request bypasses the remaining checks once; the flag is cleared so the next
			// call is evaluated normally.
			this.m_SkipConditions = false;
			result = true;
		}
		else if (DoubleCoinsPromoPopup.ItemsPurchased())
		{
			result = false;
		}
		else
		{
			int num = -1;
			int num2 = DateTime.Now.DayOfYear;
			SingletonMonoBehaviour<User>.Instance.GetSetting("DoubleCoinsPromoRevealTick", out num);
			if (num == -1 || num != num2)
			{
				SingletonMonoBehaviour<User>.Instance.SetSetting("DoubleCoinsPromoRevealTick", num2);
				SingletonMonoBehaviour<User>.Instance.ClearSetting("DoubleCoinsPromoRevealTick");
			}
			bool flag = false;
			// A null remaining time means no reveal tick has been stored yet.
			TimeSpan? timeRemaining = DoubleCoinsPromoPopup.GetTimeRemaining();
			if (timeRemaining != null)
			{
				DoubleCoinsPromoPopup.DebugLog("First reveal has occured, are we within the time limit? seconds: " + timeRemaining.Value.TotalSeconds.ToString());
				if (timeRemaining.Value.TotalSeconds <= 0.0)
				{
					DoubleCoinsPromoPopup.DebugLog("No more time left, cancel the display flag.");
					flag = false;
				}
			}
			else
			{
				DoubleCoinsPromoPopup.DebugLog("Initial reveal not occurred, we can use the dispaly lag as is.");
			}
			result = flag;
		}
		return result;
	}

	public void OnMessageManagerWillShow()
	{
		DoubleCoinsPromoPopup.GetItemIfNull();
		if (DoubleCoinsPromoPopup.m_StoreItem != null)
		{
			// Showing the message resets the trigger counter.
			SingletonMonoBehaviour<User>.Instance.SetSetting("DoubleCoinsPromoTriggerCount", 0);
			long num;
			// The reveal tick is written only the first time, so later shows do not restart the
			// countdown.
			if (!SingletonMonoBehaviour<User>.Instance.GetSetting("DoubleCoinsPromoRevealTick", out num))
			{
				SingletonMonoBehaviour<User>.Instance.SetSetting("DoubleCoinsPromoRevealTick", DateTime.Now.Ticks);
			}
		}
	}

	public void OnTestMessage(out object pMessageData)
	{
		// Makes the next ReadyToDisplayMessage return true, provided the store item exists.
		this.m_SkipConditions = true;
		pMessageData = null;
	}

	[ContextMenu("Debug Show Menu")]
	public override void ShowMenu()
	{
		// Without the discounted item, the popup hides itself instead of showing.
		DoubleCoinsPromoPopup.GetItemIfNull();
		if (DoubleCoinsPromoPopup.m_StoreItem == null)
		{
			Debug.Log("[DoubleCoinsPromo] Unable to find store item. Bailing from display request.");
			this.HideMenu();
			return;
		}
		base.ShowMenu();
		// The price arrives through a callback: an empty or ERROR result shows a localised Buy
		// label and marks the price invalid, and PurchasePressed then shows the connectivity error
		// instead of buying.
		InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)DoubleCoinsPromoPopup.m_StoreItem.Costs[0], delegate(string lCostString)
		{
			this.m_BuyButton.SetActive(true);
			if (string.IsNullOrEmpty(lCostString) || lCostString.Equals("ERROR"))
			{
				this.m_IsValidPrice = false;
				this.m_PriceLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString());
				return;
			}
			this.m_PriceLabel.text = lCostString;
			this.m_IsValidPrice = true;
		});
		int num = 25;
		// Inserts 25 into the localised percentage-off format and replaces line breaks with spaces
		// so the text stays on one line.
		this.m_DiscountLabel.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.CharacterMenu_PercentageOff.ToString()), num).Replace('\n', ' ');
		// The cutscene camera state is saved and switched off while the popup is up; HideMenu
		// restores it from m_PrevCutsceneCamera.
		this.m_PrevCutsceneCamera = SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject;
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject = false;
		this.m_Prefix = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TimeLeft.ToString()) + " ";
		// Marks purchases as coming from the popup until HideMenu sets the location back to
		// Unknown.
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
	}

	public override void HideMenu()
	{
		base.HideMenu();
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject = this.m_PrevCutsceneCamera;
		// Updates the main-menu tile from the timer check alone.
		UISingletonScreen<MainMenuScreen>.Instance.SetDoubleCoinPromoVisible(DoubleCoinsPromoPopup.IsTimerValid());
		// Removing the handlers here covers both completion and cancel, since both paths call
		// HideMenu.
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= this.OnPurchaseComplete;
		SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= this.CancelButtonCallback;
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
	}

	public static bool ItemsPurchased()
	{
		DoubleCoinsPromoPopup.GetItemIfNull();
		bool result;
		// Counts as purchased if either the discounted or the non-discounted item is owned; an
		// item that could not be found is skipped.
		if ((DoubleCoinsPromoPopup.m_StoreItem != null && SingletonMonoBehaviour<User>.Instance.CheckPurchase(DoubleCoinsPromoPopup.m_StoreItem.ItemId)) || (DoubleCoinsPromoPopup.m_NonDiscountItem != null && SingletonMonoBehaviour<User>.Instance.CheckPurchase(DoubleCoinsPromoPopup.m_NonDiscountItem.ItemId)))
		{
			DoubleCoinsPromoPopup.DebugLog("Item or non discount item already purchased.");
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	public static bool IsTimerValid()
	{
		TimeSpan? timeRemaining = DoubleCoinsPromoPopup.GetTimeRemaining();
		bool result;
		if (timeRemaining != null)
		{
			// A zero TimeSpan, produced by the clamp in GetTimeRemaining, counts as expired.
			result = (timeRemaining.Value.TotalSeconds > 0.0);
		}
		else
		{
			result = false;
		}
		return result;
	}

	private static TimeSpan? GetTimeRemaining()
	{
		TimeSpan? result = null;
		long num;
		if (SingletonMonoBehaviour<User>.Instance.GetSetting("DoubleCoinsPromoRevealTick", out num))
		{
			// The remaining ticks are the fixed window minus the ticks elapsed since the reveal,
			// clamped at zero; for example, a reveal at tick 1,000 with now at 1,500 leaves the
			// window minus 500 ticks.
			long num2 = 36000000000L - (DateTime.Now.Ticks - num);
			if (num2 < 0L)
			{
				num2 = 0L;
			}
			result = new TimeSpan?(new TimeSpan(num2));
		}
		return result;
	}

	public static string GetTimeRemainingAsString()
	{
		TimeSpan? timeRemaining = DoubleCoinsPromoPopup.GetTimeRemaining();
		// With no reveal tick, GetValueOrDefault gives a zero TimeSpan, so the string is formatted
		// from zero.
		return TimespanExtension.ToReadableString(timeRemaining.GetValueOrDefault());
	}

	public static void InitialMainMenuTrigger()
	{
		MainMenuScreen instance = UISingletonScreen<MainMenuScreen>.Instance;
		long num = 0L;
		if (!SingletonMonoBehaviour<User>.Instance.GetSetting("DoubleCoinsPromoRevealTick", out num))
		{
			num = 0L;
		}
		bool flag = DoubleCoinsPromoPopup.IsTimerValid();
		bool flag2 = DoubleCoinsPromoPopup.ItemsPurchased();
		// A stored tick of 0, or no stored tick at all, counts as never revealed.
		bool flag3 = num != 0L;
		DoubleCoinsPromoPopup.DebugLog(string.Concat(new string[]
		{
			"Double Coins Tile Requset: FirstShown (",
			flag3.ToString(),
			")  TimerValid(",
			flag.ToString(),
			")  ItemPurchased(",
			flag2.ToString(),
			")"
		}));
		// The tile needs all three conditions: a reveal has happened, time remains, and neither
		// item is owned.
		instance.SetDoubleCoinPromoVisible(flag3 && flag && !flag2);
	}

	public static void ResetResultsCounter()
	{
		// Resets the same counter that OnMessageManagerWillShow clears.
		SingletonMonoBehaviour<User>.Instance.SetSetting("DoubleCoinsPromoTriggerCount", 0);
	}

	public static void CreateMessage()
	{
		// Does nothing when no MessageManager instance exists.
		if (SingletonMonoBehaviour<MessageManager>.Instance != null)
		{
			SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("DoubleCoinsPromo");
		}
	}

	private static void GetItemIfNull()
	{
		// Each lookup is retried on every call while its field is still null.
		if (DoubleCoinsPromoPopup.m_StoreItem == null)
		{
			DoubleCoinsPromoPopup.m_StoreItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Discounts", "DoubleCoins_Discount");
			if (DoubleCoinsPromoPopup.m_StoreItem == null)
			{
				DoubleCoinsPromoPopup.DebugLog("Failed to locate store item variant.");
			}
		}
		if (DoubleCoinsPromoPopup.m_NonDiscountItem == null)
		{
			DoubleCoinsPromoPopup.m_NonDiscountItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("BoostIAP", "DoubleCoins");
			if (DoubleCoinsPromoPopup.m_NonDiscountItem == null)
			{
				DoubleCoinsPromoPopup.DebugLog("Failed to locate non-discount variant.");
			}
		}
	}

	public void PurchasePressed()
	{
		// Buying needs both connectivity and a price resolved by the ShowMenu callback; otherwise
		// an error message is shown.
		if (SingletonMonoBehaviour<GameController>.Instance.HasInternet && this.m_IsValidPrice)
		{
			this.PurchaseProduct();
		}
		else
		{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()), null, null);
		}
	}

	public void PurchaseProduct()
	{
		// HideMenu removes both handlers, and OnPurchaseComplete also removes its own handler when
		// it first runs.
		SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += this.CancelButtonCallback;
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += this.OnPurchaseComplete;
		// PurchaseProduct itself is passed as the Action argument of Purchase.
		SingletonMonoBehaviour<StoreManager>.Instance.Purchase(DoubleCoinsPromoPopup.m_StoreItem, new Action(this.PurchaseProduct));
	}

	private void OnPurchaseComplete(object sender, StoreItem item)
	{
		DoubleCoinsPromoPopup.DebugLog("OnPurchaseComplete");
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= this.OnPurchaseComplete;
		// The reward is dispatched for the non-discounted item, and both items are then marked
		// purchased.
		SingletonMonoBehaviour<StoreManager>.Instance.RewardDispatch("BoostIAP", DoubleCoinsPromoPopup.m_NonDiscountItem);
		SingletonMonoBehaviour<StoreManager>.Instance.MarkAsPurchased(DoubleCoinsPromoPopup.m_NonDiscountItem);
		SingletonMonoBehaviour<StoreManager>.Instance.MarkAsPurchased(DoubleCoinsPromoPopup.m_StoreItem);
		SingletonMonoBehaviour<UI>.Instance.m_DoubleCoinIAP = true;
		string type = "Purchase";
		string bi_screen = "DoubleCoinsPromo";
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("Purchased", 1);
		// Logs one Purchase metrics event for this screen, with Purchased set to 1.
		MetricsManager.LogEvent(type, bi_screen, dictionary);
		this.HideMenu();
	}

	public void CancelButtonCallback()
	{
		DoubleCoinsPromoPopup.DebugLog("CancelButtonCallback");
		// Hides the wait panel before closing the popup.
		SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
		this.HideMenu();
	}

	private static void DebugLog(string lMessage)
	{
	}

	public void MessageSetup(MessageManager.MessageData pMsg)
	{
	}

	public DoubleCoinsPromoPopup()
	{
	}

	private const string TRIGGER_COUNTER = "DoubleCoinsPromoTriggerCount";

	private const string FIRST_REVEAL_TICK = "DoubleCoinsPromoRevealTick";

	private const string LAST_SHOW_DAY = "DoubleCoinsPromoRevealTick";

	private const string TIME_FORMAT = "hh\\:mm\\:ss";

	[Header("-= Popup Specific =-")]
	[SerializeField]
	private UILabel m_TimerLabel;

	[SerializeField]
	private UILabel m_PriceLabel;

	[SerializeField]
	private UILabel m_DiscountLabel;

	[SerializeField]
	private GameObject m_BuyButton;

	/// <summary>
	/// Static, so the cache is shared by the instance and the static helpers and is kept across
	/// shows.
	/// </summary>
	private static StoreItem m_StoreItem;

	private static StoreItem m_NonDiscountItem;

	/// <summary>
	/// Cutscene camera state saved in ShowMenu and restored by HideMenu.
	/// </summary>
	private bool m_PrevCutsceneCamera;

	private bool m_SkipConditions;

	private string m_Prefix;

	private bool m_IsValidPrice;
}

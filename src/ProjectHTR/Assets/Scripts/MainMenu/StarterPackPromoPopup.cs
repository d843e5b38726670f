/*
 * Decides whether to offer, and then shows, a one-hour promotional popup for a single store item.
 * ReadyToDisplayMessage clears the reveal time whenever the calendar day changes. It then allows
 * display only while the item is found and unpurchased, and either not yet revealed today or still
 * inside its hour. ShowMenu records the first reveal tick and today's day in user settings, fills
 * the price, reward and discount labels, starts a once-per-second countdown and schedules the
 * character setup. A purchase goes through StoreManager, and completion or cancel calls HideMenu,
 * which removes the handlers and resets the store location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using BrivaRo.Metrics;
using UnityEngine;

public class StarterPackPromoPopup : UISingletonScreen<StarterPackPromoPopup>, IMessage
{
	/// <summary>
	/// Holds DateTime.Now.Ticks from the first ShowMenu of the day; its absence means the hour
	/// window has not started.
	/// </summary>
	private const string FIRST_REVEAL_TICK = "StarterPromoRevealTick";
	/// <summary>
	/// Day of year (1–366) of the last check or show, compared in ReadyToDisplayMessage to detect a
	/// new day.
	/// </summary>
	private const string LAST_MENU_DAY     = "StarterPromoLastMenuDay";

	private const string TIME_FORMAT = "hh\\:mm\\:ss";

	private const string MESSAGE_TYPE = "StarterPackPromo";

	/// <summary>
	/// Storefront and item id used together by GetItemIfNull to look up the promoted item.
	/// </summary>
	private const string m_PromoStoreFront = "BoostIAP";
	private const string m_PromoItemID     = "StarterPack";

	#region Editor members
	[Header("-= Popup Specific =-")]
	[SerializeField] private UILabel m_PriceLabel;
	[SerializeField] private UILabel m_ABLabel;
	[SerializeField] private UILabel m_TimerLabel;
	[SerializeField] private UILabel m_GemsCount;
	[SerializeField] private UILabel m_BoardsCount;
	[SerializeField] private UILabel m_CoinsCount;

	[Header("-= Character Anchors =-")]
	public bool m_TestCharacterPositions;
	/// <summary>
	/// Indexed by CharacterManager.CharacterIndex in SetupCharacterForPopup, so it needs one entry
	/// per character; Start logs an error when the counts differ.
	/// </summary>
	public CharacterManager.WindowDisplayData[] m_CharacterData;

	[Header("-= Other =-")]
	[SerializeField] private GameObject m_BuyButton;
	#endregion

	#region Member variables
	/// <summary>
	/// Set by the price callback in ShowMenu; while false, OnPurchasePressed shows a connectivity
	/// error instead of buying.
	/// </summary>
	private bool                  m_IsValidPrice;
	private bool                  m_IsGroupA;
	private string                m_TimePrefix;
	private StoreItem             m_PromoItem;
	/// <summary>
	/// Stays null until the delayed SetupCharacterForPopup runs; HideMenu relies on this to choose
	/// between resetting the character and cancelling the pending Invoke.
	/// </summary>
	private PopupCharacterHandler m_CharacterHandler;
	/// <summary>
	/// Set by OnTestMessage so the next ReadyToDisplayMessage returns true without checks; ShowMenu
	/// clears it again.
	/// </summary>
	private bool                  m_SkipConditions;
	#endregion

	#region Public interface
	public override void Start()
	{
		base.Start();

		if (m_CharacterData.Length != CharacterManager.Instance.CharacterNames.Length)
		{
			Debug.LogError("[StartPackPromo] Not setup for all available characters");
		}
	}

	/// <summary>
	/// Refreshes the countdown label once per second until HideMenu stops it by name; it is started
	/// by name for that reason.
	/// </summary>
	private IEnumerator _Tick()
	{
		while (true)
		{
			m_TimerLabel.text = m_TimePrefix + GetTimeRemainingAsString();
			yield return new WaitForSeconds(1f);
		}
	}
    #endregion

    #region Unity overrides
    protected override string m_ScreenName { get { return MESSAGE_TYPE; } }

	private void Update()
	{
		if (IsScreenActive == false)	return;

		if (m_TestCharacterPositions && m_CharacterHandler != null)
		{
			m_CharacterHandler.UpdateCharacterPosition();
		}
	}
	#endregion

	#region IMessage implementation
	public void MessageSetup(MessageManager.MessageData pMsg) { }

	/// <summary>
	/// Test path: forces the next readiness check to pass and supplies no message data.
	/// </summary>
	public void OnTestMessage(out object pMessageData)
	{
		m_SkipConditions = true;

		pMessageData = null;
	}

	public bool ReadyToDisplayMessage()
	{
		if (m_SkipConditions == true)	return true;

		DebugLog("Processing conditions.");

		bool show = false;
		int lastTimeShown = -1;
		// Only the day of year is compared, not the full date.
		int currentDay = System.DateTime.Now.DayOfYear;

		//Reset the popup-available flag if we have gone to a different day - this will be called before we display the message.
		User.Instance.GetSetting(StarterPackPromoPopup.LAST_MENU_DAY, out lastTimeShown);
		// Example: stored day 45, today 46, so 46 is stored and the reveal tick is cleared;
		// GetTimeRemaining then returns null and a fresh hour starts at the next show.
		if (lastTimeShown == -1 || lastTimeShown != currentDay)
		{
			User.Instance.SetSetting(StarterPackPromoPopup.LAST_MENU_DAY, currentDay);
			User.Instance.ClearSetting(StarterPackPromoPopup.FIRST_REVEAL_TICK);
		}

		GetItemIfNull();

		// A missing or already purchased item leaves show false.
		if (m_PromoItem != null && User.Instance.CheckPurchase(m_PromoItem.ItemId) == false)
		{
			show = true;

			// Null means the popup has not been revealed since the last day reset.
			System.TimeSpan? timeRemainingNullable = GetTimeRemaining();
			if (timeRemainingNullable == null)
			{
				DebugLog("Initial reveal not occurred, we can use the dispaly lag as is.");
			}
			else
			{
				DebugLog("First reveal has occured, are we within the time limit? seconds: " + timeRemainingNullable.Value.TotalSeconds);
				// GetTimeRemaining clamps at zero, so an expired window arrives here as exactly 0.
				if (timeRemainingNullable.Value.TotalSeconds <= 0)
				{
					DebugLog("No more time left, cancel the display flag.");
					show = false;
				}
			}
		}

		return show;
	}

	[ContextMenu("Reset PlayerPrefs to show again")]
	private void DebugResetPlayerPrefs()
	{
		User.Instance.ClearSetting(StarterPackPromoPopup.FIRST_REVEAL_TICK);
		User.Instance.ClearSetting(StarterPackPromoPopup.LAST_MENU_DAY);
	}

	/// <summary>
	/// Stricter than ReadyToDisplayMessage: it needs a recorded reveal (null gives false), strictly
	/// positive time left, a found item and no purchase. It drives the main-menu promo indicator.
	/// </summary>
	public bool ShouldShowNotification()
	{
		bool show = false;

		GetItemIfNull();

		System.TimeSpan? timeRemainingNullable = GetTimeRemaining();
		if (timeRemainingNullable != null)
		{
			if (timeRemainingNullable.Value.TotalMilliseconds > 0 &&
			    m_PromoItem != null)
			{
				if (User.Instance.CheckPurchase(m_PromoItem.ItemId) == false)
				{
					show = true;
				}
			}
		}

		return show;
	}

	public void OnMessageManagerWillShow()
	{
	}
	#endregion

	#region UI callbacks
	public override void ShowMenu()
	{
		base.ShowMenu();

		//If this popup has yet to be displayed, register the reveal date/time.
		long value;
		// Only the first show records the tick, so later shows on the same day keep the original
		// hour instead of restarting it.
		if (User.Instance.GetSetting(StarterPackPromoPopup.FIRST_REVEAL_TICK, out value) == false)
		{
			User.Instance.SetSetting(StarterPackPromoPopup.FIRST_REVEAL_TICK, System.DateTime.Now.Ticks);
		}

		//Record today, so if we return to the main menu, it doesn't display that day again.
		User.Instance.SetSetting(StarterPackPromoPopup.LAST_MENU_DAY, System.DateTime.Now.DayOfYear);

		GetItemIfNull();
		if (m_PromoItem != null)
		{
			//Get the loc key for the item we are expecting.
			string localisationString = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Store_StarterPack.ToString()) + "!";

			//Setup the price.
			InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost) m_PromoItem.Costs[0], lCostString =>
			{
				// The buy button is enabled even when no price came back; a failed lookup shows
				// the localised Buy text and marks the price invalid.
				m_BuyButton.SetActive(true);
				if (string.IsNullOrEmpty(lCostString) || lCostString.Equals("ERROR"))
				{
                    m_PriceLabel.text     = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Buy.ToString());
					m_IsValidPrice = false;
				}
				else
				{
					m_PriceLabel.text	  = lCostString;
					m_IsValidPrice        = true;
				}
			});

			//Setup the rewards.
			for (int i = 0; i < m_PromoItem.Rewards.Length; i++)
			{
				// Rewards are matched by runtime type; other reward types are ignored, and a label
				// whose type is absent keeps its previous text.
				if (m_PromoItem.Rewards[i] is SkateboardRewardPackage)
				{
					m_BoardsCount.text = "x" + (m_PromoItem.Rewards[i] as SkateboardRewardPackage).Count;
				}
				else if (m_PromoItem.Rewards[i] is GemRewardPackage)
				{
					m_GemsCount.text = "x" + (m_PromoItem.Rewards[i] as GemRewardPackage).Gems;
				}
				else if (m_PromoItem.Rewards[i] is CoinRewardPackage)
				{
					m_CoinsCount.text = "x" + (m_PromoItem.Rewards[i] as CoinRewardPackage).Coins;
				}
			}	
			
			//Setup the A/B script - if we have one.
			if (m_ABLabel != null)
			{
				// The fixed 80 fills the SavePercent format; newlines in the localised text become
				// spaces so the label stays on one line.
				int discountPercentage = 80;
				m_ABLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.SavePercent.ToString()).Replace('\n', ' '), discountPercentage);
			}

			//Finally, setup Miderel character.
			Invoke("SetupCharacterForPopup", 1f);
		}
		else
		{
			DebugLog("Unable to locate item: " + m_PromoStoreFront + " - " + m_PromoItemID);
		}

		//Setup for item purchasing store.
		StoreManager.Instance.ActiveStoreLocation  = StoreManager.StoreLocation.Popup;

		m_TimePrefix = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.TimeLeft.ToString()) + " ";
		
		// Started by name so that StopCoroutine("_Tick") in HideMenu can stop it.
		StartCoroutine("_Tick");

		// The reveal tick was just recorded, so this is true while the item is found, unpurchased
		// and time remains.
		if (ShouldShowNotification())
		{
			UISingletonScreen<MainMenuScreen>.Instance.SetStarterPackPromoVisible(true);
		}

		m_SkipConditions = false;
	}

	public override void HideMenu()
	{
		// Character cleanup runs before the IsScreenActive check, so a pending setup is handled
		// even when the screen is already inactive.
		if (m_CharacterHandler != null)
		{
			m_CharacterHandler.ResetCharacter();
			m_CharacterHandler = null;
		}
		else
		{
			// With no handler yet, the one-second delayed setup may still be queued; cancelling it
			// keeps the character from appearing after the popup closes.
			CancelInvoke("SetupCharacterForPopup");
		}

		if (IsScreenActive == false)	return;

		base.HideMenu();

		UI.Instance.FrontendCharacterUpdate();
		StopCoroutine("_Tick");

		// Removing a handler that was never added leaves the event unchanged, so this holds
		// whether or not a purchase started.
		StoreManager.Instance.PurchaseComplete         -= OnPurchaseComplete;
		UI.Instance.OnWaitBackButtonPressed                -= CancelButtonCallback;

		//Turn off the IAP store location we have turned on.
		StoreManager.Instance.ActiveStoreLocation      = StoreManager.StoreLocation.Unknown;
	}
    #endregion

    #region UI methods
    /// <summary>
    /// One hour is 60 × 60 × 10,000,000 ticks of 100 ns. Example: revealed 20 minutes ago gives
    /// 12,000,000,000 ticks elapsed and 24,000,000,000 left, which is 40 minutes. Returns null when
    /// no reveal is stored and clamps negative values to zero.
    /// </summary>
    private System.TimeSpan? GetTimeRemaining()
	{
		System.TimeSpan? ret = null;

		long value;
		if (User.Instance.GetSetting(StarterPackPromoPopup.FIRST_REVEAL_TICK, out value) == true)
		{
			long timeElapsed = System.DateTime.Now.Ticks - value;
			long timeRemaining = (60L * 60L * 10000000L) - timeElapsed;
			if (timeRemaining < 0)
			{
				timeRemaining = 0;
			}

			System.TimeSpan timeLeft = new System.TimeSpan(timeRemaining);
			ret = timeLeft;
		}

		return ret;
	}

	public string GetTimeRemainingAsString()
	{
		System.TimeSpan? timeRemainingNullable = GetTimeRemaining();
		// A missing reveal shows as zero time.
		return (timeRemainingNullable != null ? timeRemainingNullable.Value : new System.TimeSpan(0,0,0)).ToReadableStringWithDays();
	}

	private void GetItemIfNull()
	{
		if (m_PromoItem == null)
		{
			m_PromoItem = StoreManager.Instance.FindItemName(m_PromoStoreFront, m_PromoItemID);
		}
	}

	/// <summary>
	/// Runs through Invoke one second after ShowMenu; the current character index both selects the
	/// anchor data and is cast to eAvatar.
	/// </summary>
	private void SetupCharacterForPopup()
	{
		m_CharacterHandler = new PopupCharacterHandler();
		m_CharacterHandler.SetupCharacterForPopup(m_CharacterData[CharacterManager.Instance.CharacterIndex], (eAvatar) CharacterManager.Instance.CharacterIndex, string.Empty, string.Empty, string.Empty);
	}
    #endregion

    #region Public methods
    /// <summary>
    /// Queues this popup by its message type; does nothing when no MessageManager exists.
    /// </summary>
    public static void CreateMessage()
	{
		if (MessageManager.Instance != null)
		{
			MessageManager.Instance.CreateMessage(MESSAGE_TYPE);
		}
	}
	#endregion

	#region UI callbacks
	public void OnPurchasePressed()
	{
		if (GameController.Instance.HasInternet == false || m_IsValidPrice == false)
		{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()),null,null);
			return;
		}

		PurchaseProduct();
	}

	public void PurchaseProduct()
	{
		// Both handlers are attached before Purchase starts; the lambda passed to Purchase
		// re-enters this method.
		UI.Instance.OnWaitBackButtonPressed                    += CancelButtonCallback;

		StoreManager.Instance.PurchaseComplete                 += OnPurchaseComplete;
		StoreManager.Instance.Purchase(m_PromoItem, () => PurchaseProduct());

		// Hides the main-menu promo indicator as soon as a purchase begins.
		UISingletonScreen<MainMenuScreen>.Instance.SetStarterPackPromoVisible(false);
	}

	private void OnPurchaseComplete(object sender, StoreItem item)
	{
		DebugLog("OnPurchaseComplete");

		// Detaches itself first; HideMenu removes it again with no effect.
		StoreManager.Instance.PurchaseComplete         -= OnPurchaseComplete;

		MetricsManager.LogEvent(MESSAGE_TYPE, "Purchased", new Dictionary<string, object> { { "Purchased", 1 } });

		HideMenu();
	}

	public void CancelButtonCallback()
	{
		DebugLog("CancelButtonCallback");
		// Closes the wait panel before hiding the popup.
		UI.Instance.DisplayWaitPanelWithCancelButton(false);
		HideMenu();
	}
    #endregion

    #region Private methods
    private void DebugLog(string lMessage)
	{
		Debug.Log(string.Format("[{0}]{1}", MESSAGE_TYPE, lMessage));
	}
    #endregion
}

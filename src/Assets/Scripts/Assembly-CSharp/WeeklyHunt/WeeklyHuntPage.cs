/*
 * Shows the three-week hunt page and runs purchase of its reward product. OnEnable builds three
 * week tiles from a template if the grid is empty. SetupMenu then fills each tile as past, current
 * or future against WeeklyHuntManager's current week, sets the labels and prize textures, and
 * chooses one of three footers: outfit available, hunt in progress with the overall progress bar,
 * or hunt complete. PurchaseProduct either equips an already-earned reward or starts a store
 * purchase; ActOnPurchaseComplete equips the item, logs a metric, runs SetupMenu again and removes
 * its handlers. PriceRewardLabel shows an item's cost in one of several formats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvneDor.Store.Core;
using BrivaRo.Metrics;
using EvneDor.MiderelTrollRace2.StoreItems;

public class WeeklyHuntPage : UIScreen
{
    [Header("-= Tile Group =-")]
    [SerializeField] private UIGrid m_TileGrid;
    [SerializeField] private GameObject m_TileTemplate;

    [Header("-= UI Elements =-")]
    public UILabel m_TitleLabel;
	public ClippedProgressBar m_overallProgressBar;
	public UILabel m_overallProgressText;
	public GameObject outiftAvailable;
	public GameObject huntInProgress;
	public GameObject huntComplete;

    [SerializeField]
    public UITexture[] m_PrizeTextures;


    [Header("-= Footer Buttons =-")]
    [SerializeField] private GameObject m_OutfitWonCollect;
    [SerializeField] private GameObject m_OutfitWonPrizes;

    [Header("-= Footer Labels =-")]
    [SerializeField] private UILabel m_AvailableLabel;
    [SerializeField] private UILabel m_CompleteLabel;

    /// <summary>
    /// The current week's tile time label, which Update rewrites every frame; set only when a tile
    /// matches the current week.
    /// </summary>
    private UILabel _timeRemainingLabel;
    private int _week;
    /// <summary>
    /// Reward product looked up in SetupMenu; SetPriceOnStar reads it, so SetupMenu must run first.
    /// </summary>
    private StoreItem _storeItem;

    private void OnEnable()
    {
        // Initialize the Grid tiles
        if (m_TileGrid.transform.childCount == 0)
        {
            // Tiles are named Week_1 to Week_3, the names SetupMenu searches for; they are built
            // once, as later enables find the grid already filled.
            for (int i = 0; i < 3; i++)
            {
                GameObject tile = GameObject.Instantiate(m_TileTemplate);
                tile.name = "Week_" + (i + 1);

                Generic.ObjectAttach(tile.transform, m_TileGrid.transform);
            }

            // Reposition the grid
            m_TileGrid.Reposition();
        }
        
        SetupMenu();
    }

    private void OnDisable()
    {
        SingletonMonoBehaviour<WeeklyHuntManager>.Instance.MenuActive = false;
    }

    /// <summary>
    /// Hides the panel and hands the back button back to the application exit callback.
    /// </summary>
    public void HideMenu()
    {
        SingletonMonoBehaviour<UI>.Instance.DisplayPanel("WeeklyHunt", false);

        // Allow the back button to act as normal for this screen
        SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = SingletonMonoBehaviour<UI>.Instance.ExitApplicationCallback;
    }

    internal void SetupMenu()
    {
        // Get the current week
        _week = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.GetCurrentWeek();

        // Set the city's name in the label
        m_TitleLabel.text = string.Format(
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.WeeklyHuntTitle_City),
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(SingletonMonoBehaviour<GameController>.Instance.CurrentCity));

        // Set up each tile
        for (int i = 1; i <= 3; i++)
        {
            WeeklyHuntTile tile = Transform_FindInChildren.FindInChildren(transform, "Week_" + i).GetComponent<WeeklyHuntTile>();
            // The counter is looked up from 0 while target, prize image and quantity are looked up
            // from 1, so week 1 reads counter 0. A week counts as complete when the count reaches
            // the target, e.g. 5 of 5.
            int serverCount = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.GetCounter(i-1);
            int target = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.GetTarget(i);
            bool complete = serverCount >= target;
            string texture = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.GetPrizeImage(i);
            int quantity = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.GetPrizeQuantity(i);
			
            // With _week 2, tile 1 is past, tile 2 current and tile 3 future; a week of 0 makes
            // all three future and a week of 4 makes all past.
            if (i < _week)
            {
                tile.InitAsPast(i, complete, texture, quantity);
            }
            else if (i == _week)
            {
                tile.InitAsCurrent(i, serverCount, target, texture, quantity);
                _timeRemainingLabel = tile.TimeLabel;
            }
            else
            {
                tile.InitAsFuture(i, target, texture, quantity);
            }
        }
		
		// Set up the top bar description
		m_AvailableLabel.text = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.PrizeAvailableString;
		m_CompleteLabel.text = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.PrizeUnlockedString;
		
        // Apply the prize overall texture
        for (int i = 0; i < m_PrizeTextures.Length; i++)
        {
            m_PrizeTextures[i].mainTexture = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.CelebrityScoopDisplaySprite;
        }
		
        // Set up price text over hunt icon
        _storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(
            SingletonMonoBehaviour<WeeklyHuntManager>.Instance.CelebrityScoopRewardProductCategory,
            SingletonMonoBehaviour<WeeklyHuntManager>.Instance.GetCurrentRewardProductName());

        // An outfit already bought shows the available footer and skips the week and progress
        // checks.
        if (SingletonMonoBehaviour<User>.Instance.CheckPurchase (_storeItem.ItemId)) {
			_ShowOutfitAvailable();
            return;
        }

        // Are we at the right point in the hunt?
        if (_week > 3 || _week <= 0)
        {
			SetPriceOnStar();
			huntComplete.SetActive(true);
			huntInProgress.SetActive(false);
			outiftAvailable.SetActive(false);
            return;
        }

        // Check if overall progress done
        if (!SingletonMonoBehaviour<WeeklyHuntManager>.Instance.IsOverallComplete() &&
            SingletonMonoBehaviour<WeeklyHuntManager>.Instance.CanUpsellReward())
        {
            int collected = 0;
            SingletonMonoBehaviour<User>.Instance.GetSetting("HuntOverall", out collected);
			
			// The bar is set to 0 first, then to collected over the grand prize token quantity,
			// e.g. 6 of 10 gives 0.6, with the text showing "6/10".
			m_overallProgressBar.SetValue(0.0f, 0.0f);
			m_overallProgressBar.SetValue((float)collected / (float)SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WeeklyHuntGrandPrizeTokenQuantity, 1.5f);		
			m_overallProgressText.text = string.Format("{0}/{1}", collected, SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WeeklyHuntGrandPrizeTokenQuantity);
			
			SetPriceOnStar();
			huntComplete.SetActive(false);
			huntInProgress.SetActive(true);
			outiftAvailable.SetActive(false);
        }
        else
        {
			_ShowOutfitAvailable();
        }
    }
	
	/// <summary>
	/// Shows the outfit-available footer and hides every price label, since nothing is left to buy.
	/// </summary>
	private void _ShowOutfitAvailable()
	{
		huntComplete.SetActive (false);
		huntInProgress.SetActive (false);
		outiftAvailable.SetActive (true);
		
		for (int i = 0; i < m_price.Length; i++) {
				m_price [i].gameObject.SetActive (false);
		}
		
		if (m_OutfitWonCollect != null && m_OutfitWonPrizes != null)
		{			
			// The collect button shows while the overall prize waits to be awarded, otherwise the
			// prizes button; both must be assigned or neither changes.
			if (SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WaitingToAwardOverallPrize)
			{			
	            m_OutfitWonCollect.SetActive(true);
	            m_OutfitWonPrizes.SetActive(false);
			}
			else
			{
	            m_OutfitWonCollect.SetActive(false);
	            m_OutfitWonPrizes.SetActive(true);
			}

		}
	}

    /// <summary>
    /// Gives every price label the cost of _storeItem, skipping the loop if m_price is null.
    /// </summary>
    private void SetPriceOnStar()
    {
        Debug.Log("Scoop Reward: " + _storeItem.Name);
        if (m_price != null)
        {
            for (int i = 0; i < m_price.Length; i++)
            {
                m_price [i].SetFromItem (_storeItem);
            }
        }
    }
	
    public void Update()
    {
        // After week 3 there is no current week to count down, so the label is left unchanged.
        if (_week > 3)
            return;

        if (_timeRemainingLabel != null)
        {
            // Fills the localised "left" format with the time remaining for the current week.
            _timeRemainingLabel.text = String.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Missions_Left.ToString()), SingletonMonoBehaviour<WeeklyHuntManager>.Instance.GetTimeLeftAsString(_week));
        }
    }
	
	/// <summary>
	/// Price labels that SetPriceOnStar fills and _ShowOutfitAvailable hides.
	/// </summary>
	public PriceRewardLabel[] m_price = new PriceRewardLabel[2];
    public void PurchaseProduct()
    {
        Debug.Log("PurchaseProduct");
        // Once the overall hunt is complete, the reward is equipped without a store purchase and
        // logged with Type "Unlocked".
        if (SingletonMonoBehaviour<WeeklyHuntManager>.Instance.IsOverallComplete())
        {
            SingletonMonoBehaviour<WeeklyHuntManager>.Instance.EquipReward(SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct);

            // Track event
	        string category = "Misc";
			string action = "CelebrityScoopUpsellUnlocked";
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("ProductName", SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct.Name);
			properties.Add("Type", "Unlocked");
			MetricsManager.LogEvent(category, action, properties);
        }
        else
        {
            // Lets the wait panel's back button close that panel during the purchase.
            SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += cancelButtonCallback;

            // Removing the handler before adding it keeps one subscription, even when
            // PurchaseProduct runs again.
            SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= Instance_PurchaseComplete;
            SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += Instance_PurchaseComplete;

            // PurchaseProduct goes to Purchase as its second argument; when Purchase returns true,
            // completion is handled at once rather than waiting for the event.
            if (SingletonMonoBehaviour<StoreManager>.Instance.Purchase(SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct, PurchaseProduct))
            {
                ActOnPurchaseComplete(SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct);
            }
        }
    }

    void Instance_PurchaseComplete(object sender, StoreItem lItem)
    {
        ActOnPurchaseComplete(lItem);
    }

    private void ActOnPurchaseComplete(StoreItem lItem)
    {
        // Completions for other store items are ignored, and the handlers stay subscribed for the
        // reward's own completion.
        if (SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct.ItemId != lItem.ItemId)
        {
            return;
        }
			
		SingletonMonoBehaviour<WeeklyHuntManager>.Instance.EquipReward(lItem);		

        // Refresh the frontend character
        SingletonMonoBehaviour<UI>.Instance.FrontendCharacterUpdate();

        // Track event
        string category = "Misc";
		string action = "CelebrityScoopUpsellUnlocked";
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties.Add("ProductName", SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct.Name);
		properties.Add("Type", "Purchased");
		MetricsManager.LogEvent(category, action, properties);

        Debug.Log("Instance_PurchaseComplete");
        // Rebuilds the page so tiles and footers reflect the newly owned reward.
        SetupMenu();
		
		// Both handlers are removed only after the matching item has been handled.
		StoreManager.Instance.PurchaseComplete -= Instance_PurchaseComplete;
		SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
		
		// The same footer choice as in _ShowOutfitAvailable, applied again after the purchase.
		if (m_OutfitWonCollect != null && m_OutfitWonPrizes != null)
		{			
			if (SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WaitingToAwardOverallPrize)
			{			
	            m_OutfitWonCollect.SetActive(true);
	            m_OutfitWonPrizes.SetActive(false);
			}
			else
			{
	            m_OutfitWonCollect.SetActive(false);
	            m_OutfitWonPrizes.SetActive(true);
			}

		}
    }

    /// <summary>
    /// Closes the wait panel and removes only itself; PurchaseComplete stays subscribed, so a later
    /// completion still equips the reward.
    /// </summary>
    private void cancelButtonCallback()
    {
        Debug.Log("cancelButtonCallback");
        SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
    }

    public void OpenPrizes()
    {
        UISingletonScreen<CelebrityScoopUpsellPopup>.Instance.ShowMenu();
    }
} // WeeklyHuntPage

/// <summary>
/// Shows one price or reward value. Set hides every display part, then shows only the ones for the
/// given type, and SetFromItem turns a StoreItem's first cost into a Set call.
/// </summary>
public class PriceRewardLabel : MonoBehaviour
{
	public enum PriceRewardType
	{
		Coins,
		Gems,
		IAP,
		GreenDice,
		Other,
	}
	[Header("-= Images =-")]
	[SerializeField] private UISprite m_Sprite;
    [SerializeField] private GameObject m_Dice;

	[Header("-= Labels =-")]
	[SerializeField] private UILabel m_SoftCurrencyCostLabel;
	[SerializeField] private UILabel m_IAPLabel;

	/// <summary>
	/// False while SetFromItem waits for an asynchronous IAP price; true once any Set call has
	/// finished.
	/// </summary>
	public bool HasReceivedCosts = false;
	
	/// <summary>
	/// Every part is hidden first so switching type leaves no stale icon or label; any part left
	/// unassigned is skipped. IAP text falls back to the soft currency label when there is no IAP
	/// label.
	/// </summary>
	public void Set(string lValue, PriceRewardType lType, string lSpriteValue = null)
	{
		if(m_IAPLabel != null)
			m_IAPLabel.gameObject.SetActive (false);
		
		if(m_Sprite != null)
			m_Sprite.gameObject.SetActive (false);
		
        if(m_Dice != null)
            m_Dice.gameObject.SetActive (false);
		
		if(m_SoftCurrencyCostLabel != null)
			m_SoftCurrencyCostLabel.gameObject.SetActive (false);
			
        switch (lType)
		{
		case PriceRewardType.IAP:
			if(m_IAPLabel != null)
			{
				m_IAPLabel.gameObject.SetActive (true);
				m_IAPLabel.text = lValue;
			}
            else if (m_SoftCurrencyCostLabel != null)
            {
                m_SoftCurrencyCostLabel.gameObject.SetActive (true);
				m_SoftCurrencyCostLabel.text = lValue;
            }
			break;
		case PriceRewardType.Coins:
		case PriceRewardType.Gems:
        case PriceRewardType.Other:
            if (m_Sprite != null)
            {
                m_Sprite.gameObject.SetActive (true);
                
                // Other always uses lSpriteValue; Coins and Gems use it when given, else the
                // default icon, e.g. Gems with no name shows "Icon_Graphic_Gem".
                if (lType == PriceRewardType.Other || !string.IsNullOrEmpty(lSpriteValue))
                    SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Sprite, lSpriteValue);
                else
                    SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Sprite, lType == PriceRewardType.Gems ? "Icon_Graphic_Gem" : "Icon_Graphic_Coin");
            }
            if (m_SoftCurrencyCostLabel != null)
			{
				m_SoftCurrencyCostLabel.gameObject.SetActive (true);
				m_SoftCurrencyCostLabel.text = lValue;
			}
			break;
        case PriceRewardType.GreenDice:
            if (m_Dice != null)
            {
                m_Dice.SetActive (true);
            }
            if (m_SoftCurrencyCostLabel != null)
            {
                m_SoftCurrencyCostLabel.gameObject.SetActive (true);
                m_SoftCurrencyCostLabel.text = lValue;
            }
            break;
		}
	
		HasReceivedCosts = true;
	}
	
    /// <summary>
    /// Sets the price label based on the cost of the item.
    /// </summary>
    public void SetFromItem(StoreItem lStoreItem)
    {
		// Cleared first because an IAP price arrives later through the callback; it becomes true
		// when that callback calls Set. Only Costs[0] is looked at, and a cost of any other type
		// leaves the label unchanged and the flag false.
		HasReceivedCosts = false;
		
        if (lStoreItem.Costs[0] is InAppPurchaseCost)
        {
            InAppPurchaseManager.Instance.GetCostOfItem(lStoreItem.Costs[0] as InAppPurchaseCost, delegate(string cost)
            {
                // An empty price or "ERROR" shows the localised Buy text instead of a price.
                if (string.IsNullOrEmpty(cost) || cost.Equals("ERROR"))
                {
                    // Default to Buy if we're unable to retrieve the cost
                    Set(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString()), PriceRewardType.IAP);
                }
                else
                {
                    Set(cost, PriceRewardType.IAP);
                }
            });
        }
        else if (lStoreItem.Costs[0] is GemPackage)
        {
            Set(((GemPackage)lStoreItem.Costs[0]).Gems.ToString(), PriceRewardLabel.PriceRewardType.Gems);
        }
        else if (lStoreItem.Costs[0] is CoinPackage)
        {
			Set(((CoinPackage)lStoreItem.Costs[0]).Coins.ToString(), PriceRewardLabel.PriceRewardType.Coins);
        }
        else if (lStoreItem.Costs[0] is TokenPackage)
        {
			// Token costs use the Other type with CharacterManager's token graphic as the icon.
			Set(((TokenPackage)lStoreItem.Costs[0]).Tokens.ToString(), PriceRewardLabel.PriceRewardType.Other, SingletonMonoBehaviour<CharacterManager>.Instance.TokenGraphicName);
        }
    }
}

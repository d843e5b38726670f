/*
 * Fills one shared grid with store tiles for whichever shop tab is selected, taking items from
 * store fronts that the store manager looks up by name. SelectTab calls a Populate method only
 * when the tab changes or a rebuild is forced. Each Populate method clears the grid through
 * ResetTab, adds tiles through _CreateTile or direct instantiation, then repositions the grid.
 * ShowMenu subscribes OnPurchaseComplete to the store manager's purchase event; HideMenu
 * unsubscribes it, raises OnHidden and empties the grid. A purchase made on the Boosts tab can
 * swap the bought tile in place for the next pack of its store front.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;
using System.Linq;
using EvneDor.MiderelTrollRace2.StoreItems;
using BrivaRo.Metrics;

public abstract class ShopBase : UIScreen
{
	[Header("Global")]
	public UITable m_storeGrid;
	public GameObject m_shopItemPrefab;
	/// <summary>
	/// Prefab that _CreateTile clones for every tile-based tab; if it were null, _CreateTile would
	/// search existing grid children by name instead.
	/// </summary>
	public GameObject m_StoreItemTemplate;
	public GameObject m_storeHeadingPrefab;
	public GameObject m_iapPackTemplate;
	[SerializeField]
	protected UIScrollView m_GridScrollView;
	/// <summary>
	/// Item names from the BoostIAP store front that count as tiers of one pack; both BoostIAP tabs
	/// use the store front's item order to decide which tiers to show.
	/// </summary>
	public string[] m_TieredIAP;
	/// <summary>
	/// Starts as None so that the first SelectTab call always populates, whatever tab it asks for.
	/// </summary>
	protected ETabs m_CurrentTab = ETabs.None;
	public enum ETabs
	{
		Boosts,
		EarnCoins,
		Shop,
		Info,
		IAPPacks,
		None
	}
	[Serializable]
	public class EarnCoinsWaterfall
	{
		public string localisationID;
		public string rewardType;
		public int reward;
		public int rechargeTime;
		public string uniqueID;
		public Color colour;
	}
	[Serializable]
	public class EarnCoinsData
	{
		public enum ERewardType
		{
			Coins,
			Gems
		}
		
		public string localisationID;
		public string url;
		public int reward;
		public ERewardType rewardType;
		public Color colour;
	}
	/// <summary>
	/// Default links, replaced in ShowMenu whenever the global config supplies a non-null array.
	/// </summary>
	private EarnCoinsData[] m_EarnCoinsList = new EarnCoinsData[]{
		new EarnCoinsData (){ localisationID="EarnCoins_HGFacebook", url="https://social.example/page-a", reward=   300},
		new EarnCoinsData (){ localisationID="EarnCoins_FFFacebook", url="https://social.example/page-b", reward=   300},
		new EarnCoinsData (){ localisationID="EarnCoins_YouTube",    url="https://video.example/channel-a", reward=   300},
		new EarnCoinsData (){ localisationID="EarnCoins_Twitter",    url="https://microblog.example/account-a", reward=   300},
		new EarnCoinsData (){ localisationID="EarnCoins_FFTwitter",  url="https://microblog.example/account-b", reward=   300}};
	
	//Array of paired iap names that can remap IAP
	public static string[] iapMapping = { "Coins_1", "coins_stack", "Coins_2", "coins_heap", "Coins_3", "coins_sack", "Coins_4", "coins_chest", "Coins_5", "coins_vault", "Gems_2", "gem_pile", "Gems_3", "gem_heap", "Gems_4", "gem_sack", "Gems_5", "gem_crate" };

	[Header("China Build")]
	public GameObject m_InfoTabRoot;
	public GameObject m_InfoButton;
	public GameObject m_EarnCoinsButton;
	public GameObject m_IAPStoreButton;

	public string[] m_TieredIAPChina;
	public GameObject m_ChinaTelecomButtonsRoot;

	[Header("Sounds")]
	public AudioClip m_coinsSpendSound;
	public AudioClip m_gemsSpendSound;
	public AudioClip m_iapSpendSound;

	/// <summary>
	/// Raised by HideMenu after the purchase handler is removed and before the grid's children are
	/// destroyed.
	/// </summary>
	public System.Action<ShopBase> OnHidden;

	/// <summary>
	/// When true, ShowMenu_InvokeNextFrame returns straight after the base call, leaving centering
	/// components and the earn-coins button as they were.
	/// </summary>
	protected bool m_RestorePanel;
	private EarnCoinsWaterfall m_ActiveVideoOffer;
	
	public override void ShowMenu()
	{
		EarnCoinsData[] lLinks = HTR2GlobalConfig.Instance.EarnCoinsLinks;
		if (lLinks != null)
		{
			m_EarnCoinsList = lLinks;
		}

		// Removing before adding keeps a single subscription even if ShowMenu runs twice without
		// HideMenu in between, because delegate removal matches the same target and method.
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= new StoreManager.PurchaseCompleteHandler(OnPurchaseComplete);
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += new StoreManager.PurchaseCompleteHandler(OnPurchaseComplete);
		
		base.ShowMenu();
	}
	
	public override void ShowMenu_InvokeNextFrame()
	{
		base.ShowMenu_InvokeNextFrame();
		if (m_RestorePanel == true) return;

		//Hide all centeraround's
		UICenterOnChild[] lList = GetComponentsInChildren<UICenterOnChild>(true);
		foreach (UICenterOnChild lNode in lList)
		{
			lNode.enabled = false;
		}

		if (m_EarnCoinsButton != null)
		{
			// The config flag is nullable; a null value is treated as false and hides the button.
			m_EarnCoinsButton.SetActive(HTR2GlobalConfig.Instance.EarnCoinsEnabled ?? false);
		}
	}
 
	public override void Start()
	{
		base.Start();
		// Start removes these tab buttons; m_EarnCoinsButton is also tested in
		// ShowMenu_InvokeNextFrame, where Unity's null check on a destroyed object skips the
		// SetActive call.
		DestroyTabButton(m_InfoButton);
		DestroyTabButton(m_EarnCoinsButton);
		if (m_IAPStoreButton != null)
		{
			DestroyTabButton(m_IAPStoreButton);
		}
	}

	void DestroyTabButton(GameObject lRoot)
	{
		if (lRoot != null)
		{
			// Destroy only takes effect at the end of the frame, so unparenting first takes the
			// button out of the hierarchy at once.
			lRoot.transform.parent = null;
			Destroy(lRoot);
		}
	}

	public override void HideMenu()
	{
		base.HideMenu();
		
		SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= new StoreManager.PurchaseCompleteHandler(OnPurchaseComplete);
		
		if (OnHidden != null)
		{
			OnHidden(this);
		}
		
		// Unity's bool conversion is false both for an unassigned grid and for one that has been
		// destroyed.
		if (m_storeGrid)
		{
			Generic.DestroyChildren(m_storeGrid.gameObject);
		}
	}
	
	protected virtual void SelectTab(ETabs tab, bool settingDefault = false, bool forceRebuild = false)
	{
		if (m_CurrentTab != tab || forceRebuild)
		{
			switch(tab)
			{
			case ETabs.Boosts: PopulateBoostsTab(); break;
			case ETabs.EarnCoins: PopulateEarnCoinsTab(); break;
			case ETabs.Shop: PopulateShopTab(); break;
			case ETabs.Info: PopulateInfoTab(); break;
			case ETabs.IAPPacks: PopulateIAPPacksTab(); break;
			}
			
			m_CurrentTab = tab;
			// Subclass hook, run after m_CurrentTab already holds the new tab.
			OnTabSelected(m_CurrentTab);
		}
	}

	protected virtual void OnTabSelected(ETabs lTab)
	{
	}
	
	void ResetTab()
	{
		// Unlike HideMenu, this does not check m_storeGrid, so every tab requires the grid to be
		// assigned.
		Generic.DestroyChildren(m_storeGrid.gameObject);
		if (m_InfoTabRoot != null)
		{
			m_InfoTabRoot.SetActive(false);
		}
	}

	void PopulateInfoTab()
	{
		ResetTab();

		string lDeviceOperator = SingletonMonoBehaviour<MyGamezSDKHelper>.Instance.GetOperator();
		// The device operator string must match this exact text; any other value, or an empty one,
		// hides the extra buttons root.
		bool lIsChinaTelecom = lDeviceOperator == "ChinaTelecom";
		m_ChinaTelecomButtonsRoot.SetActive(lIsChinaTelecom);

		m_InfoTabRoot.SetActive(true);
	}

	void PopulateShopTab()
	{
		ResetTab();

		//Get the Coins storefront
		StoreFront lStoreFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Currency");

		//Return if not found
		if (lStoreFront == null) return;

		//Add each item to the grid
		for (int lNode = 0; lNode < lStoreFront.Items.Length; lNode++)
		{
			if (lStoreFront.Items[lNode].ItemEnabled)
			{
				// The remapped name is only passed on as itemName; because the item itself is not
				// null, _CreateTile names the tile from the prefix instead, so an ItemId of 7
				// gives "Currency_7".
				string lIAP = RemapIAP(lStoreFront.Items[lNode].Name);

				//Skip the item if it has any tutorial-only tags
				if (lStoreFront.Items[lNode].Rewards.Any(i => i.GetType() == typeof(ObjectTagRewardPackage)))
				{
					// Only the first reward whose exact type is ObjectTagRewardPackage is checked;
					// subclasses do not match the typeof comparison.
					ObjectTagRewardPackage objectTagReward = 
						lStoreFront.Items[lNode].Rewards.First(i => i.GetType() == typeof(ObjectTagRewardPackage))
								as ObjectTagRewardPackage;

					// A Tutorial-tagged item is shown only while the tutorial screen exists and
					// reports itself active.
					if(objectTagReward.Tag == "Tutorial" && 
						(UISingletonScreen<PurchaseTutorial>.Instance == null ||
						!UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialActive()))
					{
						continue;
					}
				}
				
				StoreItemTile lItem = _CreateTile(m_StoreItemTemplate, lStoreFront.Items[lNode], lIAP, "Currency_{0}");
				lItem.Init(lStoreFront.Items[lNode], lStoreFront.Name);
				lItem.SetDragControl(m_GridScrollView);
			}
		}

		// Layout runs once after all tiles are attached.
		m_storeGrid.Reposition();
		m_storeGrid.GetComponent<FFGrid>().ResetPosition();
	}
	
	void PopulateEarnCoinsTab()
	{
		ResetTab();

		// Each waterfall entry gives a tile named "Waterfall_" plus its uniqueID; none appear if
		// the menu-offers ad sector is unavailable.
		if (SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.MENU_OFFERS))
		{
			for (int lNode = 0; lNode < HTR2GlobalConfig.Instance.EarnCoinsWaterfall.Length; lNode++)
			{
				EarnCoinsWaterfall lEarnCoin = HTR2GlobalConfig.Instance.EarnCoinsWaterfall[lNode];
				StoreItemTile lItem = _CreateTile(m_StoreItemTemplate, null, string.Format("Waterfall_{0}", lEarnCoin.uniqueID), "");
				lItem.Init(lEarnCoin);
			}
		}
		
		// The social login offer tile is shown only to players who have never logged in.
		if (!SingletonMonoBehaviour<GameController>.Instance.hasFBLoggedInEver)
		{
			StoreItemTile lSocialItem = _CreateTile(m_StoreItemTemplate, null, "FacebookOffer", "");
			lSocialItem.InitAsFacebook();
		}
		
		//Earn Coins
		for (int lNode = 0; lNode < m_EarnCoinsList.Length; lNode++)
		{
			bool lOurShared = false;
			// The link's localisationID doubles as the user setting key; when that setting reads
			// true, the link counts as used and gets no tile.
			SingletonMonoBehaviour<User>.Instance.GetSetting(m_EarnCoinsList[lNode].localisationID, out lOurShared);
			
			if (lOurShared == false)
			{
				StoreItemTile lEarnCoinsItem = _CreateTile(m_StoreItemTemplate, null, string.Format("Earn_{0}", m_EarnCoinsList[lNode].localisationID), "");
				lEarnCoinsItem.Init(m_EarnCoinsList[lNode]);
			}
		}
		
		m_storeGrid.Reposition();
		m_storeGrid.GetComponent<FFGrid>().ResetPosition();
	}

	public void PopulateIAPPacksTab()
	{
		ResetTab();

		//Get the BoostIAP storefront
		StoreFront lStoreFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("BoostIAP");
		
		//Add each item to the grid
		if (lStoreFront != null)
		{
			List<Transform> lBoostTiles = new List<Transform>();
			bool lTierHidden = false;

			for (int lNode = 0; lNode < lStoreFront.Items.Length; lNode++)
			{
				if (lStoreFront.Items[lNode].ItemEnabled)
				{
					// Read before the skip checks, and later passed to the tile so it can show the
					// pack as owned.
					bool purchased = SingletonMonoBehaviour<User>.Instance.CheckPurchase(lStoreFront.Items[lNode].ItemId);

					if (lStoreFront.Items[lNode].Name == "SkateboardPack" || lStoreFront.Items[lNode].Name == "DoubleCoins")
					{
						// this pack is not an IAP
						continue;
					}

					// if this pack is a tiered IAP item and the user has bought a higher tier of this pack,
					// then they should not see this pack
					if (Array.Find(m_TieredIAP, (s) => (s == lStoreFront.Items[lNode].Name)) != null)
					{
						if (lTierHidden) continue;
						// Only an unpurchased tier sets the flag, so the first unpurchased tier is
						// the last one shown; with tiers A, B and C in order where only A is
						// bought, A and B are shown and C is skipped.
						if (!purchased) lTierHidden = true;
					}

					// Pack tiles are created without a parent; they join the grid only in the
					// reverse loop below.
					GameObject packGo = (GameObject)Instantiate(m_iapPackTemplate);
					IAPPackItemTile boostTile = packGo.GetComponent<IAPPackItemTile>();
					boostTile.Init(lStoreFront.Items[lNode], lStoreFront.Name, purchased);
					boostTile.SetDragControl(m_GridScrollView);
					lBoostTiles.Add(packGo.transform);
				}
			}

			// the grid sorts the children by transform name hash code, so we have to
			// make the child objects deparent and reparent to get correct sorting.
			for (int i = lBoostTiles.Count - 1; i >= 0; i--)
			{
				// Attaching happens before Reposition, so the layout includes every pack.
				Generic.ObjectAttach(lBoostTiles[i], m_storeGrid.transform);
			}
		}

		m_storeGrid.Reposition();
		m_storeGrid.GetComponent<FFGrid>().ResetPosition();

		// RefreshBadges is called one frame later by its name as a string, so renaming the method
		// would break this call.
		this.InvokeFrameFF("RefreshBadges", 1);
	}

	public void RefreshBadges()
	{
		// The panel is looked up by the literal name "Shop Window".
		SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(SingletonMonoBehaviour<UI>.Instance.GetPanel("Shop Window"));
	}
	
	public void PopulateBoostsTab()
	{
		ResetTab();
		
		//One time only items begin here
		//Get the BoostIAP storefront
		StoreFront lStoreFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("BoostIAP");
		
		//Add each item to the grid if it hasn't been bought
		if (lStoreFront != null)
		{
			// Purchased items never reach this check, so the first unpurchased tier is the only
			// tier shown; with tiers A, B and C in order where only A is bought, just B is shown.
			bool lTierHidden = false;
			for (int lNode = 0; lNode < lStoreFront.Items.Length; lNode++)
			{
				if (lStoreFront.Items[lNode].ItemEnabled)
				{
					if (!SingletonMonoBehaviour<User>.Instance.CheckPurchase(lStoreFront.Items[lNode].ItemId) &&
					    lStoreFront.Items[lNode].Name != "SkateboardPack")
					{
						// if this pack is a tiered IAP item and the user has bought a higher tier of this pack,
						// then they should not see this pack
						if (Array.Find(m_TieredIAP, (s) => (s == lStoreFront.Items[lNode].Name)) != null)
						{
							if (lTierHidden) continue;
							lTierHidden = true;
						}

						StoreItemTile lItem = _CreateTile(m_StoreItemTemplate, lStoreFront.Items[lNode], lStoreFront.Items[lNode].Name, "BoostIAP_{0}");
						lItem.Init(lStoreFront.Items[lNode], lStoreFront.Name);
						lItem.SetDragControl(m_GridScrollView);
					}
				}
			}
		}
		
		//Get the Boosts storefront
		lStoreFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Boosts");
		
		//Add each item to the grid
		if (lStoreFront != null)
		{
			// The heading is attached before the boost tiles, so it sits above them in the grid;
			// its object is named "UpgradesSingleUse".
			SetupTitle(m_storeHeadingPrefab, "SingleUse");

			for (int i = 0; i < lStoreFront.Items.Length; i++)
			{
				if (lStoreFront.Items[i].ItemEnabled)
				{
					StoreItemTile lItem = _CreateTile(m_StoreItemTemplate, lStoreFront.Items[i], lStoreFront.Items[i].Name, "Boosts_{0}");
					lItem.Init(lStoreFront.Items[i], lStoreFront.Name);
					lItem.SetDragControl(m_GridScrollView);
				}
			}
		}
		
		//Get the Upgrades storefront
		lStoreFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Upgrades");
		
		if (lStoreFront != null)
		{
			//Create a title
			SetupTitle(m_storeHeadingPrefab, "Upgrades");

			//Add each item (miderel, moku...) to the grid if it hasn't been fully upgraded
			int lLevel = 0;
			StoreItem lItem = null;
			// Walks every ePickups value from Miderel up to, but not including, End, so it depends
			// on the enum's declared order.
			for (ePickups lPickupType = ePickups.Miderel; lPickupType < ePickups.End; lPickupType++)
			{
				//Get this character's next level upgrade
				SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("Upgrade_{0}", lPickupType.ToString()), out lLevel);
				
				//Item will be null if the character was fully upgraded
				lItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemUpgrade(lStoreFront, lPickupType.ToString(), lLevel+1);

				// Each pass lowers the level before searching; a stored level of 3 tries 4, then
				// 2, 1 and 0 until an item is found, and a stored level of 0 tries only 1.
				while (lItem == null && lLevel > 0)
				{
					lLevel--;
					lItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemUpgrade(lStoreFront, lPickupType.ToString(), lLevel);
				}
				
				if (lItem != null && lItem.ItemEnabled)
				{
					StoreItemTile lTile = _CreateTile(m_StoreItemTemplate, lItem, lPickupType.ToString(), "Upgrade_{0}");
					lTile.Init(lItem, lStoreFront.Name);
					lTile.SetDragControl(m_GridScrollView);
					// This overwrites the "Upgrade_{id}" name that _CreateTile gave, so a later
					// lookup by that prefixed name would not find this tile.
					lTile.gameObject.name = lPickupType.ToString();
				}
			}
		}

		m_storeGrid.Reposition();
		m_storeGrid.GetComponent<FFGrid>().ResetPosition();
	}

	void SetupTitle(GameObject lPrefab, string itemName)
	{
		//Create a title
		GameObject lTitle = (GameObject)Instantiate(lPrefab);
		// Giving the heading the grid's layer keeps it under the same camera and input as the
		// tiles.
		UIUtil.SetLayerRecursive(lTitle, m_storeGrid.transform.gameObject.layer);
		lTitle.name = string.Format("Upgrades{0}", itemName);
		Generic.ObjectAttach(lTitle.transform, m_storeGrid.transform);
		UILabel lLabel = lTitle.GetComponentInChildren<UILabel>();
		// itemName serves as both the object-name suffix and the localisation key for the label
		// text.
		lLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(itemName);
	}

	public void SetupBuyButtonFull(UIButton lButtonRoot, StoreItem lStoreItem, string lStoreFrontName, PriceRewardLabel lPriceLabel = null)
	{	
		if (lButtonRoot == null) 
		{
			Debug.Log("Found no button root.");
			return;
		}
		
		// The store manager method is bound by the name "ShopBuyCallback"; its first two
		// parameters receive the item and the store front name, in that order.
		EventDelegate buyCallback = new EventDelegate(SingletonMonoBehaviour<StoreManager>.Instance, "ShopBuyCallback");
		buyCallback.parameters[0].value = lStoreItem;
		buyCallback.parameters[1].value = lStoreFrontName;
		// This replaces any onClick handlers the button already had with just the buy callback.
		lButtonRoot.onClick = new List<EventDelegate>{ buyCallback };
		
		//Set up sounds
		SetupBuyButtonSounds(lButtonRoot, lStoreItem);
		
		//Set up the cost label
		if (lPriceLabel != null) 
		{
			lPriceLabel.SetFromItem(lStoreItem);
		}
		else
		{
			Debug.Log("Found no price label.");
		}
	}
	
	public void SetupBuyButtonSounds(UIButton lButtonRoot, StoreItem lStoreItem)
	{
		if (lButtonRoot == null) return;
		
		UIPlaySound lSounds = lButtonRoot.GetComponentInChildren<UIPlaySound>();
		if (lSounds != null)
		{
			// The clip is chosen from the type of the first cost only, so Costs needs at least one
			// entry; if no type matches, the button keeps its current clip.
			if (lStoreItem.Costs[0] is CoinPackage)
			{
				lSounds.audioClip = m_coinsSpendSound;
			}
			else if (lStoreItem.Costs[0] is GemPackage)
			{
				lSounds.audioClip = m_gemsSpendSound;
			}
			else if (lStoreItem.Costs[0] is InAppPurchaseCost)
			{
				lSounds.audioClip = m_iapSpendSound;
			}
		}
	}

	public virtual void OnMoreInfo()
	{
		DisclaimerPopup instance = UISingletonScreen<DisclaimerPopup>.Instance;
		instance.ShowMenu();
	}

	public virtual void OnMoreGamez() { }
	
	protected StoreItemTile[] GetActiveTiles()
	{
		// Without an includeInactive argument, only tiles on active objects are returned.
		return m_storeGrid.GetComponentsInChildren<StoreItemTile>();
	}
	
	void OnPurchaseComplete(object lSender, StoreItem lItem)
	{
		Debug.Log("MSX ShopBase OnPurchaseComlete - " + lItem.Name);
		
		// Purchases are handled only while the Boosts tab is showing; other tabs ignore them.
		if (m_CurrentTab == ETabs.Boosts)
		{
			StoreFront lStoreFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(lItem.ItemId);
			if (lStoreFront.Name.Equals("BoostIAP"))
			{
				// Finds the tile by the "BoostIAP_{id}" name that _CreateTile gave it on the
				// Boosts tab.
				Transform t = m_storeGrid.transform.Find(string.Format("BoostIAP_{0}", lItem.ItemId));
				if(t != null)
				{
					StoreItemTile itempanel = t.GetComponent<StoreItemTile>();
					// A non-consumable item cannot be bought again, so its buy button is hidden.
					if(itempanel.StoreItem.Consumable == false)
					{
						itempanel.SetBuyButtonVisible(false);
					}

					if (lItem.Name != "DoubleCoins")
					{
						//Unlock the next pack in the storefront
						int lPos = SingletonMonoBehaviour<StoreManager>.Instance.FindItemIndex("BoostIAP", lItem.ItemId);
						// Moves to the next item in the store front; buying the item at index 2
						// brings in the item at index 3 if it exists and is enabled.
						lPos++;
						if (lPos < lStoreFront.Items.Length)
						{
							if (lStoreFront.Items[lPos].ItemEnabled == true)
							{
								// From here on lItem means the next pack, so the metric event and
								// the new tile name both refer to it.
								lItem = lStoreFront.Items[lPos];
								
								string lCategory = "Economy";
								string lEvent = "Unlocked IAP pack";
								Dictionary<string, object> lParams = new Dictionary<string, object>();
								lParams.Add("Pack Name", lItem.Name);
								lParams.Add("Pack ID", lItem.ItemId.ToString());
								MetricsManager.LogEvent(lCategory, lEvent, lParams);
								
								itempanel.Init(lItem, lStoreFront.Name);
								
								//Update the object name to reflect the new item id
								t.name = string.Format("BoostIAP_{0}", lItem.ItemId);
								return;
							}
						}
						// Reached when no enabled next pack exists, so the tile stays but can no
						// longer be bought.
						itempanel.SetBuyButtonVisible(false);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// With a prefab, clones and attaches a new tile; without one, reuses an existing grid child
	/// found by name. Items are named by formatting lNamePrefix with the ItemId; a null item uses
	/// itemName. Returns null if nothing is found.
	/// </summary>
	StoreItemTile _CreateTile(GameObject lPrefab, StoreItem lStoreItem, string itemName, string lNamePrefix)
	{
		GameObject lStoreItemGO = null;
		Transform lStoreItemTransform = null;
		
		if (lPrefab != null)
		{
			lStoreItemGO = (GameObject)Instantiate(lPrefab);
			UIUtil.SetLayerRecursive(lStoreItemGO, m_storeGrid.transform.gameObject.layer);
			if (lStoreItem != null)
			{
				lStoreItemGO.name = string.Format(lNamePrefix, lStoreItem.ItemId);
			}
			else
			{
				lStoreItemGO.name = itemName;
			}
			lStoreItemTransform = lStoreItemGO.transform;
			
			Generic.ObjectAttach(lStoreItemTransform, m_storeGrid.transform);
		}
		else
		{
			if (lStoreItem != null)
			{
				// Transform.Find by a plain name only searches direct children of the grid.
				lStoreItemTransform = m_storeGrid.transform.Find(string.Format(lNamePrefix, lStoreItem.ItemId));
			}
			else
			{
				lStoreItemTransform = m_storeGrid.transform.Find(itemName);
			}
			
			if (lStoreItemTransform != null)
			{
				lStoreItemGO = lStoreItemTransform.gameObject;
			}
		}
		
		if (lStoreItemGO != null)
		{
			lStoreItemGO.SetActive(true);
			// Returns null if the object carries no StoreItemTile component.
			return lStoreItemGO.GetComponent<StoreItemTile>();
		}
		return null;
	}
	
	/// <summary>
	/// Reads the mapping as source and target pairs; "Coins_1" becomes "coins_stack", and names
	/// with no match come back unchanged. The loop does not stop at a match, so a later pair whose
	/// source equals the new value would remap it again.
	/// </summary>
	public static string RemapIAP(string lIAP)
	{
		for (int i = 0; i < iapMapping.Length; i+=2)
		{
			if (lIAP == iapMapping[i+0])
			{
				lIAP = iapMapping[i+1];
			}
		}
		return lIAP;
	}
}

/*
 * Shows the current daily event on a goals page. OnEnable reads the event from the daily event
 * manager and either shows a weekday title with the no-event group, or calls SetData. SetData
 * picks an image layout by event type, fills the title, body and image, and stores a showMeFunc
 * closure for the action button. Textures loaded from Resources are recorded and unloaded on
 * disable only if the main menu screen was active at enable time. Update keeps the time-left label
 * current, and dismissing or disabling marks the event's bulletin as seen. OnEventExpired and
 * OnEventBegan rebuild the page while it is visible.
 */
using DailyEventBulletins = EvneDor.MiderelTrollRace2.DailyEventBulletins;
using EvneDor.Store.Core;
using UnityEngine;


public class DailyEventPage : MonoBehaviour {
	[Header("~ Setup Common Assets ~")]
	public UILabel showMeLabel;
	public UILabel titleText;
	public UILabel descriptionLabel;
	public UILabel timeLabel;
	[Header("~ Image Layouts ~")]
	public DailyEventLayouts.DefaultLayout layoutRootSprite;
	public DailyEventLayouts.DefaultLayout layoutRootTexture;
	public DailyEventLayouts.ItemDiscountsLayout layoutRootMultiSprite;
	public DailyEventLayouts.ItemDiscountsLayout layoutRootMultiTexture;
	[Header("~ Extras ~")]
	public GameObject discountStar;
	public UILabel discountLabel;
	public GameObject noEventGroup;
	public GameObject eventGroup;
	/// <summary>
	/// Indexed by (int)DayOfWeek, so the order must start at Sunday to match System.DayOfWeek
	/// values 0 to 6.
	/// </summary>
	[HideInInspector] public string[] kDayOfWeekLocaliseId = {
		"DayOfWeek_Sunday",
		"DayOfWeek_Monday",
		"DayOfWeek_Tuesday",
		"DayOfWeek_Wednesday",
		"DayOfWeek_Thursday",
		"DayOfWeek_Friday",
		"DayOfWeek_Saturday",
		};
	public Texture footballTexture;
	DailyEvent eventData;
	System.Action showMeFunc;
	/// <summary>
	/// Captured on enable so the unload decision on disable matches the screen state at the time
	/// the textures were loaded.
	/// </summary>
	bool unloadTextures;
	/// <summary>
	/// Every texture successfully returned by LoadTexture is recorded here for UnloadTextures.
	/// </summary>
	System.Collections.Generic.List<Texture2D> loadedTextures = new System.Collections.Generic.List<Texture2D>();

	void OnEnable() {
		unloadTextures = UISingletonScreen<MainMenuScreen>.Instance.IsScreenActive;
		if (SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent == null) {
			eventGroup.SetActive(false);
			noEventGroup.SetActive(true);
			// With no event, the title is today's local weekday name.
			titleText.text = Localise(kDayOfWeekLocaliseId[(int) System.DateTime.Now.DayOfWeek]);
		} else {
			eventGroup.SetActive(true);
			noEventGroup.SetActive(false);
			SetData(SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent);
		}
	}


	void OnDisable() {
		if (unloadTextures) {
			UnloadTextures();
		}
		// Closing the page after an event was shown counts as seeing its bulletin.
		if (eventData != null) {
			SingletonMonoBehaviour<DailyEventManager>.Instance.MarkBulletinAsSeen(eventData.bulletin);
		}
		// All four layouts are reset on close so images and values from this event do not carry
		// over to the next show.
		layoutRootSprite.ResetValues();
		layoutRootTexture.ResetValues();
		layoutRootMultiSprite.ResetValues();
		layoutRootMultiTexture.ResetValues();
	}


	public void OnEventExpired() {
		// Re-running OnEnable rebuilds the page for the new event state. While the page is hidden,
		// the next real enable does this anyway.
		if (gameObject.activeInHierarchy) OnEnable();
	}

	public void OnEventBegan() {
		if (gameObject.activeInHierarchy) OnEnable();
	}

	string Localise(string id) {
		return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(id);
	}

	void UnloadTextures() {
		for (int i = 0, len = loadedTextures.Count; i < len; i++) {
			// Each recorded texture is unloaded, then Resources.UnloadUnusedAssets sweeps anything
			// no longer referenced.
			Resources.UnloadAsset(loadedTextures[i]);
		}
		Resources.UnloadUnusedAssets();
	}

	Texture2D LoadTexture(string pPath) {
		Texture2D texture = Resources.Load<Texture2D>(pPath);
		// A failed load is logged and null is returned, leaving the target texture empty. Only
		// successful loads are recorded.
		if (texture == null) {
			Debug.LogError("[DailyEvent] Could not load texture at: " + pPath);
		} else {
			loadedTextures.Add(texture);
		}
		return texture;
	}

	/// <summary>
	/// Every layout and the discount star start hidden and showMeFunc is cleared, so only the case
	/// matching the event type turns its own parts back on. An unknown type, or a discount bulletin
	/// that is rejected, leaves all images hidden.
	/// </summary>
	void SetData(DailyEvent pEventData) {
		eventData = pEventData;
		showMeFunc = null;
		discountStar.SetActive(false);
		layoutRootSprite.gameObject.SetActive(false);
		layoutRootTexture.gameObject.SetActive(false);
		layoutRootMultiSprite.gameObject.SetActive(false);
		layoutRootMultiTexture.gameObject.SetActive(false);
		layoutRootMultiTexture.ResetValues();
		layoutRootMultiSprite.ResetValues();
		if (eventData != null) {
			StoreItem showMeItem = null;

			showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());

			switch (pEventData.type) {
			case eDailyEventType.CharacterBonus:
				var bulletin = pEventData.bulletin as DailyEventBulletins.DailyEventCharacterBonus;
				// The bulletin's character index selects the localised title, the display name,
				// and the thumbnail path built from that character's folder and asset names.
				titleText.text = Localise(string.Format("DailyEvent_CharacterBonus_Title_{0}", bulletin.character));
				string characterName = Localise(string.Format("CharacterName{0}", bulletin.character));
				string characterAssetName = string.Format("{0}Character", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterAssetNames[bulletin.character]);
				descriptionLabel.text = string.Format(Localise("DailyEvent_CharacterBonus_Body"), characterName);
				layoutRootTexture.bodyTexture.mainTexture = LoadTexture(string.Format("Characters/{0}/Thumbnails/{1}_No_Headgear", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames[bulletin.character], characterAssetName));
				layoutRootTexture.gameObject.SetActive(true);
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());

				// Show Me forces the bulletin's character on the main menu and then closes the
				// goals menu.
				showMeFunc = () => {
					UISingletonScreen<MainMenuScreen>.Instance.Character_Force(bulletin.character);
					UISingletonScreen<MultiChildMenu<GoalsMenu>>.Instance.HideMenu();
				};
				break;

			case eDailyEventType.FootballCoinBonus:
				var bulletin_b = (DailyEventBulletins.DailyEventFootballBonus) pEventData.bulletin;
				titleText.text = Localise("DailyEvent_FootballCoins_Title");
				descriptionLabel.text = Localise("DailyEvent_FootballCoins_Body");
				layoutRootTexture.gameObject.SetActive(true);
				// This case uses the inspector-assigned texture, so nothing is added to
				// loadedTextures.
				layoutRootTexture.bodyTexture.mainTexture = footballTexture;
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Okay.ToString());
				showMeFunc = () => {
					UISingletonScreen<MultiChildMenu<GoalsMenu>>.Instance.HideMenu();
				};
				break;

			case eDailyEventType.ItemTrial:
				var itemTrialBulletin = (DailyEventBulletins.DailyEventItemTrial) pEventData.bulletin;
				// The first hinted item that the current character can wear drives the text, the
				// image and the Show Me target.
				showMeItem = PickStoreItemForCurrentCharacter(itemTrialBulletin.itemIdHints);
				titleText.text = Localise("DailyEvent_ItemTrial_Title");
				descriptionLabel.text = string.Format(Localise("DailyEvent_ItemTrial_Body"), Localise(showMeItem.GetLocaleId()));
				layoutRootTexture.bodyTexture.mainTexture = LoadTexture(GetClothingTexturePath(showMeItem));
				layoutRootTexture.gameObject.SetActive(true);
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				showMeFunc = () => {
					ShowItem(showMeItem);
				};
				break;

			case eDailyEventType.ItemDiscount:
				var itemDiscountBulletin = (DailyEventBulletins.DailyEventItemDiscount) pEventData.bulletin;
				// Exactly one preselected item set holding at least one item is expected. An empty
				// set list or an empty first set logs and breaks with every layout hidden; extra
				// sets only log, and the first set is used.
				if (itemDiscountBulletin.itemSets.Length == 0) {
					Debug.LogError("[DailyEvent] Expected bulletin to be ignored if there are no valid item sets to be discounted");
					break;
				}
				if (itemDiscountBulletin.itemSets.Length > 1) {
					Debug.LogError("[DailyEvent] Expected bulletin to have been processed before this and only one item set been selected. Instead found " + itemDiscountBulletin.itemSets.Length);
				}
				if (itemDiscountBulletin.itemSets[0].itemIds.Length == 0) {
					Debug.LogError("[DailyEvent] Expected bulletin to have been processed before this and an item set been selected with at least one valid item");
					break;
				}
				var itemSet = itemDiscountBulletin.itemSets[0];
				titleText.text = Localise("DailyEvent_ItemDiscounts_Title");
				if (itemSet.itemIds.Length == 1) {
					descriptionLabel.text = Localise("DailyEvent_ItemDiscounts_Body_Singular");
				} else {
					descriptionLabel.text = string.Format(Localise("DailyEvent_ItemDiscounts_Body_Plural"), itemSet.itemIds.Length);
				}
				showMeItem = null;
				int itemsSet = 0;
				float maximumDiscount = 0;
				// First pass: unowned items fill the multi-texture slots in order until the slots
				// run out. The first unowned item becomes the Show Me target, and the largest coin
				// or gem discount among these items is kept.
				for (int i = 0; i < itemSet.itemIds.Length; ++i) {
					StoreItem storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(itemSet.itemIds[i]);
					if (storeItem == null) {
						Debug.LogError("[DailyEvent] Expected unknown items to have been caught during event processing");
						continue;
					}
					if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(storeItem.ItemId)) continue;
					if (showMeItem == null) showMeItem = storeItem;
					maximumDiscount = Mathf.Max(maximumDiscount, storeItem.coinDiscount, storeItem.gemDiscount);
					if (itemsSet < layoutRootMultiTexture.layoutTextures.Length) {
						layoutRootMultiTexture.layoutTextures[itemsSet++].mainTexture = LoadTexture(GetClothingTexturePath(storeItem));
					}
				}
				// Fallback when every item is owned or unknown: slots are filled from all found
				// items, stopping once the slots are full.
				if (itemsSet == 0) {
					// just show random items if their are no unowned items (eg. skins)
					for (int i = 0; i < itemSet.itemIds.Length; ++i) {
						StoreItem storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(itemSet.itemIds[i]);
						if (storeItem == null) {
							Debug.LogError("[DailyEvent] Expected unknown items to have been caught during event processing");
							continue;
						}
						if (showMeItem == null) showMeItem = storeItem;
						layoutRootMultiTexture.layoutTextures[itemsSet++].mainTexture = LoadTexture(GetClothingTexturePath(storeItem));
						maximumDiscount = Mathf.Max(maximumDiscount, storeItem.coinDiscount, storeItem.gemDiscount);
						if (itemsSet >= layoutRootMultiTexture.layoutTextures.Length) break;
					}
				}
				// The discount is a fraction, so 0.25 becomes 25 in the offer text.
				int maximumDiscountPercent = Mathf.RoundToInt(100.0f * maximumDiscount);
				discountLabel.text = string.Format(Localise("DailyEvent_ItemDiscounts_OfferText"), maximumDiscountPercent);
				discountStar.SetActive(true);
				layoutRootMultiTexture.gameObject.SetActive(true);
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				// If neither pass found an item, showMeFunc stays null and the button only
				// dismisses.
				if (showMeItem != null) {
					showMeFunc = () => {
						ShowItem(showMeItem);
					};
				}
				break;

			case eDailyEventType.MysteryBoxBonus:
				var mysteryBox = (DailyEventBulletins.DailyEventMysteryBoxBonus) pEventData.bulletin;
				titleText.text = Localise("DailyEvent_Jackpot_Title");
				descriptionLabel.text = Localise("DailyEvent_Jackpot_Body");
				layoutRootMultiSprite.gameObject.SetActive(true);
				// layoutRootMultiSprite needs at least four sprites here: one vault icon followed
				// by three earn icons.
				SingletonMonoBehaviour<UI>.Instance.SetSprite(layoutRootMultiSprite.layoutSprites[0], "Icon_coins_vault");
				SingletonMonoBehaviour<UI>.Instance.SetSprite(layoutRootMultiSprite.layoutSprites[1], "Icon_Graphic_Earn");
				SingletonMonoBehaviour<UI>.Instance.SetSprite(layoutRootMultiSprite.layoutSprites[2], "Icon_Graphic_Earn");
				SingletonMonoBehaviour<UI>.Instance.SetSprite(layoutRootMultiSprite.layoutSprites[3], "Icon_Graphic_Earn");
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				// Show Me closes the goals menu, opens the shop and scrolls it to the mystery box.
				showMeFunc = () => {
					UISingletonScreen<MultiChildMenu<GoalsMenu>>.Instance.HideMenu();
					ShopBaseSingleton<ShopPage>.Instance.ShowMenu();
					ShopBaseSingleton<ShopPage>.Instance.SpringToMysteryBox();
				};
				break;

			case eDailyEventType.TemporaryItem:
				var tempItem = (DailyEventBulletins.DailyEventTemporaryItem) pEventData.bulletin;
				showMeItem = PickStoreItemForCurrentCharacter(tempItem.itemIds);
				// For a temporary item, the item's own localised name serves as the title.
				titleText.text = Localise(showMeItem.GetLocaleId());
				descriptionLabel.text = string.Format(Localise("DailyEvent_TemporaryItem_Body"), Localise(showMeItem.GetLocaleId()));
				layoutRootTexture.bodyTexture.mainTexture = LoadTexture(GetClothingTexturePath(showMeItem));
				layoutRootTexture.gameObject.SetActive(true);
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				showMeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyEvent_ShowMe.ToString());
				showMeFunc = () => {
					ShowItem(showMeItem);
				};
				break;

			default:
				Debug.LogError("[DailyEvent] Unsupported event type:" + eventData.type.ToString());
				break;
			}

			// After any case, including the default and the early breaks, the event's weekday is
			// appended to the title. The time label is then refreshed at once, so it is correct
			// before the first Update.
			titleText.text += " " + Localise(kDayOfWeekLocaliseId[(int) pEventData.dayOfWeek]);
			UpdateTime();
		}
	}

	/// <summary>
	/// Returns the first item whose character check passes for the current character name. If none
	/// passes it throws instead of returning null, so callers can use the result directly.
	/// </summary>
	StoreItem PickStoreItemForCurrentCharacter(int[] itemIds) {
		for (int i = 0; i < itemIds.Length; i++) {
			var storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(itemIds[i]);
			if (storeItem.CheckCharacter(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName)) {
				return storeItem;
			}
		}
		throw new System.Exception("[DailyEvent] Expected Item Trial with no items compatible for client's available characters to be caught before here");
	}

	/// <summary>
	/// With the default of -1, a character is picked at random from the item's characters; Unity's
	/// integer Random.Range excludes the upper bound. Repeated calls may therefore return different
	/// paths, and the item must list at least one character.
	/// </summary>
	public string GetClothingTexturePath(StoreItem pItem, int pCharacter = -1) {
		eAvatar[] characters = pItem.GetCharacters();
		if (pCharacter == -1) {
			pCharacter = (int) characters[Random.Range(0, characters.Length)];
		}

		return pItem.GetClothingItemTexturePath(pCharacter);
	}

	void UpdateTime() {
		// Time left is measured against FuzzNetTime.UtcNow, shortened by one second, then clamped
		// at zero. For example, 90 seconds to expiry displays as 89 seconds, and a past expiry
		// displays as zero.
		System.TimeSpan timeLeft = eventData.expiryTime - FuzzNetTime.UtcNow;
		timeLeft -= new System.TimeSpan(0, 0, 0, 1, 0);
		if (timeLeft.TotalSeconds < 0) timeLeft = new System.TimeSpan(0);
		timeLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TimeLeft.ToString()) + " " + TimespanExtension.ToReadableString(timeLeft);
	}

	void Update() {
		// Runs only once SetData has stored an event.
		if (eventData != null) UpdateTime();
	}

	public void OnDismissed() {
		SingletonMonoBehaviour<DailyEventManager>.Instance.MarkBulletinAsSeen(eventData.bulletin);
	}

	/// <summary>
	/// The action button marks the bulletin as seen, then runs whatever action the current event
	/// case stored, if any.
	/// </summary>
	public void OnShowMore() {
		OnDismissed();
		if (showMeFunc != null) showMeFunc();
	}
	void ShowItem(StoreItem item) {
		var characters = item.GetCharacters();
		if (characters.Length > 0) {
			// The character is switched only when the current character index is not among the
			// item's characters; the first listed character is then chosen.
			if (System.Array.FindIndex(characters, c => (int) c == SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex) == -1) {
				UISingletonScreen<MainMenuScreen>.Instance.Character_Force((int) characters[0]);
			}
		} else {
			Debug.LogError("[DailyEventPage] Did not expect a storeitem with no valida characters. ItemId:" + item.ItemId);
		}
		// After the character is settled, the goals menu closes and the character screen opens
		// with a preview of the item.
		UISingletonScreen<MultiChildMenu<GoalsMenu>>.Instance.HideMenu();
		UISingletonScreen<Character>.Instance.ShowMenu();
		UISingletonScreen<Character>.Instance.Screen_PreviewItem(item);
	}
}

/*
 * Drives the character customisation screen, where the player spins three item wheels
 * (skateboards, gear and headgear) for the current character, previews the centred item on the
 * character model, and buys, upgrades and equips it. ShowMenu and Init show the panels, and one
 * frame later SetupRadialMenus fills each wheel from the store front and centres the saved or
 * previewed item. Centring a wheel item fires an OnCenter callback that swaps the model's item,
 * saves it as equipped when it is owned or free, and rebuilds that category's info window.
 * DisplayInfoWindow toggles the info windows and closes any other one before opening a new one;
 * m_OpenInforWindow names the open window and m_LastWindow holds the method that closes it. Buy
 * and upgrade callbacks go through the store's Purchase, log metrics, then force a rebuild by
 * clearing the matching m_Previous* item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvneDor;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using BrivaRo.Metrics;
using UnityEngine;
using Random = UnityEngine.Random;

public class Character : UISingletonScreen<Character>
{
	/// <summary>
	/// The numeric values double as indices into m_ItemGrids, m_ItemPenels and m_SubCameraPosition:
	/// Skateboard is 0, Gear 1 and Headgear 2. None (3) is never used as an index; ChangeCamera
	/// sends it to the default camera position instead. Screen_PreviewItem parses store front names
	/// into this enum, so those names must match a member, ignoring case.
	/// </summary>
	private enum eCustomisationPanels
	{
		Skateboard,
		Gear,
		Headgear,
		None
	}

	public UIPanel m_ButtonsScreen;

	public TweenPosition m_ButtonTweenTop;

	public TweenPosition m_ButtonTweenRight;

	public TweenPosition m_ButtonTweenBottom;

	public Vector2 m_FocalPosition = Vector2.zero;

	/// <summary>
	/// One grid per panel, indexed by eCustomisationPanels. HideMenu clears all three, and
	/// SpinToTutorialHat reaches the headgear grid as index 2.
	/// </summary>
	public Transform[] m_ItemGrids;

	/// <summary>
	/// Cell prefab cloned into the grid at the same index.
	/// </summary>
	public GameObject[] m_ItemPenels;

	public float m_FocalScale;

	public float m_FocalRotation;

	public Animation m_GrindRailPower;

	/// <summary>
	/// Camera targets indexed by eCustomisationPanels, used by ChangeCamera when an info window
	/// opens.
	/// </summary>
	public Transform[] m_SubCameraPosition;

	/// <summary>
	/// Sticker tint by item state: index 0 when the item is not owned, 1 when it is owned, and 2
	/// when every upgrade the window checks is owned too.
	/// </summary>
	public Color[] m_StickerColorList;

	public UISprite m_Sticker_Gear;

	public UISprite m_Sticker_Headgear;

	public UISprite m_Sticker_Skateboard;

	public TweenPosition m_Headgear_ToolTip;

	public TweenPosition m_Gear_ToolTip;

	/// <summary>
	/// Each m_Previous* item is compared with == against its m_Current* item in the
	/// *_InfoWindowContent methods. When they match and the window is already active, the rebuild
	/// is skipped, so code that must force a rebuild sets the previous item to null first.
	/// </summary>
	private StoreItem m_PreviousSkateboardItem;

	private StoreItem m_CurrentSkateboardItem;

	private StoreItem m_PreviousOutfitItem;

	private StoreItem m_CurrentOutfitItem;

	private StoreItem m_PreviousAccessoryItem;

	private StoreItem m_CurrentAccessoryItem;

	/// <summary>
	/// The m_Current*Upgrade fields hold the upgrade the buy button is wired to. They are set to
	/// null once nothing is left to buy, and a null value makes the upgrade buy callbacks do
	/// nothing.
	/// </summary>
	private StoreItem m_CurrentSkateboardUpgrade;

	private StoreItem m_CurrentOutfitUpgrade;

	private StoreItem m_CurrentAccessoryUpgrade;

	/// <summary>
	/// The centred wheel cell for each category. A buy callback copies one of these into
	/// m_ThumbnailTransform so Purchase can clear that cell's lock, discount and daily-event
	/// markers.
	/// </summary>
	private Transform m_ThumbnailTransformSkateboard;

	private Transform m_ThumbnailTransformOutfit;

	private Transform m_ThumbnailTransformAccessory;

	private Transform m_ThumbnailTransform;

	private eCustomisationPanels m_CurrentScreenType = eCustomisationPanels.None;

	/// <summary>
	/// Set by Screen_PreviewItem so that SetupRadialMenu centres m_ItemOverride instead of the
	/// saved item for one category. Init resets both fields.
	/// </summary>
	private eCustomisationPanels m_ItemOverrideType = eCustomisationPanels.None;

	private string m_ItemOverride = "";

	/// <summary>
	/// True while the skateboard info window is open. It gates the board switch clip on centring
	/// and the trail attach in DoSkateboardUpgrade.
	/// </summary>
	private bool m_SkateboardInfoWindowOpen;

	/// <summary>
	/// The idle clip that PlayActionAnimation requires to be playing and then re-queues. It
	/// switches between FrontEnd and BoardCycle as the skateboard window closes and opens.
	/// </summary>
	private string m_DefaultIdle = "FrontEnd";

	private const string m_OutfitCatagory = "Gear";

	private const string m_AccessoryCatagory = "Headgear";

	private const string m_SkateboardCatagory = "Skateboard";

	/// <summary>
	/// Sprite names indexed by (int)eOutfitPower. OutfitPowerGraphic reads the slot for
	/// m_PowerType, so the order must follow that enum; slots holding an empty string give no icon
	/// name.
	/// </summary>
	private string[] m_OutfitPowerNames = new string[12]
	{
		string.Empty,
		"Icon_Graphic_Magnet",
		"Icon_Graphic_DoubleJump",
		"Icon_Graphic_ScoreMultiplier",
		"Icon_Graphic_CoinMultiplier",
		"Icon_Graphic_Rocket",
		"Icon_Graphic_Skateboard",
		"Icon_Graphic_Grind",
		string.Empty,
		"Icon_Graphic_100m",
		"Icon_Graphic_Jump",
		string.Empty
	};

	/// <summary>
	/// Panel name of the open info window, or empty when none is open. DisplayInfoWindow toggles
	/// it, and HideMenu sets it to null.
	/// </summary>
	private string m_OpenInforWindow = "";

	/// <summary>
	/// This order is the upgrade slot order: slot i of the gear window shows the item in category
	/// m_OutfitCatagorys[i], and the gear tooltip indexes this array by the pressed slot number.
	/// </summary>
	private string[] m_OutfitCatagorys = new string[3] { "Feet", "Legs", "Torso" };

	/// <summary>
	/// Next supplies clip names from these bags, for board switches on centring and for the
	/// periodic twitch.
	/// </summary>
	private ShuffleBag<string> m_SkateboardSwitchAnimations = new ShuffleBag<string>("BoardSwitch01", "BoardSwitch02");

	private ShuffleBag<string> m_SkateboardTwitchAnimations = new ShuffleBag<string>("BoardTwitch01", "BoardTwitch02", "BoardTwitch01", "BoardTwitch02");

	/// <summary>
	/// The looping pickup effect shown for a skateboard power preview. SetParticleSystem stops the
	/// previous effect, and DisableParticleSystem clears it three seconds after it starts.
	/// </summary>
	private ParticleSystem m_activeParticleSystem;

	/// <summary>
	/// The running carpet speed coroutine. It is kept so that a new ramp can stop the old one
	/// first, since both ramps write the same speed and pCurrrentCarpetTime.
	/// </summary>
	private Coroutine pCarpetAnimation;

	[SerializeField]
	private const float pCarpetSpeed = 1.5f;

	[SerializeField]
	private const float pCarpetTransitionTime = 1f;

	/// <summary>
	/// Ramp progress from 0 to about 1, shared by _CarpetSpeedUp and _CarpetSpeedDown, so a
	/// slow-down starts from wherever the speed-up reached.
	/// </summary>
	private float pCurrrentCarpetTime;

	/// <summary>
	/// The info-window method that opened the current window. Calling it again closes that window,
	/// and CLoseLastWindow relies on this.
	/// </summary>
	private InfoWindow m_LastWindow;

	/// <summary>
	/// Window method run by ShowMenu_InvokeNextFrame. It defaults to the skateboard button.
	/// </summary>
	private InfoWindow m_StartWindow;

	/// <summary>
	/// Upgrade slot whose tooltip is shown or pending, or -1 for none.
	/// </summary>
	private int m_TooltipIndex = -1;

	private bool m_TooltipStatus;

	private Vector3 m_TooltipPosition;

	private TweenPosition m_TooltipGO;

	/// <summary>
	/// True while the tutorial step panel is raised by 50 depth, so the tick methods lower it only
	/// once.
	/// </summary>
	private bool m_TutorialPush;

	protected override string m_ScreenName => "CharacterHeader";

	private delegate void InfoWindow();

	/// <summary>
	/// Resets every FFWindow child, inactive ones included, shows the panels through Init and
	/// points the start window at the skateboard button. The wheels themselves are built a frame
	/// later in ShowMenu_InvokeNextFrame. Because this method resets m_StartWindow and Init clears
	/// the preview override, Screen_PreviewItem only takes effect when it is called after ShowMenu
	/// and before the next-frame call.
	/// </summary>
	public override void ShowMenu()
	{
		m_StartWindow = NavButton_Bottom;
		FFWindow[] componentsInChildren = gameObject.GetComponentsInChildren<FFWindow>(true);
		foreach (FFWindow window in componentsInChildren)
		{
			window.ResetToStart();
		}
		Init();
		base.ShowMenu();
	}

	/// <summary>
	/// Builds the three wheels for the current character, then runs the start window method, which
	/// slides in that category's panel and opens its info window.
	/// </summary>
	public override void ShowMenu_InvokeNextFrame()
	{
		ShowNavigationButton();
		SetupRadialMenus(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName);
		if (m_StartWindow == null)
		{
			m_StartWindow = NavButton_Bottom;
		}
		m_StartWindow();
	}

	/// <summary>
	/// Closes the open info window through its own method first, so that method's close branch can
	/// reverse tweens and stop skateboard effects. Only then are the panels hidden, the wheel cells
	/// destroyed, the model and board refreshed by the character manager, and the carpet slowed
	/// down.
	/// </summary>
	public override void HideMenu()
	{
		CLoseLastWindow();
		base.HideMenu();
		DisplayPanel("CharacterScreenLeft", false);
		DisplayPanel("CharacterScreenRight", false);
		DisplayPanel("CharacterScreenTop", false);
		DisplayPanel("CharacterScreenBottom", false);
		HideNavigationButtons();
		Generic.DestroyChildren(m_ItemGrids[2]);
		Generic.DestroyChildren(m_ItemGrids[1]);
		Generic.DestroyChildren(m_ItemGrids[0]);
		if (!string.IsNullOrEmpty(m_OpenInforWindow))
		{
			DisplayPanel(m_OpenInforWindow, false);
			m_OpenInforWindow = null;
		}
		SingletonMonoBehaviour<CharacterManager>.Instance.RefreshCharacter();
		SingletonMonoBehaviour<CharacterManager>.Instance.RefreshSkateboard();
		_CarpetStop();
	}

	/// <summary>
	/// Redirects the next setup to a given store item. The item's store front name picks the
	/// category through Enum.Parse, which throws if the name matches no member, and the start
	/// window becomes that category's button. An item with no store front changes nothing.
	/// </summary>
	public void Screen_PreviewItem(StoreItem lItem)
	{
		StoreFront storeFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(lItem.ItemId);
		if (storeFront != null)
		{
			m_ItemOverrideType = (eCustomisationPanels)Enum.Parse(typeof(eCustomisationPanels), storeFront.Name, ignoreCase: true);
			m_ItemOverride = lItem.Name;
			switch (m_ItemOverrideType)
			{
			case eCustomisationPanels.Headgear:
				m_StartWindow = NavButton_Top;
				break;
			case eCustomisationPanels.Gear:
				m_StartWindow = NavButton_Right;
				break;
			case eCustomisationPanels.Skateboard:
				m_StartWindow = NavButton_Bottom;
				break;
			}
		}
	}

	/// <summary>
	/// Coroutine that waits lWait seconds, forces the main menu onto character lCharacterIndex and
	/// places that character at the intro position. It then plays the transition-in clip followed
	/// by the FrontEnd idle, and rebuilds the screen for the character's name taken from
	/// CharacterNames.
	/// </summary>
	private IEnumerator CharacterIn(float lWait, int lCharacterIndex)
	{
		yield return new WaitForSeconds(lWait);
		UISingletonScreen<MainMenuScreen>.Instance.Character_Force(lCharacterIndex);
		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position = UiInstance.m_IntroCharacterPosition.position;
		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.rotation = UiInstance.m_IntroCharacterPosition.rotation;
		SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("FrontEndTransitionIn");
		SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued("FrontEnd");
		Init();
		ShowNavigationButton();
		SetupRadialMenus(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames[lCharacterIndex]);
	}

	/// <summary>
	/// Always shows the left panel. The other three panels appear only when the store has loaded
	/// its store fronts; otherwise a localised error message is shown instead. Init also clears the
	/// preview override, the skateboard-open flag and the last window, so no state carries over
	/// from an earlier visit.
	/// </summary>
	private void Init()
	{
		DisplayPanel("CharacterScreenLeft");
		if (SingletonMonoBehaviour<StoreManager>.Instance.StoreFrontList == null)
		{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_NoStoreData.ToString()));
		}
		else
		{
			DisplayPanel("CharacterScreenRight");
			DisplayPanel("CharacterScreenTop");
			DisplayPanel("CharacterScreenBottom");
		}
		m_ItemOverrideType = eCustomisationPanels.None;
		m_ItemOverride = "";
		m_SkateboardInfoWindowOpen = false;
		m_LastWindow = null;
	}

	/// <summary>
	/// Fills the wheels in the order skateboard, gear, headgear, storing the item each wheel
	/// centres as that category's current item. Only the skateboard wheel uses a thumbnail path;
	/// the others load per-character clothing textures. Badges are then refreshed on every active
	/// child panel so they reflect the new cells.
	/// </summary>
	public void SetupRadialMenus(string lCharacterName)
	{
		m_CurrentSkateboardItem = SetupRadialMenu(eCustomisationPanels.Skateboard, "Outfit_{0}_Skateboard", "Skateboard", "Thumbnails/{0}", Skateboard_OnFinishCallback, Skateboard_OnCenterCallback, Skateboard_OnDoubleClick, Skateboard_OnDragCallback, lCharacterName);
		m_CurrentOutfitItem = SetupRadialMenu(eCustomisationPanels.Gear, "Outfit_{0}_Gear", "Gear", "", Outfit_OnFinishCallback, Outfit_OnCenterCallback, Outfit_OnDoubleClick, Outfit_OnDragCallback, lCharacterName);
		m_CurrentAccessoryItem = SetupRadialMenu(eCustomisationPanels.Headgear, "Outfit_{0}_Headgear", "Headgear", "", Accessory_OnFinishCallback, Accessory_OnCenterCallback, Accessory_OnDoubleClick, Accessory_OnDragCallback, lCharacterName);
		UIPanel[] componentsInChildren = GetComponentsInChildren<UIPanel>();
		foreach (UIPanel lPanel in componentsInChildren)
		{
			SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(lPanel);
		}
	}

	/// <summary>
	/// Picks the item to centre. The preview override wins when it targets this category; otherwise
	/// the saved setting named by lSettingsPrefix is used, e.g. "Outfit_{0}_Gear" for a character
	/// named X reads Outfit_X_Gear. The grid and prefab come from the arrays at index (int)lType,
	/// and the wrap's centre callbacks are wired only after the grid is filled.
	/// </summary>
	private StoreItem SetupRadialMenu(eCustomisationPanels lType, string lSettingsPrefix, string lCatagory, string lThumbnailPath, SpringPanel.OnFinished lOnFinishedCallback, UICenterOnChild.OnCenterCallback lOnCenterCallback, EventDelegate.Callback lOnDoubleTapCallback, UIScrollView.OnDragNotification lOnDragStartCallback, string lCharacterName)
	{
		string lSelectName = "";
		if (m_ItemOverrideType == lType && !string.IsNullOrEmpty(m_ItemOverride))
		{
			lSelectName = m_ItemOverride;
		}
		else
		{
			SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format(lSettingsPrefix, lCharacterName), out lSelectName);
		}
		StoreItem result = FillGrid(m_ItemGrids[(int)lType], SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(lCatagory), lCatagory, m_ItemPenels[(int)lType], lThumbnailPath, lCharacterName, lSelectName, lOnDoubleTapCallback, lOnDragStartCallback);
		m_ItemGrids[(int)lType].GetComponent<FFGridWrap>().CenterOnChildCallback(lOnFinishedCallback, lOnCenterCallback);
		return result;
	}

	/// <summary>
	/// Rebuilds lGrid from the store front. Each qualifying item gets a cell named
	/// "{category}_{ItemId}", which GetStoreItem later parses back. The method returns the item
	/// whose Name equals lSelectName, or null if no such item was added, and centres that item's
	/// cell after FFGridWrap.Init.
	/// </summary>
	public StoreItem FillGrid(Transform lGrid, StoreFront lStoreFront, string lCurrentCatagory, GameObject lItemPanel, string lThumbnailPath, string lCharacterName, string lSelectName, EventDelegate.Callback lOnDoubleTapCallback, UIScrollView.OnDragNotification lOnDragStartCallback)
	{
		GameObject gameObject = null;
		StoreItem lStoreItem;
		StoreItem storeItem = null;
		Transform transform;
		string lThumbnailPath2 = "";
		string text = "";
		Vector3 zero = Vector3.zero;
		Generic.DestroyChildren(lGrid);
		Transform transform2 = null;
		UITexture unityTexture = null;
		// Character index used to pick the per-character clothing texture when no thumbnail path
		// is given. It is -1 if the name is not in CharacterNames.
		int num = Array.IndexOf(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames, lCharacterName);
		FFGridWrap component = lGrid.GetComponent<FFGridWrap>();
		for (int i = 0; i < lStoreFront.Items.Length; i++)
		{
			lStoreItem = lStoreFront.Items[i];
			// Items are skipped when disabled, not for this character, hidden, or failing the
			// performance check. Upgrade items share the store front but carry a GenericUpgrade
			// reward with a non-zero level, so they are also left off the wheel and appear only as
			// upgrade slots.
			if (!lStoreItem.ItemEnabled || !lStoreItem.CheckCharacter(lCharacterName) || CharacterManager.CheckHidden(lStoreItem) || !lStoreItem.CheckPerformance() || GetUpgrade(lStoreItem) != 0)
			{
				continue;
			}
			gameObject = NGUITools.AddChild(lGrid.gameObject, lItemPanel);
			transform = gameObject.transform;
			gameObject.name = $"{lCurrentCatagory}_{lStoreItem.ItemId}";
			transform.localPosition = zero;
			BadgeComponent component2 = gameObject.GetComponent<BadgeComponent>();
			if (component2 != null)
			{
				component2.BadgeIdentifier = gameObject.name;
			}
			// A non-empty path is a format filled with the item name, e.g. "Thumbnails/{0}" and
			// item B7 give Thumbnails/B7. An empty path falls back to the item's clothing texture
			// for character index num.
			lThumbnailPath2 = ((!string.IsNullOrEmpty(lThumbnailPath)) ? string.Format(lThumbnailPath, lStoreItem.Name) : lStoreItem.GetClothingItemTexturePath(num));
			// The texture may sit on the cell root or on a child.
			unityTexture = transform.GetComponent<UITexture>();
			if (unityTexture == null)
			{
				unityTexture = transform.GetComponentInChildren<UITexture>();
			}
			unityTexture.mainTexture = (Resources.Load(lThumbnailPath2, typeof(Texture2D)) as Texture2D);
			PrepareOutfitItem(transform, lStoreItem, lCurrentCatagory, text == lStoreItem.Name);
			if (lSelectName == lStoreItem.Name)
			{
				transform2 = transform;
				storeItem = lStoreItem;
			}
			// Cells are laid out one itemSize apart along the scroll axis. With itemSize 100, the
			// third cell sits at 200 on y for vertical scrolling, or at 200 on x otherwise.
			if (component.ScrollView.movement == UIScrollView.Movement.Vertical)
			{
				zero.y += component.itemSize;
			}
			else
			{
				zero.x += component.itemSize;
			}
			if (lOnDoubleTapCallback != null)
			{
				// Each cell gets its own click trigger, which calls the category's double-tap
				// callback.
				gameObject.AddComponent<UIEventTrigger>().onClick.Add(new EventDelegate(lOnDoubleTapCallback));
			}
			component.ScrollView.onDragStarted = lOnDragStartCallback;
		}
		// Init runs only after every cell exists, so the wrap sees the full set before centring.
		component.Init();
		if (transform2 != null)
		{
			component.CenterOnChild(transform2);
		}
		return storeItem;
	}

	/// <summary>
	/// Turns on the cell markers: the lock sprite when the user has not bought the item and it has
	/// at least one cost, the daily-event sprite when the current event lists the item, and a
	/// percent-off label when the item is discounted. Each marker is optional on the prefab and is
	/// skipped if missing.
	/// </summary>
	private void PrepareOutfitItem(Transform lOutfitItem, StoreItem lStoreItem, string lCurrentCatagory, bool Selected)
	{
		lOutfitItem.gameObject.name = $"{lCurrentCatagory}_{lStoreItem.ItemId}";
		Transform transform = null;
		if (!SingletonMonoBehaviour<User>.Instance.CheckPurchase(lStoreItem.ItemId) && lStoreItem.Costs.Length != 0)
		{
			transform = lOutfitItem.Find("Sprite Locked");
			if (transform != null)
			{
				transform.gameObject.SetActive(value: true);
			}
		}
		if (SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent != null && SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent.IsDailyEventItem(lStoreItem.ItemId))
		{
			transform = lOutfitItem.Find("Sprite DailyEvent");
			if (transform != null)
			{
				transform.gameObject.SetActive(value: true);
			}
		}
		if (!lStoreItem.IsDiscounted)
		{
			return;
		}
		transform = lOutfitItem.Find("Label Discount");
		if (transform == null)
		{
			return;
		}
		UILabel component = transform.GetComponentsInChildren<UILabel>(includeInactive: true)[0];
		// A coin discount wins over a gem discount. Only fractions strictly between 0 and 1 are
		// shown, e.g. coinDiscount 0.25 gives 100 * 0.25 = 25 after rounding, formatted into the
		// localised percent-off text. A discounted item with neither fraction in range keeps the
		// label hidden.
		if (lStoreItem.coinDiscount > 0f && lStoreItem.coinDiscount < 1f)
		{
			component.gameObject.SetActive(value: true);
			float f = 100f * lStoreItem.coinDiscount;
			component.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.CharacterMenu_PercentageOff.ToString()), Mathf.RoundToInt(f));
		}
		else
		{
			if (!(lStoreItem.gemDiscount > 0f) || !(lStoreItem.gemDiscount < 1f))
			{
				return;
			}
			component.gameObject.SetActive(value: true);
			float f2 = 100f * lStoreItem.gemDiscount;
			component.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.CharacterMenu_PercentageOff.ToString()), Mathf.RoundToInt(f2));
		}
	}

	/// <summary>
	/// Returns the Level of the first GenericUpgrade among the rewards. It returns 0 when there are
	/// no rewards or none is a GenericUpgrade. FillGrid uses a non-zero level to keep upgrades off
	/// the wheels.
	/// </summary>
	private int GetUpgrade(StoreItem lItem)
	{
		if (lItem.Rewards == null || lItem.Rewards.Length == 0)
		{
			return 0;
		}
		for (int i = 0; i < lItem.Rewards.Length; i++)
		{
			if (lItem.Rewards[i] is GenericUpgrade genericUpgrade)
			{
				return genericUpgrade.Level;
			}
		}
		return 0;
	}

	/// <summary>
	/// Parks the three slide-in panel tweens at their start, then activates the button layer and
	/// plays the three nav button tweens forward. The right panel's tween sits one level deeper in
	/// the hierarchy than the top and bottom ones.
	/// </summary>
	public void ShowNavigationButton()
	{
		TweenPosition component = GetPanel("CharacterScreenTop").transform.GetChild(0).GetComponent<TweenPosition>();
		TweenPosition component2 = GetPanel("CharacterScreenRight").transform.GetChild(0).GetChild(0)
			.GetComponent<TweenPosition>();
		TweenPosition component3 = GetPanel("CharacterScreenBottom").transform.GetChild(0).GetComponent<TweenPosition>();
		SetTweenStartPause(component);
		SetTweenStartPause(component2);
		SetTweenStartPause(component3);
		m_ButtonsScreen.gameObject.SetActive(value: true);
		m_ButtonTweenTop.PlayForward();
		m_ButtonTweenRight.PlayForward();
		m_ButtonTweenBottom.PlayForward();
	}

	/// <summary>
	/// Parks both the button tweens and the panel tweens at their start before hiding the button
	/// layer, so the next show begins from a known position.
	/// </summary>
	public void HideNavigationButtons()
	{
		SetTweenStartPause(m_ButtonTweenTop);
		SetTweenStartPause(m_ButtonTweenRight);
		SetTweenStartPause(m_ButtonTweenBottom);
		TweenPosition component = GetPanel("CharacterScreenTop").transform.GetChild(0).GetComponent<TweenPosition>();
		TweenPosition component2 = GetPanel("CharacterScreenRight").transform.GetChild(0).GetChild(0)
			.GetComponent<TweenPosition>();
		TweenPosition component3 = GetPanel("CharacterScreenBottom").transform.GetChild(0).GetComponent<TweenPosition>();
		SetTweenStartPause(component);
		SetTweenStartPause(component2);
		SetTweenStartPause(component3);
		m_ButtonsScreen.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// PlayForward sets the direction, ResetToBeginning moves the tween to its start for that
	/// direction, and disabling stops it from advancing, which leaves it parked at the start. Null
	/// tweens are ignored.
	/// </summary>
	private void SetTweenStartPause(UITweener lTween)
	{
		if (lTween != null)
		{
			lTween.PlayForward();
			lTween.ResetToBeginning();
			lTween.enabled = false;
		}
	}

	/// <summary>
	/// Closes the previously open window, records Headgear as the shown category, hides this nav
	/// button and slides its panel in, then toggles the headgear info window. The tooltip flag is
	/// cleared and the tooltip tween parked, so a tooltip from another panel does not stay visible.
	/// </summary>
	public void NavButton_Top()
	{
		CLoseLastWindow();
		m_CurrentScreenType = eCustomisationPanels.Headgear;
		m_ButtonTweenTop.PlayReverse();
		GetPanel("CharacterScreenTop").transform.GetChild(0).GetComponent<TweenPosition>()
			.PlayForward();
		Accessory_InfoWindow();
		m_TooltipStatus = false;
		SetTweenStartPause(m_Headgear_ToolTip.GetComponentInChildren<TweenPosition>());
	}

	/// <summary>
	/// Gear counterpart of NavButton_Top. Here the panel tween sits one level deeper.
	/// </summary>
	public void NavButton_Right()
	{
		CLoseLastWindow();
		m_CurrentScreenType = eCustomisationPanels.Gear;
		m_ButtonTweenRight.PlayReverse();
		GetPanel("CharacterScreenRight").transform.GetChild(0).GetChild(0)
			.GetComponent<TweenPosition>()
			.PlayForward();
		Outfit_InfoWindow();
		m_TooltipStatus = false;
		SetTweenStartPause(m_Gear_ToolTip.GetComponentInChildren<TweenPosition>());
	}

	/// <summary>
	/// The skateboard panel has no tooltip, so only the close, slide and window steps apply.
	/// </summary>
	public void NavButton_Bottom()
	{
		CLoseLastWindow();
		m_CurrentScreenType = eCustomisationPanels.Skateboard;
		m_ButtonTweenBottom.PlayReverse();
		GetPanel("CharacterScreenBottom").transform.GetChild(0).GetComponent<TweenPosition>()
			.PlayForward();
		Skateboard_InfoWindow();
	}

	/// <summary>
	/// Invokes the last info-window method, which closes its window because DisplayInfoWindow sees
	/// that panel name already open. Nothing happens when no window is recorded or none is open.
	/// </summary>
	private void CLoseLastWindow()
	{
		if (m_LastWindow != null && !string.IsNullOrEmpty(m_OpenInforWindow))
		{
			m_LastWindow();
		}
	}

	/// <summary>
	/// Runs when the gear wheel settles on a cell. The old item is kept in m_PreviousOutfitItem so
	/// the content rebuild notices the change, and the model puts on the new item. Owned or free
	/// items are saved as equipped at once; other items are only previewed. The cell must carry a
	/// BadgeComponent, which gets an OnClick call.
	/// </summary>
	private void Outfit_OnCenterCallback(GameObject lGo)
	{
		m_PreviousOutfitItem = m_CurrentOutfitItem;
		m_CurrentOutfitItem = GetStoreItem(lGo.name, "Gear");
		m_ThumbnailTransformOutfit = lGo.transform;
		SingletonMonoBehaviour<CharacterManager>.Instance.RenderAvatar();
		SingletonMonoBehaviour<CharacterManager>.Instance.ChangeItem("Gear", m_CurrentOutfitItem.Name);
		Outfit_InfoWindowContent();
		if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_CurrentOutfitItem.ItemId) || m_CurrentOutfitItem.Costs.Length == 0)
		{
			Outfit_EquipCallback();
		}
		lGo.GetComponent<BadgeComponent>().OnClick();
	}

	private void Outfit_OnDoubleClick()
	{
	}

	private void Outfit_OnDragCallback()
	{
	}

	private void Outfit_OnFinishCallback()
	{
	}

	/// <summary>
	/// Toggles the gear window. On open it records itself as the last window, points the tooltip at
	/// the gear tooltip, builds the content and moves the camera. On close it hides any tooltip,
	/// brings the nav button back and slides the panel out.
	/// </summary>
	private void Outfit_InfoWindow()
	{
		if (DisplayInfoWindow("Outfit InfoWindow"))
		{
			m_LastWindow = Outfit_InfoWindow;
			m_TooltipGO = m_Gear_ToolTip;
			Outfit_InfoWindowContent();
			ChangeCamera(eCustomisationPanels.Gear);
		}
		else
		{
			CloseUpgradeDescription(lForce: true);
			m_ButtonTweenRight.PlayForward();
			GetPanel("CharacterScreenRight").transform.GetChild(0).GetChild(0)
				.GetComponent<TweenPosition>()
				.PlayReverse();
		}
	}

	/// <summary>
	/// Skips the rebuild when the window is active and the item is unchanged. Otherwise it walks
	/// the upgrade chain: the buy button first shows the outfit, and while everything so far is
	/// owned it moves on to each upgrade in Feet, Legs, Torso order. For example, with the outfit
	/// and its Feet upgrade owned but not Legs, the button ends up selling Legs, and flag stays
	/// false through Torso. The sticker moves from colour 0 to 1 once the outfit is owned, and to 2
	/// if flag survives the loop.
	/// </summary>
	private void Outfit_InfoWindowContent()
	{
		if (GetPanel("Outfit InfoWindow").gameObject.activeSelf && m_PreviousOutfitItem == m_CurrentOutfitItem)
		{
			return;
		}
		CloseUpgradeDescription(lForce: true);
		m_PreviousOutfitItem = m_CurrentOutfitItem;
		Transform transform = GetButton("ManagedButton GearBuyUpgrade").transform;
		ClearBuyPannels(transform.parent);
		// The localisation key is the item name without its "_Gear" suffix.
		GetLabel("ManagedLabel GearName").text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_CurrentOutfitItem.Name.Replace("_Gear", ""));
		bool flag = SetButtonDetails(transform, m_CurrentOutfitItem, Outfit_BuyCallback);
		SetButtonLable(transform, "BuyUpgradeLabel", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString()));
		if (flag)
		{
			m_Sticker_Gear.color = m_StickerColorList[1];
		}
		else
		{
			m_Sticker_Gear.color = m_StickerColorList[0];
		}
		Transform transform2 = GetPanel("Outfit InfoWindow").transform;
		for (int i = 0; i < m_OutfitCatagorys.Length; i++)
		{
			if (flag)
			{
				// Upgrade items are named "{outfit}_{category}" and stored under that category,
				// e.g. outfit X_Gear gives X_Gear_Legs in category Legs. A missing upgrade leaves
				// flag unchanged, so the chain moves on.
				m_CurrentOutfitUpgrade = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(m_OutfitCatagorys[i], $"{m_CurrentOutfitItem.Name}_{m_OutfitCatagorys[i]}");
				if (m_CurrentOutfitUpgrade != null)
				{
					flag = SetButtonDetails(transform, m_CurrentOutfitUpgrade, Outfit_UpgradeBuyCallback);
					SetButtonLable(transform, "BuyUpgradeLabel", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Upgrade.ToString()));
				}
			}
			// Every slot is redrawn whatever the chain state, so the owned markers stay accurate
			// for all three.
			DoOutfitUpgrade(transform2, i, m_CurrentOutfitItem.Name, m_OutfitCatagorys[i], flag, "Outfit");
		}
		// flag only survives when the outfit and every upgrade found are owned. The buy button is
		// then already hidden, and the fully-upgraded label takes its place.
		if (flag)
		{
			m_CurrentOutfitUpgrade = null;
			transform.parent.Find("FullyUpgraded").gameObject.SetActive(value: true);
			m_Sticker_Gear.color = m_StickerColorList[2];
		}
	}

	/// <summary>
	/// Stores the centred cell for Purchase to unmark, and passes this method to the store as the
	/// callback. Only when the store reports the purchase done does it log, save, force a content
	/// rebuild by clearing the previous item, equip, and play the purchase clip.
	/// </summary>
	public void Outfit_BuyCallback()
	{
		m_ThumbnailTransform = m_ThumbnailTransformOutfit;
		if (SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_CurrentOutfitItem, Outfit_BuyCallback))
		{
			Purchase(m_CurrentOutfitItem, "Gear", lUpgrade: false);
			m_PreviousOutfitItem = null;
			Outfit_InfoWindowContent();
			Outfit_EquipCallback();
			PlayActionAnimation("FrontEndPurchase");
		}
	}

	/// <summary>
	/// Free upgrades (no costs) skip the store call. A null upgrade means nothing is left to buy,
	/// so nothing happens. Upgrades are logged but not saved as the equipped item.
	/// </summary>
	public void Outfit_UpgradeBuyCallback()
	{
		if (!(m_CurrentOutfitUpgrade == null) && (m_CurrentOutfitUpgrade.Costs.Length == 0 || SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_CurrentOutfitUpgrade, Outfit_UpgradeBuyCallback)))
		{
			Purchase(m_CurrentOutfitUpgrade, "Gear", lUpgrade: true);
			m_PreviousOutfitItem = null;
			Outfit_InfoWindowContent();
			PlayActionAnimation("FrontEndPurchase");
		}
	}

	/// <summary>
	/// Saves the item as this character's gear and logs a Cosmetic_Equip metric that carries the
	/// item ID as text.
	/// </summary>
	public void Outfit_EquipCallback()
	{
		SingletonMonoBehaviour<User>.Instance.SetSetting($"Outfit_{SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName}_Gear", m_CurrentOutfitItem.Name);
		string eventGroupName = "Equips";
		string eventName = "Cosmetic_Equip";
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("Gear", m_CurrentOutfitItem.ItemId.ToString());
		MetricsManager.LogEvent(eventGroupName, eventName, dictionary);
	}

	/// <summary>
	/// Draws upgrade slot lIndex under lRoot, looking for it with and without an "Anchor/" prefix.
	/// Within lCatagory the item is looked up by three names in turn: "{outfit}_{category}", then
	/// "{outfit}_Upgrade{index}", then the outfit name itself. The name that matched also keys the
	/// power lookup. The slot is shown, and true returned, only when that power exists with a
	/// non-zero type; the green fill marks owned or free items. A missing slot returns false and
	/// changes nothing.
	/// </summary>
	private bool DoOutfitUpgrade(Transform lRoot, int lIndex, string lOutfitName, string lCatagory, bool lOwned, string lType)
	{
		string path = "Window/Upgrades/UpgradesWidget/Upgrade_" + lIndex;
		Transform transform = lRoot.Find(path);
		if (transform == null)
		{
			transform = lRoot.Find("Anchor/" + path);
		}
		if (transform != null)
		{
			path = $"{lOutfitName}_{lCatagory}";
			StoreItem storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(lCatagory, path);
			if (storeItem == null)
			{
				path = $"{lOutfitName}_Upgrade{lIndex}";
				storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(lCatagory, path);
				if (storeItem == null)
				{
					path = lOutfitName;
					storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(lCatagory, path);
				}
			}
			if (storeItem != null)
			{
				OutfitPowerManager.OutfitPower power = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetPower(path);
				if (power != null && power.m_PowerType != 0)
				{
					if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(storeItem.ItemId) || storeItem.Costs.Length == 0)
					{
						transform.Find("UpgradePoint_GreenFill").gameObject.SetActive(value: true);
					}
					else
					{
						transform.Find("UpgradePoint_GreenFill").gameObject.SetActive(value: false);
					}
					// Points powers show a flat bonus with no timer, e.g. value 50 reads +50. All
					// other powers read as a percentage, +50%, with the timer icon shown.
					if (power.m_PowerType == eOutfitPower.PointsDistance || power.m_PowerType == eOutfitPower.PointsDuckJump)
					{
						transform.Find("UpgradePoint_Timer").gameObject.SetActive(value: false);
						OutfitPowerGraphic(transform.Find("UpgradePoint_SpritePower"), power, $"+{power.m_Value}");
					}
					else
					{
						transform.Find("UpgradePoint_Timer").gameObject.SetActive(value: true);
						OutfitPowerGraphic(transform.Find("UpgradePoint_SpritePower"), power, $"+{power.m_Value}%");
					}
					transform.gameObject.SetActive(value: true);
					return true;
				}
			}
			transform.gameObject.SetActive(value: false);
		}
		return false;
	}

	/// <summary>
	/// Picks the power's sprite from m_OutfitPowerNames by its enum value, and writes lText into
	/// the amount label beside it.
	/// </summary>
	private void OutfitPowerGraphic(Transform lTransform, OutfitPowerManager.OutfitPower lOutfitPower, string lText)
	{
		UiInstance.SetSprite(lTransform.GetComponent<UISprite>(), m_OutfitPowerNames[(int)lOutfitPower.m_PowerType]);
		lTransform.parent.Find("UpgradePoint_AmountLabel").GetComponent<UILabel>().text = lText;
	}

	/// <summary>
	/// Unlike the gear wheel, this callback does not update the previous item;
	/// Skateboard_InfoWindowContent compares m_PreviousSkateboardItem against the new current item
	/// itself. The board switch clip plays only while the skateboard window is open. Owned or free
	/// boards are saved as equipped before the content is rebuilt.
	/// </summary>
	private void Skateboard_OnCenterCallback(GameObject lGo)
	{
		m_CurrentSkateboardItem = GetStoreItem(lGo.name, "Skateboard");
		m_ThumbnailTransformSkateboard = lGo.transform;
		SingletonMonoBehaviour<CharacterManager>.Instance.ChangeItem("Skateboard", m_CurrentSkateboardItem.Name);
		if (m_SkateboardInfoWindowOpen)
		{
			PlayActionAnimation(m_SkateboardSwitchAnimations.Next());
		}
		if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_CurrentSkateboardItem.ItemId) || m_CurrentSkateboardItem.Costs.Length == 0)
		{
			Skateboard_EquipCallback();
		}
		Skateboard_InfoWindowContent();
	}

	private void Skateboard_OnDoubleClick()
	{
	}

	private void Skateboard_OnDragCallback()
	{
	}

	/// <summary>
	/// Refreshes the bottom panel's badges once the wheel's spring movement ends.
	/// </summary>
	private void Skateboard_OnFinishCallback()
	{
		SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(GetPanel("CharacterScreenBottom"));
	}

	/// <summary>
	/// On open, clearing the previous item forces a full rebuild. The open flag is set before that
	/// rebuild so DoSkateboardUpgrade can attach an owned trail. Opening also starts the board idle
	/// and twitches, refreshes badges, moves the camera, and restarts the carpet speed-up from zero
	/// after stopping any running ramp. On close it returns the nav button and panel, plays the
	/// board-out clip back into FrontEnd, cancels twitches, slows the carpet, ends previews and
	/// removes any trail.
	/// </summary>
	private void Skateboard_InfoWindow()
	{
		if (DisplayInfoWindow("Skateboard InfoWindow"))
		{
			m_LastWindow = Skateboard_InfoWindow;
			m_PreviousSkateboardItem = null;
			m_SkateboardInfoWindowOpen = true;
			Skateboard_InfoWindowContent();
			InvokeSkateboardIn();
			SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(GetPanel("Skateboard InfoWindow"));
			ChangeCamera(eCustomisationPanels.Skateboard);
			pCurrrentCarpetTime = 0f;
			if (pCarpetAnimation != null)
			{
				StopCoroutine(pCarpetAnimation);
			}
			pCarpetAnimation = StartCoroutine(_CarpetSpeedUp());
		}
		else
		{
			m_ButtonTweenBottom.PlayForward();
			GetPanel("CharacterScreenBottom").transform.GetChild(0).GetComponent<TweenPosition>()
				.PlayReverse();
			m_DefaultIdle = "FrontEnd";
			SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("BoardTransitionOut");
			SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued(m_DefaultIdle);
			m_SkateboardInfoWindowOpen = false;
			CancelInvoke("Skateboard_Twitch");
			_CarpetStop();
			EndGrindPreview();
			EndTrailPreview();
			if (SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter != null)
			{
				SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter.Stop();
				SingletonMonoBehaviour<CharacterManager>.Instance.RemoveSkateboardTrail();
			}
		}
	}

	/// <summary>
	/// Switches the idle to BoardCycle, plays the board-in clip followed by that idle, and
	/// schedules the first twitch. The int overload of Random.Range excludes its maximum, so the
	/// delay is 3 or 4 seconds.
	/// </summary>
	public void InvokeSkateboardIn()
	{
		m_DefaultIdle = "BoardCycle";
		SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("BoardTransitionIn");
		SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued(m_DefaultIdle);
		Invoke("Skateboard_Twitch", Random.Range(3, 5));
	}

	/// <summary>
	/// Uses the same buy-then-upgrade chain as the gear window, over three slots named
	/// "{board}_Upgrade0" to "{board}_Upgrade2" in the Skateboard category. An upgrade only takes
	/// over the buy button when its board power exists with a non-zero type. For board B with
	/// B_Upgrade0 owned, the button moves on to B_Upgrade1 if that upgrade has such a power.
	/// </summary>
	public void Skateboard_InfoWindowContent()
	{
		if (GetPanel("Skateboard InfoWindow").gameObject.activeSelf && m_PreviousSkateboardItem == m_CurrentSkateboardItem)
		{
			return;
		}
		m_PreviousSkateboardItem = m_CurrentSkateboardItem;
		Transform transform = GetButton("ManagedButton SkateboardBuyUpgrade").transform;
		ClearBuyPannels(transform.parent);
		GetLabel("ManagedLable SkateboardName").text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_CurrentSkateboardItem.Name);
		bool flag = SetButtonDetails(transform, m_CurrentSkateboardItem, Skateboard_BuyCallback);
		SetButtonLable(transform, "BuyUpgradeLabel", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString()));
		if (flag)
		{
			m_Sticker_Skateboard.color = m_StickerColorList[1];
		}
		else
		{
			m_Sticker_Skateboard.color = m_StickerColorList[0];
		}
		Transform transform2 = GetPanel("Skateboard InfoWindow").transform;
		for (int i = 0; i < 3; i++)
		{
			if (flag)
			{
				m_CurrentSkateboardUpgrade = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Skateboard", $"{m_CurrentSkateboardItem.Name}_Upgrade{i}");
				if (m_CurrentSkateboardUpgrade != null)
				{
					OutfitPowerManager.SkateboardPower skateboardPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetSkateboardPower(m_CurrentSkateboardUpgrade.Name);
					if (skateboardPower != null && skateboardPower.m_PowerType != 0)
					{
						flag = SetButtonDetails(transform, m_CurrentSkateboardUpgrade, Skateboard_UpgradeBuyCallback);
						SetButtonLable(transform, "BuyUpgradeLabel", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Upgrade.ToString()));
					}
				}
			}
			DoSkateboardUpgrade(transform2, i, m_CurrentSkateboardItem.Name, flag);
		}
		// Reached only when the board and every powered upgrade that was checked are owned.
		if (flag)
		{
			m_CurrentSkateboardUpgrade = null;
			transform.parent.Find("FullyUpgraded").gameObject.SetActive(value: true);
			m_Sticker_Skateboard.color = m_StickerColorList[2];
		}
	}

	/// <summary>
	/// Finds slot "Upgrade_{index}" anywhere under lRoot, so the slot must exist. The slot is shown
	/// only for an upgrade whose power has a non-zero type, and its icon sprite name is
	/// "boardpower_" followed by the power type's enum name. When an owned upgrade is a trail
	/// effect and the window is open, the trail is attached and InvokeSkateboardEffect starts it 10
	/// frames later.
	/// </summary>
	private bool DoSkateboardUpgrade(Transform lRoot, int lIndex, string lSkateboardName, bool lOwned)
	{
		lRoot = lRoot.FindInChildren("Upgrade_" + lIndex);
		StoreItem storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Skateboard", $"{lSkateboardName}_Upgrade{lIndex}");
		if (storeItem != null)
		{
			OutfitPowerManager.SkateboardPower skateboardPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetSkateboardPower(storeItem.Name);
			if (skateboardPower != null && skateboardPower.m_PowerType != 0)
			{
				if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(storeItem.ItemId) || storeItem.Costs.Length == 0)
				{
					lRoot.Find("UpgradePoint_GreenFill").gameObject.SetActive(value: true);
					if (m_SkateboardInfoWindowOpen && skateboardPower.m_PowerType == eSkateboardPower.TrailEffect)
					{
						SingletonMonoBehaviour<CharacterManager>.Instance.AttachSkateboardTrail(skateboardPower.m_Particles);
						this.InvokeFrameFF("InvokeSkateboardEffect", 10);
					}
				}
				else
				{
					lRoot.Find("UpgradePoint_GreenFill").gameObject.SetActive(value: false);
				}
				SetButtonIcon(lRoot, "UpgradePoint_SpritePower", $"boardpower_{skateboardPower.m_PowerType}");
				lRoot.gameObject.SetActive(value: true);
				return true;
			}
		}
		lRoot.gameObject.SetActive(value: false);
		return false;
	}

	/// <summary>
	/// Plays the trail emitter if the controller has one.
	/// </summary>
	public void InvokeSkateboardEffect()
	{
		if (SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter != null)
		{
			SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter.Play();
		}
	}

	/// <summary>
	/// Saves the board as this character's skateboard. Unlike gear and headgear, no metric is
	/// logged.
	/// </summary>
	public void Skateboard_EquipCallback()
	{
		SingletonMonoBehaviour<User>.Instance.SetSetting($"Outfit_{SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName}_Skateboard", m_CurrentSkateboardItem.Name);
	}

	/// <summary>
	/// Same flow as Outfit_BuyCallback for boards, ending on the BoardSwitch03 clip.
	/// </summary>
	public void Skateboard_BuyCallback()
	{
		m_ThumbnailTransform = m_ThumbnailTransformSkateboard;
		if (SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_CurrentSkateboardItem, Skateboard_BuyCallback))
		{
			Purchase(m_CurrentSkateboardItem, "Skateboard", lUpgrade: false);
			m_PreviousSkateboardItem = null;
			Skateboard_InfoWindowContent();
			Skateboard_EquipCallback();
			PlayActionAnimation("BoardSwitch03");
		}
	}

	/// <summary>
	/// After buying, the new power plays at once through DisplaySkateboardPower with the bought
	/// item, so the index argument is ignored. Because lPreview is false, no trail removal is
	/// scheduled.
	/// </summary>
	public void Skateboard_UpgradeBuyCallback()
	{
		if (!(m_CurrentSkateboardUpgrade == null) && (m_CurrentSkateboardUpgrade.Costs.Length == 0 || SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_CurrentSkateboardUpgrade, Skateboard_UpgradeBuyCallback)))
		{
			Purchase(m_CurrentSkateboardUpgrade, "Skateboard", lUpgrade: true);
			DisplaySkateboardPower(0, m_CurrentSkateboardUpgrade, lPreview: false);
			m_PreviousSkateboardItem = null;
			Skateboard_InfoWindowContent();
		}
	}

	/// <summary>
	/// Self-rescheduling idle fidget. While BoardCycle is playing, it plays the next twitch clip
	/// and waits that clip's length plus 3 to 5 seconds, e.g. a 1.2 s clip and a roll of 4 give 5.2
	/// s. Otherwise it just retries in 3 to 5 seconds. Closing the skateboard window cancels the
	/// chain.
	/// </summary>
	private void Skateboard_Twitch()
	{
		if (SingletonMonoBehaviour<MiderelController>.Instance.IsAnimationPlaying("BoardCycle"))
		{
			string text = m_SkateboardTwitchAnimations.Next();
			PlayActionAnimation(text);
			Invoke("Skateboard_Twitch", SingletonMonoBehaviour<MiderelController>.Instance.AnimationTime(text) + Random.Range(3f, 5f));
		}
		else
		{
			Invoke("Skateboard_Twitch", Random.Range(3f, 5f));
		}
	}

	/// <summary>
	/// With no item given, looks up "{board}_Upgrade{index}". It plays the clip "Board{powerType}",
	/// queues BoardCycle, and ends any running grind or trail preview before applying the power's
	/// effect. Grind powers show the rail animation until GrindrailPreview hides it after the
	/// clip's length. Speed, coin and grind powers register the board with the power manager and
	/// pass the result to the character manager. Magnet and invincibility borrow the pickup's
	/// looping effect.
	/// </summary>
	private void DisplaySkateboardPower(int lUpgradeIndex, StoreItem lStoreItem, bool lPreview)
	{
		if (lStoreItem == null)
		{
			lStoreItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Skateboard", $"{m_CurrentSkateboardItem.Name}_Upgrade{lUpgradeIndex}");
		}
		OutfitPowerManager.SkateboardPower skateboardPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetSkateboardPower(lStoreItem.Name);
		string text = $"Board{skateboardPower.m_PowerType}";
		SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimation(text);
		SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued("BoardCycle");
		EndTrailPreview();
		EndGrindPreview();
		switch (skateboardPower.m_PowerType)
		{
		case eSkateboardPower.GrindRecharging:
		case eSkateboardPower.ComboMultiplier:
			m_GrindRailPower.gameObject.SetActive(value: true);
			// The rail clip name is the character name with Monkey replaced by Miderel, plus
			// "_BoardGrindrail".
			m_GrindRailPower.Play($"{SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName.Replace("Monkey", "Miderel")}_BoardGrindrail");
			this.InvokeFF("GrindrailPreview", SingletonMonoBehaviour<MiderelController>.Instance.AnimationTime(text));
			{
				bool flag2 = SingletonMonoBehaviour<OutfitPowerManager>.Instance.RegisterSkateboard(m_CurrentSkateboardItem.Name);
				SingletonMonoBehaviour<CharacterManager>.Instance.ChangeSkateboardUpgrade(m_CurrentSkateboardItem.Name, flag2);
				break;
			}
		case eSkateboardPower.Magnet:
		{
			ParticleSystem pickupLoopingEffect2 = SingletonMonoBehaviour<PickupManager>.Instance.GetPickupLoopingEffect("Pickup_Magnet");
			SetParticleSystem(pickupLoopingEffect2);
			break;
		}
		case eSkateboardPower.TrailEffect:
			// A trail that is already playing is left running and its pending removal is
			// cancelled. Otherwise the trail is attached and played, and in preview mode it is
			// removed again once the power clip has finished.
			if (SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter == null || !SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter.isPlaying)
			{
				if (lPreview)
				{
					this.InvokeFF("SkateboardTrailPreview", SingletonMonoBehaviour<MiderelController>.Instance.AnimationTime(text));
				}
				SingletonMonoBehaviour<CharacterManager>.Instance.AttachSkateboardTrail(skateboardPower.m_Particles);
				SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter.Play();
			}
			else
			{
				this.CancelInvokeFF("SkateboardTrailPreview");
			}
			break;
		case eSkateboardPower.SpeedBoost:
		case eSkateboardPower.CoinMultiplier:
		{
			bool flag = SingletonMonoBehaviour<OutfitPowerManager>.Instance.RegisterSkateboard(m_CurrentSkateboardItem.Name);
			SingletonMonoBehaviour<CharacterManager>.Instance.ChangeSkateboardUpgrade(m_CurrentSkateboardItem.Name, flag);
			break;
		}
		case eSkateboardPower.Invincibility:
		{
			ParticleSystem pickupLoopingEffect = SingletonMonoBehaviour<PickupManager>.Instance.GetPickupLoopingEffect("Pickup_Invincibility");
			SetParticleSystem(pickupLoopingEffect);
			break;
		}
		}
		// Plays whatever effect is held in m_activeParticleSystem, including one from an earlier
		// preview that has not been disabled yet, and schedules its stop after three seconds.
		ActivateParticleSystem();
	}

	/// <summary>
	/// Ends a pending trail preview early by cancelling it and running the removal now, so a new
	/// preview starts without the old trail.
	/// </summary>
	private void EndTrailPreview()
	{
		if (this.CheckInvokeFF("SkateboardTrailPreview"))
		{
			this.CancelInvokeFF("SkateboardTrailPreview");
			SkateboardTrailPreview();
		}
	}

	/// <summary>
	/// Does the same for the grind rail: hides it now and drops the pending hide.
	/// </summary>
	private void EndGrindPreview()
	{
		if (this.CheckInvokeFF("GrindrailPreview"))
		{
			GrindrailPreview();
			this.CancelInvokeFF("GrindrailPreview");
		}
	}

	public void SkateboardTrailPreview()
	{
		if (SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter != null)
		{
			SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter.Stop();
			SingletonMonoBehaviour<CharacterManager>.Instance.RemoveSkateboardTrail();
		}
	}

	public void GrindrailPreview()
	{
		m_GrindRailPower.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Stops the previous effect and cancels its pending three-second disable, so that timer cannot
	/// stop the new effect early.
	/// </summary>
	private void SetParticleSystem(ParticleSystem particle)
	{
		if (m_activeParticleSystem != null)
		{
			CancelInvoke("DisableParticleSystem");
			m_activeParticleSystem.Stop();
		}
		m_activeParticleSystem = particle;
	}

	private void ActivateParticleSystem()
	{
		if (m_activeParticleSystem != null)
		{
			m_activeParticleSystem.Play();
			Invoke("DisableParticleSystem", 3f);
		}
	}

	private void DisableParticleSystem()
	{
		if (m_activeParticleSystem != null)
		{
			m_activeParticleSystem.Stop();
			m_activeParticleSystem = null;
		}
	}

	/// <summary>
	/// Entry point for the upgrade slot buttons. The index comes from the pressed button's name,
	/// e.g. Upgrade_2 gives 2, and the preview removes the trail again after the clip.
	/// </summary>
	public void SkateboardPreviewCallback()
	{
		DisplaySkateboardPower(UpgradeIndex(), null, lPreview: true);
	}

	/// <summary>
	/// Headgear counterpart of Outfit_OnCenterCallback. It does not touch m_PreviousAccessoryItem,
	/// so the content rebuild compares against the item it last built, and it makes no badge call.
	/// </summary>
	private void Accessory_OnCenterCallback(GameObject lGo)
	{
		m_CurrentAccessoryItem = GetStoreItem(lGo.name, "Headgear");
		m_ThumbnailTransformAccessory = lGo.transform;
		SingletonMonoBehaviour<CharacterManager>.Instance.ChangeItem("Headgear", m_CurrentAccessoryItem.Name);
		SingletonMonoBehaviour<CharacterManager>.Instance.RenderAvatar();
		Accessory_InfoWindowContent();
		if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_CurrentAccessoryItem.ItemId) || m_CurrentAccessoryItem.Costs.Length == 0)
		{
			Accessory_EquipCallback();
		}
	}

	private void Accessory_OnDoubleClick()
	{
	}

	private void Accessory_OnDragCallback()
	{
	}

	private void Accessory_OnFinishCallback()
	{
	}

	/// <summary>
	/// Toggles the headgear window in the same way Outfit_InfoWindow toggles the gear one.
	/// </summary>
	private void Accessory_InfoWindow()
	{
		if (DisplayInfoWindow("Accessory InfoWindow"))
		{
			m_LastWindow = Accessory_InfoWindow;
			m_TooltipGO = m_Headgear_ToolTip;
			Accessory_InfoWindowContent();
			ChangeCamera(eCustomisationPanels.Headgear);
		}
		else
		{
			CloseUpgradeDescription(lForce: true);
			m_ButtonTweenTop.PlayForward();
			GetPanel("CharacterScreenTop").transform.GetChild(0).GetComponent<TweenPosition>()
				.PlayReverse();
		}
	}

	/// <summary>
	/// Headgear has a single upgrade, "{item}_Upgrade1", shown in slot 1. When the item is owned,
	/// the button moves to that upgrade, and flag ends true only if the upgrade is owned too; an
	/// owned item with no such upgrade sets flag to false. An item that is not owned keeps sticker
	/// colour 0 and flag false.
	/// </summary>
	public void Accessory_InfoWindowContent()
	{
		if (GetPanel("Accessory InfoWindow").gameObject.activeSelf && m_PreviousAccessoryItem == m_CurrentAccessoryItem)
		{
			return;
		}
		CloseUpgradeDescription(lForce: true);
		m_PreviousAccessoryItem = m_CurrentAccessoryItem;
		Transform transform = GetButton("ManagedButton HeadGearBuyUpgrade").transform;
		ClearBuyPannels(transform.parent);
		GetLabel("ManagedLabel HeadGearName").text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_CurrentAccessoryItem.Name.Replace("_Headgear", ""));
		bool flag = SetButtonDetails(transform, m_CurrentAccessoryItem, Accessory_BuyCallback);
		SetButtonLable(transform, "BuyUpgradeLabel", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString()));
		Transform transform2 = GetPanel("Accessory InfoWindow").transform;
		if (flag)
		{
			m_Sticker_Headgear.color = m_StickerColorList[1];
			m_CurrentAccessoryUpgrade = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Headgear", $"{m_CurrentAccessoryItem.Name}_{"Upgrade1"}");
			if (m_CurrentAccessoryUpgrade != null)
			{
				flag = SetButtonDetails(transform, m_CurrentAccessoryUpgrade, Accessory_UpgradeBuyCallback);
				SetButtonLable(transform, "BuyUpgradeLabel", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Upgrade.ToString()));
			}
			else
			{
				flag = false;
			}
		}
		else
		{
			m_Sticker_Headgear.color = m_StickerColorList[0];
		}
		// DoOutfitUpgrade searches the Headgear category for "{item}_Headgear", then
		// "{item}_Upgrade1", then the item name, so a power on the headgear item itself also fills
		// the slot. If none has a power, the NoUpgrades label shows.
		if (!DoOutfitUpgrade(transform2, 1, m_CurrentAccessoryItem.Name, "Headgear", flag, "Accessory"))
		{
			m_CurrentAccessoryUpgrade = null;
			transform.parent.Find("NoUpgrades").gameObject.SetActive(value: true);
		}
		else if (flag)
		{
			m_CurrentAccessoryUpgrade = null;
			transform.parent.Find("FullyUpgraded").gameObject.SetActive(value: true);
			m_Sticker_Headgear.color = m_StickerColorList[2];
		}
	}

	/// <summary>
	/// Same flow as Outfit_BuyCallback, for headgear.
	/// </summary>
	public void Accessory_BuyCallback()
	{
		m_ThumbnailTransform = m_ThumbnailTransformAccessory;
		if (SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_CurrentAccessoryItem, Accessory_BuyCallback))
		{
			Purchase(m_CurrentAccessoryItem, "Headgear", lUpgrade: false);
			m_PreviousAccessoryItem = null;
			Accessory_InfoWindowContent();
			Accessory_EquipCallback();
			PlayActionAnimation("FrontEndPurchase");
		}
	}

	public void Accessory_UpgradeBuyCallback()
	{
		if (!(m_CurrentAccessoryUpgrade == null) && (m_CurrentAccessoryUpgrade.Costs.Length == 0 || SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_CurrentAccessoryUpgrade, Accessory_UpgradeBuyCallback)))
		{
			Purchase(m_CurrentAccessoryUpgrade, "Headgear", lUpgrade: true);
			m_PreviousAccessoryItem = null;
			Accessory_InfoWindowContent();
			PlayActionAnimation("FrontEndPurchase");
		}
	}

	/// <summary>
	/// Saves the headgear and logs a Cosmetic_Equip metric with the item ID.
	/// </summary>
	public void Accessory_EquipCallback()
	{
		SingletonMonoBehaviour<User>.Instance.SetSetting($"Outfit_{SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName}_Headgear", m_CurrentAccessoryItem.Name);
		string eventGroupName = "Equips";
		string eventName = "Cosmetic_Equip";
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("Headgear", m_CurrentAccessoryItem.ItemId.ToString());
		MetricsManager.LogEvent(eventGroupName, eventName, dictionary);
	}

	/// <summary>
	/// Hides the three state labels beside the buy button before each rebuild. The root must
	/// contain all three.
	/// </summary>
	private void ClearBuyPannels(Transform lRoot)
	{
		lRoot.Find("FullyUpgraded").gameObject.SetActive(value: false);
		lRoot.Find("Tokens").gameObject.SetActive(value: false);
		lRoot.Find("NoUpgrades").gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Returns true only when the item counts as owned: bought, free because it has no costs, or
	/// costing a FacebookPackage after the player has ever logged in. In that case the button is
	/// hidden. Every other path returns false, and that is what stops the upgrade chains. Otherwise
	/// the price area shows a state for Costs[0]: gift collect, event trial, coin or gem price (or
	/// the free label for 0), a token count, or a log-in prompt. Only gift, coin and gem states
	/// show the button.
	/// </summary>
	private bool SetButtonDetails(Transform lButtonTransform, StoreItem lStoreItem, EventDelegate.Callback lBuyCallback)
	{
		bool result = false;
		if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(lStoreItem.ItemId) || lStoreItem.Costs.Length == 0 || (lStoreItem.Costs[0] is FacebookPackage && SingletonMonoBehaviour<GameController>.Instance.hasFBLoggedInEver))
		{
			lButtonTransform.gameObject.SetActive(value: false);
			return true;
		}
		Transform transform = lButtonTransform.FindInChildren("PriceInfo");
		Generic.HideChildren(transform, false);
		if (SingletonMonoBehaviour<CharacterManager>.Instance.CheckGift(lStoreItem))
		{
			transform.Find("Label Collect").gameObject.SetActive(value: true);
			result = true;
		}
		else if (SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent != null && SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent.IsItemTrial(lStoreItem.ItemId))
		{
			transform.Find("Label Trial").gameObject.SetActive(value: true);
		}
		else if (lStoreItem.Costs[0] is CoinPackage)
		{
			if (((CoinPackage)lStoreItem.Costs[0]).Coins == 0)
			{
				transform.Find("LabelFree").gameObject.SetActive(value: true);
			}
			else
			{
				SetOutfitCost(transform, ((CoinPackage)lStoreItem.Costs[0]).Coins.ToString(), lStoreItem.IsDiscounted);
				SetButtonIcon(transform, "Icon_Graphic_Coin");
			}
			result = true;
		}
		else if (lStoreItem.Costs[0] is GemPackage)
		{
			if (((GemPackage)lStoreItem.Costs[0]).Gems == 0)
			{
				transform.Find("LabelFree").gameObject.SetActive(value: true);
			}
			else
			{
				SetOutfitCost(transform, ((GemPackage)lStoreItem.Costs[0]).Gems.ToString(), lStoreItem.IsDiscounted);
				SetButtonIcon(transform, "Icon_Graphic_Gem");
			}
			result = true;
		}
		else if (lStoreItem.Costs[0] is TokenPackage)
		{
			transform = lButtonTransform.parent.FindInChildren("Tokens");
			// Token progress reads held over needed, e.g. 3 held of 10 needed shows 3/10. It
			// appears in the Tokens panel beside the button, not in the price info.
			SetButtonLable(transform, "Label Tokens", $"{UISingletonScreen<MainMenuScreen>.Instance.Tokens}/{((TokenPackage)lStoreItem.Costs[0]).Tokens}");
			SetButtonIcon(transform, SingletonMonoBehaviour<CharacterManager>.Instance.TokenGraphicName);
			transform.gameObject.SetActive(value: true);
		}
		else if (lStoreItem.Costs[0] is FacebookPackage)
		{
			SetButtonLable(transform, "Label Cost", "Log In");
			SetButtonIcon(transform, "Icon_Facebook");
		}
		if (result)
		{
			UIButton component = lButtonTransform.GetComponent<UIButton>();
			if (component != null)
			{
				// Replaces the whole click list, so a button reused across items never keeps an
				// earlier item's callback.
				component.onClick = new List<EventDelegate> { new EventDelegate(lBuyCallback) };
			}
			lButtonTransform.gameObject.SetActive(value: true);
		}
		else
		{
			lButtonTransform.gameObject.SetActive(value: false);
		}
		return false;
	}

	private void SetButtonIcon(Transform lRoot, string lIconName)
	{
		SetButtonIcon(lRoot, "Sprite Icon", lIconName);
	}

	/// <summary>
	/// Finds the sprite child by name, which must exist, sets its sprite and makes it visible.
	/// </summary>
	private void SetButtonIcon(Transform lRoot, string lSpriteName, string lIconName)
	{
		Transform transform = lRoot.Find(lSpriteName);
		UiInstance.SetSprite(transform.GetComponent<UISprite>(), lIconName);
		transform.gameObject.SetActive(value: true);
	}

	/// <summary>
	/// Missing labels are skipped.
	/// </summary>
	private void SetButtonLable(Transform lRoot, string lLabelName, string lContent)
	{
		Transform transform = lRoot.Find(lLabelName);
		if (transform != null)
		{
			transform.GetComponent<UILabel>().text = lContent;
			transform.gameObject.SetActive(value: true);
		}
	}

	/// <summary>
	/// Discounted prices go to their own label.
	/// </summary>
	private void SetOutfitCost(Transform lRoot, string pCost, bool pIsDiscount)
	{
		if (pIsDiscount)
		{
			SetButtonLable(lRoot, "Label DiscountCost", pCost);
		}
		else
		{
			SetButtonLable(lRoot, "Label Cost", pCost);
		}
	}

	/// <summary>
	/// Action clips play only while the current idle is playing, so they never cut into a
	/// transition. The idle is queued to follow the action.
	/// </summary>
	private void PlayActionAnimation(string lAnimationName)
	{
		if (SingletonMonoBehaviour<MiderelController>.Instance.IsAnimationPlaying(m_DefaultIdle))
		{
			SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimation(lAnimationName);
			SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued(m_DefaultIdle);
		}
	}

	/// <summary>
	/// Toggles info panels by name. Asking for the panel that is already open broadcasts
	/// CloseWindow to it, clears the name and returns false. Asking for any other panel first
	/// closes the open one, then shows and records the new one and returns true.
	/// </summary>
	private bool DisplayInfoWindow(string lPanelName)
	{
		if (m_OpenInforWindow == lPanelName)
		{
			GetPanel(m_OpenInforWindow).BroadcastMessage("CloseWindow", m_OpenInforWindow);
			m_OpenInforWindow = "";
			return false;
		}
		if (!string.IsNullOrEmpty(m_OpenInforWindow) && m_OpenInforWindow != lPanelName)
		{
			GetPanel(m_OpenInforWindow).BroadcastMessage("CloseWindow", m_OpenInforWindow);
		}
		m_OpenInforWindow = lPanelName;
		DisplayPanel(m_OpenInforWindow);
		return true;
	}

	/// <summary>
	/// Parses the ID back out of a cell name built by FillGrid, e.g. "Gear_1234" splits on '_' into
	/// Gear and 1234. int.Parse throws if that part is not a number.
	/// </summary>
	private StoreItem GetStoreItem(string lName, string lCurrentCatagory)
	{
		int lItemID = int.Parse(lName.Split('_')[1]);
		return SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(lCurrentCatagory, lItemID);
	}

	/// <summary>
	/// Queues an unload of unused resources for the next frame, with at most one unload pending at
	/// a time.
	/// </summary>
	public void ClearUpAssets()
	{
		if (!this.CheckInvokeFF("ClearUpInvoke"))
		{
			this.InvokeFrameFF("ClearUpInvoke", 1);
		}
	}

	public void ClearUpInvoke()
	{
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Logs a Purchase metric named after the category, with the item's name and ID. A full
	/// purchase, not an upgrade, is also saved as this character's equipped item and clears the
	/// lock, discount and daily-event markers on the cell stored by the buy callback; that cell
	/// must have all three children. It then counts the outfits FindFullOwnedOutfits returns and,
	/// for character index 0 only, completes one achievement at a count of 1 and another at 4.
	/// </summary>
	private void Purchase(StoreItem lStoreItem, string lCurrentCatagory, bool lUpgrade)
	{
		string eventGroupName = "Purchase";
		string eventName = lCurrentCatagory;
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add(lStoreItem.Name, lStoreItem.ItemId);
		MetricsManager.LogEvent(eventGroupName, eventName, dictionary);
		if (!lUpgrade)
		{
			SingletonMonoBehaviour<User>.Instance.SetSetting($"Outfit_{SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName}_{lCurrentCatagory}", lStoreItem.Name);
			if (m_ThumbnailTransform != null)
			{
				m_ThumbnailTransform.Find("Sprite Locked").gameObject.SetActive(value: false);
				m_ThumbnailTransform.Find("Label Discount").gameObject.SetActive(value: false);
				m_ThumbnailTransform.Find("Sprite DailyEvent").gameObject.SetActive(value: false);
				m_ThumbnailTransform = null;
			}
		}
		int num2 = SingletonMonoBehaviour<CharacterManager>.Instance.FindFullOwnedOutfits((eAvatar)SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex, 2, true).Length;
		if (SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex == 0)
		{
			if (num2 == 1)
			{
				GooglePlay.CompleteAchievement("CggIvenl5kAQAhAc");
			}
			else if (num2 == 4)
			{
				GooglePlay.CompleteAchievement("CggIvenl5kAQAhAd");
			}
		}
	}

	/// <summary>
	/// Slot number taken from the pressed UIButton's name, e.g. "Upgrade_1" gives 1. It reads
	/// UIButton.current, so it must run inside a button callback.
	/// </summary>
	private int UpgradeIndex()
	{
		return int.Parse(UIButton.current.name.Split('_')[1]);
	}

	/// <summary>
	/// None moves to the default camera position and any other panel moves to its sub position;
	/// both pass 0.5f to NewCameraPosition.
	/// </summary>
	private void ChangeCamera(eCustomisationPanels lPanel)
	{
		if (lPanel == eCustomisationPanels.None)
		{
			UiInstance.NewCameraPosition(m_CameraPosition, 0.5f);
		}
		else
		{
			UiInstance.NewCameraPosition(m_SubCameraPosition[(int)lPanel], 0.5f);
		}
	}

	/// <summary>
	/// Button toggle for the upgrade tooltip.
	/// </summary>
	public void DisplayUpgradeDescription()
	{
		if (!m_TooltipStatus)
		{
			OpenUpgradeDescription(lForce: false);
		}
		else
		{
			CloseUpgradeDescription(lForce: false);
		}
	}

	/// <summary>
	/// A button press records the slot index and button position; forced opens reuse the stored
	/// ones. The tooltip tween replays from its start, and the text is the localised
	/// "OutfitPower_{type}" string formatted with the power value. Gear reads the upgrade in
	/// category m_OutfitCatagorys[index] and moves the tooltip to the button. Headgear always reads
	/// "{item}_Upgrade1". No text is set on the skateboard screen, and nothing happens without a
	/// tooltip object.
	/// </summary>
	public void OpenUpgradeDescription(bool lForce)
	{
		if (!lForce)
		{
			m_TooltipIndex = UpgradeIndex();
			m_TooltipPosition = UIButton.current.transform.position;
		}
		if (!(m_TooltipGO != null))
		{
			return;
		}
		m_TooltipGO.PlayForward();
		m_TooltipGO.ResetToBeginning();
		m_TooltipGO.enabled = true;
		m_TooltipStatus = true;
		StoreItem storeItem;
		OutfitPowerManager.OutfitPower power;
		switch (m_CurrentScreenType)
		{
		case eCustomisationPanels.Gear:
		{
			m_TooltipGO.transform.parent.position = m_TooltipPosition;
			storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(m_OutfitCatagorys[m_TooltipIndex], $"{m_CurrentOutfitItem.Name}_{m_OutfitCatagorys[m_TooltipIndex]}");
			power = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetPower(storeItem.Name);
			GetLabel("ManagedLabel GearTooltip").text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("OutfitPower_" + power.m_PowerType), power.m_Value);
			break;
		}
		case eCustomisationPanels.Headgear:
		{
			storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Headgear", $"{m_CurrentAccessoryItem.Name}_{"Upgrade1"}");
			power = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetPower(storeItem.Name);
			GetLabel("ManagedLabel HeadGearTooltip").text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("OutfitPower_" + power.m_PowerType), power.m_Value);
			break;
		}
		}
	}

	/// <summary>
	/// Acts only while a tooltip is shown. A forced close forgets the slot. A press on a different
	/// slot stores that slot and its button position, so DisplayEndTween reopens the tooltip there.
	/// A press on the same slot forgets it, so the tooltip simply closes. The tween then plays in
	/// reverse.
	/// </summary>
	public void CloseUpgradeDescription(bool lForce)
	{
		if (!m_TooltipStatus)
		{
			return;
		}
		if (lForce)
		{
			m_TooltipIndex = -1;
		}
		else
		{
			int num = UpgradeIndex();
			if (m_TooltipIndex != num)
			{
				m_TooltipIndex = num;
				m_TooltipPosition = UIButton.current.transform.position;
			}
			else
			{
				m_TooltipIndex = -1;
			}
		}
		m_TooltipStatus = false;
		m_TooltipGO.PlayReverse();
		m_TooltipGO.ResetToBeginning();
		m_TooltipGO.enabled = true;
	}

	/// <summary>
	/// Reopens the tooltip for a slot left pending by CloseUpgradeDescription, using the stored
	/// index and position.
	/// </summary>
	public void DisplayEndTween()
	{
		if (!m_TooltipStatus && m_TooltipIndex != -1)
		{
			OpenUpgradeDescription(lForce: true);
		}
	}

	/// <summary>
	/// Badge check that is true only when the given item matches the centred item by ItemId. A null
	/// on either side gives false.
	/// </summary>
	public bool BadgeActiveHandler_CurrentSkateboardItem(StoreItem lStoreItem)
	{
		return lStoreItem != null && m_CurrentSkateboardItem != null && lStoreItem.ItemId == m_CurrentSkateboardItem.ItemId;
	}

	public bool BadgeActiveHandler_CurrentAccessoryItem(StoreItem lStoreItem)
	{
		return lStoreItem != null && m_CurrentAccessoryItem != null && lStoreItem.ItemId == m_CurrentAccessoryItem.ItemId;
	}

	/// <summary>
	/// A null name matches every character.
	/// </summary>
	public bool BadgeActiveHandler_CharacterIs(string pCharacterName)
	{
		return pCharacterName == null || pCharacterName == SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName;
	}

	public void ShowMiniStore()
	{
		ShopBaseSingleton<ShopPage>.Instance.ShowMenuOnTab(ShopBase.ETabs.Shop);
	}

	/// <summary>
	/// Starts the tutorial swipe: hides the tap hint, starts the shop wheel swipe, and raises the
	/// current step's panels by 50 depth, which m_TutorialPush records.
	/// </summary>
	public void SwipeTopWheelStart()
	{
		UISingletonScreen<PurchaseTutorial>.Instance.tapInstruction.gameObject.SetActive(value: false);
		ShopBaseSingleton<ShopPage>.Instance.SwipeWheelStart();
		UIUtil.SetDepthRecursiveOnPanels(UISingletonScreen<PurchaseTutorial>.Instance.GetCurrentStep().panel, 50);
		m_TutorialPush = true;
	}

	/// <summary>
	/// Advances the tutorial once the headgear wheel centres item 1000200. The raised depth is
	/// lowered by 50 at most once, and the step moves on. The blackout object is reparented under
	/// the tutorial screen and given its layer while inactive, then re-enabled.
	/// </summary>
	public void SwipTopeWheelTick()
	{
		if (m_CurrentAccessoryItem != null && m_CurrentAccessoryItem.ItemId == 1000200)
		{
			if (m_TutorialPush)
			{
				UIUtil.SetDepthRecursiveOnPanels(UISingletonScreen<PurchaseTutorial>.Instance.GetCurrentStep().panel, -50);
				m_TutorialPush = false;
			}
			UISingletonScreen<PurchaseTutorial>.Instance.NextStep();
			UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(value: false);
			Generic.ObjectAttach(UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.transform, UISingletonScreen<PurchaseTutorial>.Instance.transform);
			UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.layer = UISingletonScreen<PurchaseTutorial>.Instance.gameObject.layer;
			UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(value: true);
		}
	}

	/// <summary>
	/// The cell name follows FillGrid's "{category}_{ItemId}" pattern, so this centres the same
	/// item the top wheel tick waits for.
	/// </summary>
	public void SpinToTutorialHat()
	{
		m_ItemGrids[2].GetComponent<FFGridWrap>().CenterOnChild("Headgear_1000200");
		UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
	}

	/// <summary>
	/// Bottom wheel counterpart of SwipTopeWheelTick, waiting for skateboard item 426.
	/// </summary>
	public void SwipeBottomWheelTick()
	{
		if (m_CurrentSkateboardItem != null && m_CurrentSkateboardItem.ItemId == 426)
		{
			if (m_TutorialPush)
			{
				UIUtil.SetDepthRecursiveOnPanels(UISingletonScreen<PurchaseTutorial>.Instance.GetCurrentStep().panel, -50);
				m_TutorialPush = false;
			}
			UISingletonScreen<PurchaseTutorial>.Instance.NextStep();
			UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(value: false);
			Generic.ObjectAttach(UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.transform, UISingletonScreen<PurchaseTutorial>.Instance.transform);
			UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.layer = UISingletonScreen<PurchaseTutorial>.Instance.gameObject.layer;
			UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(value: true);
		}
	}

	/// <summary>
	/// Ramps the carpet's vertical scroll speed from 0 to pCarpetSpeed over about one second of
	/// frame time, starting from the current pCurrrentCarpetTime. For example, 0.5 s in gives 0.75.
	/// Lerp clamps its t, so the speed tops out at 1.5 even if the time overshoots. The ramp only
	/// runs when the intro controller, its carpet position and its carpet animator all exist.
	/// </summary>
	private IEnumerator _CarpetSpeedUp()
	{
		if (SingletonMonoBehaviour<GameController>.Instance.introController != null && SingletonMonoBehaviour<GameController>.Instance.introController.peteCarpetPosition != null && SingletonMonoBehaviour<GameController>.Instance.introController.carpetAnimator != null)
		{
			while (pCurrrentCarpetTime < 1f)
			{
				pCurrrentCarpetTime += Time.deltaTime;
				Mathf.Clamp(pCurrrentCarpetTime, 0f, 1f);
				float lSpeed = Mathf.Lerp(0f, pCarpetSpeed, pCurrrentCarpetTime / 1f);
				if (SingletonMonoBehaviour<GameController>.Instance.introController != null)
				{
					SingletonMonoBehaviour<GameController>.Instance.introController.carpetAnimator.speed = new Vector2(0f, lSpeed);
				}
				yield return new WaitForEndOfFrame();
			}
		}
	}

	/// <summary>
	/// Ramps back down to zero speed from wherever the speed-up stopped, e.g. from 0.6 it takes
	/// about 0.6 s.
	/// </summary>
	private IEnumerator _CarpetSpeedDown()
	{
		while (pCurrrentCarpetTime > 0f)
		{
			pCurrrentCarpetTime -= Time.deltaTime;
			Mathf.Clamp(pCurrrentCarpetTime, 0f, 1f);
			float lSpeed = Mathf.Lerp(0f, pCarpetSpeed, pCurrrentCarpetTime / 1f);
			if (SingletonMonoBehaviour<GameController>.Instance.introController != null)
			{
				SingletonMonoBehaviour<GameController>.Instance.introController.carpetAnimator.speed = new Vector2(0f, lSpeed);
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Stops the ramp and sets the carpet speed to zero at once.
	/// </summary>
	public void StopAllAnimation()
	{
		if (pCarpetAnimation != null)
		{
			StopCoroutine(pCarpetAnimation);
		}
		if (SingletonMonoBehaviour<GameController>.Instance.introController != null)
		{
			SingletonMonoBehaviour<GameController>.Instance.introController.carpetAnimator.speed = Vector2.zero;
		}
	}

	/// <summary>
	/// Replaces any running ramp with the slow-down.
	/// </summary>
	private void _CarpetStop()
	{
		if (pCarpetAnimation != null)
		{
			StopCoroutine(pCarpetAnimation);
		}
		pCarpetAnimation = StartCoroutine(_CarpetSpeedDown());
	}
}

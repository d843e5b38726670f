/*
 * Runs the main menu screen. It keeps the promo tiles in the left grid in step with their
 * promotions and drives the character carousel and the idle timer that toggles the UI between
 * maximised and minimised with camera moves. It also shows or hides the daily video reward, builds
 * badge paths for gifts and gift store items, and checks whether to post a new-content message.
 * ShowMenu resets state and subscribes to bulletins, ShowMenu_InvokeNextFrame rebuilds the
 * carousel, and HideMenu unsubscribes and destroys it. Update polls promo timers, picks idle
 * animations and counts down inactivity, all sharing m_UIMaximised, m_InactiveTime,
 * m_CharacterTransition and m_CurrentCharacter.
 */
using UnityEngine;
using System;
using EvneDor;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

public class MainMenuScreen : UISingletonScreen<MainMenuScreen>
{
    /// <summary>
    /// Grid holding the promo tiles. Whenever a tile is shown or hidden, the grid is repositioned
    /// so the remaining tiles close up.
    /// </summary>
    [Header("-References-")]
    public UIGrid m_LeftGrid;
    /// <summary>
    /// FillGrid fills this with one child per character store item, and ClearCharacterMenu destroys
    /// them. Its FFGridWrap component supplies the centre and drag callbacks that select
    /// characters.
    /// </summary>
    public Transform m_ChracterGrid = null;
    public GameObject m_ChracterSubPanel = null;
    public GameObject m_MainContent = null;

    [Header("-Character Select-")]
    public GameObject m_CharacterSelect = null;
    /// <summary>
    /// Vertical offset applied to m_CharacterInfoOffset when the carousel has at most one item and
    /// the selector is hidden.
    /// </summary>
    public float m_CharacterInfoYOffset = -100f;
    public Transform m_CharacterInfoOffset = null;

    [Header("-Press Start-")]
    public TweenPosition m_PressStartTweenPosition = null;
    public Vector3 m_PressStartPosition_Nortmal         = Vector3.zero;
    public Vector3 m_PressStartPosition_NoCharacter     = Vector3.zero;

    [Header("-Update-")]
    public string m_AppleAppStoreURL	= "";
    public string m_GooglePlayURL		= "";
    public string m_AmazonAppStoreURL	= "";
    public string m_WindowsPhoneAppStoreURL = "";
    public string m_WindowsAppStoreURL = "";

    [Header("-Button References-")]
    public GameObject m_watchVideo;
    
    [Header("- Notifications-")]
    [SerializeField]
    private GameObject m_DoubleCoinTimerTile;
    [SerializeField]
    private GameObject m_OutfitTimerTile;
    [SerializeField]
    private GameObject m_flashSale;
    [SerializeField]
    private GameObject m_DailyEvent;
    [SerializeField]
    private GameObject m_StarterPackTile;

    [Header("-Other-")]
    [SerializeField]
    private GameObject m_ClickBlocker;
    [SerializeField]
    private FFGridWrap m_GridWrapper;

    [Header("-Camera-")]
    public Transform	m_CameraMinimisePosition	= null;
    /// <summary>
    /// Seconds without any input before Update toggles the UI to minimised.
    /// </summary>
    public float m_IdleTime						= 5f;
    public float m_CameraDelay					= 0.2f;
    public float m_CameraTime					= 1f;
    /// <summary>
    /// Transition tweens, played forward when maximising and in reverse when minimising, through
    /// ResetTweens.
    /// </summary>
    public UITweener[] m_TransitinoTween		= null;

    /// <summary>
    /// When true, the next ShowMenu runs its one-off reset of message triggers. HideMenu sets it
    /// again, so the reset happens once per return to the menu.
    /// </summary>
    private bool m_ShouldResetMessageTrigger = true;

    /// <summary>
    /// Variation clips; Update draws one with Next each time the variation timer expires.
    /// </summary>
    ShuffleBag<string> m_AnimationVarients =
		new ShuffleBag<string>(new string[] {
    	"FrontEndVariation01",
    	"FrontEndVariation02",
    	"FrontEndVariation03"
    });

	/// <summary>
	/// Idle clips; one is queued after each variation and before the base "FrontEnd" loop.
	/// </summary>
	ShuffleBag<string> m_AnimationIdleVarients =
		new ShuffleBag<string>(new string[] {
    	"FrontEnd",
    	"FrontEndAlt",
    	"FrontEnd",
        "FrontEndAlt"});

	/// <summary>
	/// Timer labels, found lazily the first time their tile is seen active in Update.
	/// </summary>
	private UILabel m_DoubleCoinTimerLabel;
	private UILabel m_OutfitTimerLabel;
	private UILabel m_StarterPackTimerLabel;

	private bool m_AnimationVariants_Enabled = false;
	private bool adAvailable = false;
	/// <summary>
	/// Pairs a store front name with the function that adds badges for gift items in that store.
	/// </summary>
	public class FreeGiftBadge
	{
		public string StoreFront;
		public Action<StoreItem,string> AddBadgeFn;
		public string ButtonName;
	}

	/// <summary>
	/// CheckForCharacterGifts walks both of these store fronts and calls AddBadgeFn for each
	/// unpurchased item carrying a "Gift" reward.
	/// </summary>
	private FreeGiftBadge[] StoreNames =
	new FreeGiftBadge[]
	{
		new FreeGiftBadge{ StoreFront = "Skateboard", AddBadgeFn = AddSkateboardBadge, ButtonName = "Collect"},
		new FreeGiftBadge{ StoreFront = "Accessory", AddBadgeFn = AddAccessoryBadge, ButtonName = "Collect"}
	};

	/// <summary>
	/// Set once the flash sale tile is displayed with an end time still in the future. After that,
	/// Update only refreshes the timer until the sale ends.
	/// </summary>
	private bool showingFlashSale = false;
	private UILabel flashSaleTimer;
	private DateTime _flashSaleEndTime;

	/// <summary>
	/// Whether the menu UI is in its full state. Invoke_Minimise flips it and DoMinimise stores it.
	/// </summary>
	bool m_UIMaximised					= true;
	protected override string m_ScreenName { get { return "MainMenu"; } }

	public int Tokens { get { return m_Tokens; } }

    #region Button Callbacks

    /// <summary>
    /// The pending minimise is cancelled before hiding, so a delayed toggle cannot fire after the
    /// game has started.
    /// </summary>
    public void Callback_StartGame()
    {
        _returningFromGame = true;
        CancelInvoke("Invoke_Minimise");
        HideMenu();
        UiInstance.PlayEndlessStartCallback();
	}

	/// <summary>
	/// Has effect only after the tutorial. Cancelling first means repeated presses within 0.25
	/// seconds give a single toggle.
	/// </summary>
	public void Callback_Minimise()
	{
        if (GameController.Instance.tutorialComplete)
        {
            CancelInvoke("Invoke_Minimise");
            Invoke("Invoke_Minimise", 0.25f);
        }
	}

    #endregion

    /// <summary>
    /// Shows the daily event tile if an event is already running, then subscribes so the tile
    /// appears and disappears as events begin and end, repositioning the grid each time.
    /// </summary>
    public override void Start ()
	{
		Debug.Log("MainMenuScreen.Start!");
		base.Start();
		m_DailyEvent.gameObject.SetActive(DailyEventManager.Instance.currentEvent != null);
        DailyEventManager.Instance.OnEventBegan += ev =>
		                                           {
			                                           m_DailyEvent.gameObject.SetActive(true);
													   m_LeftGrid.Reposition();
		}	;
        DailyEventManager.Instance.OnEventEnded += ev =>
		                                           {
			                                           m_DailyEvent.gameObject.SetActive(false);
													   m_LeftGrid.Reposition();
		};
	}

	/// <summary>
	/// Prepares the menu on every show: resets animators, updates the reward tile, optionally posts
	/// new content, restores the character layer and idle state, then calls base.ShowMenu before
	/// DoMinimise sets the UI to maximised.
	/// </summary>
	public override void ShowMenu()
	{
		// Reset ALL animators
		UiInstance.ResetAnimators(gameObject);

	    SetVideoReward();

        // The message appears only when both checks pass. Storing the built-in version afterwards
        // makes CheckNewUpdate find equal versions and return false on later calls.
        if (UI.Instance.CheckVersion() && CheckNewUpdate())
        {
            MessageManager.Instance.CreateMessage("NewContent");
            User.Instance.SetSetting("LastAppVersion", "1.2.0.286");
        }

        m_LeftGrid.Reposition();
        SetAnimationVariationEnabled(true);
		//show Miderel.
		CameraController.Instance.mainCamera.cullingMask |= 1 << 13;

        // One-off reset, guarded by m_ShouldResetMessageTrigger, which HideMenu sets back to true.
        if (m_ShouldResetMessageTrigger)
        {
            m_ShouldResetMessageTrigger = false;
            MessageManager.Instance.ResetTriggerEvent();
            CanAffordPopup.CreateMessage();

            _returningFromGame = false;
            MiderelAdverts.Instance.SaveMeWatched = false;
        }


        // Removing before adding keeps a single subscription even when ShowMenu runs several times
        // without HideMenu.
        BulletinManager.Instance.OnBulletinsLoaded -= new BulletinManager.BulletinsLoaded(Instance_OnBulletinsLoaded);
        BulletinManager.Instance.OnBulletinsLoaded += new BulletinManager.BulletinsLoaded(Instance_OnBulletinsLoaded);

	    DisplayPanel("Character InfoWindow", false);
		GetButton("ManagedButton CharacterInfo").gameObject.SetActive(true);

		// make sure we can move!
		m_CharacterTransition = false;

		m_MainContent.SetActive(GameController.Instance.tutorialComplete);
		// Restarts the idle countdown so the UI stays maximised for m_IdleTime seconds after
		// showing.
		m_InactiveTime = m_IdleTime;
		
		LetterPickupManager.Instance.ResetPerRunValues();
		
		base.ShowMenu();
        // After the tutorial this is DoMinimise(true, false, false): tweens play forward and the
        // camera is not moved. During the tutorial it is DoMinimise(true, true, true): tweens are
        // paused and Invoke_CameraDelayMinimise runs at once.
        DoMinimise(true, !GameController.Instance.tutorialComplete, !GameController.Instance.tutorialComplete);
	}

	public void ShowSettingsScreen()
	{
		SettingsScreen.Instance.ShowMenu();
	}

	/// <summary>
	/// Updates the board count label and rebuilds the character carousel.
	/// </summary>
	public override void ShowMenu_InvokeNextFrame ()
	{
		GetLabel("ManagedLabel MainMenuBoards").text = UI.Instance.m_Skateboards.ToString();
		
		PopulateCharacterMenu();
	}
	 
	/// <summary>
	/// Undoes ShowMenu: hides the character layer, arms the next one-off reset, records first-run
	/// completion after the tutorial, unsubscribes from bulletins, destroys the carousel and
	/// cancels any pending minimise.
	/// </summary>
	public override void HideMenu()
	{
		base.HideMenu();

		if ((CameraController.Instance != null) &&
	    (CameraController.Instance.mainCamera != null))
		{
			// XOR toggles bit 13, so the layer is cleared only if ShowMenu had set it. The null
			// checks let this line be skipped when the controller or its camera is absent.
			CameraController.Instance.mainCamera.cullingMask ^= 1 << 13;
		}

        m_ShouldResetMessageTrigger = true;

        if (GameController.Instance.tutorialComplete)
	    {
	        User.Instance.SetSetting("FirstRunComplete", true);
	    }

        BulletinManager.Instance.OnBulletinsLoaded -= new BulletinManager.BulletinsLoaded(Instance_OnBulletinsLoaded);

		// Finishes any character transition in progress before the carousel children are
		// destroyed.
		ClearCharacterMenu();
		
		CancelInvoke("Invoke_Minimise");
	}

    protected override void BackButton()
    {
        UiInstance.ExitApplicationCallback();
    }

	/// <summary>
	/// All work happens only while the screen is active. The camera section is last, so its early
	/// return on input skips nothing else.
	/// </summary>
	public void Update () 
	{
		if (IsScreenActive)
		{
			#region -Flash Sale-
            // Flash sale tile state. When not yet showing, the tile appears only if a sale is
            // active, its popup is ready and its end time is still ahead. For example, an end time
            // 60 seconds away gives TotalSeconds 60 > 0, so the tile is shown; a past end time
            // hides it.
            if (!showingFlashSale)
            {
                if (FlashSaleMgr.Instance.HasActiveSale() && FlashSalePopup.Instance.IsReadyToDisplay())
                {
                    _flashSaleEndTime = FuzzNetTime.EpochToDateTime(FlashSaleMgr.Instance.activeSale.EndTimestamp);
                    if ((_flashSaleEndTime - FuzzNetTime.UtcNow).TotalSeconds > 0)
                    {
						showingFlashSale = true;
                        m_flashSale.SetActive(true);
                        m_LeftGrid.Reposition();
                        // The timer label is looked up once per display and reused while
                        // showingFlashSale stays true.
                        flashSaleTimer = m_flashSale.transform.FindInChildren("Timer").GetComponent<UILabel>();
                    }
					else
					{
						showingFlashSale = false;
						if (m_flashSale.activeInHierarchy)
						{
							m_flashSale.SetActive(false);
							m_LeftGrid.Reposition();
                        }
                    }
                }
				else
				{
					showingFlashSale = false;
					if (m_flashSale.activeInHierarchy)
					{
						m_flashSale.SetActive(false);
						m_LeftGrid.Reposition();
                    }
                }
            }
			else if (!FlashSaleMgr.Instance.HasActiveSale())
			{
				showingFlashSale = false;
				if (m_flashSale.activeInHierarchy)
				{
					m_flashSale.SetActive(false);
					m_LeftGrid.Reposition();
                }
            }
            else
            {
                if (flashSaleTimer != null)
                {
                    flashSaleTimer.text = FlashSalePopup.Instance.GetTimeRemainString();
                }
            }
			#endregion
			#region -Ron-
			// Do the character's idle animations
			if (m_AnimationVariants_Enabled)
			{
				// Counts down to the next random variation.
				m_AnimationVarientTimer -= Time.deltaTime;

				// Time to play a random animation!
				if(m_AnimationVarientTimer <= 0)
				{
					// If we're not doing anything else, then do a random idle animation
					if(!CharacterManager.Instance.IsCamraWindowActive)
					{
						string animationName = m_AnimationVarients.Next();

						// The next variation waits for the clip length plus 3 to 5 seconds. For
						// example, a 2-second clip and a roll of 4 gives 6 seconds.
						m_AnimationVarientTimer = MiderelController.Instance.AnimationTime(animationName) + UnityEngine.Random.Range(3f, 5f);

						MiderelController.Instance.PlayAnimation(animationName);
						// Queues an idle clip and then the base loop, so the character returns to
						// "FrontEnd" after the variation.
						MiderelController.Instance.PlayAnimationQueued(m_AnimationIdleVarients.Next());
						MiderelController.Instance.PlayAnimationQueued("FrontEnd");
						
						// Play character cutscene too IF it exists
						CutsceneManager.Instance.PlayCutscene(string.Format("{0}_{1}", CharacterManager.Instance.CharacterName, animationName));
					}
					else
					{
						m_AnimationVarientTimer = 2f; // Wait a couple of seconds
					}
				}
			}
			#endregion
			#region -DoubleCoin-
            // The first active frame only caches the label, so the text starts updating on the
            // following frame. The tile hides itself when the timer is invalid or the items have
            // been bought.
            if (m_DoubleCoinTimerTile.activeInHierarchy)
            {
                if (m_DoubleCoinTimerLabel == null)
                {
                    m_DoubleCoinTimerLabel = m_DoubleCoinTimerTile.GetComponentInChildren<UILabel>();
                }
                else
                {
                    if (DoubleCoinsPromoPopup.IsTimerValid() && !DoubleCoinsPromoPopup.ItemsPurchased())
                    {
                        m_DoubleCoinTimerLabel.text = DoubleCoinsPromoPopup.GetTimeRemainingAsString();
                    }
                    else
                    {
                        SetDoubleCoinPromoVisible(false);
                    }
                }
			}
			#endregion
			#region -OutfitPromo-
			// Same pattern as the double coin tile, using the OutfitPromoPopup instance.
			if (m_OutfitTimerTile.activeInHierarchy)
            {
                if (m_OutfitTimerLabel == null)
                {
                    m_OutfitTimerLabel = m_OutfitTimerTile.GetComponentInChildren<UILabel>();
                }
                else
                {
                    if (OutfitPromoPopup.Instance.IsTimerValid() && !OutfitPromoPopup.Instance.ItemsPurchased())
                    {
                        m_OutfitTimerLabel.text = OutfitPromoPopup.Instance.GetTimeRemainingAsString();
                    }
                    else
                    {
                        SetOutfitPromoVisible(false);
                    }
                }
			}
			#endregion
			#region -StarterPack-
			// Unlike the two tiles above, this one caches the label and updates it in the same
			// frame.
			if (m_StarterPackTile.activeInHierarchy)
			{
				if (m_StarterPackTimerLabel == null)
				{
					m_StarterPackTimerLabel = m_StarterPackTile.GetComponentInChildren<UILabel>();
				}

				if(StarterPackPromoPopup.Instance.ShouldShowNotification())
				{
					m_StarterPackTimerLabel.text = StarterPackPromoPopup.Instance.GetTimeRemainingAsString();
				}
				else
				{
					SetStarterPackPromoVisible(false);
				}
			}
#endregion
			#region -Camera-
			// Idle auto-minimise runs only while maximised and outside the purchase tutorial. Any
			// input resets the countdown. With m_IdleTime of 5, five seconds without input calls
			// Invoke_Minimise, which sets m_UIMaximised to false and so stops this countdown until
			// the UI is maximised again.
			if (m_UIMaximised && !PurchaseTutorial.Instance.IsTutorialActive() )
			{
				// If there was an input onthe screen, reset the idle time
				if (UICamera.CountInputSources() > 0)
				{
					m_InactiveTime = m_IdleTime;
					return;
				}

				m_InactiveTime -= Time.deltaTime;
				if (m_InactiveTime <= 0.0f)
				{
					Invoke_Minimise();
				}
			}
			#endregion
		}
	}

	/// <summary>
	/// Cancels both delayed camera moves so an earlier one cannot override this toggle, then flips
	/// the UI state with a camera update and no pause.
	/// </summary>
	void Invoke_Minimise()
	{	
		CancelInvoke("Invoke_CameraDelayMaximise");
		CancelInvoke("Invoke_CameraDelayMinimise");
		
		DoMinimise(!m_UIMaximised, false, true);
	}

    /// <summary>
    /// Stores the state and resets the tweens. With a camera update and no pause, the matching
    /// camera move is scheduled after m_CameraDelay. With pause, the opposite move runs at once:
    /// maximising calls Invoke_CameraDelayMinimise and minimising calls Invoke_CameraDelayMaximise.
    /// Minimising also closes the character info window.
    /// </summary>
    private void DoMinimise(bool lState, bool lPause, bool lUpdateCamera)
    {
	    m_UIMaximised = lState;
		ResetTweens(lState, lPause);

        if (lState)
        {
            m_InactiveTime = m_IdleTime;

            if (lUpdateCamera)
            {
                if (!lPause)
                {
                    Invoke("Invoke_CameraDelayMaximise", m_CameraDelay);
                }
                else
                {
                    Invoke_CameraDelayMinimise();
                }
            }
        }
        else
        {
            if (lUpdateCamera)
            {
                if (!lPause)
                {
                    Invoke("Invoke_CameraDelayMinimise", m_CameraDelay);
                }
                else
                {
                    Invoke_CameraDelayMaximise();
                }
            }

            Character_DisplayInfoWindow(false);
        }
    }

    /// <summary>
    /// Sets each tween's direction and then rewinds it, so the transition plays from its start in
    /// that direction. When lPause is true the tween is disabled and stays at its start.
    /// </summary>
    void ResetTweens(bool lForward, bool lPause)
    {
        for(int i = 0; i < m_TransitinoTween.Length; i++)
		{
			if (lForward)
			{
				m_TransitinoTween[i].PlayForward();
			}
			else
			{
				m_TransitinoTween[i].PlayReverse();
			}
			
			m_TransitinoTween[i].ResetToBeginning();
			
			if (lPause)
			{
				m_TransitinoTween[i].enabled = false;
			}
		}
    }
	
	public void Invoke_CameraDelayMinimise()
	{
	    // Moves the camera to the minimised target over m_CameraTime seconds.
	    UiInstance.NewCameraPosition(m_CameraMinimisePosition, m_CameraTime);
	}

    public void Invoke_CameraDelayMaximise()
    {
	    // Moves the camera back to m_CameraPosition over m_CameraTime seconds.
	    UiInstance.NewCameraPosition(m_CameraPosition, m_CameraTime);
    }

    private void Instance_OnBulletinsLoaded()
    {
        // Badges are rebuilt only when the loaded bulletins contain at least one gift.
        if (BulletinManager.Instance.giftList.Count > 0)
        {
            CreateGiftBadges();
        }
    }

    /// <summary>
    /// Removes the previous gift badge paths, then builds one path per gift: MainMenu
    /// "Leaderboards", then InnerSocialMenu "Gifts", then Gifts "GiftEntry_i". With two gifts the
    /// last steps are GiftEntry_0 and GiftEntry_1. Finally the main menu badges are refreshed.
    /// </summary>
    public void CreateGiftBadges()
    {
        if (giftBoxBadges != null)
        {
            for (int i = 0; i < giftBoxBadges.Length; i++)
            {
                BadgeManager.Instance.RemoveBadgePath(giftBoxBadges[i]);
            }
        }

        giftBoxBadges = new BadgeManager.BadgePath[BulletinManager.Instance.giftList.Count];

        for (int i = 0; i < BulletinManager.Instance.giftList.Count; i++)
        {
            giftBoxBadges[i] = BadgeManager.Instance.AddPath("MainMenu", "Leaderboards", BadgeManager.EBadgeType.BasicBadge, null)
                                                    .AddPath("InnerSocialMenu", "Gifts", null)
                                                    .AddPath("Gifts", string.Format("GiftEntry_{0}", i), null);
            giftBoxBadges[i].FinalizePath();
        }

        BadgeManager.Instance.RefreshBadgesForScreen(GetPanel("MainMenu"));
    }

    private static bool MenuAdAvailable()
    {
        return MiderelAdverts.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.SAVE_ME);
    }

    /// <summary>
    /// Set when a game starts and cleared by ShowMenu's one-off reset.
    /// </summary>
    private bool _returningFromGame;
    /// <summary>
    /// Returns true on the first run, after storing the built-in version. Otherwise it compares the
    /// stored and built-in versions one dot-separated number at a time: the first differing part
    /// decides, and a newer built-in part returns true. For example, stored second part 1 against
    /// built-in 2 returns true. Equal versions or a non-numeric part return false.
    /// </summary>
    private bool CheckNewUpdate()
    {
        string appVersion = null;
        if (!User.Instance.GetSetting("LastAppVersion", out appVersion))        // First Time Running
        {
            User.Instance.SetSetting("LastAppVersion", "1.2.0.286");
            return true;
        }

        var versionSplit = appVersion.Split('.');
        var myVersionSplit = "1.2.0.286".Split('.');

        int appVersionNum;
        int myVersionNum;

        for (int i = 0; i < versionSplit.Length; i++)
        {
            if (int.TryParse(versionSplit[i], out appVersionNum) && int.TryParse(myVersionSplit[i], out myVersionNum))
            {
				if (myVersionNum < appVersionNum)
				{
					return false;
				}
				
				if(myVersionNum > appVersionNum)
				{
					return true;
				} 
            }
            else
            {
                return false;
            }
        }
        return false;
    }

    void DebugOpenRateMe()
    {
    }

    /// <summary>
    /// Calls the result handler directly with Complete, so the reward branch runs.
    /// </summary>
    public void ShowVideoAd()
    {
        AdDisplayCallback(BrivaRo.Adverts.AdvertDisplayResult.Complete);
    }

    /// <summary>
    /// The claim time is stored before the result is checked, so a failed view also counts as
    /// today's claim in CheckDailyReward. A reward is granted on Complete or when the failsafe
    /// reports true.
    /// </summary>
    void AdDisplayCallback(BrivaRo.Adverts.AdvertDisplayResult lObj)
    {
        User.Instance.SetSetting("PremiumRewardClaimed", DateTime.Now.DateTimeToEpoch());

        if (lObj == BrivaRo.Adverts.AdvertDisplayResult.Complete || MiderelAdverts.Instance.CheckForRewardFailsafe())
        {
            //valid ad view
            MysteryBoxManager.Instance.RewardDailyVideoAd();
            SetVideoReward();
        }
        else
        {
            Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation("Error_Title"),
                                                      LocalisationManager.Instance.GetLocalisation("NoAd"));
        }
    }

    public void DownloadUpdate()
    {
        Application.OpenURL(m_GooglePlayURL);
    }

    public void HideUpdateAvailable()
    {
        UpdateAvailablePopup.Instance.HideMenu();
    }

    public void HideNewContentPopup()
    {
        NewContent.Instance.HideMenu();
    }

    public void OpenAwards()
    {
        DisplayPanel("Awards", true);
    }

    /// <summary>
    /// Shows the tile with its dice child, and hides the gem, while today's reward is unclaimed;
    /// otherwise the whole tile is hidden.
    /// </summary>
    public void SetVideoReward()
    {
        GameObject gemObject = m_watchVideo.transform.FindInChildren("Gem").gameObject;
        GameObject diceObject = m_watchVideo.transform.FindInChildren("Dice").gameObject;

        if (CheckDailyReward())
        {
            m_watchVideo.SetActive(true);
            diceObject.SetActive(true);
            gemObject.SetActive(false);
        }
        else
        {
            m_watchVideo.SetActive(false);
        }
    }

    /// <summary>
    /// Returns true when no claim has been stored or the last claim is earlier than the start of
    /// today. For example, a claim made yesterday is below today's start, so the reward is
    /// available again.
    /// </summary>
    bool CheckDailyReward()
    {
        long lastDailyClaim;
        if (User.Instance.GetSetting("PremiumRewardClaimed", out lastDailyClaim))
        {
            if (lastDailyClaim >= FuzzNetTime.GetStartOfDay(DateTime.Now))
            {
                return false;
            }
        }
        return true;
    }
    #region Animation Stuff

    /// <summary>
    /// Enabling also rerolls the first delay to 3 to 5 seconds. Disabling stops Update from
    /// counting it down.
    /// </summary>
    public void SetAnimationVariationEnabled(bool lEnabled)
    {
        m_AnimationVariants_Enabled = lEnabled;
        m_AnimationVarientTimer = UnityEngine.Random.Range(3f, 5f);
    }
    #endregion

    public void WatchReplaysFrontend()
    {
		BrivaRo.Metrics.MetricsManager.LogEvent("Misc", "Watch_Everyplay_Frontend");

        if (MiderelVideoRecorder.Instance != null)
        {
            MiderelVideoRecorder.Instance.WatchReplays();
        }
    }

	#region Character Select
	/// <summary>
	/// Records the active character index, fills the carousel with the item named "Character" plus
	/// the two-digit index selected (index 3 gives "Character03"), wires the centre and drag
	/// callbacks, and fills the info window. It then lays out the selector by item count and
	/// refreshes badges one frame later.
	/// </summary>
	public void PopulateCharacterMenu()
	{
		m_CurrentCharacter = CharacterManager.Instance.CharacterIndex;

        UISingletonScreen<Character>.Instance.FillGrid(m_ChracterGrid, StoreManager.Instance.FindStoreFront("Character"), "Character", m_ChracterSubPanel, "Thumbnails/{0}", "", "Character"+CharacterManager.Instance.CharacterIndex.ToString("d2"), null, null);
		
		FFGridWrap gridWrap = m_ChracterGrid.GetComponent<FFGridWrap>();
		gridWrap.CenterOnChildCallback(Character_OnFinishCallback, Character_OnCenterCallback);
		gridWrap.DragCallback(Character_DragCallback, Character_DragFinishedCallback);
		
		SetupCharacterInfoWindow();

		if(m_CharacterSelect != null)
		{
			// With more than one character the selector is shown. Otherwise the second info
			// button, the Y offset and the alternative press-start position are used.
			if (gridWrap.ItemCount > 1)
			{
				m_CharacterSelect.SetActive(true);
				GetButton("ManagedButton CharacterInfo2").gameObject.SetActive(false);
				m_CharacterInfoOffset.localPosition = Vector3.zero;
				m_PressStartTweenPosition.to = m_PressStartPosition_Nortmal;
			}
			else
			{
				m_CharacterSelect.SetActive(false);
				GetButton("ManagedButton CharacterInfo2").gameObject.SetActive(true);
				m_CharacterInfoOffset.localPosition = new Vector3(0, m_CharacterInfoYOffset, 0);
				m_PressStartTweenPosition.to = m_PressStartPosition_NoCharacter;
			}
		}
		this.InvokeFrameFF("RefreshBadges", 1);
	}

	public void RefreshBadges()
	{
		BadgeManager.Instance.RefreshBadgesForScreen(GetPanel("MainMenu"));
	}
	
	/// <summary>
	/// Completing a pending transition here applies and saves the selection before the grid
	/// children are destroyed.
	/// </summary>
	private void ClearCharacterMenu()
	{
		if (m_CharacterTransition)
		{
			Character_OnFinishCallback();
		}
		
		m_ChracterGrid.DestroyChildren();
	}
	
	/// <summary>
	/// The store index is read from the child name after '_', so "Character_12" gives 12. That
	/// item's name minus "Character" gives the character number, so "Character03" gives 3. A new
	/// number is recorded and starts a transition if none is running.
	/// </summary>
	private void Character_OnCenterCallback(GameObject lGo)
	{
		int storeIndex = int.Parse(lGo.name.Split('_')[1]);
		int nextCharacter = int.Parse(StoreManager.Instance.FindItemID("Character", storeIndex).Name.Replace("Character", ""));
		
		if(nextCharacter != m_CurrentCharacter)
		{
			m_CurrentCharacter = nextCharacter;

			if (!m_CharacterTransition)
			{
				Character_DragCallback();
			}
		}
	}
	
	/// <summary>
	/// Applies the selection when it differs from the active character or a transition is in
	/// progress. It changes and saves the character, refreshes the info window, plays the
	/// transition-in animation, re-enables variations, then clears the transition flag and
	/// refreshes badges.
	/// </summary>
	void Character_OnFinishCallback()
	{	
		if (m_CurrentCharacter != CharacterManager.Instance.CharacterIndex || m_CharacterTransition)
		{		
			ChangeCharacter();
			
			SaveCharacter();

			SetupCharacterInfoWindow();

			MiderelController.Instance.PlayAnimationInstant("FrontEndTransitionIn");
			MiderelController.Instance.PlayAnimationQueued("FrontEnd");
			SetAnimationVariationEnabled(true);

			m_CharacterTransition = false;
			BadgeManager.Instance.RefreshBadgesForScreen(GetPanel("MainMenu"));
		}
	}
	
	/// <summary>
	/// Plays the transition-out animation once per transition, and pauses variations until
	/// Character_OnFinishCallback re-enables them.
	/// </summary>
	private void Character_DragCallback()
	{
		if(!m_CharacterTransition)
		{	
			MiderelController.Instance.PlayAnimationInstant("FrontEndTransitionOut");
			SetAnimationVariationEnabled(false);
			
			m_CharacterTransition = true;
		}
	}
	
	private void Character_DragFinishedCallback()
	{
	}
	
	/// <summary>
	/// While the screen is active, centring the carousel goes through the grid callbacks. Otherwise
	/// the character is changed, animated and saved directly.
	/// </summary>
	public void Character_Force(int lCharacter)
	{
		if(lCharacter != m_CurrentCharacter)
		{	
			m_CurrentCharacter = lCharacter;
			
			if (IsScreenActive)
			{
				StoreItem item = CharacterManager.Instance.GetCharacterItem(lCharacter);
				
				m_GridWrapper.CenterOnChild("Character_" + item.ItemId.ToString());
			}
			else
			{
				ChangeCharacter();
				
				MiderelController.Instance.PlayAnimationInstant("FrontEndTransitionIn");
				MiderelController.Instance.PlayAnimationQueued("FrontEnd");
				
				SaveCharacter();
			}
		}
	}
	
	/// <summary>
	/// Loads the selected character, snaps it to the intro position and rotation, restarts its
	/// front-end loop if it has an animation transform, and resets its shadow.
	/// </summary>
	private void ChangeCharacter()
	{
		CharacterManager.Instance.InitCharacter(m_CurrentCharacter, true);
		
		MiderelController.Instance.m_MiderelTransform.position            = UiInstance.m_IntroCharacterPosition.position;
		MiderelController.Instance.m_MiderelTransform.rotation            = UiInstance.m_IntroCharacterPosition.rotation;

		if (MiderelController.Instance.m_MiderelAnimationTransform != null) 
		{
			MiderelController.Instance.m_MiderelAnimationTransform.gameObject.SetActive(true);			
			MiderelController.Instance.PlayAnimationInstant("FrontEnd");

			SetAnimationVariationEnabled(true);
		}
		
		CharacterManager.Instance.ResetShadow();
	}
	
	private void SaveCharacter()
	{
        // Persists the selection. Choosing index 0 also removes the badge added by
        // AddMiderelBadge, if there is one.
        User.Instance.SetSetting("Outfit_Character", m_CurrentCharacter);

        if (m_MiderelBadge != null)
        {
            int miderelIndex = 0;

            if (m_CurrentCharacter == miderelIndex)
            {
                BadgeManager.Instance.RemoveBadgePath(m_MiderelBadge);
            }
        }
	}
	
	public void Character_InfoWindow()
	{
		// Toggles the info window based on whether its panel is currently active.
		Character_DisplayInfoWindow(!GetPanel("Character InfoWindow").gameObject.activeSelf);
	}
	
	/// <summary>
	/// The button used depends on whether the character selector is visible. Opening a closed
	/// window hides the button. Closing an open window restores the button and broadcasts
	/// CloseWindow. Any other combination does nothing.
	/// </summary>
	private void Character_DisplayInfoWindow(bool lOpen)
	{
		string buttonName = "ManagedButton CharacterInfo";

		if (!m_CharacterSelect.activeSelf)
		{
			buttonName = "ManagedButton CharacterInfo2";
		}

		if (!GetPanel("Character InfoWindow").gameObject.activeSelf)
		{
			if (lOpen)
			{
				DisplayPanel("Character InfoWindow", true);
				GetButton(buttonName).gameObject.SetActive(false);
			}
		} 
		else if (GetPanel("Character InfoWindow").gameObject.activeSelf && !lOpen) 
		{
			GetButton(buttonName).gameObject.SetActive(true);
			GetPanel("Character InfoWindow").BroadcastMessage("CloseWindow", "Character InfoWindow");
		}
	}
	
	/// <summary>
	/// Reads the name, stats and tokens of the character CharacterManager currently holds, not
	/// m_CurrentCharacter. That is why callers run it after ChangeCharacter. Tokens are shown as
	/// "count/max".
	/// </summary>
	private void SetupCharacterInfoWindow()
	{
		GetLabel("ManagedLabel CharacterInfoName").text = LocalisationManager.Instance.GetLocalisation("CharacterName" + CharacterManager.Instance.CharacterIndex.ToString());

		// Update stats for each character
		int stat = 0;
		User.Instance.GetSetting(string.Format("GameStat_{0}_TotalDistance", CharacterManager.Instance.CharacterName), out stat);
		GetLabel("ManagedLabel TotalDistance").text = stat.ToString();
		
		User.Instance.GetSetting(string.Format("GameStat_{0}_TotalCoins", CharacterManager.Instance.CharacterName), out stat);
		GetLabel("ManagedLabel TotalCoins").text = stat.ToString();

		User.Instance.GetSetting(string.Format("GameStat_{0}_TopRun", CharacterManager.Instance.CharacterName), out stat);
		GetLabel("ManagedLabel TopRun").text = stat.ToString();

		m_Tokens = CharacterManager.Instance.GetCharacterTokens();
		GetLabel("ManagedLabel TotalTokens").text = string.Format("{0}/{1}", m_Tokens.ToString(), CharacterManager.Instance.MaxTokens.ToString());
		
		UiInstance.SetSprite(GetSprite("ManagedSprite CharacterInfoToken"), CharacterManager.Instance.TokenGraphicName);
	}
	#endregion

	#region DailyNotifications
	/// <summary>
	/// Changes only when the visibility differs. It sets repositionNow on the grid instead of
	/// calling Reposition directly; the two setters below work the same way.
	/// </summary>
	public void SetDoubleCoinPromoVisible(bool lEnabled)
    {
        //only update if it has to
        if (m_DoubleCoinTimerTile.activeInHierarchy != lEnabled)
        {
            m_DoubleCoinTimerTile.SetActive(lEnabled);
            m_LeftGrid.repositionNow = true;
        }
    }

	public void SetStarterPackPromoVisible(bool lEnabled)
	{
		//only update if it has to
		if (m_StarterPackTile.activeInHierarchy != lEnabled)
		{
			m_StarterPackTile.SetActive(lEnabled);
			m_LeftGrid.repositionNow = true;
		}
	}

	public void SetOutfitPromoVisible(bool lEnabled)
    {
        //only update if it has to
        if (m_OutfitTimerTile.activeInHierarchy != lEnabled)
        {
            m_OutfitTimerTile.SetActive(lEnabled);
            m_LeftGrid.repositionNow = true;
        }
    }

    public void OpenDoublerPromoWindow()
    {
        DoubleCoinsPromoPopup.Instance.ShowMenu();
    }

    public void OpenOutfitPromoWindow()
    {
        OutfitPromoPopup.Instance.ShowMenu();
    }

    public void OpenFlashSale()
    {
        FlashSalePopup.Instance.ShowMenu();
    }

	public void OpenStarterPack()
	{
		StarterPackPromoPopup.Instance.ShowMenu();
	}
	/// <summary>
	/// Opens the goals menu at the daily event entry.
	/// </summary>
	public void OpenDailyEvent()
    {
        GoalsMenu.Instance.ShowMenuWithTarget("DailyEvent");
    }

	public void OpenCelebrityScoop()
    {
        GoalsMenu.Instance.ShowMenuWithTarget("CelebrityScoop");
    }
    #endregion
	
	#region Tutorial
	/// <summary>
	/// Centres the carousel on a fixed child name, then sets up the purchase tutorial UI.
	/// </summary>
	public void SetCharacterToRonaldo()
	{
		m_ChracterGrid.GetComponent<FFGridWrap>().CenterOnChild("Character_491");//search for character

		PurchaseTutorial.Instance.SetupTutorialUI();
	}

	/// <summary>
	/// Hides the tutorial blackout. A double-click on the clone's trigger now advances the
	/// tutorial, and the click handlers on the clone's button are cleared.
	/// </summary>
	public void HideBlackout()
	{
		PurchaseTutorial.Instance.SetupTutorialUI();

		PurchaseTutorial.Instance.blackoutPrefab.SetActive(false);
		UIEventTrigger trigger = PurchaseTutorial.Instance.clone.GetComponentInChildren<UIEventTrigger>();
        UIButton button = PurchaseTutorial.Instance.clone.GetComponentInChildren<UIButton>();
        
		trigger.onDoubleClick.Add(new EventDelegate(PurchaseTutorial.Instance, "NextStep"));
        button.onClick.Clear();
    }

    /// <summary>
    /// Restores normal time scale and control before advancing the purchase tutorial.
    /// </summary>
    public void ResetTime()
    {
        Time.timeScale = 1;
        MiderelController.Instance.ControlState = MiderelController.eControlState.Normal;

        PurchaseTutorial.Instance.NextStep();
    }
    #endregion

    #region Badges
    /// <summary>
    /// Ignores a null item. The ?. leaves m_MiderelBadge null, and skips FinalizePath, when there
    /// is no BadgeManager. Each call replaces the stored path.
    /// </summary>
    internal void AddMiderelBadge(StoreItem item)
    {
        if (item == null) return;
        m_MiderelBadge = BadgeManager.Instance?.AddPath("MainMenu", "Character_" + item.ItemId.ToString(), BadgeManager.EBadgeType.BasicBadge, null);

        if (m_MiderelBadge != null)
        {
            m_MiderelBadge.FinalizePath();
        }
	}

	/// <summary>
	/// Runs once per process, through the static flag, and only after the bonus character is
	/// unlocked. Each reward tagged "Gift" on an unpurchased item triggers the badge function, so
	/// an item with two such rewards is badged twice.
	/// </summary>
	void CheckForCharacterGifts()
	{
		if (_createdBadges || !CharacterManager.Instance.IsBonusCharacterUnlocked())
		{
			return;
		}

		for (int i = 0; i < StoreNames.Length; i++)
		{
			StoreFront store = StoreManager.Instance.FindStoreFront(StoreNames[i].StoreFront);

			for (int j = 0; j < store.Items.Length; j++)
			{
				StoreItem item = store.Items[j];

				for (int k = 0; k < item.Rewards.Length; k++)
				{
					ObjectTagRewardPackage rewardPackage = item.Rewards[k] as ObjectTagRewardPackage;

					if (rewardPackage != null && rewardPackage.Tag == "Gift" && (!User.Instance.CheckPurchase(item.ItemId)))
					{
						StoreNames[i].AddBadgeFn.Invoke(item, StoreNames[i].ButtonName);
					}
				}
			}
		}

		BadgeManager.Instance.RefreshBadgesForScreen(GetPanel("MainMenu"));
		_createdBadges = true;
	}
    /// <summary>
    /// Takes the item name up to its first '_'. If that part contains "Character", its last nine
    /// characters are dropped, so "AbcCharacter_Hat" gives "Abc". Names without it add no badge.
    /// The path runs from MainMenu "Celebrity", active while the character page shows that
    /// character, through the headgear entry and the accessory info button to "Purchase".
    /// </summary>
    public static void AddAccessoryBadge(StoreItem item, string buttonName = "Collect")
    {
		//Get Character page
		Character lPage = Character.Instance;

        string shortName = item.Name.IndexOf('_') < 0 ? item.Name : item.Name.Substring(0, item.Name.IndexOf('_'));
        if (shortName.Contains("Character"))
        {
            shortName = shortName.Substring(0, shortName.Length - "Character".Length);
        }
        else
        {
            shortName = null;
        }

	    if (shortName == "Ron")
	    {
		    shortName = "Ronaldo";
	    }

	    if (shortName == null)
	    {
		    return;
	    }

	    if (shortName == "Miderel" && !CharacterManager.Instance.IsBonusCharacterUnlocked())
	    {
		    return;
	    }

		// Copy of the short name, captured by the badge-active lambda.
		string path = new string(shortName.ToCharArray());

        StoreItem lCharacterItem = StoreManager.Instance.FindItemName("Character", "Character" + Array.IndexOf(CharacterManager.Instance.CharacterNames, shortName).ToString("00")); //Index of character

		BadgeManager.Instance.AddPath("MainMenu", "Celebrity", BadgeManager.EBadgeType.BasicBadge, (r) => lPage.BadgeActiveHandler_CharacterIs(path))
				   .AddPath("CharacterScreenTop", "Headgear_" + item.ItemId.ToString())
				   .AddPath("CharacterScreenTop", "ManagedButton AccessoryInfoOpen", (r) => lPage.BadgeActiveHandler_CurrentSkateboardItem(item))
				   .AddPath("Accessory InfoWindow", "Purchase")
				   .FinalizePath();
	}
	/// <summary>
	/// Handles only items whose names contain "_Upgrade". The last character gives the upgrade
	/// index, so a single digit is expected. The text before the last '_' names the base
	/// skateboard. For example, "AbcCharacter_Board_Upgrade3" gives index 3, board
	/// "AbcCharacter_Board" and short name "Abc". The path ends at "Upgrade_3" in the skateboard
	/// info window.
	/// </summary>
	public static void AddSkateboardBadge(StoreItem item, string buttonName = "Collect")
    {
        //Skateboard is a level up item for now

        if(item.Name.Contains("_Upgrade"))
        {
            //Get Character page
            Character lPage = Character.Instance;

            int index = item.Name[item.Name.Length - 1] - '0';
            int underIndex = item.Name.LastIndexOf('_');

	        string name = item.Name.Substring(0, underIndex);
	        StoreItem lStoreItem = StoreManager.Instance.FindItemName("Skateboard", name);

            underIndex = item.Name.IndexOf('_');
            string shortName = item.Name.Substring(0, underIndex);

            if (shortName.Contains("Character"))
            {
                shortName = shortName.Substring(0, shortName.Length - "Character".Length);
            }
            else
            {
                shortName = null;
            }

            if (shortName == "Ron")
            {
                shortName = "Ronaldo";
            }

			if (shortName == null)
			{
				return;
			}

			//Hide badge for miderel and evil monkey, when skates unlocked
			if (shortName == "Miderel" || shortName == "Monkey")
			{
				if (!CharacterManager.Instance.IsBonusCharacterUnlocked())
				{
					return;
				}
			}

            StoreItem lCharacterItem = StoreManager.Instance.FindItemName("Character", "Character" + Array.IndexOf(CharacterManager.Instance.CharacterNames, shortName).ToString("00")); //Index of character

			string path = new string(shortName.ToCharArray());

	        BadgeManager.Instance.AddPath("MainMenu", "Celebrity", BadgeManager.EBadgeType.BasicBadge, (r) => lPage.BadgeActiveHandler_CharacterIs(path))
					   .AddPath("CharacterScreenBottom", "Skateboard_" + lStoreItem.ItemId.ToString())
					   .AddPath("CharacterScreenBottom", "BottomExpand", (r) => lPage.BadgeActiveHandler_CurrentSkateboardItem(lStoreItem))
					   .AddPath("Skateboard InfoWindow", "Upgrade_" + index)
					   .FinalizePath();
        }
	}

	#endregion

    /// <summary>
    /// Set by AddMiderelBadge and removed by SaveCharacter when character 0 is chosen.
    /// </summary>
    private BadgeManager.BadgePath m_MiderelBadge;
    private BadgeManager.BadgePath[] giftBoxBadges;

    /// <summary>
    /// Seconds left before the idle auto-minimise; reset to m_IdleTime by input, ShowMenu and
    /// maximising.
    /// </summary>
    private float m_InactiveTime = 0f;
    /// <summary>
    /// True from the start of a drag until Character_OnFinishCallback. It blocks repeated
    /// transition-out animations and forces the finish step to apply.
    /// </summary>
    private bool m_CharacterTransition	= false;
	private int m_Tokens = 0;
	private float m_AnimationVarientTimer = 0f;
	/// <summary>
	/// Character chosen in the carousel. It can differ from CharacterManager's index until the
	/// finish callback applies it.
	/// </summary>
	private int m_CurrentCharacter = 0;
	/// <summary>
	/// Static, so once set after the first full scan it stays set for every instance of the screen.
	/// </summary>
	private static bool _createdBadges = false;
}

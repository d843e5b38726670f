/*
 * Builds and refreshes the settings menu from an inspector-set array of SettingInfo entries, with
 * one prefab row per entry under a table. ShowMenu clears the one-shot flags,
 * ShowMenu_InvokeNextFrame builds the rows and lays out the table, and HideMenu destroys them
 * again. Each row's click runs the entry's own onClick delegate and then SettingChanged, which
 * raises a pending flag. Update reads that flag and refreshes the rows in place, using each
 * entry's currentValue to pick colours, labels and toggle state. The other public methods are
 * click targets for single settings, such as flipping audio, restoring purchases, resetting the
 * tutorial, signing in or out of achievements, renaming the user and opening other screens.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.Store;

public class SettingsScreen : UISingletonScreen<SettingsScreen>
{
    /// <summary>
    /// Holds one row's configuration. When buttonNameEnabled and buttonNameDisabled differ, the row
    /// is drawn as a toggle whose state comes from currentValue. When they are equal, it is drawn
    /// as a plain button.
    /// </summary>
    [System.Serializable]
    public class SettingInfo
    {
        public string iconName;
        /// <summary>
        /// Picks which of the panel's two icon objects is shown; both always get the same sprite.
        /// </summary>
        public bool iconIsSnug;

        [UILocalisationAttribute(null)]
        public string settingName;
        [UILocalisationAttribute(null)]
        public string buttonNameEnabled;
        [UILocalisationAttribute(null)]
        public string buttonNameDisabled;
        /// <summary>
        /// When set, the row's background colours are forced to the enabled and toggle colours
        /// whatever currentValue holds.
        /// </summary>
        public bool oneShot;

        /// <summary>
        /// Added to the click list before the SettingChanged delegate, so the setting's own action
        /// runs before the refresh flag is raised.
        /// </summary>
        public EventDelegate onClick;
        /// <summary>
        /// Read as a bool; when invalid, the row shows the disabled label with the enabled and
        /// toggle colours.
        /// </summary>
        public PropertyReference currentValue;

        /// <summary>
        /// When false, the row is hidden whenever the game state is anything other than MainMenu.
        /// </summary>
        public bool availableInPause;

        public bool m_ChinaBuild;

        /// <summary>
        /// Rows with this set are always deactivated by UpdateSettingsPanels.
        /// </summary>
        public bool m_ChinaOnly;

        // used for OneShots like Restore Purchases etc
        [HideInInspector]
        public bool oneShotActivated;
    }

    public GameObject m_settingPrefab;

    public UITable m_table;

    /// <summary>
    /// Enabled colour fills both backgrounds when currentValue is true, and disabled colour fills
    /// them otherwise; toggle colour replaces the button background for one-shot or value-less
    /// rows.
    /// </summary>
    public Color m_enabledColour;
    public Color m_disabledColour;
    public Color m_toggleColour;

    UILabel m_facebookSetting;

    public SettingInfo[] AllSettings;

    protected override string m_ScreenName { get { return "Settings"; } }

    [SerializeField]
    private UILabel m_VersionLabel;

    private List<UIPanel> restorePanels;


    /// <summary>
    /// Clearing oneShotActivated before the base show makes every one-shot button clickable again
    /// each time the screen opens.
    /// </summary>
    public override void ShowMenu()
    {
        // no longer one shot per session
        for (int i = 0; i < AllSettings.Length; i++)
            AllSettings[i].oneShotActivated = false;

        base.ShowMenu();
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        // Rebuild is needed because HideMenu destroyed the previous rows.
        UpdateSettingsPanels(true);
        m_table.Reposition();

        // Deferred one frame so the grid reset runs after Reposition has laid the rows out.
        this.InvokeFrameFF("ResetScroll", 1);
    }

    public void ResetScroll()
    {
        m_table.GetComponent<FFGrid>().ResetPosition();
    }

    public override void HideMenu()
    {
        base.HideMenu();
       
        Generic.DestroyChildren(m_table.gameObject);
    }

    /// <summary>
    /// The in-place path uses GetChild(i) as the row for AllSettings[i], so a rebuild is forced
    /// whenever the child count differs. For example, 8 entries with 0 children after HideMenu
    /// gives a rebuild.
    /// </summary>
    public void UpdateSettingsPanels(bool rebuild)
    {
        if (m_table.transform.childCount != AllSettings.Length)
            rebuild = true;

        if (rebuild)
            Generic.DestroyChildren(m_table.gameObject);
        
        for(int i=0;i < AllSettings.Length;i++)
        {
            var lSetting = AllSettings[i];

            GameObject lGo = null;
            if(rebuild)
            {
                lGo = GameObject.Instantiate(m_settingPrefab);
                Generic.ObjectAttach(lGo.transform, m_table.transform);
                //add to the grid
            }
            else
                lGo = m_table.transform.GetChild(i).gameObject;

            bool bTurnOn = true;

            if(GameController.Instance.state != GameController.State.MainMenu && lSetting.availableInPause == false)
                bTurnOn = false;
            if(lSetting.m_ChinaOnly)
                bTurnOn = false;
            
            //load all the visual icons
            if (lSetting.iconName == "##GAMECENTER##" || lSetting.iconName == "ButtonIcon_GooglePlayBadge" || lSetting.iconName == "ButtonIcon_GameCenter")
            {
                // Any of the three achievement icon names becomes the badge icon, and settingName
                // is rewritten to LogOut or Login from the current sign-in state. The SettingInfo
                // itself is changed, so the new text persists between refreshes.
                lSetting.iconName = "ButtonIcon_GooglePlayBadge";
                
                if (FFAchievementManager.Instance.LoggedIn)
                    lSetting.settingName = "LogOut";
                else
                    lSetting.settingName = "Login";
            }

            lGo.SetActive(bTurnOn);
            SettingsPanel lPanel = lGo.GetComponent<SettingsPanel>();
            lPanel.name.text = LocalisationManager.Instance.GetLocalisation(lSetting.settingName);
           
            UI.Instance.SetSprite(lPanel.icon, lSetting.iconName);
            UI.Instance.SetSprite(lPanel.iconSnug, lSetting.iconName);
            lPanel.icon.gameObject.SetActive(!lSetting.iconIsSnug);
            lPanel.iconSnug.gameObject.SetActive(lSetting.iconIsSnug);
            
            // A new delegate is bound to this entry on every pass, so SettingChanged receives the
            // matching SettingInfo. Both click lists are cleared first so reused rows don't
            // collect duplicate handlers.
            EventDelegate lED = new EventDelegate(this, "SettingChanged");
            lED.parameters[0].value = lSetting;
            
            lPanel.toggle.onClick.Clear();
            lPanel.button.onClick.Clear();
            if (lSetting.buttonNameDisabled != lSetting.buttonNameEnabled )
            {
                if (lSetting.currentValue==null)
                    Debug.LogError("Setting doesn't have currentValue setup to get and set it's current state. Setting:" + lSetting.settingName);
                
                lPanel.button.gameObject.SetActive(false);
                lPanel.toggle.gameObject.SetActive(true);
                
                lPanel.toggle.onClick.Add(lSetting.onClick);
                lPanel.toggle.onClick.Add(lED);
            }
            else
            {
                lPanel.button.gameObject.SetActive(true);
                lPanel.toggle.gameObject.SetActive(false);
                
                lPanel.button.onClick.Add(lSetting.onClick);
                lPanel.button.onClick.Add(lED);

                // A one-shot that has already fired disables the button. The lines below dim it to
                // half alpha and show the tick.
                lPanel.button.enabled = !lSetting.oneShotActivated;
            }
            
            lPanel.buttonAlpha.alpha = lSetting.oneShotActivated ? 0.5f : 1f;
            lPanel.tick.gameObject.SetActive(lSetting.oneShotActivated);
            
            // isValid is tested first so Get is only called on a valid reference, and its result
            // is cast to bool.
            if (lSetting.currentValue.isValid && (bool)lSetting.currentValue.Get())
            {
                lPanel.mainBG.color = lPanel.buttonBG.color = m_enabledColour;
                
                lPanel.buttonText.text = LocalisationManager.Instance.GetLocalisation(lSetting.buttonNameEnabled);
                
                lPanel.toggleRootOn.gameObject.SetActive(true);
                lPanel.toggleRootOff.gameObject.SetActive(false);
            }
            else
            {
                lPanel.mainBG.color = lPanel.buttonBG.color = m_disabledColour;
                lPanel.buttonText.text = LocalisationManager.Instance.GetLocalisation(lSetting.buttonNameDisabled);
                
                lPanel.toggleRootOn.gameObject.SetActive(false);
                lPanel.toggleRootOff.gameObject.SetActive(true);
            }
            
            // Runs after the state colours, so for one-shot or value-less rows it overrides
            // whatever they set.
            if (lSetting.oneShot || lSetting.currentValue.isValid == false)
            {
                lPanel.mainBG.color = m_enabledColour;
                lPanel.buttonBG.color = m_toggleColour;
            }
            
        }

        if (m_VersionLabel != null)
        {
            // The label is hidden if either part is empty; otherwise version 1.4 with build 212
            // shows "v1.4.212".
            string lRevision = BuildConfig.GetData("BuildNumber");
            if (string.IsNullOrEmpty(Application.version) || string.IsNullOrEmpty(lRevision))
            {
                m_VersionLabel.gameObject.SetActive(false);
            }
            else
            {
                m_VersionLabel.gameObject.SetActive(true);
                m_VersionLabel.text = string.Format("v{0}.{1}", Application.version, lRevision);
            }
        }
    }

    bool m_UpdatePanelPending = false;
    /// <summary>
    /// Only raises the flag; the actual refresh happens in Update while the screen is active.
    /// </summary>
    void SettingChanged(SettingInfo setting)
    {
        m_UpdatePanelPending = true;
    }

    public bool SignedInToFacebook
    {
        get
        {
            // True only when the connectivity monitor reports online and the login manager reports
            // a login.
            return ConnectivityMonitor.Primary.CurrentlyOnline && FacebookLoginManager.Singleton.IsLoggedIn();
        }
    }

    public void SettingsFacebookCallback()
    {
        
    }

    public void SettingsSoundCallback()
    {
        // Flips the stored flag only; no row is touched here.
        AudioController.Instance.sfxEnabled = !AudioController.Instance.sfxEnabled;
    }

    public void SettingsMusicCallback()
    {
        AudioController.Instance.musicEnabled = !AudioController.Instance.musicEnabled;
    }

    public void SettingsRestoreCallback()
    {
        // Both handlers are subscribed before the restore starts, so neither the result nor a
        // cancel can be missed.
        UI.Instance.DisplayWaitPanelWithCancelButton(true);
        UI.Instance.OnWaitBackButtonPressed += p_CancelButtonCallback;
        Unibiller.onTransactionsRestored += p_RestorePurchaseCallback;
        Unibiller.restoreTransactions();
    }

    void p_RestorePurchaseCallback( bool lResult )
    {
        // Either the result or a cancel, whichever arrives first, unsubscribes both handlers and
        // hides the wait panel, so repeated restores don't stack handlers.
        Unibiller.onTransactionsRestored -= p_RestorePurchaseCallback;

        UI.Instance.DisplayWaitPanelWithCancelButton(false);
        UI.Instance.OnWaitBackButtonPressed -= p_CancelButtonCallback;

        if( lResult )
        {
            Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation( LocalisationEnum.RestorePurchases.ToString() ),
                                                  LocalisationManager.Instance.GetLocalisation( LocalisationEnum.Restore_Successful.ToString() ));
        }
        else
        {
            Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation( LocalisationEnum.RestorePurchases.ToString() ), 
                                                  LocalisationManager.Instance.GetLocalisation( LocalisationEnum.Restore_Failed.ToString() ));
        }
    }

    void p_CancelButtonCallback()
    {
        // Only stops listening and hides the panel; nothing here stops the restore request itself.
        Unibiller.onTransactionsRestored -= p_RestorePurchaseCallback;

        UI.Instance.DisplayWaitPanelWithCancelButton(false);
        UI.Instance.OnWaitBackButtonPressed -= p_CancelButtonCallback;
    }

    public bool m_RestoringiOSTransactions;

    void Update()
    {
        // Nothing runs while the screen is inactive, so a pending refresh waits until the screen
        // is shown.
        if (IsScreenActive == false)
            return;

        if (m_UpdatePanelPending)
        {
            UpdateSettingsPanels(false);
        }
        // Polls the iOS restore status each frame while the flag is set. Success shows a finished
        // message and failure shows a needs-connection error, and both clear the flag and hide the
        // Wait panel.
        if (m_RestoringiOSTransactions)
        {
            if (FFInAppPurchaseIOS.HasRestorePurchasesCompleted())
            {
                m_RestoringiOSTransactions = false;
                Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RestorePurchases.ToString()), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Finished.ToString()));
                
                UI.Instance.DisplayPanel("Wait", false);
            }
            else if (FFInAppPurchaseIOS.HasRestorePurchasesFailed())
            {
                m_RestoringiOSTransactions = false;
                Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error.ToString()), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.NeedConnection.ToString()));
                
                UI.Instance.DisplayPanel("Wait", false);
            }
        }
    }

    public void SettingsCreditsCallback()
    {
    }

    public void SettingsSuggestionCallback()
    {
    }

    public void SettingsTutorialCallback()
    {
        // Only acts once the tutorial is complete. It zeroes the Tutorial_Tilt setting, resets the
        // tutorial, confirms with a message and refreshes the front-end character.
        if (GameController.Instance.tutorialComplete)
        {
            User.Instance.SetSetting("Tutorial_Tilt", 0);
            GameController.Instance.ResetTutorial();

            Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.TutorialTitle.ToString()), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.TutorialReset.ToString()));
            UiInstance.FrontendCharacterUpdate();
        }
    }

    public void SettingsStatsCallback()
    {
        if (!FFAchievementManager.Instance.LoggedIn)
        {
            // Only sign-in passes a callback, so the row refreshes after sign-in completes;
            // sign-out raises no flag here.
            FFAchievementManager.Instance.SignIn(FFAchievementManagerCallback);
        }
        else
        {
            FFAchievementManager.Instance.SignOut();
        }
        
    }
    public void FFAchievementManagerCallback( bool Result )
    {
        Debug.Log("FFAchievementManagerCallback = " + Result);
        // Force a visual update
        m_UpdatePanelPending = true;
    }
    public void SettingsLanguageCallback()
    {
        UISingletonScreen<UIScreen>.Instance.ShowMenu();
    }
    public void SettingsDebugCallback()
    {
        MoonBug.Show();
    }
    #region redeem
    public void ButtonOpenRedeemCode()
    {
        RedeemCodePanel.Instance.ShowMenu();
    }
    #endregion
    
    #region rename
    /// <summary>
    /// Needs both the game's internet flag and platform reachability. The first rename is free, and
    /// later ones are priced by the Misc/UsernameChange store item.
    /// </summary>
    public void ResetUserName()
    {
        // Check for an internet connection. Without it we can't do this
        if (GameController.Instance.HasInternet && Application.internetReachability != NetworkReachability.NotReachable)
        {
            // Has this player renamed before?
            if (!UsernameEntryPage.Instance.HasRenamedBefore)
            {
                _TriggerRename();
            }
            else
            {
                // This is a re-name, so check for the gems
                StoreItem lCost = StoreManager.Instance.FindItemName("Misc", "UsernameChange");
                if (lCost != null)
                {
                    // The first cost is read as a gem package. For example, with a cost of 50 gems
                    // a user holding 30 goes to Purchase instead, and a user holding 60 gets the
                    // rename with the cost attached.
                    int gems = (lCost.Costs[0] as EvneDor.MiderelTrollRace2.StoreItems.GemPackage).Gems;

                    int lCurrentGems = 0;
                    User.Instance.GetSetting("Currency_Gems", out lCurrentGems);
                    if (lCurrentGems >= gems)
                    {
                        _TriggerRename(lCost);
                    }
                    else
                    {
                        // Open the shop to the gem pack
                        StoreManager.Instance.Purchase(lCost);
                    }
                }
                else
                {
                    // A missing store item is reported with the connectivity error.
                    Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title),
                        LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity));
                }
            }
        }
        else
        {
            Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title),
                LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity));
        }
    }

    private void _TriggerRename(StoreItem lCost = null)
    {
        // A null cost means a free rename and the regular confirm sound; a cost gives the gem
        // sound.
        UsernameEntryPage.Instance.SetConfirmSoundType((lCost == null) ? UsernameEntryPage.SoundType.Regular : UsernameEntryPage.SoundType.Gem);
        // The callback only acts on success, marking the rename as used. The purchase is made only
        // after a successful rename, so a cancelled entry charges nothing.
        UsernameEntryPage.Instance.ShowMenu((bool lSuccess) =>
        {
            if (lSuccess)
            {
                UsernameEntryPage.Instance.HasRenamedBefore = true;
                Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Username),
                                                      LocalisationManager.Instance.GetLocalisation(LocalisationEnum.UsernameChangeSucess));

                if (lCost != null)
                {
                    StoreManager.Instance.Purchase(lCost);
                }
            }
        });
    }
    #endregion
}

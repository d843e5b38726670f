/*
 * Shows the weekly hunt result after a run and offers the hunt's reward product, either as a free
 * unlock once the token target is reached or as a store purchase. ShowMenu fills the labels, reads
 * the stored "HuntOverall" total and seeds the bar animation, then calls GetProduct,
 * SetupCharacterForPopup and DisplayCharacter in that order. Update moves the progress bar forward
 * each frame while the screen is active. scoopComplete is set true in ShowMenu and later decides
 * both the buy label and which branch PurchaseProduct takes. A store purchase finishes through a
 * StoreManager event, which equips the item, unhooks the handlers and hides the popup.
 */
using UnityEngine;
using UnityEngine.Analytics;
using EvneDor.Store.Core;
using System.Collections.Generic;
using BrivaRo.Metrics;
using EvneDor;
using EvneDor.MiderelTrollRace2.StoreItems;
using System;

public class CelebrityScoopUpsellPopup : UISingletonScreen<CelebrityScoopUpsellPopup>
{
    [Header ("-= UI Elements =-")]
    public ClippedProgressBar m_overallProgressBar;
    public UILabel m_overallProgressText;
    public UILabel m_timeRemain;

    public PriceRewardLabel m_price;

    public UILabel m_TitleLabel;
    public UILabel m_PowerupLabel;
    public UILabel m_BuyLabel;
    public UILabel m_OfferLabel;
    public GameObject m_RemainingStar;

    [Header ("-= Character Rendering =-")]
    [SerializeField] private bool m_ActivelySetCharacter = false;
    [SerializeField] private CharacterManager.WindowDisplayData m_DisplayData;

    private Transform m_CharacterAnchor;
    private StoreItem _storeItem;
    /// <summary>
    /// Becomes true when the stored hunt total reaches the grand prize quantity. It must be set
    /// before GetProduct runs, because it picks the buy label text.
    /// </summary>
    private bool scoopComplete = false;
    /// <summary>
    /// Animates the bar fill between the fraction before this run and the fraction after it.
    /// ShowMenu seeds it and Update advances it each frame.
    /// </summary>
    private UIUtil.TimedFloatScoreUpdate barUpdater = new UIUtil.TimedFloatScoreUpdate(1f, 0.0f);

    protected override string m_ScreenName
    {
        get
        {
            return "ScoopUpsellInner";
        }
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
        Debug.Log("Setting up Scoop Upsell Popup");
        m_TitleLabel.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.WeeklyHuntTitle_City), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(SingletonMonoBehaviour<GameController>.Instance.CurrentCity));
        m_OfferLabel.text = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.PrizeOfferString;

        // Routes the back button to HideMenu, so leaving this way still tears down the character
        // window.
        SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = HideMenu;
        
        MetricsManager.LogEvent("GamePlay", "TokensCollectedThisRun", new Dictionary<string, object>()
        {
            { "Tokens", SingletonMonoBehaviour<UI>.Instance.m_Tokens.ToString() }
        });

        // Worked example: target 100, HuntOverall 90, 15 tokens this run. The after fraction is
        // 0.9 and the before fraction is (90-15)/100 = 0.75, so the bar starts at 0.75 and grows
        // by 0.15.
        int lScoopPoint = 0;
        SingletonMonoBehaviour<User>.Instance.GetSetting("HuntOverall", out lScoopPoint);
        float lAfterUpdate = (float)lScoopPoint / (float)SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WeeklyHuntGrandPrizeTokenQuantity;
        float lBeforeUpdate = (float)(lScoopPoint - (int)SingletonMonoBehaviour<UI>.Instance.m_Tokens) / (float)SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WeeklyHuntGrandPrizeTokenQuantity;

        // The starting point is clamped to 1, but the increment uses the unclamped difference.
        // With 110 total and 20 tokens, the bar starts at 0.9, grows by 0.2 toward 1.1, and Update
        // clamps the drawn value to 1.
        barUpdater.SetCurrentScore(Mathf.Min(lBeforeUpdate, 1f));
        barUpdater.IncrementScore(lAfterUpdate - lBeforeUpdate);

        if (lScoopPoint >= SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WeeklyHuntGrandPrizeTokenQuantity)
        {
            scoopComplete = true;
        }

        // The numerator is capped at the target, so a total of 110 against 100 shows "100 / 100".
        m_overallProgressText.text = string.Format("{0} / {1}", Mathf.Min(lScoopPoint, SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WeeklyHuntGrandPrizeTokenQuantity), SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WeeklyHuntGrandPrizeTokenQuantity);

        //Get store purchase info here and update text.
        Debug.Log("Getting Product");
        GetProduct();

        Debug.Log("Setting up Character");
        SetupCharacterForPopup();
        Debug.Log("Displaying Character");
        // The character is loaded in SetupCharacterForPopup before the window shows it, so the
        // reward gear is visible when the popup opens.
        DisplayCharacter(true);
    }

    public override void HideMenu()
    {
        //Stop miderel sequence
        DisplayCharacter(false);
        base.HideMenu();
    }

    public void Update()
    {
        // Every step below runs only while the popup is shown. Once it is hidden, the bar stops
        // animating and the cutscene camera is no longer forced on.
        if (IsScreenActive)
        {
            barUpdater.Update();
            m_overallProgressBar.value = Mathf.Min(barUpdater.GetCurrentValue(), 1f);
            m_timeRemain.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Missions_Left.ToString()), SingletonMonoBehaviour<WeeklyHuntManager>.Instance.GetTimeLeftAsString(-1));

            //Keep The Cutscene Camera Active (no switching to game)
            if (!SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject)
            {
                SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject = true;
            }

            // When enabled in the inspector, the character position is applied again every frame,
            // not only once when the window opens.
            if (m_ActivelySetCharacter)
            {
                SingletonMonoBehaviour<CharacterManager>.Instance.DisplayCharacterPosition(m_DisplayData);
            }
        }
    }

    /// <summary>
    /// Sets up the price display and the buy button text. If the reward can't be upsold, the price
    /// and star are hidden and the button reads Okay, and PurchaseProduct will then just close the
    /// popup.
    /// </summary>
    void GetProduct()
    {
        if (SingletonMonoBehaviour<WeeklyHuntManager>.Instance.CanUpsellReward())
        {
            string lRewardProductName = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.GetCurrentRewardProductName();
            // The item found by category and name is used only to fill the price label. The
            // purchase and the unlock both use WeeklyHuntManager.RewardProduct.
            _storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(SingletonMonoBehaviour<WeeklyHuntManager>.Instance.CelebrityScoopRewardProductCategory, lRewardProductName);

            m_price.SetFromItem(_storeItem);

            if(scoopComplete)
            {
                m_BuyLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Unlock.ToString());
            }
            else
            {   
                m_BuyLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy_Now_Exclaim.ToString());
            }

            m_price.gameObject.SetActive(true);
            m_RemainingStar.SetActive(true);
        }
        else
        {
            m_price.gameObject.SetActive(false);
            m_RemainingStar.SetActive(false);
            m_BuyLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Okay.ToString());
        }
        
        Debug.Log("Product acquisition complete.");
    }

    /// <summary>
    /// Handles the buy button with three outcomes. With no upsell it closes the popup, with a
    /// completed scoop it equips the reward for free, and otherwise it starts a store purchase.
    /// </summary>
    public void PurchaseProduct()
    {
        if (!SingletonMonoBehaviour<WeeklyHuntManager>.Instance.CanUpsellReward())
        {
            // Hide the popup to allow progression.
            HideMenu();
            return;
        }
        
        if (scoopComplete)
        {
            // A completed scoop needs no payment: the reward is equipped straight away and logged
            // as "Unlocked".
            SingletonMonoBehaviour<WeeklyHuntManager>.Instance.EquipReward(SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct);
            MetricsManager.LogEvent("GamePlay", "CelebrityScoopUpsellUnlocked", new Dictionary<string, object>()
            {
                { "ProductName", SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct.Name },
                { "Type", "Unlocked"}
            });
            HideMenu();
        }
        else
        {
            Debug.Log("PurchaseProduct");
            SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = SingletonMonoBehaviour<GameController>.Instance.BackButtonFN;
            // Each handler is removed before it is added, so pressing buy several times leaves
            // only one subscription. This stops the reward being equipped more than once per
            // purchase.
            SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
            SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += cancelButtonCallback;
            SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= Instance_PurchaseComplete;
            SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete += Instance_PurchaseComplete;
            // Passes this method itself as the second argument to Purchase.
            SingletonMonoBehaviour<StoreManager>.Instance.Purchase(SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct, PurchaseProduct);
        }
    }

    /// <summary>
    /// Runs when StoreManager raises PurchaseComplete. It equips the item the event delivers, but
    /// the metrics entry uses RewardProduct's name. It then removes both handlers, so later
    /// purchases made elsewhere don't reach this popup.
    /// </summary>
    private void Instance_PurchaseComplete(object sender, StoreItem item)
    {
        SingletonMonoBehaviour<WeeklyHuntManager>.Instance.EquipReward(item);

        MetricsManager.LogEvent("GamePlay", "CelebrityScoopUpsellUnlocked", new Dictionary<string, object>()
        {
            { "ProductName", SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct.Name },
            { "Type", "Purchased"}
        });
        Debug.Log("Instance_PurchaseComplete");
        SingletonMonoBehaviour<StoreManager>.Instance.PurchaseComplete -= Instance_PurchaseComplete;
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
        HideMenu();
    }

    /// <summary>
    /// Runs when the wait panel's back button is pressed during a purchase. It hides the panel and
    /// removes only itself, leaving the PurchaseComplete handler subscribed. A purchase that
    /// completes later still equips the reward and hides the popup.
    /// </summary>
    private void cancelButtonCallback()
    {
        Debug.Log("cancelButtonCallback");
        SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
    }

    /// <summary>
    /// Shows the character window with the board animation, or tears it down. Teardown stops the
    /// window, resets the character, refreshes the skateboard and plays the front-end animation.
    /// </summary>
    private void DisplayCharacter(bool lShow)
    {
        if (lShow)
        {
            SingletonMonoBehaviour<CharacterManager>.Instance.DisplayCharacterWindow(m_DisplayData);
            SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("BoardCycle");
        }
        else
        {
            SingletonMonoBehaviour<CharacterManager>.Instance.StopDisplayCharacterWindow();
            SingletonMonoBehaviour<CharacterManager>.Instance.ResetCharacter();
            SingletonMonoBehaviour<CharacterManager>.Instance.RefreshSkateboard();
            SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("FrontEnd");
        }
    }

    /// <summary>
    /// Decides from the reward's item references whether the reward is an outfit or a board. A
    /// reward with no "Gear" reference is treated as a board: headgear stays empty and the board's
    /// power text is shown. Otherwise the outfit's power text is shown.
    /// </summary>
    private void SetupCharacterForPopup()
    {
        string lGearID = GetItemRefID("Gear");
        string lHeadgearID = "";
        string boardID = "";


        if (String.IsNullOrEmpty(lGearID))
        {
            boardID = GetItemRefID("Skateboard");
            // Normalises a null gear reference to an empty string before LoadCharacter.
            lGearID = "";
            SetBoardPowerText(boardID);
        }
        else
        {
            lHeadgearID = GetItemRefID("Headgear");
            boardID = GetItemRefID("Skateboard");
            SetClothingPowerupText(lGearID);
        }

        SingletonMonoBehaviour<CharacterManager>.Instance.LoadCharacter(eAvatar.Ronaldo, lGearID, lHeadgearID, boardID);
    }

    public void ResetShadow()
    {
        SingletonMonoBehaviour<CharacterManager>.Instance.ResetShadow();
    }

    /// <summary>
    /// Returns the ItemRef of the first ItemReferenceReward in RewardProduct.Rewards whose StoreRef
    /// ends with the given suffix, or "" if none matches. Rewards of other types give null from the
    /// cast and are skipped, and a "Skateboard" suffix matches any StoreRef that ends in
    /// "Skateboard".
    /// </summary>
    private string GetItemRefID(string lFromStore)
    {
        ItemReferenceReward lSmash;
        StoreItem lStoreToCheck = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct;
        for (int xIndex = 0; xIndex < lStoreToCheck.Rewards.Length; xIndex++)
        {
            lSmash = lStoreToCheck.Rewards[xIndex] as ItemReferenceReward;
            if (lSmash != null)
            {
                if (lSmash.StoreRef.EndsWith(lFromStore))
                {
                    return lSmash.ItemRef;
                }       
            }
        }
        return "";
    }

    public void SetClothingPowerupText(string lClothingID)
    {
        OutfitPowerManager.OutfitPower lOutfitPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetPower(lClothingID);
        // If no power is registered under the outfit ID, the same ID with "_Torso" appended is
        // tried.
        if (lOutfitPower == null)
        {
            // Retry with the torso part if it doesn't exist.
            lOutfitPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetPower(lClothingID + "_Torso");
        }
        // LocalisationEnum.Any marks "no label found". It stays Any when no power was found or
        // when the power type has no case below, and the label is then hidden.
        LocalisationEnum lLabelLocal = LocalisationEnum.Any;
        if(lOutfitPower != null)
        {
            switch (lOutfitPower.m_PowerType)
            {
                case eOutfitPower.SkateboardTimer:
                    lLabelLocal = LocalisationEnum.Update_Ability_Skateboard_Short;
                    break;
                case eOutfitPower.DoubleJumpTimer:
                    lLabelLocal = LocalisationEnum.Update_Ability_SpringBoots_Short;
                    break;
                case eOutfitPower.MagnetTimer:
                    lLabelLocal = LocalisationEnum.Update_Ability_Magnet_Short;
                    break;
                case eOutfitPower.PointsDistance:
                    lLabelLocal = LocalisationEnum.UpdateAbility_DistancePoints_Short;
                    break;
                case eOutfitPower.PointsDuckJump:
                    lLabelLocal = LocalisationEnum.Update_Ability_JumpPoints_Short;
                    break;
                case eOutfitPower.WingSuitTimer:
                    lLabelLocal = LocalisationEnum.Update_Ability_Wingsuit_Short;
                    break;
                case eOutfitPower.SkateboardCooldownTimer:
                    lLabelLocal = LocalisationEnum.Update_Ability_Grind_Short;
                    break;
                case eOutfitPower.ScoreMultiplierTimer:
                    lLabelLocal = LocalisationEnum.Update_Ability_ScoreMultiplier_Short;
                    break;
            }
        }

        if (lLabelLocal == LocalisationEnum.Any)
        {
            Debug.LogError("Outfit has invalid powerup, unable to display powerup label");
            m_PowerupLabel.gameObject.SetActive(false);
            return;
        }
        
        m_PowerupLabel.gameObject.SetActive(true);
        // The localised template gets the "new outfit" text as its first argument and the power's
        // value as its second.
        m_PowerupLabel.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lLabelLocal.ToString()),
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.New_Outfit.ToString()), lOutfitPower.m_Value);
        
    } // func


    /// <summary>
    /// Works like SetClothingPowerupText, but takes the board's power from
    /// OutfitPromoPopup.GetDisplayableSkateboardPower and maps skateboard power types to their
    /// labels. Types without a case leave Any, which logs an error and hides the label.
    /// </summary>
    public void SetBoardPowerText(string lBoardID)
    {
        OutfitPowerManager.SkateboardPower lPower = OutfitPromoPopup.GetDisplayableSkateboardPower(lBoardID);
        LocalisationEnum lLabelLocal = LocalisationEnum.Any;

        switch (lPower.m_PowerType)
        {
            case eSkateboardPower.CoinMultiplier:
                lLabelLocal = LocalisationEnum.SkateboardPower_CoinMultiplier;
                break;
            case eSkateboardPower.ComboMultiplier:
                lLabelLocal = LocalisationEnum.SkateboardPower_ComboMultiplier;
                break;
            case eSkateboardPower.GrindRecharging:
                lLabelLocal = LocalisationEnum.SkateboardPower_GrindRecharging;
                break;
            case eSkateboardPower.Invincibility:
                lLabelLocal = LocalisationEnum.SkateboardPower_Invincibility;
                break;
            case eSkateboardPower.JumpHeight:
                lLabelLocal = LocalisationEnum.SkateboardPower_JumpHeight;
                break;
            case eSkateboardPower.Magnet:
                lLabelLocal = LocalisationEnum.SkateboardPower_Magnet;
                break;
            case eSkateboardPower.ScyllaTimer:
                lLabelLocal = LocalisationEnum.SkateboardPower_ScyllaTimer;
                break;
            case eSkateboardPower.SpeedBoost:
                lLabelLocal = LocalisationEnum.SkateboardPower_SpeedBoost;
                break;
            case eSkateboardPower.Teleport:
                lLabelLocal = LocalisationEnum.SkateboardPower_Teleport;
                break;
            case eSkateboardPower.TrailEffect:
                lLabelLocal = LocalisationEnum.SkateboardPower_TrailEffect;
                break;
        }

        if (lLabelLocal == LocalisationEnum.Any)
        {
            Debug.LogError("Skateboard has invalid powerup, unable to display powerup label");
            m_PowerupLabel.gameObject.SetActive(false);
            return;
        }

        m_PowerupLabel.gameObject.SetActive(true);
        m_PowerupLabel.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lLabelLocal.ToString()),
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.New_Outfit.ToString()), lPower.m_Value);
    } // func

} // class

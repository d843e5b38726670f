/*
 * Shows one IAP pack as a tile whose buy button depends on a mission tied to the store item. Init
 * fills in the name, image, objective text, progress bar, badges and a grid of reward entries, and
 * marks the pack as owned or not owned. Buying hands the item to the store manager. When a
 * purchase completes, the shop's pack tab is rebuilt and the mission manager is asked for the next
 * pack mission. A static field tracks the expanded tile so that opening one tile closes any other.
 * Closed tiles disable their extra buttons.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;

public class IAPPackItemTile : MonoBehaviour
{
    /// <summary>
    /// Shared by all tiles, this holds the single tile that is currently expanded, or null when
    /// none is.
    /// </summary>
    private static IAPPackItemTile m_OpenTile = null;

    [SerializeField]private UISprite m_ProductImage = null;
    [SerializeField]private UILabel m_ProductName = null;
    [SerializeField]private UIButton m_BuyButton = null;
    [SerializeField]private GameObject m_Padlock;
    [SerializeField]private UILabel m_objective;
    [SerializeField]private GameObject m_rewardPrefab;
    [SerializeField]private GameObject m_bottomPanel;
    [SerializeField]private GameObject m_tick;
    [SerializeField]private UIGrid m_rewardGrid;

    [SerializeField]private BadgeComponent m_expandBadge;
    [SerializeField]private BadgeComponent m_purchaseBadge;
    [SerializeField]private ClippedProgressBar m_progress;

    /// <summary>
    /// These buttons respond only while this tile is expanded. Toggle switches both the button
    /// component and its BoxCollider2D, so each entry needs that collider.
    /// </summary>
    [SerializeField]private UIButton[] m_DisableIfClosed = null;
    [SerializeField]private List<EventDelegate> m_OnToggle = null;

    public StoreItem StoreItem { get { return m_StoreItem; } }
    private StoreItem m_StoreItem;
    private string m_StoreFront;
    public bool IsOpen { get; private set; }

    private UIDragScrollView m_DragScrollView;

    private void OnDestroy()
    {
        // The handler is only added by BuyButtonPressed. Removing it here stops a destroyed tile
        // from receiving later purchase events.
        StoreManager.Instance.PurchaseComplete -= _OnPurchaseSuccess;
    }

    public void Init(StoreItem lStoreItem, string lStoreFront, bool owned)
    {
        // No tile is open by default
        IsOpen = false;

        m_StoreItem = lStoreItem;
        m_StoreFront = lStoreFront;

        // Removes reward entries left by any earlier Init before the grid is rebuilt below.
        Generic.DestroyChildren(m_rewardGrid.gameObject);

        Mission viewMission = MissionManager.Instance.GetMissionFromStoreItem(lStoreItem);

        UI.Instance.SetSprite(m_ProductImage, lStoreItem.GetSpriteName());
        m_ProductName.text = LocalisationManager.Instance.GetLocalisation(string.Format("Store_{0}",m_StoreItem.Name));

        m_objective.text = viewMission.GetMissionText();
        // Casting to float before dividing avoids integer division. For example, a counter of 3
        // against a scaled target of 10 gives 0.3 rather than 0.
        m_progress.SetValue((float)viewMission.CurrentCounter/viewMission.GetScaledTarget(),0);
        // The buy button and the padlock are opposites. The button shows only once the pack's
        // mission is complete, and the padlock only while it is not.
        m_BuyButton.gameObject.SetActive(viewMission.IsComplete());

        // Badge identifiers are keyed by item id. For example, item id 7 gives "Pack_7" and
        // "Expand_7".
        m_purchaseBadge.BadgeIdentifier = string.Format("Pack_{0}",m_StoreItem.ItemId);
        m_expandBadge.BadgeIdentifier = string.Format("Expand_{0}",m_StoreItem.ItemId);


        m_Padlock.gameObject.SetActive(!viewMission.IsComplete());
        // An owned pack swaps its bottom panel for a tick.
        m_bottomPanel.SetActive(!owned);
        m_tick.SetActive(owned);

        for (int rewardCount = 0; rewardCount < lStoreItem.Rewards.Length; rewardCount++)
        {
            // ObjectTagRewardPackage rewards get no grid entry. Every other reward gets one prefab
            // instance with its icon and its quantity label.
            if (!(lStoreItem.Rewards[rewardCount] is ObjectTagRewardPackage))
            {
                GameObject instantitedReward = GameObject.Instantiate(m_rewardPrefab) as GameObject;
            
                UISprite rewardSprite = instantitedReward.GetComponentInChildren<UISprite>();
                UI.Instance.SetSprite(rewardSprite,_GetRewardImage(lStoreItem.Rewards[rewardCount]));
                instantitedReward.GetComponentInChildren<UILabel>().text = _GetRegularDescription(lStoreItem.Rewards[rewardCount]);

                instantitedReward.transform.ObjectAttach(m_rewardGrid.transform);
                // Asks the grid to lay out its children again now that a child has been attached.
                m_rewardGrid.repositionNow = true;
            }  
        }
    }

    public void SetDragControl(UIScrollView lScrollView)
    {
        // Points every UIDragScrollView on this tile and its children at the given scroll view, so
        // dragging anywhere on the tile moves that list.
        UIDragScrollView[] lAllScrollViews = GetComponentsInChildren<UIDragScrollView>();

        foreach (UIDragScrollView lScrollComp in lAllScrollViews)
        {
            lScrollComp.scrollView = lScrollView;
        }
    }

    public void BuyButtonPressed()
    {
        // Removing the handler before adding it keeps exactly one subscription, even if the button
        // is pressed several times.
        StoreManager.Instance.PurchaseComplete -= _OnPurchaseSuccess;
        StoreManager.Instance.PurchaseComplete += _OnPurchaseSuccess;
        StoreManager.Instance.ShopBuyCallback(m_StoreItem, m_StoreFront);
    }

    private void _OnPurchaseSuccess(object lSender, StoreItem lStoreItem)
    {
        // This runs for any completed purchase reported while subscribed, because lStoreItem is
        // not compared to this tile's item. The stored active IAP mission is cleared before the
        // mission manager picks a new one.
        ShopPage.Instance.PopulateIAPPacksTab();
        User.Instance.ClearSetting("ActiveIAPMission");
        MissionManager.Instance.FindActiveMissionForIAPPack();
    }

    private void RefreshDisplay()
    {

    }
    private int _GetRewardCount()
    {
        if (m_StoreItem != null)
        {
            for (int i = 0; i < m_StoreItem.Rewards.Length; i++)
            {
                if (m_StoreItem.Rewards[i] is GenericRewardPackage)
                {
                    return (m_StoreItem.Rewards[i] as GenericRewardPackage).Count;
                }
            }
        }

        return 0;
    }

    private bool _HasCost(StoreItem lStoreItem)
    {
        return (lStoreItem != null && lStoreItem.Costs != null && lStoreItem.Costs.Length > 0);
    }
   
    public void Toggle()
    {
        // Any other open tile is closed before this tile flips its own state. m_OpenTile is
        // cleared first, so that tile's own Toggle finds no other open tile and does not call back
        // into this one.
        if (m_OpenTile != null && m_OpenTile != this)
        {
            IAPPackItemTile lOpenTile = m_OpenTile;
            m_OpenTile = null;
            lOpenTile.Toggle();
        }
        
        IsOpen = !IsOpen;

        // Example: tile A is open and tile B is toggled. A closes and the field is cleared, then B
        // opens and becomes m_OpenTile. Toggling B again closes it and resets the field to null.
        if (IsOpen)
        {
            m_OpenTile = this;
        }
        else if (m_OpenTile == this)
        {
            m_OpenTile = null;
        }

        for (int buttonCount = 0; buttonCount < m_DisableIfClosed.Length; buttonCount++)
        {
            m_DisableIfClosed[buttonCount].enabled = IsOpen;
            // Each button is reset to its normal colour instantly, with no tween, whenever the
            // tile opens or closes.
            m_DisableIfClosed[buttonCount].SetState(UIButtonColor.State.Normal, true);
            m_DisableIfClosed[buttonCount].GetComponent<BoxCollider2D>().enabled = IsOpen;
        }

        // Listeners in m_OnToggle run after the state and the buttons are updated, so they see the
        // new IsOpen value.
        EventDelegate.Execute(m_OnToggle);
    }
    
    private string _GetRegularDescription(StoreRewardPackage pReward)
    {
        // Every supported reward uses the same MysteryBox_Prize template with "x" and the amount
        // grouped by thousands. For example, 25000 coins formats as 25,000 under a culture that
        // uses comma separators.
        string lDescription = "";

        if (pReward is CoinRewardPackage)
        {
            var coinRandom = pReward as CoinRewardPackage;
            lDescription = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize"), "x", string.Format("{0:n0}", coinRandom.Coins));
        }
        else if (pReward is GemRewardPackage)
        {
            var gemRandom = pReward as GemRewardPackage;
            lDescription = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize"), "x", string.Format("{0:n0}", gemRandom.Gems));
        }
        else if (pReward is SkateboardRewardPackage)
        {
            var skateboardRandom = pReward as SkateboardRewardPackage;
            lDescription = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize"), "x", string.Format("{0:n0}", skateboardRandom.Count));
        }
        else if (pReward is BoostStartRewardPackage)
        {
            var boosterStartRandom = pReward as BoostStartRewardPackage;
            lDescription = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize"), "x", string.Format("{0:n0}", boosterStartRandom.Count));
        }
        else if (pReward is ScoreMultiplierBooster)
        {
            var scoreMultiRandom = pReward as ScoreMultiplierBooster;
            lDescription = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize"), "x", string.Format("{0:n0}", scoreMultiRandom.Count));
        }
        else
        {
            // An unsupported reward type is logged and gives an empty description.
            Debug.LogError("Unexpected reward type " + pReward.GetType().ToString());
        }

        return lDescription;
    }

    private string _GetRewardImage(StoreRewardPackage pReward)
    {
        // Maps each supported reward type to its icon sprite name, checking the same types in the
        // same order as _GetRegularDescription. An unsupported type logs an error and gets an
        // empty name.
        if (pReward is CoinRewardPackage)
        {
            return "Icon_Graphic_Coin";
        }
        else if (pReward is GemRewardPackage)
        {
            return"Icon_Graphic_Gem";
        }
        else if (pReward is SkateboardRewardPackage)
        {
            return "Icon_Graphic_Skateboard";
        }
        else if (pReward is BoostStartRewardPackage)
        {
            return "Icon_Graphic_BoostStart";
        }
        else if (pReward is ScoreMultiplierBooster)
        {
            return "Icon_Graphic_ScoreBoost";
        }
        else
        {
            Debug.LogError("Unexpected reward type " + pReward.GetType().ToString());
        }
        
        return "";
    }

    public void SetBuyButtonVisible(bool lVisible)
    {
        m_BuyButton.gameObject.SetActive(lVisible);
    }
}

/*
 * Fills one expandable shop entry from a store item. Both Setup overloads read the first cost to
 * pick gems or coins, then go through SetItem, SetCost and SetUpgradeLevel, and finally wire buy
 * sounds onto the primary button through the shop page. The first overload is for plain items and
 * hides the upgrade bar. The second shows the bar filled to the item's level and hides the price
 * once the item is maxed out. The other setters let a caller change single parts of the entry
 * afterwards.
 */
using UnityEngine;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;

public class ExpandableLayout : MonoBehaviour 
{
    [Header("-= Item Labels =-")]
    [SerializeField] private UILabel m_NameLabel            = null;
    [SerializeField] private UILabel m_ShortDescription     = null;
    [SerializeField] private UILabel m_LongDescription      = null;

    [Header("-= Item Icon + Cost =-")]
    [SerializeField] private UISprite m_IconSprite          = null;
    [SerializeField] private UILabel m_IconCountLabel       = null;
    [SerializeField] private PriceRewardLabel m_Cost        = null;

    [Header("-= Upgrade Bar =-")]
    [SerializeField] private GameObject m_UpgradeBar        = null;
    [SerializeField] private GameObject[] m_UpgradeSegments = null;

    [Header("-= Expanded Buttons =-")]
    [SerializeField] private GameObject m_PrimaryButton     = null;
    [SerializeField] private UILabel m_PrimaryButtonLabel   = null;
    [SerializeField] private UISprite m_PrimaryButtonColour = null;
    [SerializeField] private GameObject m_SecondaryButton   = null;
    [SerializeField] private UILabel m_SecondaryButtonLabel = null;

    public void Setup(string lName, string lShortDesc, string lLongDesc, string lSpriteName, StoreItem lStoreItem)
    {
        // Gems is only a starting value, because both branches of the type check below overwrite
        // the currency and the cost.
        PriceRewardLabel.PriceRewardType lCurType = PriceRewardLabel.PriceRewardType.Gems;
        int lCost = 0;

		// Only the first entry of Costs decides the price, and any cost that is not a GemPackage
		// is read as a CoinPackage.
		if (lStoreItem.Costs[0] is GemPackage)
        {
            lCurType = PriceRewardLabel.PriceRewardType.Gems;
            lCost = (lStoreItem.Costs[0] as GemPackage).Gems;
        }
        else
        {
            lCurType = PriceRewardLabel.PriceRewardType.Coins;
            lCost = (lStoreItem.Costs[0] as CoinPackage).Coins;
        }

        SetItem(lName, lShortDesc, lLongDesc, lSpriteName);
        SetCost(lCurType, lCost);
        // Plain items show the short description in place of the upgrade bar.
        SetUpgradeLevel(false, 0);

        // set up buy button sounds for this specifc item
        ShopBaseSingleton<ShopPage>.Instance.SetupBuyButtonSounds(m_PrimaryButton.GetComponentInChildren<UIButton>(), lStoreItem);
    }

    /// <summary>
    /// This overload is for upgradeable items. The short description is passed empty because
    /// SetUpgradeLevel(true, ...) hides it behind the upgrade bar anyway.
    /// </summary>
    public void Setup(string lName, int lUpgradeLevel, string lDescription, string lSpriteName, StoreItem lStoreItem, bool lMaxedOut)
    {
        PriceRewardLabel.PriceRewardType lCurType = PriceRewardLabel.PriceRewardType.Gems;
        int lCost = 0;

		if (lStoreItem.Costs[0] is GemPackage)
        {
            lCurType = PriceRewardLabel.PriceRewardType.Gems;
            lCost = (lStoreItem.Costs[0] as GemPackage).Gems;
        }
        else
        {
            lCurType = PriceRewardLabel.PriceRewardType.Coins;
            lCost = (lStoreItem.Costs[0] as CoinPackage).Coins;
        }

        if (lMaxedOut)
        {
            // A negative cost is the value SetCost uses to hide the price widget, so a maxed-out
            // item shows no price.
            lCost = -1;
        }

        SetItem(lName, "", lDescription, lSpriteName);
        SetCost(lCurType, lCost);
        SetUpgradeLevel(true, lUpgradeLevel);

        // set up buy button sounds for this specifc item
        ShopBaseSingleton<ShopPage>.Instance.SetupBuyButtonSounds(m_PrimaryButton.GetComponentInChildren<UIButton>(), lStoreItem);
    }

    public void SetItem(string lName, string lShortDesc, string lLongDesc, string lSpriteName)
    {
        if (m_NameLabel != null)
        {
            m_NameLabel.text = lName;
        }

        SetShortDescription(lShortDesc);
        SetLongDescription(lLongDesc);

        if (m_IconSprite != null)
        {
            UI.Instance.SetSprite(m_IconSprite, lSpriteName);
        }
    }

    public void SetLongDescription(string lDescription)
    {
        if (m_LongDescription != null)
        {
            m_LongDescription.text = lDescription;
        }
    }

    public void SetShortDescription(string lDescription)
    {
        if (m_ShortDescription != null)
        {
            m_ShortDescription.text = lDescription;
        }
    }
    
    /// <summary>
    /// The second button and the long description share one space. Enabling the button hides the
    /// description, and disabling it shows the description again.
    /// </summary>
    public void SetSecondButton(bool lEnabled, string lLabel)
    {
        if (m_SecondaryButton != null)
        {
            m_SecondaryButton.SetActive(lEnabled);
            m_SecondaryButtonLabel.text = lLabel;
        }
        if (m_LongDescription != null)
        {
            m_LongDescription.gameObject.SetActive(!lEnabled);
        }
    }

    public void SetCost(PriceRewardLabel.PriceRewardType lCurrency, int lCost, string lSpriteValue = null)
    {
        // Any negative cost hides the whole price widget and skips the label update. The widget
        // stays hidden until a later call passes a cost of zero or more.
        if (lCost < 0)
        {
            m_Cost.gameObject.SetActive(false);
            return;
        }

        if (m_Cost != null)
        {
            if (!m_Cost.gameObject.activeInHierarchy)
            {
                m_Cost.gameObject.SetActive(true);
            }
            // The cost is sent as plain digits, so 1500 becomes "1500". lSpriteValue is passed
            // through as given and is null by default.
            m_Cost.Set(lCost.ToString(), lCurrency, lSpriteValue);
        }
    }

    public void SetUpgradeLevel(bool lVisible, int lLevel)
    {
        if (m_UpgradeBar != null)
        {
            m_UpgradeBar.SetActive(lVisible);

            // Segments fill from the front. With five segments and level 3, indices 0 to 2 are
            // shown and 3 and 4 are hidden. A level of 0 or less hides every segment, and a level
            // above the segment count shows them all.
            if (lVisible)
            {
                m_ShortDescription.gameObject.SetActive(false);
           
                for (int i = 0; i < m_UpgradeSegments.Length; i++)
                {
                    m_UpgradeSegments[i].SetActive(i < lLevel);
                }
            }
            else
            {
                m_ShortDescription.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Reads the level back by counting active segments. After a visible SetUpgradeLevel call this
    /// returns that level clamped to the range from 0 to the segment count.
    /// </summary>
    public int GetUpgradeLevel()
    {
        int lSegmentsCount = 0;
        for (int i = 0; i < m_UpgradeSegments.Length; i++)
        {
            if (m_UpgradeSegments[i].activeSelf)
            {
                lSegmentsCount++;
            }
        }
        return lSegmentsCount;
    }

    public void SetPrimaryButton(bool lEnabled, string lLabel)
    {
        m_PrimaryButton.SetActive(lEnabled);
        m_PrimaryButtonLabel.text = lLabel;
    }

    public void SetIconCount(string lCountString)
    {
        m_IconCountLabel.text = lCountString;
    }

    public void SetBuyButtonVisible(bool lVisible)
    {
        // The object is only toggled when the requested state differs from its own current active
        // flag.
        if (lVisible != m_PrimaryButton.gameObject.activeSelf)
        {
            m_PrimaryButton.gameObject.SetActive(lVisible);
        }
    }
}

/*
 * Fills a shop entry's title, description and icon, then chooses which button layout is shown: one
 * in-app purchase button, one earn button with a price or reward label, or a pair of labelled
 * buttons. Each Setup method first calls SetItem, which picks the titled or untitled group
 * depending on whether a name is given, then toggles the button objects and wires or labels them.
 * ShopPage.Instance and UI.Instance are used as shared singletons for button setup and sprites.
 */
using UnityEngine;

// Layout Object that deals with non-expandable bitsos.

public class NonExpandableLayout : MonoBehaviour
{
    [Header("-= With Title =-")]
    [SerializeField] private GameObject m_TitledGroup;
    // The icon that the title has for the store we're selling from.
    [SerializeField] private UISprite m_TitledStoreIcon;
    [SerializeField] private UILabel m_TitleLabel;
    [SerializeField] private UILabel m_TitledDescriptionLabel;

    [Header("-= No Title =-")]
    [SerializeField] private GameObject m_UntitledGroup;
    // The icon that the title has for the store we're selling from.
    [SerializeField] private UISprite m_StoreIcon;
    [SerializeField] private UILabel m_DescriptionLabel;

    [Header("-= Buttons =-")]
    [SerializeField] private GameObject m_TwoButtons;
    [SerializeField] private GameObject m_SingleButton;
    [SerializeField] private GameObject m_SingleIAP;
    [SerializeField] private GameObject m_SingleEarn;
    [SerializeField] private UISprite m_SingleColour;
    [SerializeField] private PriceRewardLabel m_PriceRewardLabel;
    // In the double case it is the top.
    [SerializeField] private UILabel m_TopButtonLabel;
    // Used in the double case does not exist in the single case.
    [SerializeField] private UILabel m_BottomButtonLabel;

    [Header("-= Other =-")]
    [SerializeField] private UILabel m_IconCountLabel;
    [SerializeField] private GameObject m_DiceTextureObject;
    
    public void SetupIAP(string lName, string lDesc, string lSpriteName, EvneDor.Store.Core.StoreItem lItem, string lStoreFront)
    {
        SetItem(lName, lDesc, lSpriteName);

        m_TwoButtons.SetActive(false);
        m_SingleButton.SetActive(true);
        m_SingleIAP.SetActive(true);
        m_SingleEarn.SetActive(false);
        
        // Takes the first UIButton under the single button, counting inactive children too; if
        // there is none, indexing the empty array throws.
        ShopPage.Instance.SetupBuyButtonFull(m_SingleButton.GetComponentsInChildren<UIButton>(true)[0], lItem, lStoreFront, m_PriceRewardLabel);
    }

    public void SetupSingleButton(string lName, string lDesc, string lSpriteName, EvneDor.Store.Core.StoreItem lItem, string lButtonSprite, int lButtonValue, Color? lButtonColour = null)
    {
        SetItem(lName, lDesc, lSpriteName);
        // The colour is only changed when one is passed, so a call without it keeps whatever tint
        // the button already had.
        if(lButtonColour != null)
            m_SingleColour.color = lButtonColour ?? Color.white;

        m_TwoButtons.SetActive(false);
        m_SingleButton.SetActive(true);
        m_SingleIAP.SetActive(false);
        m_SingleEarn.SetActive(true);

        // Only the exact sprite name "Icon_Graphic_MysteryBox_green" selects GreenDice; any other
        // name is treated as Coins, and a null sprite name throws here.
        m_PriceRewardLabel.Set(lButtonValue.ToString(), lButtonSprite.Equals("Icon_Graphic_MysteryBox_green") ? PriceRewardLabel.PriceRewardType.GreenDice : PriceRewardLabel.PriceRewardType.Coins, lButtonSprite);
        // Special case; don't add sounds to our video ad buttons, because they get special overridden sounds.
        if(lItem != null)
            ShopPage.Instance.SetupBuyButtonSounds(m_SingleButton.GetComponentInChildren<UIButton>(), lItem);
    }

    public void SetupDoubleButton(string lName, string lDesc, string lSpriteName, string lTopButtonString, string lBottomButtonString)
    {
        SetItem(lName, lDesc, lSpriteName);

        // The IAP and earn children are left as they were, because their parent single button is
        // hidden as a whole.
        m_TwoButtons.SetActive(true);
        m_SingleButton.SetActive(false);

        m_TopButtonLabel.text = lTopButtonString;
        m_BottomButtonLabel.text = lBottomButtonString;
    }

    // Shared code:
    public void SetItem(string lName, string lDesc, string lSpriteName)
    {
        SetName(lName);
        SetDescription(lDesc);

        // Both icons get the sprite when assigned, so either group already shows it if SetName
        // switches groups later; unassigned icons are skipped.
        if (m_TitledStoreIcon != null)
            UI.Instance.SetSprite(m_TitledStoreIcon, lSpriteName);
        if (m_StoreIcon != null)
            UI.Instance.SetSprite(m_StoreIcon, lSpriteName);
    }

    public void SetName(string lName)
    {
        // A null or empty name shows the untitled group. The title label is still written, even
        // while it is hidden.
        if (string.IsNullOrEmpty(lName))
        {
            m_TitledGroup.SetActive(false);
            m_UntitledGroup.SetActive(true);
        }
        else
        {
            m_TitledGroup.SetActive(true);
            m_UntitledGroup.SetActive(false);
        }

        if (m_TitleLabel != null)
            m_TitleLabel.text = lName;
    }

    public void SetDescription(string lDescription)
    {
        // Both labels get the same text, so the description matches whichever group is active.
        if (m_TitledDescriptionLabel != null)
            m_TitledDescriptionLabel.text = lDescription;
        if (m_DescriptionLabel != null)
            m_DescriptionLabel.text = lDescription;
    }

    public void SetIconCount(string lCountString)
    {
        // No null check here, unlike the other labels, so this label must be assigned.
        m_IconCountLabel.text = lCountString;
    }

    public void SetBuyButtonVisible(bool lVisible)
    {
        // SetActive is only called when the requested state differs from the current one.
        if (lVisible != m_SingleButton.gameObject.activeSelf)
        {
            m_SingleButton.gameObject.SetActive(lVisible);
        }
    }
}

using UnityEngine;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.MiderelTrollRace2.StoreItems;

/// <summary>
/// Singleton UISingletonScreen for the push sale
/// </summary>
public class PushSalePopup : SalePopupBase<PushSalePopup>
{
    /// <summary>
    /// Returns the name of the screen that this controls
    /// </summary>
    protected override string m_ScreenName
    {
        get
        {
            return "PushSale";
        }
    }

    /// <summary>
    /// Called when the window for this singleton is about to be hidden
    /// </summary>
    public override void HideMenu()
    {
        base.HideMenu();
        // Only mark the sale as seen while the manager still holds an active sale.
        if(PushSaleMgr.Instance.activeSale != null)
        {
            PushSaleMgr.Instance.MarkAsSeen();
        }
    }

    /// <summary>
    /// Asks the player to confirm before closing. Choosing no leaves the popup open.
    /// </summary>
    public void TryHideMenu()
    {
        Message.Instance.DisplayYesNoMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.PushSale_Confirm_Title.ToString()),
                                             LocalisationManager.Instance.GetLocalisation(LocalisationEnum.PushSale_Confirm_Message.ToString()),
                                             () => { this.HideMenu(); },
                                             () => { },
                                             null
        );
    }
}

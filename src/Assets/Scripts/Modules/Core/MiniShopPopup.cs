/// <summary>
/// Store screen that marks the active store location as the results store while shown and resets it
/// to unknown on hide; after the base next-frame setup it shows a localised error and stops if no
/// storefront list is loaded, otherwise it opens the shop tab.
/// </summary>
public class MiniShopPopup : ShopBaseSingleton<MiniShopPopup>
{
    protected override string m_ScreenName
    {
        get { return "MiniShop"; }
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Results_Store;
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();
        if (StoreManager.Instance.StoreFrontList == null)
        {
            Message.Instance.DisplaySimpleMessage(
                LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_NoStoreData.ToString()));
            return;
        }
        SelectTab(ETabs.Shop);
    }

    public override void HideMenu()
    {
        base.HideMenu();
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
    }
}

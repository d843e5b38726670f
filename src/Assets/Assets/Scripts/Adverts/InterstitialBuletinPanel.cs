/*
 * Queues a message named "Interstitial" through MessageManager. When that message is shown, the
 * screen logs and then hides its own menu at once, so no panel stays visible.
 * ReadyToDisplayMessage decides whether the queued message may show at all.
 */
using UnityEngine;
using FuzzNetJson.LitJson;
using FF = BrivaRo.Adverts;

public class InterstitialBuletinPanel : UISingletonScreen<InterstitialBuletinPanel>, IMessage
{
    public static void CreateMessage()
    {
        SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("Interstitial");
    }

    protected override string m_ScreenName { get { return "MenuInterstitial"; } }

    public override void ShowMenu()
    {
        base.ShowMenu();

        MoonBug.Log("[Adverts] Interstitial  display message activated. triggering interstitial if we have one!");

        HideMenu();
    }

    public void MessageSetup(MessageManager.MessageData pMsg)
    {

    }

    public bool ReadyToDisplayMessage()
    {
        int appRunCount = PlayerPrefs.GetInt("APP_RUN_COUNT");

        bool tutorialOver = UISingletonScreen<PurchaseTutorial>.Instance != null && UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete();

        // Needs an available interstitial sector, and either a completed purchase tutorial or a
        // run count of at most 1. A missing APP_RUN_COUNT key reads as 0 from PlayerPrefs, so a
        // first run passes.
        return MiderelAdverts.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.INTERSTITIAL) && ( tutorialOver ||  appRunCount <= 1);
    }

    public void OnMessageManagerWillShow()
    {

    }

    public void OnTestMessage(out object pMessageData)
    {
        pMessageData = null;
    }

	
}

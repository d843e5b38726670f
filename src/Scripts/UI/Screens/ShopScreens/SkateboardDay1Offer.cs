/*
 * Popup offering skateboards in exchange for watching a video ad. Showing it takes the reward
 * count from the global config, falls back to the field's value, displays it and logs a metric.
 * The message system may display it only while the skateboard ad sector is available. WatchVideo
 * plays the ad, and VideoReward either reports that no ad was shown or grants the boards, shows a
 * prize message, clears the offer setting and hides the popup.
 */
using UnityEngine;

public class SkateboardDay1Offer : UISingletonScreen<SkateboardDay1Offer>, IMessage
{
	public UILabel quantity;
	protected override string m_ScreenName { get { return "SkateboardDay1Reward"; } }
	public int skateboardReward = 5;

	public override void ShowMenu()
	{
		base.ShowMenu ();

		MoonBug.Log("Day 1 Offer shown");

		// The ?? keeps the current value when the config has none: a null config leaves 5, while a
		// config value of 3 shows "x3".
		skateboardReward = HTR2GlobalConfig.Instance.Day1SkateboardQuantity ?? skateboardReward;
		quantity.text = string.Format("x{0}",skateboardReward);
		
		BrivaRo.Metrics.MetricsManager.LogEvent("Misc", "Day1Incentive Shown", null);
	}


	public bool ReadyToDisplayMessage()
	{
		return SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.SKATEBOARD_OFFER);
	}

	public void OnMessageManagerWillShow()
	{
	}

	public void OnTestMessage(out object pMessageData)
	{
		pMessageData = null;
	}

	public void MessageSetup(MessageManager.MessageData pMsg)
	{
	}


    public void WatchVideo()
    {
        MoonBug.Log("Day 1 Offer watch video pressed");
        SingletonMonoBehaviour<MiderelAdverts>.Instance.DisplayAdvert(MiderelAdverts.AdSector.SKATEBOARD_OFFER, VideoReward);
    }

    private void VideoReward(BrivaRo.Adverts.AdvertDisplayResult obj)
    {
        // Any result other than Complete shows the no-ad error and grants nothing.
        if (obj != BrivaRo.Adverts.AdvertDisplayResult.Complete)
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Error_Title"), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("NoAd"), null, null);
        }
        else
        {
			MoonBug.Log("Day 1 Offer video complete");

            SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_Skateboard", skateboardReward);

            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Missions_Reward.ToString()),
                string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.MysteryBox_Prize.ToString()), skateboardReward, SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationPlural(LocalisationEnum.MysteryBox_Board.ToString(),skateboardReward) ), 
                null, null);
            // Day1IncentiveValid is cleared only after the boards are granted, then the UI values
            // are refreshed before hiding.
            SingletonMonoBehaviour<User>.Instance.SetSetting("Day1IncentiveValid", false);
            SingletonMonoBehaviour<UI>.Instance.UpdateValues();
            HideMenu();

			BrivaRo.Metrics.MetricsManager.LogEvent("Misc", "Day1Incentive Claimed", null);

        }
    }

}

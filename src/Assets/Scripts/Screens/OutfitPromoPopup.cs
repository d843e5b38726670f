// The outfit sale offer that the server's bulletins announce; it knows
// whether the sale is running, how long is left, and whether the outfit is already owned.
using System;
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.GameBulletins;

public class OutfitPromoPopup : UISingletonScreen<OutfitPromoPopup>
{
    private List<OutfitSaleBulletin> m_Bulletins = new List<OutfitSaleBulletin>();

    protected override string m_ScreenName
    {
        get { return "OutfitPromoPopup"; }
    }

    public void SetBulletins(List<OutfitSaleBulletin> pBulletins)
    {
        m_Bulletins = pBulletins ?? new List<OutfitSaleBulletin>();
    }

    public bool IsTimerValid()
    {
        return GetTimeRemaining().TotalSeconds > 0;
    }

    public bool ItemsPurchased()
    {
        OutfitSaleBulletin lBulletin = GetActiveBulletin();
        return lBulletin != null && lBulletin.RewardItem != null && SingletonMonoBehaviour<User>.Instance.CheckPurchase(lBulletin.RewardItem.ItemId);
    }

    public string GetTimeRemainingAsString()
    {
        return GetTimeRemaining().ToReadableStringWithDays();
    }

    // The power shown for a board: that of its highest upgrade that has one.
    public static OutfitPowerManager.SkateboardPower GetDisplayableSkateboardPower(string pBoardID)
    {
        for (int i = 2; i >= 0; i--)
        {
            OutfitPowerManager.SkateboardPower lPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetSkateboardPower(string.Format("{0}_Upgrade{1}", pBoardID, i));
            if (lPower != null)
            {
                return lPower;
            }
        }
        return new OutfitPowerManager.SkateboardPower(pBoardID, 0);
    }

    private OutfitSaleBulletin GetActiveBulletin()
    {
        long lNow = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);
        return m_Bulletins.Find(lBulletin => lBulletin.StartTimestamp <= lNow && lNow < lBulletin.EndTimestamp);
    }

    private TimeSpan GetTimeRemaining()
    {
        OutfitSaleBulletin lBulletin = GetActiveBulletin();
        return lBulletin == null ? TimeSpan.Zero : FuzzNetTime.EpochToDateTime(lBulletin.EndTimestamp) - FuzzNetTime.UtcNow;
    }
}

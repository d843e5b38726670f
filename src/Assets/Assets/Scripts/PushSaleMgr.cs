using EvneDor.MiderelTrollRace2.GameBulletins;
using MiniJSON;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps at most one active sale. Each identifier is shown once across sessions via the "PushSale
/// LastSeen" setting.
/// </summary>
public class PushSaleMgr : SingletonMonoBehaviour<PushSaleMgr>
{

	[SerializeField]
	[Multiline]
	private string debugSalesBulletin;

	string lastSeenIdentifier;
	public PushSalesBulletin activeSale { get; private set; }

	public void Start()
	{
		SingletonMonoBehaviour<User>.Instance.GetSetting("PushSale LastSeen", out lastSeenIdentifier); //so that we don't show the same sale twice
		string jsonEncoded;
		if (SingletonMonoBehaviour<User>.Instance.GetSetting("PushSale", out jsonEncoded)) //fetch it from the user settings as it might been stored last session
		{
			var sale = new PushSalesBulletin();
            sale.Deserialise(Json.Deserialize(jsonEncoded) as Dictionary<string, object>); //this shouldnt be null as we found jsonEncoded above
            
			//check server time here!!
			if (lastSeenIdentifier != sale.Identifier && sale.EndTimestamp > FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow))
			{
				// A restored sale is shown only if unseen and not yet past its end time.
				activeSale = sale;
				SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("PushSale", sale); //just show the offer again
			}
		}

	}

	public void OnBulletin(PushSalesBulletin sale)
	{
		if (this.activeSale != null && activeSale.Identifier == sale.Identifier) return; //we saw this one this session, probably a race transition
		if (lastSeenIdentifier == sale.Identifier) return; //already marked as seen in an earlier session
		if (sale.EndTimestamp <= FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow)) return; //don't show old offers

		this.activeSale = sale;
		// Persisted before showing, so a restart can show it again until it is seen or expires.
		SingletonMonoBehaviour<User>.Instance.SetSetting("PushSale", sale.Serialise());

		SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("PushSale", sale);

	}

	public void MarkAsSeen()
	{
		// activeSale must be set before calling this.
		this.lastSeenIdentifier = activeSale.Identifier;
		SingletonMonoBehaviour<User>.Instance.SetSetting("PushSale LastSeen", activeSale.Identifier);
	}

	[ContextMenu("Execute Debug Bulletin")]
	public void ExecuteDebugBulletin()
	{
		TriggerDebugBulletin(debugSalesBulletin, 3f, false);	
	}

    private void TriggerDebugBulletin(string pJSON, float pExpiryMinutes, bool randomId)
    {
        PushSalesBulletin sale = (PushSalesBulletin)EvneDor.EvneDorTools.ConvertObject((Dictionary<string, object>)Json.Deserialize(pJSON));
        // With randomId false every debug sale is "Test Bulletin:0", so once marked seen it will
        // not show again.
        sale.Identifier = "Test Bulletin:" + (randomId ? UnityEngine.Random.Range(0, int.MaxValue) : 0);
        sale.StartTimestamp = 0;
        // Epoch values are milliseconds. The default 3 minutes adds 180000.
        sale.EndTimestamp = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow) + (long)(pExpiryMinutes * 60f * 1000f); //edit this to force a bulletin at a later point                    
        sale.TimeWindow = 0;
        Debug.Log("[PushSalePopup] Triggering debug sale");

        SingletonMonoBehaviour<BulletinManager>.Instance.HandleBulletins(new EvneDor.Bulletin.Core.Bulletin[] { sale });
    }
}

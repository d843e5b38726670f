/*
 * Holds at most one active flash sale. OnBulletin restarts a sale's window from the current time
 * and, if it has not already ended, stores it, saves it under ActiveFlashSaleV2 and posts a
 * FlashSale message. Start restores the saved sale and sets up the popup from it. HasActiveSale
 * reports whether the stored end time is still ahead.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Random=UnityEngine.Random;
using EvneDor.MiderelTrollRace2.GameBulletins;
using MiniJSON;
using EvneDor;

public class FlashSaleMgr : SingletonMonoBehaviour<FlashSaleMgr> 
{

	[SerializeField, Multiline]
	private string debugSalesBulletin;
	
	public SalesBulletin activeSale
	{
		get;
		private set;
	}
	
	void Start()
	{
	    CheckForInvalidPrefs();

		string saleStr;
		if(User.Instance.GetSetting("ActiveFlashSaleV2", out saleStr))
		{
			var sale = new SalesBulletin();
			sale.Deserialise(Json.Deserialize(saleStr) as Dictionary<string,object>);
			activeSale = sale;
			UISingletonScreen<FlashSalePopup>.Instance.SetupFromBulletin(sale);
		}
	}

	public void CheckForInvalidPrefs()
	{
		int accountVer = 0;
		User.Instance.GetSetting("AccountVersion", out accountVer);
		if (accountVer == 0) //no account version, we are talking pre-prefs
		{
			User.Instance.ClearSetting("ActiveFlashSaleV2");
			User.Instance.ClearSetting("ActiveFlashSale");
		}
	}

	public void OnBulletin(SalesBulletin sale)
	{
		// A bulletin with the active sale's identifier is dropped, so repeats do not restart the
		// sale window.
		if (activeSale != null && activeSale.Identifier == sale.Identifier)
		{
			return;
		}
		
		// Any start time in the bulletin is replaced. With TimeWindow 3600, the end becomes now
		// plus 3600. With TimeWindow 0, the window becomes the bulletin's end minus now.
		sale.StartTimestamp = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);
			
		if(sale.TimeWindow > 0)
			sale.EndTimestamp = sale.StartTimestamp + sale.TimeWindow;
		else
			sale.TimeWindow = (int) (sale.EndTimestamp - sale.StartTimestamp);
		
		if(sale.EndTimestamp <= FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow))
		{
			return;
		}
		
		activeSale = sale;
		
		User.Instance.SetSetting("ActiveFlashSaleV2", sale.Serialise());

		// Removes the keys of the older save format now that the V2 entry is written.
		User.Instance.DeleteKey("ActiveFlashSale");
		User.Instance.DeleteKey("ActiveFlashSaleExpiry");
		User.Instance.DeleteKey("FlashSaleStartTime");
        MessageManager.Instance.CreateMessage("FlashSale", sale);
	}

	public bool HasActiveSale()
	{
		if(activeSale == null)
			return false;
		if(activeSale.EndTimestamp < FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow))
			return false;
		
		return true;
	}
	
	#region Debugging
	[ContextMenu("Execute Debug Bulletin")]
    public void ExecuteDebugBulletin()
	{
		//3 minutes
		TriggerDebugBulletin(debugSalesBulletin, 3f);
	}
	
	void TriggerDebugBulletin( string pJSON, float pExpiryMinutes)
	{
		var bundle = (SalesBulletin)EvneDorTools.ConvertObject((Dictionary<string, object>) Json.Deserialize(pJSON));
		bundle.Identifier = "Test Bulletin:" + Random.Range(0, int.MaxValue);
		
		bundle.StartTimestamp = 0; //always immediately
        bundle.EndTimestamp = FuzzNetTime.DateTimeToEpoch(DateTime.UtcNow) + (long)(pExpiryMinutes * 60f * 1000f);
        bundle.TimeWindow = (int)(pExpiryMinutes * 60f * 1000f);
		Debug.Log("[FlashSalePopup] Triggering debug sale");
		// The debug sale goes through BulletinManager rather than straight to OnBulletin. The
		// three minutes give TimeWindow 180,000, which OnBulletin then adds to the current time.
		BulletinManager.Instance.HandleBulletins(new EvneDor.Bulletin.Core.Bulletin[] {bundle});
	}
	#endregion
}

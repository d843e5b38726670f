/*
 * Fetches bulletins from the server and routes each one to the system that handles its kind. Both
 * request methods send their request and end in HandleBulletinRequest, which records when the
 * reply arrived and passes the array to HandleBulletins. ApplicationPause asks again on resume
 * once three minutes have passed since that moment. HandleBulletins checks sale, daily event and
 * outfit bulletins against bulletinsEnabled, collects gifts without duplicates, then gives the
 * outfit bulletins to the promo popup and raises OnBulletinsLoaded.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using EvneDor;
using EvneDor.Bulletin.Core;
using EvneDor.MiderelTrollRace2.GameBulletins;
using MiniJSON;
using EvneDor.MiderelTrollRace2.Gifting;

public class BulletinManager : SingletonMonoBehaviour<BulletinManager>
{
	public delegate void BulletinsLoaded();

	public event BulletinsLoaded OnBulletinsLoaded;

	/// <summary>
	/// Starts at zero, so if no reply has arrived yet, the first resume after 180 seconds of
	/// runtime triggers a request.
	/// </summary>
	private float lastBulletinReceivedTime;

	private bool debugBulletinsDone;

	// Only allow bulletins for miderel to be processed
	public bool bulletinsEnabled { get { return CharacterManager.Instance.IsBonusCharacterUnlocked(); } }

	private void Start()
	{
		GameController.Instance.PauseCallback += ApplicationPause;
	}

	private void ApplicationPause(bool pPauseStatus)
	{
		// A false pause status means the app is resuming, so only that case checks for stale
		// bulletins.
		if (!pPauseStatus)
		{
			double timeSinceLastBulletin = Time.realtimeSinceStartup - lastBulletinReceivedTime;
			const float threeMinutes = 180;
			// For example, 200 seconds since the last reply logs about 3.33 minutes and sends a
			// fresh request.
			if (timeSinceLastBulletin > threeMinutes)
			{
				Debug.Log("[Bulletins] OnAppUnpause: It been " + (timeSinceLastBulletin / 60) + " minutes since last bulletin received, requesting again");
				RequestBulletins(0);
			}
		}
	}

	public void RequestBulletins(long pDebugTimeOffset = 0)
	{
		GetActiveBulletins req = new GetActiveBulletins();
		req.DebugTimeOffset = pDebugTimeOffset;
		// The local offset from UTC is in milliseconds, for example 7,200,000 at UTC+2.
		req.LocalTimeOffset = (long)(DateTime.Now - DateTime.UtcNow).TotalMilliseconds;

		TimeSpan span = new TimeSpan(0, 0, 0, 0, (int)req.LocalTimeOffset);
		Debug.Log("[Bulletin] Localtime UTC offset (hours): " + span.TotalHours);

		req.fuzznetRequestCompleteCallback += HandleBulletinRequest;
		GameController.Instance.selnoRelter.Send(req);
	}

	public void RequestBulletinsDebugDocument(string pDebugServerDocumentName)
	{
		GetDebugBulletins req = new GetDebugBulletins();
		req.DebugDocumentName = pDebugServerDocumentName;
		req.fuzznetRequestCompleteCallback += HandleBulletinRequest;
		GameController.Instance.selnoRelter.Send(req);
	}

	private void HandleBulletinRequest(FuzzNetRequest pRequest)
	{
		// The time is recorded before the response is checked, so a failed reply also holds off
		// the resume retry for three minutes.
		lastBulletinReceivedTime = Time.realtimeSinceStartup;

		// Replies to both request kinds come here; anything that is not a
		// GetActiveBulletinsResponse is logged and dropped.
		GetActiveBulletinsResponse bulletinResponse = pRequest.fuzznetResponse as GetActiveBulletinsResponse;
		if (bulletinResponse == null)
		{
			Debug.LogError("Could not get bulletins from server. " + pRequest.fuzznetError.message);
			return;
		}
		HandleBulletins(bulletinResponse.Bulletins);
	}

    /// <summary>
    /// This list lasts across batches and is never cleared here; gifts are matched by Identifier so
    /// a repeated bulletin is added only once.
    /// </summary>
    public List<GiftBulletin> giftList = new List<GiftBulletin>();

	public void HandleBulletins(Bulletin[] pBulletins)
	{
		List<OutfitSaleBulletin> pOutfitPromoBulletins = new List<OutfitSaleBulletin>();
		for (int i = 0; i < pBulletins.Length; i++)
		{
			if(pBulletins[i] == null)
				continue;
			
			Type t = pBulletins[i].GetType();
			// These first two branches compare exact types, while the later branches use is and so
			// also match subclasses.
			if (t == typeof(PushSalesBulletin))
			{
				PushSaleMgr.Instance.OnBulletin((PushSalesBulletin)pBulletins[i]);
			}
			else if (t == typeof(SalesBulletin))
			{
				if (!bulletinsEnabled)
				{
					MoonBug.LogWarning("[Bulletins] Skipped bulletin as bulletinsEnabled = false", false);
					continue;
				}

				FlashSaleMgr.Instance.OnBulletin((SalesBulletin)pBulletins[i]);
			}
            else if (pBulletins[i] is EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin)
            {
				if (!bulletinsEnabled)
                {
					MoonBug.LogWarning("[Bulletins] Skipped bulletin as bulletinsEnabled = false", false);
					continue;
                }

                DailyEventManager.Instance.OnBulletin((EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin)pBulletins[i], false);
            }
			else if (pBulletins[i] is OutfitSaleBulletin)
			{
				if (!bulletinsEnabled)
				{
					MoonBug.LogWarning("[Bulletins] Skipped bulletin as bulletinsEnabled = false", false);
					continue;
				}

				pOutfitPromoBulletins.Add(pBulletins[i] as OutfitSaleBulletin);
			}
            else if (pBulletins[i] is GiftBulletin)
            {
                // Gifts are not checked against bulletinsEnabled.
                if (!giftList.Any((g) =>  g.Identifier == pBulletins[i].Identifier))
                    giftList.Add(pBulletins[i] as GiftBulletin);
            }
			else
			{
				Debug.LogWarning("Unsupported bulletin " + t);
			}
		}

		// Let the popup know about all the promo so it can display the features in the next promo
		UISingletonScreen<OutfitPromoPopup>.Instance.SetBulletins(pOutfitPromoBulletins);

		// Raised after every batch, including an empty one, but not when the request fails.
		if (OnBulletinsLoaded != null)
		{
			OnBulletinsLoaded();
		}
	}

	private void ShowFlashSale(long pExpiry, string pActiveFlashSaleJSON)
	{
	}
}

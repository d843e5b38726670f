/*
 * Google Play store backend built on Unibill. Prepare collects every InAppPurchaseCost, registers
 * each under its GooglePlay id and starts Unibiller. When the biller reports ready, purchase
 * listeners are wired and preparation is signalled. Each completed purchase has its receipt
 * Base64-encoded and sent to a verification request. The reply then fires the inherited success or
 * failure event. Two delegate fields are shared across calls so that repeated Prepare calls can
 * unsubscribe and resubscribe the same handler instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unibill;
using EvneDor.Store.Core;
using EvneDor;
using EvneDor.SimpleIAP.SimpleVerification;
using System.Text;






public class GooglePlayInAppPurchasePlatform : GenericInAppPurchasePlatform
{
    /// <summary>
    /// Cached so the same instance can be removed with -= before += and is not subscribed twice.
    /// </summary>
    private Action<UnibillState> m_onBillerReady;
    /// <summary>
    /// Built once, inside the first successful ready callback, and reused on later Prepare calls.
    /// </summary>
    private Action<PurchaseEvent> m_onPurchaseCompleteEvent;


    /// <summary>
    /// Matches products by the Google Play id only, ignoring ids for other platforms.
    /// </summary>
    public override bool MatchesProductId(string productId, InAppPurchaseCost inAppPurchaseCost)
    {
        return (productId == inAppPurchaseCost.GooglePlay);
    }


    /// <summary>
    /// Reflects Unibiller's own initialised flag, not this class's preparation state.
    /// </summary>
    public override bool CanMakePurchases()
    {
        return Unibiller.Initialised;
    }


    /// <summary>
    /// Flattens store fronts → items → costs into one array and keeps only costs that are
    /// InAppPurchaseCost.
    /// </summary>
    public override void Prepare(StoreFront[] StoreFronts)
    {
        List<InAppPurchaseCost> CostItemSet = new List<InAppPurchaseCost>();
        for (int StoreFrontId = 0; StoreFrontId < StoreFronts.Length; StoreFrontId++)
        {
            for (int StoreFrontItemId = 0; StoreFrontItemId < StoreFronts[StoreFrontId].Items.Length; StoreFrontItemId++)
            {
                for (int CostId = 0; CostId < StoreFronts[StoreFrontId].Items[StoreFrontItemId].Costs.Length; CostId++)
                {
                    // The `as` cast yields null for other cost types, so those are skipped.
                    if (StoreFronts[StoreFrontId].Items[StoreFrontItemId].Costs[CostId] as InAppPurchaseCost != null)
                    {
                        CostItemSet.Add(StoreFronts[StoreFrontId].Items[StoreFrontItemId].Costs[CostId] as InAppPurchaseCost);
                    }
                }
            }
        }
        Prepare(CostItemSet.ToArray());
    }

    public override void Prepare(InAppPurchaseCost[] inAppPurchaseCosts)
    {
        // Cleared first so PerformPurchase refuses purchases until this round of preparation
        // completes.
        preparationIsComplete = false;

        Debug.Log("[InAppPurchase] Starting to populate PurchasableItems list for Unibill");
        List<ProductDefinition> ProductDefinitions = new List<ProductDefinition>();
        for (int PreparationInAppPurchaseId = 0; PreparationInAppPurchaseId < inAppPurchaseCosts.Length; PreparationInAppPurchaseId++)
        {
            // Non-consumable flags map to PurchaseType.NonConsumable and all others to Consumable,
            // keyed by the GooglePlay id.
            ProductDefinition productDefinition = new ProductDefinition(inAppPurchaseCosts[PreparationInAppPurchaseId].GooglePlay, inAppPurchaseCosts[PreparationInAppPurchaseId].IsNonConsumable ? PurchaseType.NonConsumable : PurchaseType.Consumable);

            ProductDefinitions.Add(productDefinition);
        }

        // `??` makes the ready handler get built only on the first Prepare call.
        m_onBillerReady = m_onBillerReady ?? new Action<UnibillState>((UnibillState state) =>
        {
            // Both SUCCESS and SUCCESS_WITH_ERRORS count as ready. Any other state takes the else
            // branch and never signals preparation.
            if ((state == UnibillState.SUCCESS) || (state == UnibillState.SUCCESS_WITH_ERRORS))
            {
                Debug.Log("[InAppPurchase] Unibill succesfully started " + ((state == UnibillState.SUCCESS_WITH_ERRORS) ? "with errors" : "without errors"));

                m_onPurchaseCompleteEvent = m_onPurchaseCompleteEvent ?? new Action<PurchaseEvent>((PurchaseEvent e) =>
                {
                    // The raw receipt is UTF-8 encoded and then Base64-encoded. This same encoded
                    // string is sent for verification and passed to the success event.
                    string receipt = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(e.Receipt));
                    VerifyGooglePlayReceipt verifyRequest = new VerifyGooglePlayReceipt(receipt);
                    // The completion callback is set before Send below, so it is already in place
                    // when the request finishes.
                    verifyRequest.fuzznetRequestCompleteCallback = new Action<FuzzNetRequest>((FuzzNetRequest req) =>
                    {
                        // Three outcomes. With no error, the receipt's signature check decides the
                        // result. A network-access error counts as success. Any other error counts
                        // as failure.
                        if (req.fuzznetError == null)
                        {
                            if (verifyRequest.IsConfirmedAndProperlySigned == true)
                            {
                                Debug.Log("[InAppPurchase] Google Receipt verified, is valid, signing also valid.");
                                FirePurchaseSuccessEvent(e.PurchasedItem.Id, e.PurchasedItem.isoCurrencySymbol, (double)e.PurchasedItem.priceInLocalCurrency, receipt);
                            }
                            else
                            {
                                Debug.Log("[InAppPurchase] Google purchase failure - receipt verification check is not properly signed (or is invalid receipt).");
                                FirePurchaseFailureEvent();
                            }
                        }
                        else if (req.fuzznetError is FuzznetNetworkAccessError)
                        {
                            Debug.Log("[InAppPurchase] Unable to reach server for Google verification, giving benefit of the doubt.");
                            FirePurchaseSuccessEvent(e.PurchasedItem.Id, e.PurchasedItem.isoCurrencySymbol, (double)e.PurchasedItem.priceInLocalCurrency, receipt);
                        }
                        else
                        {
                            Debug.Log("[InAppPurchase] Google purchase failure - receipt rejected by SelnoRel verification server.");
                            FirePurchaseFailureEvent();
                        }
                    });

                    // networkErrorAsFuzzNetError is set so that unreachable-server cases arrive
                    // through fuzznetError, where the FuzznetNetworkAccessError branch above
                    // handles them.
                    SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(verifyRequest, new BasicFuzzNetter.Options()
                    {
                        networkErrorAsFuzzNetError = true
                    });
                });

                // Removing before adding leaves exactly one subscription of this handler, however
                // many times the ready callback runs.
                Unibiller.onPurchaseCompleteEvent -= m_onPurchaseCompleteEvent;
                Unibiller.onPurchaseCompleteEvent += m_onPurchaseCompleteEvent;

                // Cancelled and failed purchases both produce the same failure event. The item
                // argument is ignored.
                Unibiller.onPurchaseCancelled += (PurchasableItem item) =>
                {
                    FirePurchaseFailureEvent();
                };
                Unibiller.onPurchaseFailed += (PurchasableItem item) =>
                {
                    FirePurchaseFailureEvent();
                };

                // Preparation is signalled only after the purchase listeners are attached.
                FirePreparationCompleteEvent();
            }
            else
            {
                Debug.Log("[InAppPurchase] Unibill failed to initialise, check logs for details. OnPreparationComplete will never be called.");
            }
        });

        // The handler is subscribed before Initialise so it is already attached when Unibiller
        // raises the ready event.
        Unibiller.onBillerReady -= m_onBillerReady;
        Unibiller.onBillerReady += m_onBillerReady;

        Debug.Log("[InAppPurchase] Initialising Unibiller...");
        Unibiller.Initialise(ProductDefinitions);
    }


    /// <summary>
    /// Linear scan of Unibiller's items by GooglePlay id. It returns the literal "ERROR" when no
    /// item matches.
    /// </summary>
    public override string GetCostOfItem(InAppPurchaseCost InAppPurchase)
    {
        for (int PurchaseID = 0; PurchaseID < Unibiller.AllPurchasableItems.Length; PurchaseID++)
        {
            if (Unibiller.AllPurchasableItems[PurchaseID].Id == InAppPurchase.GooglePlay)
            {
                return Unibiller.AllPurchasableItems[PurchaseID].localizedPriceString;
            }
        }
        Debug.Log("[InAppPurchase] No such GooglePlay Purchase: '" + InAppPurchase.GooglePlay + "'");
        return "ERROR";
    }

    /// <summary>
    /// No per-frame work is needed before or after preparation on this platform.
    /// </summary>
    protected override void PrePreparationUpdate()
    {

    }

    protected override void PostPreparationUpdate()
    {

    }

    /// <summary>
    /// Purchases are only started once preparation has completed. Otherwise it only logs, and no
    /// failure event is fired.
    /// </summary>
    public override void PerformPurchase(InAppPurchaseCost InAppPurchase)
    {
        if (preparationIsComplete)
        {
            Unibiller.initiatePurchase(InAppPurchase.GooglePlay, "");
        }
        else
        {
            Debug.Log("[InAppPurchase] PerformPurchase called before store is fully prepared.");
        }
    }


}

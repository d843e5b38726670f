/*
 * Amazon store platform built on Unibill. Prepare registers each cost's Amazon product id with
 * Unibiller. Once the biller reports a successful start, it wires purchase, cancel and failure
 * events into the base class's success and failure events and then marks preparation complete.
 * Each completed purchase is base64-encoded and sent in a FuzzNet verification request: a
 * network-access error or a properly signed confirmation counts as a success, anything else as a
 * failure. Prices come from Unibill's localised strings, and purchases are refused until
 * preparation completes.
 */
using UnityEngine;
using EvneDor;
using EvneDor.SimpleIAP.SimpleVerification;
using EvneDor.Store.Core;
using System;
using System.Collections.Generic;
using Unibill;

public class AmazonInAppPurchasePlatform : GenericInAppPurchasePlatform
{
    public override bool CanMakePurchases()
    {
        return Unibiller.Initialised;
    }

    public override bool MatchesProductId(string productId, InAppPurchaseCost inAppPurchaseCost)
    {
        return productId == inAppPurchaseCost.Amazon;
    }

    public override void Prepare(InAppPurchaseCost[] inAppPurchaseCosts)
    {
        // Resetting the flag makes PerformPurchase refuse purchases and makes the callback form of
        // GetCostOfItem wait until the biller is ready.
        preparationIsComplete = false;

        // INIT UNIBILL
        Debug.Log("[InAppPurchase] Starting to populate PurchasableItems list for Unibill");

        List<ProductDefinition> def = new List<ProductDefinition>();

        for (int i = 0; i < inAppPurchaseCosts.Length; i++)
        {
            // Non-consumable costs register as NonConsumable and all others as Consumable, under
            // their Amazon id.
            ProductDefinition productDef = new ProductDefinition(
                inAppPurchaseCosts[i].Amazon,
                inAppPurchaseCosts[i].IsNonConsumable ? PurchaseType.NonConsumable : PurchaseType.Consumable
            );

            def.Add(productDef);
        }

        // Fire an event when Unibiller is ready
        Unibiller.onBillerReady += (UnibillState state) =>
        {
            // SUCCESS_WITH_ERRORS also counts as ready.
            if (state == UnibillState.SUCCESS || state == UnibillState.SUCCESS_WITH_ERRORS)
            {
                Debug.Log("[InAppPurchase] Unibill succesfully started " + (state == UnibillState.SUCCESS_WITH_ERRORS ? "with errors" : "without errors"));

                // The purchase handlers are attached only after a successful start.
                Unibiller.onPurchaseCompleteEvent += (PurchaseEvent e) =>
                {
                    // The receipt text is UTF-8 encoded and then base64'd; this one string goes
                    // both to the verifier and to the success event.
                    string receipt = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(e.Receipt));

                    VerifyAmazonReceipt verifyRequest = new VerifyAmazonReceipt(receipt);
                    verifyRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest req) =>
                    {
                        if(req.fuzznetError != null)
                        {
                            // If the server cannot be reached, the purchase is still granted; any
                            // other FuzzNet error counts as a rejection.
                            if(req.fuzznetError is FuzznetNetworkAccessError)
                            {
                                Debug.Log("[InAppPurchase] Unable to reach server for Amazon verification, giving benefit of the doubt.");
                                // The price is converted through decimal to the double that the
                                // success delegate takes.
                                FirePurchaseSuccessEvent(
                                    e.PurchasedItem.Id,
                                    e.PurchasedItem.isoCurrencySymbol,
                                    (double)(decimal)e.PurchasedItem.priceInLocalCurrency,
                                    receipt,
                                    null
                                );
                            }
                            else
                            {
                                Debug.Log("[InAppPurchase] Amazon purchase failure - receipt rejected by FuzzNet verification server.");
                                FirePurchaseFailureEvent();
                            }
                        }
                        else
                        {
                            // Only an explicit true grants the item; any other value fails.
                            if (verifyRequest.IsConfirmedAndProperlySigned == true)
                            {
                                Debug.Log("[InAppPurchase] Amazon Receipt verified, is valid, signing also valid.");
                                FirePurchaseSuccessEvent(
                                    e.PurchasedItem.Id,
                                    e.PurchasedItem.isoCurrencySymbol,
                                    (double)(decimal)e.PurchasedItem.priceInLocalCurrency,
                                    receipt,
                                    null
                                );
                            }
                            else
                            {
                                Debug.Log("[InAppPurchase] Amazon purchase failure - receipt verification check is not properly signed (or is invalid receipt).");
                                FirePurchaseFailureEvent();
                            }
                        }
                    };

                    SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(verifyRequest, new BasicFuzzNetter.Options{networkErrorAsFuzzNetError = true});
                };

                // Cancellations and failures both report a plain failure, with no item details.
                Unibiller.onPurchaseCancelled += (PurchasableItem item) =>
                {
                    FirePurchaseFailureEvent();
                };

                Unibiller.onPurchaseFailed += (PurchasableItem item) =>
                {
                    FirePurchaseFailureEvent();
                };

                // Fired only on a successful start; callers of GetCostOfItem that are waiting for
                // preparation are answered here.
                FirePreparationCompleteEvent();
            }
            else
            {
                // preparationIsComplete stays false here, so PerformPurchase keeps refusing.
                Debug.Log("[InAppPurchase] Unibill failed to initialise, check logs for details. OnPreparationComplete will never be called.");
            }
        };

        Debug.Log("[InAppPurchase] Initialising Unibiller...");
        Unibiller.Initialise(def);
    }

    public override string GetCostOfItem(InAppPurchaseCost InAppPurchase)
    {
        // Linear search of Unibill's items by Amazon id; an unknown id logs and returns the
        // literal ERROR rather than null.
        for (int i = 0; i < Unibiller.AllPurchasableItems.Length; i++)
        {
            if (Unibiller.AllPurchasableItems[i].Id == InAppPurchase.Amazon)
            {
                return Unibiller.AllPurchasableItems[i].localizedPriceString;
            }
        }

        Debug.Log("[InAppPurchase]  No such AmazonPurchase: '" + InAppPurchase.Amazon + "'");
        return "ERROR";
    }

    protected override void PrePreparationUpdate()
    {
        // Does not need to be overriden
    }

    protected override void PostPreparationUpdate()
    {
        // Does not need to be overriden
    }

    public override void PerformPurchase(InAppPurchaseCost InAppPurchase)
    {
        // Calling this before preparation only logs; no failure event fires.
        if (preparationIsComplete)
        {
            Unibiller.initiatePurchase(InAppPurchase.Amazon, "");
        }
        else
        {
            Debug.Log("[InAppPurchase]  PerformPurchase called before store is fully prepared.");
        }
    }
}

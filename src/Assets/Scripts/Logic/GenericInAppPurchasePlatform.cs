using UnityEngine;
using EvneDor.Store.Core;
using System;
using System.Collections.Generic;

/// <summary>
/// Base platform whose defaults do nothing: no purchases, no prices and no preparation.
/// Store-specific platforms override it.
/// </summary>
public class GenericInAppPurchasePlatform : MonoBehaviour
{
    public bool preparationIsComplete = false;
    public event InAppPurchaseManager.PreparationCompleteDelegate OnPreparationComplete;

    protected void FirePreparationCompleteEvent()
    {
        // Set before the handlers run, so GetCostOfItem calls made from a handler answer at once.
        preparationIsComplete = true;
        if (OnPreparationComplete != null)
            OnPreparationComplete();
    }

    public event InAppPurchaseManager.PurchaseSuccessDelegate OnPurchaseSuccess;
    public event InAppPurchaseManager.PurchaseFailureDelegate OnPurchaseFailure;

    protected void FirePurchaseSuccessEvent(string productId, string countryCode, double price, string receipt, string signature = null)
    {
        // At least one handler must be subscribed. Raising this with none throws
        // NullReferenceException, and the same holds for the failure event.
        OnPurchaseSuccess(productId, countryCode, price, receipt, signature);
    }
    protected void FirePurchaseFailureEvent()
    {
        OnPurchaseFailure();
    }

    public virtual bool CanMakePurchases()
    {
        return false;
    }

    /// <summary>
    /// Gathers every InAppPurchaseCost from all fronts and items, keeping duplicates, and passes
    /// them to the array overload.
    /// </summary>
    public virtual void Prepare(StoreFront[] StoreFronts)
    {
        // Extract the In App Purchase items
        List<InAppPurchaseCost> purchases = new List<InAppPurchaseCost>();

        for (int i = 0; i < StoreFronts.Length; i++)
        {
            for (int j = 0; j < StoreFronts[i].Items.Length; j++)
            {
                for (int k = 0; k < StoreFronts[i].Items[j].Costs.Length; k++)
                {
                    StoreCostPackage costPackage = StoreFronts[i].Items[j].Costs[k];

                    if (costPackage is InAppPurchaseCost)
                    {
                        purchases.Add((InAppPurchaseCost)costPackage);
                    }
                }
            }
        }

        Prepare(purchases.ToArray());
    }

    public virtual void Prepare(InAppPurchaseCost[] inAppPurchaseCosts)
    {
        // Does nothing -- should be overridden to start preparing things like TapJoy/Unibiller etc...
    }

    public virtual bool MatchesProductId(string productId, InAppPurchaseCost inAppPurchaseCost)
    {
        // Adding this method as a future safety as different versions of the IAP package
        // require setting different fields for product Id's depending on the iap provider used
        return false;
    }

    public virtual string GetCostOfItem(InAppPurchaseCost InAppPurchase)
    {
        // Default behaviour is to be missing a cost
        // and let the client do a default cash amount.
        return null;
    }

    public virtual void GetCostOfItem(InAppPurchaseCost InAppPurchase, Action<string> onCostStringReady)
    {
        // Answers at once when prepared. Otherwise the answer waits for OnPreparationComplete and
        // never comes if preparation never completes.
        if (preparationIsComplete)
        {
            onCostStringReady(GetCostOfItem(InAppPurchase));
            return;
        }

        InAppPurchaseManager.PreparationCompleteDelegate prepCompleteCallback = null;
        // The variable is declared first so the lambda can remove itself, making it run only once.
        prepCompleteCallback = () =>
        {
            onCostStringReady(GetCostOfItem(InAppPurchase));
            OnPreparationComplete -= prepCompleteCallback;
        };

        OnPreparationComplete += prepCompleteCallback;
    }

    private void Update()
    {
        // Runs one of the two per-frame hooks, depending on whether preparation has completed.
        if (!preparationIsComplete)
            PrePreparationUpdate();
        else
            PostPreparationUpdate();
    }

    protected virtual void PrePreparationUpdate()
    {
        // Does not need to be overriden
    }

    protected virtual void PostPreparationUpdate()
    {
        // Does not need to be overriden
    }

    public virtual void PerformPurchase(InAppPurchaseCost InAppPurchase)
    {
        // Does nothing, you will want to override this function as the store platform takes over
        Debug.Log("Unsupported platform!");
    }
}

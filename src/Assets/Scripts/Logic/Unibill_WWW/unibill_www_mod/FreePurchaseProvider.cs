/*
 * Store platform that grants everything for free. Preparation completes immediately, prices read
 * as a localised Free string, and a purchase fires success at once with the GooglePlay id, price 0
 * and an empty receipt.
 */
using UnityEngine;
using EvneDor.Store.Core;
using System;

public class FreePurchaseProvider : GenericInAppPurchasePlatform
{
    public override bool MatchesProductId(string productId, InAppPurchaseCost inAppPurchaseCost)
    {
        // Equals is called on productId, so a null productId throws, while a null GooglePlay id
        // just fails to match.
        return productId.Equals(inAppPurchaseCost.GooglePlay);
    }

    public override bool CanMakePurchases()
    {
        return true;
    }

    public override void Prepare(StoreFront[] StoreFronts)
    {
        preparationIsComplete = true;
        FirePreparationCompleteEvent();
    }

    public override void Prepare(InAppPurchaseCost[] inAppPurchaseCosts)
    {
        preparationIsComplete = true;
        FirePreparationCompleteEvent();
    }

    public override string GetCostOfItem(InAppPurchaseCost InAppPurchase)
    {

        if (LocalisationManager.Instance != null)
        {

            return LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Free.ToString());
        }
        else
            return "IAP";
    }

    public override void GetCostOfItem(InAppPurchaseCost InAppPurchase, Action<string> onCostStringReady)
    {
        // Answers at once, even before preparation; a null callback is ignored.
        if (onCostStringReady != null)
            onCostStringReady(GetCostOfItem(InAppPurchase));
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
        // The GooglePlay id is what InAppPurchaseRewardManager's map is keyed by, so the matching
        // item is found; the country code is NONE.
        FirePurchaseSuccessEvent(InAppPurchase.GooglePlay, "NONE", 0, "", "");
    }
}

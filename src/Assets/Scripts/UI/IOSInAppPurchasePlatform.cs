/*
 * iOS store backend that matches products only by their iOS id.
 */
using UnityEngine;
using EvneDor.Store.Core;

public class IOSInAppPurchasePlatform : GenericInAppPurchasePlatform
{
    public override bool MatchesProductId(string productId, InAppPurchaseCost inAppPurchaseCost)
    {
        return (productId == inAppPurchaseCost.iOS);
    }
}

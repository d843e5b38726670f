using UnityEngine;
using EvneDor.Store.Core;

/// <summary>
/// This is just a file to test the In App Purchase App Store connectivity and setup. 
/// For example running the TestStoreItemInfoFetch will try and purchase the first
/// item with the App Store, this works fine with iOS, but requires Amazon and Google Play to have been setup first.
/// This function is only here for test purposes, and can be deleted.
/// </summary>
public class InAppPurchaseTest {

    /// <summary>
    /// Prepares the store, takes the first IAP cost that has an iOS id, and buys it once its price
    /// string is available.
    /// </summary>
    public static void TestStoreItemInfoFetch(StoreFront[] storeFronts)
    {
        InAppPurchaseManager.Instance.Prepare(storeFronts);

        // Find a purchase item to test
        InAppPurchaseCost myItemToPurchase = GetFirstCostItem(storeFronts);

        // Ask for cost string
        InAppPurchaseManager.Instance.GetCostOfItem(myItemToPurchase, (string costString) => {

            // Show cost to confirm purchase active?
            Debug.Log("Purchasing Item " + myItemToPurchase.iOS + " for " + costString);

            // Kick off purchase
            InAppPurchaseManager.Instance.PerformPurchase(myItemToPurchase);

            // Capture success message
            InAppPurchaseManager.Instance.OnPurchaseSuccess += (string itemId, string countryCode, double price, string receipt, string signature) =>
            {
                Debug.Log("Item " + itemId + " purchased successfully!");
                // Logs only the receipt length, not its contents.
                Debug.Log("Receipt received (" + receipt.Length + " chars)");
            };
            // Capture failure message
            InAppPurchaseManager.Instance.OnPurchaseFailure += () => {
                Debug.Log("Item Purchase Failed.");
            };
        });
    }

    /// <summary>
    /// Search order is front, then item, then cost.
    /// </summary>
    private static InAppPurchaseCost GetFirstCostItem(StoreFront[] StoreFronts)
    {
        for (var i = 0; i < StoreFronts.Length; i++)
        {
            for (var j = 0; j < StoreFronts[i].Items.Length; j++)
            {
                for (var k = 0; k < StoreFronts[i].Items[j].Costs.Length; k++)
                {
                    StoreCostPackage costPackage = StoreFronts[i].Items[j].Costs[k];

                    // Item MUST be an IAP otherwise, well, we don't have IAPs
                    if (costPackage is InAppPurchaseCost && !string.IsNullOrEmpty(((InAppPurchaseCost)costPackage).iOS))
                    {
                        return (InAppPurchaseCost)costPackage;
                    }
                }
            }
        }

        return null;
    }
}

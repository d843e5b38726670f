/*
 * Maps store product ids to store items and raises RewardRedemptpionHandler with the matching item
 * when the purchase platform reports a success. Prepare must run first, because it subscribes to
 * the platform's success event and builds the map that the callback reads.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;

public class InAppPurchaseRewardManager : SingletonMonoBehaviour<InAppPurchaseRewardManager>
{
    #region Events
    public delegate void RewardRedemptpionHandlerDelegate(StoreItem storeItem);
    public event RewardRedemptpionHandlerDelegate RewardRedemptpionHandler;
    #endregion

    private Dictionary<string, StoreItem> m_RewardMappings = null;

    /// <summary>
    /// A product id with no entry in the map raises nothing.
    /// </summary>
    void PurchaseSuccessCallback(string productId, string countryCode, double price, string receipt, string signature)
    {
        StoreItem specificStoreItem;
        if (m_RewardMappings.TryGetValue(productId, out specificStoreItem))
        {
            RewardRedemptpionHandler(specificStoreItem);
        }
    }

    public override void Awake()
    {
        base.Awake();
    }

    public void Prepare(StoreFront[] lStoreFronts)
    {
        // Removing before adding keeps repeated Prepare calls from subscribing the callback twice.
        InAppPurchaseManager.Instance.OnPurchaseSuccess -= PurchaseSuccessCallback;
        InAppPurchaseManager.Instance.OnPurchaseSuccess += PurchaseSuccessCallback;

        m_RewardMappings = new Dictionary<string, StoreItem>();

        for (int a = 0; a < lStoreFronts.Length; ++a)
        {
            for (int b = 0; b < lStoreFronts[a].Items.Length; ++b)
            {
                // Only the first in-app cost of each item is used.
                InAppPurchaseCost inAppPurchaseCost = null;
                for (int c = 0; c < lStoreFronts[a].Items[b].Costs.Length; ++c)
                {
                    if (lStoreFronts[a].Items[b].Costs[c] is InAppPurchaseCost)
                    {
                        inAppPurchaseCost = lStoreFronts[a].Items[b].Costs[c] as InAppPurchaseCost;
                        break;
                    }
                }

                if (inAppPurchaseCost != null)
                {
                    string productId = null;

                    // The map is keyed by the GooglePlay id; an item with no such id is skipped,
                    // and a later item with the same id replaces an earlier one.
                    productId = inAppPurchaseCost.GooglePlay;

                    if(productId != null)
                        m_RewardMappings[productId] = lStoreFronts[a].Items[b];
                }
            }
        }
    }
}

// Stand-in for UnityEngine.Analytics.Analytics (Unity engine): accepts the events and writes them to the log; nothing is sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("Analytics event " + customEventName + (eventData == null ? "" : ": " + string.Join(", ", eventData.Select(lPair => lPair.Key + "=" + lPair.Value))));
        }

        public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            Debug.Log("Analytics transaction " + productId + ": " + amount + " " + currency);
        }
    }
}

/*
 * Forwards metrics events to Unity Analytics as custom events and purchases as transactions; Init
 * does nothing.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

namespace BrivaRo.Metrics
{
    public class UnityAnalyticsModule : MetricsModule
    {
        public override void Init(Dictionary<string, object> lInitParams)
        {
        }

        public override void LogEvent(string lCategory, string lName, Dictionary<string, object> lParams)
        {
            // An event with at most 10 parameters is sent under its name alone, without the
            // category; more than 10 is logged through MetricsManager and dropped, and a null
            // dictionary ends in the last branch.
            if (lParams != null && (lParams.Count >= 0 && lParams.Count <= 10))
            {
                Analytics.CustomEvent(lName, lParams);
            }
            else if (lParams != null && lParams.Count > 10)
            {
                MetricsManager.Log("[UnityAnalyticsModule] Unable to log event '"+lName+"', limited to 10 parameters per custom event.");
            }
            else
            {
                MetricsManager.Log("[UnityAnalyticsModule] Unable to log event '" + lName + "', unity events must contain at least one non-null parameter.");
            }
		        
        }

        public override void LogTransaction(string lCategory, string lProductId, decimal lPrice, string lCurrency, string lReceipt, string lSignature)
        {
            // The category is not passed on; the other arguments go straight to
            // Analytics.Transaction in the same order.
            Analytics.Transaction(lProductId,lPrice,lCurrency,lReceipt,lSignature);
        }
    }
}

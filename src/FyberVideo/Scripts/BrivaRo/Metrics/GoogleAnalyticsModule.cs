/*
 * A MetricsModule whose overrides all have empty bodies, so initialisation, pause notices, events
 * and transactions sent to it have no effect; the constants name keys for init parameters, and
 * Dispose only calls the base.
 */
using System.Collections.Generic;

namespace BrivaRo.Metrics
{
    public class GoogleAnalyticsModule : MetricsModule
    {
        public const string INIT_PARAM_KEY = "GoogleAnalyticsID";
        public const string INIT_PARAM_BUNDLE = "GoogleAnalyticsBundle";
        public const string INIT_PARAM_NAME = "GoogleAnalyticsName";
        public const string INIT_PARAM_VERSION = "AppVersion";
        
        public override void Init(Dictionary<string, object> lInitParams = null)
        {
        }
        
        public override void ApplicationPaused(bool lPausedState) {}
        
        public override void LogEvent(string lCategory, string lName, Dictionary<string, object> lParams)
        {
        }


        public override void LogTransaction(string lCategory, string lProductId, decimal lPrice, string lCurrency, string lReceipt, string lSignature)
        {
        }

        private void _InternalLogEvent(string lName, string lAction, string lLabel, long lValue)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}

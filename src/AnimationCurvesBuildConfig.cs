/*
 * Exposes build identity constants and a fixed table of string settings, mostly identifiers and
 * keys for analytics and ad services, which GetData looks up by name. The table is built once when
 * the class is first used and nothing here modifies it, so lookups return the same values for the
 * whole run.
 */
using System.Collections.Generic;

public static class BuildConfig
{
    public const string Version = "1.2.0.286";
    public const string ConfigName = "Android";

    /// <summary>
    /// Keys are exact, case-sensitive strings under the default dictionary comparer. Some settings
    /// appear both with and without a DEBUG_ prefix, and each of these is a separate entry.
    /// </summary>
    private static Dictionary<string, string> _data = new Dictionary<string, string>
    {
        { "DEBUG_GoogleAnalyticsID", "YOUR_GOOGLE_ANALYTICS_ID" },
        { "GoogleAnalyticsID", "YOUR_GOOGLE_ANALYTICS_ID" },
        { "DEBUG_GoogleAnalyticsName", "Superstars" },
        { "GoogleAnalyticsName", "Superstars" },
        { "ReducedAnalyticsID", "YOUR_REDUCED_ANALYTICS_ID" },
        { "FacebookInterstitial", "YOUR_FACEBOOK_INTERSTITIAL_ID" },
        { "FlurryKey", "YOUR_FLURRY_KEY" },
        { "VungleKey", "YOUR_VUNGLE_KEY" },
        { "AdColonyKey", "YOUR_ADCOLONY_KEY" },
        { "ChartboostID", "YOUR_CHARTBOOST_ID" },
        { "ChartboostSignature", "YOUR_CHARTBOOST_SIGNATURE" },
        { "TapjoyID", "YOUR_TAPJOY_ID" },
        { "TapjoyKey", "YOUR_TAPJOY_KEY" },
        { "TapjoyVC", "YOUR_TAPJOY_ID" },
        { "TapjoyNonRewarded", "YOUR_TAPJOY_NON_REWARDED_ID" },
        { "AdMobID", "YOUR_ADMOB_ID" },
        { "UnityAdsID", "YOUR_UNITY_ADS_ID" },
        { "UnityAdsZone", "rewardedVideoZone" },
        { "FlurryInterstitialSpace", "SS_Interstitials" },
        { "FlurryVideoSpace", "SS_Videos" },
        { "InMobiAppID", "YOUR_INMOBI_APP_ID" },
        { "AdColonyZone", "YOUR_ADCOLONY_ZONE_ID" },
        { "AppLovinId", "YOUR_APPLOVIN_ID" },
        { "InMobiID", "YOUR_INMOBI_APP_ID" },
        { "InMobiVideoID", "YOUR_INMOBI_VIDEO_ID" },
        { "SuperSonicAppID", "YOUR_SUPERSONIC_APP_ID" },
        { "BuildNumber", "101010"}
    };
    /// <summary>
    /// Returns the value for key, or an empty string when the key is absent, so callers must treat
    /// empty as not set rather than expect an exception. A null key throws ArgumentNullException
    /// from ContainsKey.
    /// </summary>
    public static string GetData(string key)
    {
        if (_data.ContainsKey(key))
        {
            return _data[key];
        }
        else
        {
            return "";
        }
    }
}

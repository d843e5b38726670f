// Stand-in for the iOS store bridge (billing service, native code): answers unpaid, so a restore of purchases never
// completes and always fails.
public static class FFInAppPurchaseIOS
{
    public static bool HasRestorePurchasesCompleted()
    {
        return false;
    }

    public static bool HasRestorePurchasesFailed()
    {
        return true;
    }
}

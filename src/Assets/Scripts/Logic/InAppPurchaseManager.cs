using UnityEngine;
using EvneDor.Store.Core;

/// <summary>
/// Universal or generic storefront. Provides a static instance to be used as the In app purchase provider throughout the game. It's userdata architecture dependent, for example on Android
/// you'll want some GoogleBilling features for purchasing. This class is just a wrapper for the instancing of the In App Purchase mechanism for each architecture, if any are set.
/// </summary>
public class InAppPurchaseManager : MonoBehaviour {

    #region Universal Store Singleton

    private static GenericInAppPurchasePlatform _instance;
    /// <summary>
    /// Found by a scene search on first access and cached. Any subclass matches. Null when no
    /// active platform exists.
    /// </summary>
    public static GenericInAppPurchasePlatform Instance
    {
        get
        {
            //Find the existing instance.
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(GenericInAppPurchasePlatform)) as GenericInAppPurchasePlatform;
            }

            return _instance;
        }
    }
    #endregion

    private void Awake()
    {
        // The fallback adds the base platform to this GameObject so Instance is non-null
        // afterwards. That platform reports CanMakePurchases as false and buys nothing.
        if (Instance == null)
        {
            //Preventing disconnection when there is no store set up. (Important when shipping the game with merchant functionality disabled).
            Debug.Log("InAppPurchaseManager: No special store setup, using default purchasing.");
            gameObject.AddComponent<GenericInAppPurchasePlatform>();
        }
    }

    public delegate void PreparationCompleteDelegate();

    public delegate void PurchaseFailureDelegate();

    /// <summary>
    /// Signature shared by all platforms. The signature argument may be null.
    /// </summary>
    public delegate void PurchaseSuccessDelegate(string productId, string countryCode, double price, string receipt, string signature);

}

/*
 * Store platform that relies entirely on GenericInAppPurchasePlatform's inherited behaviour.
 */
using UnityEngine;
using EvneDor.Store.Core;
using EvneDor;
using EvneDor.SimpleIAP.SimpleVerification;






public class MyGamezInAppPurchasePlatform : GenericInAppPurchasePlatform
{
}

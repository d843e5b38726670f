/*
 * Keeps one player identifier, cached in a static field and persisted in PlayerPrefs with a flag
 * marking it provisional. The getter loads the stored value on first access and, if none is
 * stored, generates a random one marked provisional. Social login swaps in the supplied identifier
 * and refreshes the network session, while logout generates a fresh random identifier and
 * refreshes too. Any assignment through the private setter, whether from login, the server or
 * confirmation, clears the provisional flag.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;

/// <summary>
/// This class makes Anonymous Player IDs available to the game and manages th
/// Idenfitiers, when using social networks, this identifier will be swapped for it
/// </summary>
public class AnonymousIdentifierManager {
    static string _anonymousIdentifier;
    public static string AnonymousIdentifier {
        get {
            // The null check limits the PlayerPrefs read to first access; a stored empty string
            // also leads to generation.
            if (_anonymousIdentifier==null){
                _anonymousIdentifier = PlayerPrefs.GetString("AnonymousIdentifier","");
                if (string.IsNullOrEmpty(_anonymousIdentifier)){
                    GenerateNewAnonymousIdentifier();
                }
            }
            return _anonymousIdentifier;
        }
        private set {
            _anonymousIdentifier = value;
            PlayerPrefs.SetString("AnonymousIdentifier", _anonymousIdentifier);
            PlayerPrefs.SetString("AnonymousIdentifierIsProvisional", "false");
            PlayerPrefs.Save();
        }
    }
    private static void GenerateNewAnonymousIdentifier() {
        RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
        // 30 random bytes encode to 40 Base64 characters with no padding, since 30 is a multiple
        // of 3.
        byte[] tokenData = new byte[30];
        rng.GetBytes(tokenData);
        _anonymousIdentifier = Convert.ToBase64String(tokenData);
        PlayerPrefs.SetString("AnonymousIdentifier", _anonymousIdentifier);
        PlayerPrefs.SetString("AnonymousIdentifierIsProvisional", "true");
        PlayerPrefs.Save();
    }
    public static void OnSocialNetworkLogin(string Identifier, Action newIdentifierProcessComplete) {
        // Reading AnonymousIdentifier here can itself generate a provisional identifier before the
        // comparison.
        if (Identifier != AnonymousIdentifier) {
            AnonymousIdentifier = Identifier;
            Network.NetworkInitialiser.RefreshSession(GameController.Instance.selnoRelter, delegate(EvneDor.FuzzNetRequest req) {
                if (newIdentifierProcessComplete != null)
                    newIdentifierProcessComplete();
                return;
            });
        } else {
            Debug.Log("[AnonymousIdentifier] Incoming Identifier (from Social Login) is already in place, no session refresh required!");
            if (newIdentifierProcessComplete != null)
                newIdentifierProcessComplete();
        }
    }
    public static void OnSocialNetworkLogout() {
        GenerateNewAnonymousIdentifier();
        Network.NetworkInitialiser.RefreshSession(GameController.Instance.selnoRelter,delegate(EvneDor.FuzzNetRequest req) {
        return;
        });
    }
    public static bool AnonymousIdentifierIsProvisional {
        get { 
            // A missing key or any value other than "true" reads as false.
            return PlayerPrefs.GetString("AnonymousIdentifierIsProvisional", "false") == "true" ? true : false; 
        }
    }
    public static void OnNewIdentifierProvidedByServer(string Identifier) {
        Debug.Log("[AnonymousIdentifier] New Identifier has been provided by server, clash must have been detected.");
        AnonymousIdentifier = Identifier;
    }
    internal static void ConfirmProvisionalIdentifier() {
        // Reassigning the current value through the setter rewrites it and stores the provisional
        // flag as "false".
        AnonymousIdentifier = AnonymousIdentifier;
    }
}

// Sets up the game's client of the EvneDor server (an
// authenticated client with this build's headers, the primary link of the ConnectivityMonitor) and renews its session.
// The client has no server to reach (BasicFuzzNetter empties its endpoints), so the game runs offline.
using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Session.Simple;
using UnityEngine;

namespace Network
{
    public static class NetworkInitialiser
    {
        // The build whose cached server data (store fronts, dice) the game reads: the first of CacheManager's.
        public const string ClientBuildType = "Unity5";

        public static void InitialiseNetwork()
        {
            AuthenticatedFuzzNetter lFuzzNetter = new AuthenticatedFuzzNetter(new List<string>());
            lFuzzNetter.ClientVersion = Application.version;
            lFuzzNetter.ClientBuildType = ClientBuildType;
            ConnectivityMonitor.Primary = SingletonMonoBehaviour<ConnectivityMonitor>.Instance.LinkFuzzNetter(lFuzzNetter).EnableRibbit();
            ConnectivityMonitor.Primary.OnSessionRequiresReauthentication = (pFuzzNetter, pDone) => RefreshSession(pFuzzNetter, pRequest => pDone(pFuzzNetter.Session != null));
        }

        // Drops the session and signs in again as the player's current identifier; the session that the server answers with
        // is kept. With no server the spool drops the request unanswered.
        public static void RefreshSession(AuthenticatedFuzzNetter pFuzzNetter, Action<FuzzNetRequest> pOnComplete)
        {
            Debug.Log("[Network] Session refresh for " + AnonymousIdentifierManager.AnonymousIdentifier);
            pFuzzNetter.Session = null;
            SimpleSignIn lSignIn = new SimpleSignIn(AnonymousIdentifierManager.AnonymousIdentifier);
            lSignIn.fuzznetRequestCompleteCallback = pRequest =>
            {
                pFuzzNetter.Session = pRequest.fuzznetResponse as FuzzNetSession;
                if (pOnComplete != null)
                {
                    pOnComplete(pRequest);
                }
            };
            pFuzzNetter.Send(lSignIn, new BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true });
        }
    }
}

/*
 * Supplies store-front data through a PlayerPrefs cache that holds a serialized
 * GetStoreFrontsResponse and its revision number. GetCachedStoreData first seeds that cache from
 * the precached version and store-front files whenever their revision is newer. It then asks the
 * server for the current version. If the request fails, the version is not newer, or its critical
 * version exceeds the precached one, the cached response is returned. Otherwise the store fronts
 * are downloaded, saved with the new revision and returned. The callback is invoked exactly once
 * on each path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unibill;
using EvneDor.Store.Core;
using EvneDor;
using EvneDor.Store.Cache;


public class StoreDataCacheManager
{

    /// <summary>
    /// The two keys are written together, so the stored JSON and its revision stay in step.
    /// </summary>
    private const string CACHED_STORE_DATA_STOREFRONTS_KEY = "CachedStoreData_GetStoreFrontsResponse";
    private const string CACHED_STORE_DATA_VERSION_KEY = "CachedStoreData_Version";

    /// <summary>
    /// Copies the precached store fronts into PlayerPrefs only when their revision beats the cached
    /// one.
    /// </summary>
    static void InitialisedShippedVersionOfCache()
    {
        TextAsset PreCached_StoreVersion = CacheManager.Instance.LoadCachedFile("PreCached_StoreVersion");

        if (PreCached_StoreVersion != null)
        {
            Debug.Log("Got it " + PreCached_StoreVersion);
        }
        else
        {
            Debug.Log("kekkonen: nope");
        }

        var jsonObj = MiniJSON.Json.Deserialize(PreCached_StoreVersion.text) as Dictionary<string, object>;
        var PreCachedResponse = new GetStoreDataVersionResponse();
        PreCachedResponse.Deserialise(jsonObj);


        var CurrentCachedRevisionNumber = PlayerPrefs.GetInt(CACHED_STORE_DATA_VERSION_KEY, -1);
        var PrecachedRevisionNumber = PreCachedResponse.RevisionNumber;
        // A missing cache reads as −1, so on first run a precached revision of 0 or more wins.
        // With cached revision 5, a precached revision of 5 is not copied.
        if (PrecachedRevisionNumber > CurrentCachedRevisionNumber)
        {
            TextAsset PreCached_StoreFronts = CacheManager.Instance.LoadCachedFile("PreCached_StoreFronts");

            PlayerPrefs.SetString(CACHED_STORE_DATA_STOREFRONTS_KEY, PreCached_StoreFronts.text);
            PlayerPrefs.SetInt(CACHED_STORE_DATA_VERSION_KEY, PrecachedRevisionNumber);
            PlayerPrefs.Save();
        }


    }

    /// <summary>
    /// Rebuilds the response from whatever JSON is in PlayerPrefs, with an empty string as the
    /// default when the key is absent.
    /// </summary>
    static GetStoreFrontsResponse FetchCurrentlyCachedGetStoreFrontsResponse()
    {
        int CurrentlyCachedVersion = PlayerPrefs.GetInt(CACHED_STORE_DATA_VERSION_KEY, -1);
        Debug.Log("[StoreDataCacheManager] Using locally cached content at version " + CurrentlyCachedVersion);
        var jsonObj = MiniJSON.Json.Deserialize(PlayerPrefs.GetString(CACHED_STORE_DATA_STOREFRONTS_KEY, "")) as Dictionary<string, object>;
        var CurrentlyCachedGetStoreFrontsResponse = new GetStoreFrontsResponse();
        CurrentlyCachedGetStoreFrontsResponse.Deserialise(jsonObj);
        return CurrentlyCachedGetStoreFrontsResponse;
    }

    /// <summary>
    /// Stores the serialized response and its version together, then flushes PlayerPrefs to disk.
    /// </summary>
    static void UpdateCurrentlyCachedGetStoreFrontsResponse(GetStoreFrontsResponse response, int versionNumber)
    {
        string serialResponse = response.Serialise();
        PlayerPrefs.SetString(CACHED_STORE_DATA_STOREFRONTS_KEY, serialResponse);
        PlayerPrefs.SetInt(CACHED_STORE_DATA_VERSION_KEY, versionNumber);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns true only if the online revision is newer and its critical version is no higher than
    /// the precached one.
    /// </summary>
    static bool CheckOnlineVersionIsNewerAndAcceptable(GetStoreDataVersionResponse onlineVersions)
    {
        TextAsset PreCached_StoreVersion = CacheManager.Instance.LoadCachedFile("PreCached_StoreVersion");
        var jsonObj = MiniJSON.Json.Deserialize(PreCached_StoreVersion.text) as Dictionary<string, object>;
        var PreCachedResponse = new GetStoreDataVersionResponse();
        PreCachedResponse.Deserialise(jsonObj);

        // For example, precached critical 3 and online critical 4 returns false, so newer online
        // data is refused.
        if (onlineVersions.CriticalVersion > PreCachedResponse.CriticalVersion)
        {
            return false;
        }

        var CurrentCachedRevisionNumber = PlayerPrefs.GetInt(CACHED_STORE_DATA_VERSION_KEY, -1);
        var newRevisionNumber = onlineVersions.RevisionNumber;
        // For example, cached revision 5 and online revision 7 returns true, while online revision
        // 5 returns false.
        if (newRevisionNumber > CurrentCachedRevisionNumber)
        {
            return true;
        }

        return false;
    }

    public static void GetCachedStoreData(BasicFuzzNetter selnoRelter, System.Action<GetStoreFrontsResponse> callback)
    {
        // Seeding runs first so every fallback below reads at least the precached data.
        InitialisedShippedVersionOfCache();

        var getStoreDataVersionRequest = new GetStoreDataVersion();
        // With no networker, the cached response is returned at once and no request is made.
        if (selnoRelter != null)
        {
            selnoRelter.Send(getStoreDataVersionRequest, new BasicFuzzNetter.Options()
            {
                networkErrorAsFuzzNetError = true
            });
        }
        else
        {
            callback(FetchCurrentlyCachedGetStoreFrontsResponse());
            return;
        }
        getStoreDataVersionRequest.fuzznetRequestCompleteCallback = new Action<FuzzNetRequest>((FuzzNetRequest cacheRequest) =>
            {
                // Any version-request error falls back to the cache.
                if (cacheRequest.fuzznetError != null)
                {
                    callback(FetchCurrentlyCachedGetStoreFrontsResponse());
                    return;
                }

                // The response is cast directly to GetStoreDataVersionResponse.
                var versionResponse = (GetStoreDataVersionResponse)cacheRequest.fuzznetResponse;

                if (CheckOnlineVersionIsNewerAndAcceptable(versionResponse) == false)
                {
                    callback(FetchCurrentlyCachedGetStoreFrontsResponse());
                    return;
                }

                // The second request runs only after the version check passes.
                var getStoreFrontsRequest = new GetStoreFronts();
                selnoRelter.Send(getStoreFrontsRequest, new BasicFuzzNetter.Options()
                {
                    networkErrorAsFuzzNetError = true
                });
                getStoreFrontsRequest.fuzznetRequestCompleteCallback = new Action<FuzzNetRequest>((FuzzNetRequest req) =>
                {
                    if (req.fuzznetError != null)
                    {
                        callback(FetchCurrentlyCachedGetStoreFrontsResponse());
                        return;
                    }

                    var getStoreFrontsResponse = (GetStoreFrontsResponse)req.fuzznetResponse;
                    // The revision saved comes from the outer version response, captured by this
                    // closure, not from the store-front reply.
                    UpdateCurrentlyCachedGetStoreFrontsResponse(getStoreFrontsResponse, versionResponse.RevisionNumber);

                    callback(getStoreFrontsResponse);
                });
            });
    }
}

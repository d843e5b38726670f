/*
 * Reads typed values out of the inherited key/value config dictionary and exposes them as
 * properties, logging and returning null when a key is absent. The two earn-coins arrays are
 * parsed from lists of dictionaries on first read and kept in cache fields. Assigning new config
 * values through the overridden setter clears both caches, so the next read rebuilds them. One
 * instance registers itself as a static singleton in Awake and persists across scene loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class HTR2GlobalConfig : FuzzNetGlobalConfig
{
    /// <summary>
    /// The parsed EarnCoinsLinks array. Null means it is not yet built or has been cleared, so the
    /// next read parses the config again.
    /// </summary>
    private ShopBase.EarnCoinsData[] _EarnCoinsLinksCache;
    private ShopBase.EarnCoinsWaterfall[] _EarnCoinsWaterfallCache;

    #region Singleton
    private static HTR2GlobalConfig m_Instance;
    public static HTR2GlobalConfig Instance { get { return m_Instance; } }

    /// <summary>
    /// The setter stores the base values first and then clears the caches, so arrays built from the
    /// previous config are dropped before anything reads the new one.
    /// </summary>
    protected override Dictionary<string, object> ConfigKeyValues
    {
        get
        {
            return base.ConfigKeyValues;
        }

        set
        {
            base.ConfigKeyValues = value;
            ClearCache();
        }
    }

    public virtual void Awake()
    {
        // A later instance only logs and returns. It neither replaces the existing singleton nor
        // destroys itself.
        if (null != m_Instance && this != m_Instance)
        {
            Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", this.GetType().Name));
            return;
        }

        // Setup the singleton.
        m_Instance = this;
        // Persist it across loads.
        DontDestroyOnLoad(this.gameObject);
    }
    #endregion

    #region Config View Methods
    #region Conditional UI Element Data
    /// <summary>
    /// Null when the config or the key is missing. Convert.ToInt32 accepts numeric or string
    /// values, so a deserialized 3.0 gives 3.
    /// </summary>
    public int? Day1SkateboardQuantity
    {
        get
        {
            Dictionary<string, object> config = this.ConfigKeyValues;
            if (config != null && config.ContainsKey("Day1Skateboards"))
            {
                return Convert.ToInt32(config["Day1Skateboards"]); 
            }
            Debug.LogWarning("configKeyValues does not Contain Key Day1Skateboards");
            return null;
        }
    }
    #endregion

    #region Earn Coins Data
    public bool? EarnCoinsEnabled
    {
        get
        {
            Dictionary<string, object> config = this.ConfigKeyValues;
            if (config != null && config.ContainsKey("EarnCoinsEnabled"))
            {
                return Convert.ToBoolean(config["EarnCoinsEnabled"]);
            }
            Debug.LogWarning("configKeyValues does not Contain Key EarnCoinsEnabled");
            return null;
        }
    }

    /// <summary>
    ///	return the cached array of EarnCoinsData read from the config
    /// </summary>
    public ShopBase.EarnCoinsData[] EarnCoinsLinks
    {
        get
        {
            // An empty source list still yields a non-null empty array, so it is cached. A missing
            // key is not cached, so each read repeats the lookup and the warning.
            if (this._EarnCoinsLinksCache != null)
            {
                return this._EarnCoinsLinksCache;
            }

            Dictionary<string, object> config = this.ConfigKeyValues;
            if (config != null && config.ContainsKey("EarnCoinsLinks"))
            {
                object[] elcl_serialized;
                elcl_serialized = SafeDeserialisation.GetValueOrDefault<List<object>>(config, "EarnCoinsLinks").SafelyToArray();

                ShopBase.EarnCoinsData[] eClinksLinks = new ShopBase.EarnCoinsData[elcl_serialized.Length];
                for (int i = 0; i < elcl_serialized.Length; ++i)
                {
                    ShopBase.EarnCoinsData linkCoinData = new ShopBase.EarnCoinsData();
                    // Each element must be a Dictionary<string, object> or the cast throws. The
                    // reward and rewardIsCoins fields are indexed directly, so a missing one
                    // throws KeyNotFoundException, while the string fields go through
                    // GetValueOrDefault.
                    Dictionary<string, object> eclData = (Dictionary<string, object>)elcl_serialized[i];
                    linkCoinData.localisationID = SafeDeserialisation.GetValueOrDefault<string>(eclData, "localisationID");
                    linkCoinData.reward = Convert.ToInt32(eclData["reward"]);
                    linkCoinData.url = SafeDeserialisation.GetValueOrDefault<string>(eclData, "url");
                    bool rewardIsCoins = System.Convert.ToBoolean(eclData["rewardIsCoins"]);
                    // A rewardIsCoins of "true" or 1 gives Coins, and any false value maps to
                    // Gems.
                    linkCoinData.rewardType = rewardIsCoins ? ShopBase.EarnCoinsData.ERewardType.Coins : ShopBase.EarnCoinsData.ERewardType.Gems;

                    eClinksLinks[i] = linkCoinData;
                }

                this._EarnCoinsLinksCache = eClinksLinks;
                return this._EarnCoinsLinksCache;
            }
            Debug.LogWarning("configKeyValues does not Contain Key EarnCoinsLinks");
            return null;
        }
    }

    /// <summary>
    ///	return the cached array of EarnCoinsWaterfall read from the config
    /// </summary>
    public ShopBase.EarnCoinsWaterfall[] EarnCoinsWaterfall
    {
        get
        {
            if (this._EarnCoinsWaterfallCache != null)
            {
                return this._EarnCoinsWaterfallCache;
            }

            Dictionary<string, object> config = this.ConfigKeyValues;
            if (config != null && config.ContainsKey("EarnCoinsWaterfall"))
            {
                object[] elwl_serialized;
                elwl_serialized = SafeDeserialisation.GetValueOrDefault<List<object>>(config, "EarnCoinsWaterfall").SafelyToArray();

                ShopBase.EarnCoinsWaterfall[] eCwaterfallLinks = new ShopBase.EarnCoinsWaterfall[elwl_serialized.Length];
                for (int i = 0; i < elwl_serialized.Length; ++i)
                {
                    ShopBase.EarnCoinsWaterfall linkCoinData = new ShopBase.EarnCoinsWaterfall();
                    // Parsing follows the same pattern as EarnCoinsLinks, except that rewardType
                    // stays a raw string. The reward and rechargeTime fields are indexed directly
                    // and throw if absent.
                    Dictionary<string, object> eclData = (Dictionary<string, object>)elwl_serialized[i];
                    linkCoinData.localisationID = SafeDeserialisation.GetValueOrDefault<string>(eclData, "localisationID");
                    linkCoinData.reward = Convert.ToInt32(eclData["reward"]);
                    linkCoinData.rewardType = SafeDeserialisation.GetValueOrDefault<string>(eclData, "rewardType");
                    linkCoinData.rechargeTime = Convert.ToInt32(eclData["rechargeTime"]);
                    linkCoinData.uniqueID = SafeDeserialisation.GetValueOrDefault<string>(eclData, "uniqueID");
                    eCwaterfallLinks[i] = linkCoinData;
                }

                this._EarnCoinsWaterfallCache = eCwaterfallLinks;
                return this._EarnCoinsWaterfallCache;
            }
            Debug.LogWarning("configKeyValues does not Contain Key EarnCoinsLinks");
            return null;
        }
    }

    /// <summary>
    /// The ConfigKeyValues setter calls this. It can also be called directly to force both arrays
    /// to be rebuilt from the current config on the next read.
    /// </summary>
    public void ClearCache()
    {
        this._EarnCoinsLinksCache = null;
        this._EarnCoinsWaterfallCache = null;
    }

    #region MessageManagement
    /// <summary>
    /// Not cached. Each read returns the dictionary object stored in the config itself, so changes
    /// to it change the config. A value of any other type gives null through the as cast.
    /// </summary>
    public Dictionary<string, object> MessageManagementData
    {
        get
        {
            Dictionary<string, object> messageManagementConfig = new Dictionary<string, object>();  // Dictionary since generic setting, e.g. Dictionary<string, string>

            if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("MessageManagement"))
            {
                messageManagementConfig = ConfigKeyValues["MessageManagement"] as Dictionary<string, object>;

                return messageManagementConfig;
            }
            else
            {
                Debug.Log("Config values not present, or MessageManagement key not found.");
                return null;
            }
        }
    }
    #endregion
    #endregion
    #endregion
}

/*
 * Loads an advert priority list, turns each of its sectors that passes validation into an
 * FFAdSector, and brokers showing adverts from those sectors. GetOrLoadPriorityList first builds
 * sectors from the list stored in User settings, or from a bundled resource when none is stored,
 * and then asks the FuzzNet server, replacing them when the server returns a different data
 * version. The manager is a static singleton, so CreateInstance runs before Init, and
 * OnPluginCreated must be set before sectors are built. showAd keeps the pending result callback
 * in static state, so a later resume can fail it if the provider never answers.
 */
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using System;
using EvneDor;
using AdPriority = EvneDor.AdPriority;
using BrivaRo.Metrics;
using UnityEngine;

namespace BrivaRo.Adverts
{
    public class FuzzNetAdManager : MonoBehaviour, IAdManager
    {
        #region constants
        /// <summary>
        /// Resources path of the bundled priority list, read only when no list is stored in User
        /// settings; its JSON maps a platform code to a string that is itself JSON.
        /// </summary>
        private const string PRECACHE_FILE = "PreCache/Unity5/PreCachedAdverts";
        
        /// <summary>
        /// User setting holding the last server response in serialised form; when present it takes
        /// precedence over the bundled resource.
        /// </summary>
        private const string LOCAL_CACHE_KEY = "CachedAdvertPriorityList";
        /// <summary>
        /// User setting holding the DataVersion of the last processed response, written only when
        /// that version is above -1.
        /// </summary>
        private const string LOCAL_VERSION = "CachedAdvertPriorityListVersion";
        
        /// <summary>
        /// Per-sector keys are this prefix plus the sector name exactly as given, not lowercased;
        /// the cooldown entry holds the DateTime tick of the last trigger and the impression entry
        /// holds a count, and both are cleared when the day of the year changes.
        /// </summary>
        private const string COOL_DOWN_PREFIX = "FuzzyAds_Cooldown_";
        private const string IMPRESSION_COUNT_PREFIX = "FuzzyAds_Impressions_";
        
        /// <summary>
        /// Holds the day of the year recorded at the last time-data reset, which the next reset
        /// compares against.
        /// </summary>
        private const string LAST_INIT_DAY_KEY = "FuzzyAds_LastInit";
        /// <summary>
        /// Holds the tick of the earliest time-data reset; it is written once and grace periods are
        /// measured from it.
        /// </summary>
        private const string FIRST_BOOT_TICK_KEY = "FuzzAds_FirstInit";

        private const string CRASH_TEST_WHITE_LIST_TAG = "CRASH_TEST_WHITELIST";
        private const string CRASH_TEST_PREFIX = "CRASH_TEST_INDEX_";

        #endregion



        #region enums

        public enum LoggingMode
        {
            Silent,
            Verbose
        }
        
        public enum VersionComparison
        {
            Lesser,
            Equal,
            Greater
        }
        
        #endregion



        #region delegates

        /// <summary>
        /// Optional extra check that runs after the built-in sector checks; returning false drops
        /// the sector.
        /// </summary>
        public delegate bool MetaDataValidationDelegate(string lSectorName, AdPriority.AdPriority.AdSectorMetaData lMetaData);

        /// <summary>
        /// Raised with the chosen sector just before that sector is asked to show an advert.
        /// </summary>
        public delegate void PrePresentSectorDelegate(FFAdSector lSector);

        /// <summary>
        /// Receives the server flag string split on commas; a missing string arrives as a single
        /// empty element.
        /// </summary>
        public delegate void ProcessServerFlagsDelegate(string[] lServerFlags);

        #endregion



        #region variables

        /// <summary>
        /// Inspector-assigned priority list; when unset it is filled from PRECACHE_FILE the first
        /// time it is needed.
        /// </summary>
        [SerializeField] TextAsset m_PreCachedPriorityList;
        
        private static int m_TierSetting = 1;

        private static LoggingMode m_LogMode;
        
        /// <summary>
        /// Built sectors keyed by lowercased name; cleared and rebuilt each time a priority list is
        /// processed.
        /// </summary>
        Dictionary<string, FFAdSector> m_Sectors;
        
        /// <summary>
        /// Rebuilt on every processed list with one tier-1 entry per hard-coded provider, whatever
        /// the server sends.
        /// </summary>
        static Dictionary<string, int> m_ProviderTiers = null;

        static BasicFuzzNetter m_FuzzNet;
        static string m_AppVersion;
        
        List<string> m_ProviderWhiteList;
        
        static string[] FLAGS_FROM_SERVER;

        public static Action<IAdProvider> OnPluginCreated;

        static MetaDataValidationDelegate m_CustomMetaDataValidationMethod;

        /// <summary>
        /// Set by showAd so that the resume following the advert does not start another priority
        /// fetch.
        /// </summary>
        static bool m_IgnoreNextResume;

        /// <summary>
        /// Provider list shared by every sector; a provider name is accepted at most once, ignoring
        /// case.
        /// </summary>
        List<IAdProvider> m_Providers;
        /// <summary>
        /// Wrapped callback of the advert now showing; it clears itself when invoked, so a non-null
        /// value means the result is still pending.
        /// </summary>
        static Action<AdvertDisplayResult> m_ActiveCallback;
        Transform m_Transform;

        /// <summary>
        /// Board string of the device, read on the first sector validation and reused afterwards.
        /// </summary>
        static string m_DeviceModel;

        public static FuzzNetAdManager Instance { get; private set; }
        
        public static MetaDataValidationDelegate CustomMetaDataValidationMethod
        {
            get { return m_CustomMetaDataValidationMethod; }
            set { m_CustomMetaDataValidationMethod = value; }
        }

        #endregion



        #region events

        public static event PrePresentSectorDelegate OnPresentSector;
        
        public static event ProcessServerFlagsDelegate OnProcessServerFlags;

        #endregion

        

        #region public methods
        
        /// <summary>
        /// Returns the existing singleton; otherwise it adopts a manager already in the scene or
        /// creates a GameObject for one, and keeps it across scene loads. The log mode is set only
        /// on the first call, and m_Transform is assigned only when a new GameObject is created.
        /// </summary>
        public static FuzzNetAdManager CreateInstance(LoggingMode lLogMode)
        {
            if (Instance == null)
            {
                m_LogMode = lLogMode;
                DebugLog("Creating FuzzNetAdManager Instance with log mode set to: " + lLogMode.ToString());
                Instance = FindObjectOfType<FuzzNetAdManager>();
                if (Instance == null)
                {
                    GameObject go = new GameObject("FuzzNetAdManager");
                    Instance = go.AddComponent<FuzzNetAdManager>();
                    Instance.m_Transform = Instance.GetComponent<Transform>();
                }
                DontDestroyOnLoad(Instance.gameObject);
            }
            else
            {
                DebugLog("FuzzNetAdManager Instance already exists.");
            }
            
            return Instance;
        }
        
        public void Init(BasicFuzzNetter lFuzzNetter, string lAppVersion, int lTierSetting)
        {
            //validate
            if (lTierSetting < 1)
            {
                // The tier is checked before any field is written, so a rejected Init leaves
                // earlier settings in place.
                throw new ArgumentOutOfRangeException("Invalid tier setting, must be non-zero possitive integer.");
            }
				
            
            DebugLog("FuzzNetAdManager.Init() called with app version: "+lAppVersion+" and tier setting: "+lTierSetting);
            
            //Set up public variables
            m_AppVersion = lAppVersion;
            m_TierSetting = lTierSetting;
            
            m_FuzzNet = lFuzzNetter;
            // Without a FuzzNetter nothing is loaded, and the sectors stay as they were, which is
            // null before any successful Init.
            if (m_FuzzNet != null)
            {
                DebugLog("Initialising FuzzNetAdManager.");

                GetOrLoadPriorityList();
            }
            else
            {
                DebugLogError("Unable to initialize FuzzNetAdManager without a valid FuzzNetter provided.");
            }
        }

        /// <summary>
        /// The sector argument is not read; every valid sector gets the same shared provider list.
        /// </summary>
        private void _InitSectorProviders(AdPriority.AdPriority.AdSector lSector)
        {
            if (m_Providers == null)
            {
                m_Providers = new List<IAdProvider>(1);
            }

            //For now we're hard coding providers, but remaining code supports multiple. 
			_InitProvider ("fyber");
        }

        void _InitProvider(string lProvider)
        {
            if (OnPluginCreated == null)
            {
                // This calls Debug.LogError directly rather than DebugLogError, so it is printed
                // even in Silent mode.
                Debug.LogError("Unable to initialize providers unless a callback is supplied for FuzzNetAdManager.OnPluginCreated");
            }
            else if (m_Providers != null)
            {
                for(int i = 0; i < m_Providers.Count; i++)
                {
                    if (lProvider.ToLower().Equals(m_Providers[i].getName().ToLower()))
                    {
                        Debug.LogError("FNAP - Not initialising "+m_Providers[i].getName()+" as it is already initialised");
                        return;
                    }
                }
                DebugLog("FNAP - Generating game object for provider: " + lProvider);

                IAdProvider lAdProvider = null;

                if (lAdProvider != null)
                {
                    OnPluginCreated(lAdProvider);

                    m_Providers.Add(lAdProvider);
                }
            }
        }
				
        /// <summary>
        /// Builds sectors from local data at once, then requests a newer list asynchronously. Every
        /// failure path in the response callback reloads the local list, so sectors exist whether
        /// or not the server answers.
        /// </summary>
        public void GetOrLoadPriorityList()
        {
            //Attempt to load local version and cached priority list
            _LoadCachedPriorityList();

            //Create our request for new priority data
            AdPriority.AdPriority.GetAdPriority lPriorityRequest = new AdPriority.AdPriority.GetAdPriority("android");
			User lUser = User.Instance;
			FuzzNetRequest lRequest = m_FuzzNet.CreateRequest(lPriorityRequest);
			lRequest.UseHeader(ConnectWithPlus.CONNECT_WITH_PLUS_HEADER);
			lRequest.UseHeader(lUser.UserHeader);
			lRequest.UseHeader(Device.DeviceHeader);
			m_FuzzNet.Send(lRequest,(request) => 
            {
                if (request.fuzznetError != null)
                {
                    DebugLogWarning("FuzzNetError: " + request.fuzznetError.message);
                    _LoadCachedPriorityList();
                } else if (request.fuzznetResponse != null)
                {
                    DebugLogWarning("Fuzznet response acquired, casting response and processing.");
                    AdPriority.AdPriority.GetAdPriorityResponse lResponse = request.fuzznetResponse as AdPriority.AdPriority.GetAdPriorityResponse;
					
                    // Equal versions mean the server has nothing different, so local data is
                    // reloaded rather than overwritten; any other version, higher or lower,
                    // replaces the sectors and is written to the cache.
                    if (lResponse.DataVersion == lPriorityRequest.DataVersion)
                    {
                        //cached data is up to date, load and use priority list in the pre cache file
                        DebugLogWarning("Fuzznet response indicates local data is up to date, reverting to cached priority data.");
                        _LoadCachedPriorityList();
                    }
                    else
                    {
                        _HandlePrioritySetting(lResponse, true);
                    }
                }
                else
                {
                    DebugLogWarning("Failed to return PriorityResponse object.");
                    _LoadCachedPriorityList();
                }
            });
        }

        /// <summary>
        /// A list stored in User settings wins. Only when none is stored is the bundled JSON read
        /// and its entry under the platform code taken; if neither source yields data, lDataCache
        /// is left empty.
        /// </summary>
        void _LoadCachedPriorityList()
        {
            DebugLog("Loading local cached priority list.");
            string lDataCache = "";
            if (!User.Instance.GetSetting(LOCAL_CACHE_KEY, out lDataCache))
            {
                if (m_PreCachedPriorityList == null)
                {
                    m_PreCachedPriorityList = Resources.Load<TextAsset>(PRECACHE_FILE);
                }
                if (m_PreCachedPriorityList != null)
                {
                    var lRawData = MiniJSON.Json.Deserialize(m_PreCachedPriorityList.text) as Dictionary<string, object>;
                    if (lRawData.ContainsKey(_GetPlatformCode()))
                    {
                        lDataCache = lRawData[_GetPlatformCode()] as string;
                    }
                }
            }
			
			AdPriority.AdPriority.GetAdPriorityResponse lResponse = new AdPriority.AdPriority.GetAdPriorityResponse();
            lResponse.Deserialise(Json.Deserialize(lDataCache) as Dictionary<string, object>);
            if (lResponse != null)
            {
                _HandlePrioritySetting(lResponse, false);
            }
            else
            {
                DebugLogError("Failed to load local cached priority list.");
            }
        }

        /// <summary>
        /// Skips responses that lack Sectors or AllProviders and logs them instead. Otherwise it
        /// caches the response only when lOverrideLocalCache is true, which is the server path
        /// only, so reloading the cache never rewrites it. It then stores the version, forwards the
        /// ad flags, rebuilds every sector from scratch and finally refreshes the day-based
        /// counters.
        /// </summary>
        void _HandlePrioritySetting(AdPriority.AdPriority.GetAdPriorityResponse lPriorityResponse, bool lOverrideLocalCache)
        {
            if (lPriorityResponse != null)
            {
                if (lPriorityResponse.Sectors == null)
                {
                    DebugLogError("Priority response:\n" + lPriorityResponse.Serialise());
                }
                else
                {
                    if (lPriorityResponse.AllProviders == null)
                    {
                        DebugLogError("Priority response:\n" + lPriorityResponse.Serialise());
                    }
                    else
                    {
                        DebugLog("Processing priority settings.");

                        if (lOverrideLocalCache)
                        {
                            User.Instance.SetSetting(LOCAL_CACHE_KEY, lPriorityResponse.Serialise());
                        }
					
						// A DataVersion of -1 or below leaves the stored version untouched.
						if (lPriorityResponse.DataVersion > -1) {
							User.Instance.SetSetting(LOCAL_VERSION, lPriorityResponse.DataVersion);
						}

                        _ProcessAdFlags(lPriorityResponse.AdFlags);


                        if (m_Sectors == null)
                        {
                            m_Sectors = new Dictionary<string, FFAdSector>(lPriorityResponse.Sectors.Length);
                        }
                        // Because the dictionary is cleared before rebuilding, a sector from an
                        // earlier list that is missing from this one or fails validation
                        // disappears.
                        m_Sectors.Clear();

						//the api could return anything but we disable and mask some providers at the fuzz net level
						//so we store these in a hard coded space here and discard any others that the server may provide.
                        string[] lProviders = { "fyber" };
						
                        m_ProviderTiers = new Dictionary<string, int>();
                        for (int u = 0; u < lProviders.Length; u++){
							m_ProviderTiers.Add(lProviders[u],1);
                        }

                        for (int j = 0; j < lPriorityResponse.Sectors.Length; j++)
                        {
                            DebugLog("Processing Sector: " + lPriorityResponse.Sectors[j].Name);
                            if (_SectorValidForUse(lPriorityResponse.Sectors[j]))
                            {
                                DebugLog("Sector'" + lPriorityResponse.Sectors[j].Name + "' has passed validation checks.");
                                _InitSectorProviders(lPriorityResponse.Sectors[j]);
                                // A sector is created only when at least one provider object
                                // exists.
                                if (m_Providers != null && m_Providers.Count > 0)
                                {
                                    DebugLog("Meta data reads sector type as "+lPriorityResponse.Sectors[j].metaData.sectorType);
                                    // The sector type string must name an AdType member exactly,
                                    // since Enum.Parse is case-sensitive here; an unknown name
                                    // throws and leaves the remaining sectors of this list
                                    // unbuilt.
                                    FFAdSector lSector = new FFAdSector(lPriorityResponse.Sectors[j].Name, (FFAdSector.AdType)Enum.Parse(typeof(FFAdSector.AdType),lPriorityResponse.Sectors[j].metaData.sectorType), lPriorityResponse.Sectors[j]._providers, m_Providers);
                                    lSector.metaData = lPriorityResponse.Sectors[j].metaData;
                                    // Keys are lowercased so that FindSector matches names
                                    // regardless of case; two sector names that differ only in
                                    // case make Add throw.
                                    m_Sectors.Add(lPriorityResponse.Sectors[j].Name.ToLower(), lSector);
					
                                    DebugLog("Created Sector '" + lSector.sectorName + "' of type '" + (FFAdSector.AdType)Enum.Parse(typeof(FFAdSector.AdType),lPriorityResponse.Sectors[j].metaData.sectorType) + "' and provider count '" + m_Providers.Count + "'");
                                    if (m_LogMode == LoggingMode.Verbose)
                                    {
                                        string _providers = "";
                                        for (int o = 0; o < lPriorityResponse.Sectors[j]._providers.Length; o++)
                                        {
                                            _providers += lPriorityResponse.Sectors[j]._providers[o] + ", ";
                                        }
                                        DebugLog("Created sector for: " + lPriorityResponse.Sectors[j].Name + " with providers: \n" + _providers + "\nActive plugin count: " + m_Providers.Count);
                                    }
                                }
                            }
                        }

                        _ResetTimeBasedData();
                    }
                }
            }
        }

        /// <summary>
        /// Selects the entry in the bundled priority JSON; the same code is returned on every
        /// platform.
        /// </summary>
        string _GetPlatformCode()
        {
            return "GooglePlay";
        }

        /// <summary>
        /// A null flag string becomes empty, so subscribers get one empty token rather than none;
        /// the whitelist is reset to an empty list on every call.
        /// </summary>
        void _ProcessAdFlags(string lServerFlagString)
        {
            if (lServerFlagString == null)
            {
                lServerFlagString = "";
            }

            m_ProviderWhiteList = new List<string>();
            string[] lRawFlag = lServerFlagString.Split(',');

            if (OnProcessServerFlags != null)
            {
                OnProcessServerFlags(lRawFlag);
            }
        }

        /// <summary>
        /// Acts only on resume, when paused is false. It resets the day-based counters first, then
        /// refetches the list unless this resume follows showAd. If an advert result is still
        /// pending, a coroutine gives the provider three frames to report before failing it.
        /// </summary>
        public void handleActiveStateChange(bool paused)
        {
            if (!paused)
            {
                _ResetTimeBasedData();
                if (m_IgnoreNextResume)
                {
                    m_IgnoreNextResume = false;
                }
                else
                {
                    GetOrLoadPriorityList();
                }
                
                if (m_ActiveCallback != null)
                {
                    StartCoroutine(_FallbackToFailedAdvert());
                }
            }
        }

        /// <summary>
        /// Returns false when the network is unreachable, when the sector is unknown, or when none
        /// of its providers has an advert. Cooldown, impression cap and grace period are not
        /// checked here and must be queried separately.
        /// </summary>
        public bool isAdSectorAvailable(string lSectorName)
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                FFAdSector lSector = FindSector(lSectorName);
                if (lSector != null)
                {
                    return lSector.isReady();
                }
            }
            return false;
        }

        /// <summary>
        /// Only one result callback is tracked at a time: a second showAd replaces
        /// m_ActiveCallback, and the first wrapper still nulls the shared field when it is invoked.
        /// An unknown or unready sector fails at once, without touching shared state.
        /// </summary>
        public void showAd(string lSectorName, Action<AdvertDisplayResult> callback)
        {
            FFAdSector lSector = FindSector(lSectorName);
            if (lSector != null && lSector.isReady())
            {
                // The wrapper nulls the shared field before forwarding the result, which tells the
                // fallback coroutine that the result has already been delivered.
                m_ActiveCallback = delegate (AdvertDisplayResult result)
                {
                    DebugLog("m_ActiveCallback has been called, nulling m_ActiveCallback to ensure fallback not used.");
                    m_ActiveCallback = null;
                    if (callback != null)
                    {
                        callback(result);
                    }
                };
                m_IgnoreNextResume = true;
                if (OnPresentSector != null)
                {
                    OnPresentSector(lSector);
                }
                lSector.showAd(m_ActiveCallback);
            }
            else
            {
                if (callback != null)
                {
                    callback(AdvertDisplayResult.Failed);
                }
            }

        }

        /// <summary>
        /// After three end-of-frame waits, a callback that is still set is invoked with Failed and
        /// then cleared.
        /// </summary>
        IEnumerator _FallbackToFailedAdvert()
        {
            DebugLog("_FallbackToFailedAdvert() has started, active provider has 3 frames to resolve.");
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            if (m_ActiveCallback != null)
            {
                DebugLog("_FallbackToFailedAdvert() complete, failing advert by default.");
                m_ActiveCallback(AdvertDisplayResult.Failed);
                m_ActiveCallback = null;
            }
        }
		
		/// <summary>
		/// Return true if cooldown is blocking advert presentation.
		/// </summary>
		/// <param name="lSector"></param>
		/// <returns></returns>
		public bool IsCooldownActive(FFAdSector lSector)
		{
			//check cooldown
			if (lSector.metaData != null && lSector.metaData.impressionsCooldown > 0)
			{
				long lLastCooldownTrigger = 0;
				// With no stored trigger for this sector, the cooldown never blocks.
				if (User.Instance.GetSetting(COOL_DOWN_PREFIX+lSector.sectorName, out lLastCooldownTrigger))
				{
					// impressionsCooldown counts seconds, at 10,000,000 ticks per second; a
					// cooldown of 30 blocks for 300,000,000 ticks after the stored trigger.
					if (DateTime.Now.Ticks - lLastCooldownTrigger < lSector.metaData.impressionsCooldown * 10000000L)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Return true if impression cap is blocking advert presentation.
		/// </summary>
		/// <param name="lSector"></param>
		/// <returns></returns>
		public bool HasReachedImpressionsCap(FFAdSector lSector)
		{
			//check impressions
			if (lSector.metaData != null && lSector.metaData.impressionsCap > 0)
			{
				int lImpressionCount = 0;
				if (User.Instance.GetSetting(IMPRESSION_COUNT_PREFIX+lSector.sectorName, out lImpressionCount))
				{
					// Blocks once the stored count reaches the cap: with a cap of 3, a count of 3
					// blocks. A missing count never blocks.
					if (lImpressionCount >= lSector.metaData.impressionsCap)
					{
						return true;
					}
				}
			}
			return false;
		}	

		/// <summary>
		/// Return true if grace period is blocking advert presentation.
		/// </summary>
		/// <param name="lSector"></param>
		/// <returns></returns>
		public bool IsWithinGracePeriod(FFAdSector lSector)
		{
			//check impressions
			if (lSector.metaData != null && lSector.metaData.gracePeriod > 0)
			{
				long lBootTimeTicks = 0;
				// The first-boot tick is written by _ResetTimeBasedData, so there is no grace
				// period before the first processed list.
				if (User.Instance.GetSetting(FIRST_BOOT_TICK_KEY, out lBootTimeTicks))
				{
					// gracePeriod counts hours, at 36,000,000,000 ticks per hour (3,600 seconds);
					// a grace period of 2 blocks for 72,000,000,000 ticks after the first-boot
					// tick.
					if (DateTime.Now.Ticks - lBootTimeTicks < lSector.metaData.gracePeriod * 36000000000L)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns null until a list has been processed, and for unknown names; the lookup ignores
		/// case because names are lowercased on both sides.
		/// </summary>
		public FFAdSector FindSector(string lSectorName)
		{
			if (m_Sectors != null)
			{
				lSectorName = lSectorName.ToLower();
				if (m_Sectors.ContainsKey(lSectorName))
				{
					return m_Sectors[lSectorName];
				}
			}
			return null;
		}
		
		/// <summary>
		/// General purpose method, determines if sector meta data is valid for use
		/// </summary>
		/// <param name="lSector"></param>
		/// <returns></returns>
		private bool _SectorValidForUse(AdPriority.AdPriority.AdSector lSector)
		{
			// Rejects sectors with no metadata or no providers before reading any metadata field.
			if (lSector.metaData == null)
			{
				DebugLog("No meta data found for sector '" + lSector.Name + "' unable to validate");
				return false;
			}
			else if (lSector._providers.Length == 0)
			{
				DebugLog("Sector '" + lSector.Name + "' has no providers.");
				return false;
			}
			if (lSector.metaData != null)
			{
				int count = 0;
								
				//Check version blacklist
				DebugLog("Sector versionBlacklist string = " + lSector.metaData.versionBlacklist);
				// Entries are split on commas and compared exactly apart from case, so any space
				// next to a comma stays part of the entry.
				string[] lVersionBlacklist = lSector.metaData.versionBlacklist.Split(',');
				for (count = 0; count < lVersionBlacklist.Length; ++count)
				{
					DebugLog("Comparing appversion (" + m_AppVersion + ") against blacklist(" + lVersionBlacklist[count] + ")");
					if (m_AppVersion.Equals(lVersionBlacklist[count], StringComparison.OrdinalIgnoreCase))
					{
						DebugLog("Sector '" + lSector.Name + "' invalid, app version is on the sectors blacklist.");
						return false;
					}
				}
				
				//Check against minimum system version requirement
				if (!string.IsNullOrEmpty(lSector.metaData.minVersion))
				{
					// _CompareVersion(minVersion, appVersion) returns Lesser when the app is below
					// the minimum or no numeric component could be compared; a minimum of 2.0 with
					// app 1.9 gives Lesser and rejects the sector.
					if (_CompareVersion(lSector.metaData.minVersion, m_AppVersion) == VersionComparison.Lesser)
					{
						DebugLog("Sector '" + lSector.Name + "' invalid, version number failed minimum version requirement");
						return false;
					}
				}
				
				//Validate device model
				if (string.IsNullOrEmpty(m_DeviceModel))
				{
					// The board string is read once and kept for all later validations.
					m_DeviceModel = _GetDeviceModel();
				}

				//Check against device blacklist
				DebugLog("Meta data device blacklist string: "+lSector.metaData.deviceBlacklist);
				string[] lDeviceBlacklist = lSector.metaData.deviceBlacklist.Split(',');
				for (count = 0; count < lDeviceBlacklist.Length; ++count)
				{
					DebugLog("Comparing device model ("+m_DeviceModel+") against blacklist(" + lDeviceBlacklist[count]+")");
					if (m_DeviceModel.Equals(lDeviceBlacklist[count], StringComparison.OrdinalIgnoreCase))
					{
						DebugLog("Sector '" + lSector.Name + "' invalid, device model is on the sectors blacklist.");
						return false;
					}
				}
			}
			// The custom validator runs last and sees only sectors that passed every built-in
			// check.
			return (m_CustomMetaDataValidationMethod == null || m_CustomMetaDataValidationMethod(lSector.Name, lSector.metaData) == true);
		}
        
		/// <summary>
		/// Store or reset cool down, impression count and boot data
		/// </summary>
        void _ResetTimeBasedData()
        {
            // If the stored day of the year differs from today's, impression counts and cooldowns
            // of every current sector are cleared; stored 45 and today 46 clears them. Only the
            // day of the year is compared, not the year.
            int lInitDay = 0;
            if (User.Instance.GetSetting(LAST_INIT_DAY_KEY, out lInitDay))
            {
                //Day-Of-Year is often applicative to 1-365, but guaranteed to range 0-365
                if (DateTime.Now.DayOfYear != lInitDay)
                {
                    //Reset impressions
                    foreach(FFAdSector sector in m_Sectors.Values)
                    {
						Debug.Log("Clearing impression and cooldown data for sector: "+sector.sectorName);
                        User.Instance.ClearSetting(IMPRESSION_COUNT_PREFIX + sector.sectorName);
                        User.Instance.ClearSetting(COOL_DOWN_PREFIX + sector.sectorName);
                    }
                }
            }
            
			//Store the current day of the year to profile data, also equal to 1-365
            User.Instance.SetSetting(LAST_INIT_DAY_KEY, DateTime.Now.DayOfYear);

            // The first-boot tick is written only when it is absent, so it keeps the time of the
            // earliest reset.
            long lBootTime = 0;
            if (!User.Instance.GetSetting(FIRST_BOOT_TICK_KEY, out lBootTime))
            {
                User.Instance.SetSetting(FIRST_BOOT_TICK_KEY, DateTime.Now.Ticks);
            }
        }

        /// <summary>
        /// Compares the two versions part by part up to the shorter length and answers for B
        /// relative to A: Lesser when B's part is smaller, Greater when it is larger. A pair in
        /// which either part is not an integer is skipped. For A=1.2.0 and B=1.10, 1 ties with 1
        /// and 10 beats 2, giving Greater, and A's third part is never read; if no pair was
        /// compared, the result is Lesser.
        /// </summary>
        VersionComparison _CompareVersion(string lVersionNumberA, string lVersionNumberB)
        {
            string[] lVersionA = lVersionNumberA.Split('.');
            string[] lVersionB = lVersionNumberB.Split('.');

            int lSystemVersion = 0;
            int lVersion = 0;
            bool lCompared = false;

            int lMinLength = lVersionA.Length > lVersionB.Length ? lVersionB.Length : lVersionA.Length;
            for (int i = 0; i < lMinLength; ++i)
            {
                if(int.TryParse(lVersionA[i], out lSystemVersion) && int.TryParse(lVersionB[i], out lVersion))
                {
                    if (lVersion < lSystemVersion)
                    {
                        return VersionComparison.Lesser;
                    }
                    else if (lVersion > lSystemVersion)
                    {
                        return VersionComparison.Greater;
                    }
                    lCompared = true;
                }
            }
            return lCompared ? VersionComparison.Equal : VersionComparison.Lesser;
        }
        
        string _GetDeviceModel()
        {
            // Reads android.os.Build.BOARD through the Java bridge, so this only works on Android;
            // device blacklists are matched against this value.
            AndroidJavaClass jc_build = new AndroidJavaClass("android.os.Build");
            return jc_build.GetStatic<string>("BOARD");
        }
		
		/// <summary>
		/// Stores the current tick as the sector's last cooldown trigger. The name is used as
		/// given, so it must match the sector's sectorName casing for IsCooldownActive to find it.
		/// </summary>
		public void ForceCooldownTrigger(string lSector)
		{
			User.Instance.SetSetting(COOL_DOWN_PREFIX + lSector, DateTime.Now.Ticks);
		}
		
		public void ForceCooldownTrigger(FFAdSector lSector)
		{
			ForceCooldownTrigger(lSector.sectorName);
		}
        #endregion



        #region static methods

        /// <summary>
        /// All three helpers print only in Verbose mode, so errors are hidden in Silent mode too;
        /// before CreateInstance the static mode holds its default, Silent.
        /// </summary>
        public static void DebugLog(string lLog)
        {
            if (m_LogMode == LoggingMode.Verbose)
            {
                Debug.Log(string.Format("[Advert]{0}",lLog));
            }
        }
        
        public static void DebugLogWarning(string lLog)
        {
            if (m_LogMode == LoggingMode.Verbose)
            {
                Debug.LogWarning(string.Format("[Advert]{0}", lLog));
            }
        }
        
        public static void DebugLogError(string lLog)
        {
            if (m_LogMode == LoggingMode.Verbose)
            {
                Debug.LogError(string.Format("[Advert]{0}", lLog));
            }
        }
        
        #endregion
    }
}

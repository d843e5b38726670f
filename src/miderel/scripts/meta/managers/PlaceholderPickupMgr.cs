using System;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using UnityEngine;
using System.Linq;

public class PlaceholderPickupMgr : SingletonMonoBehaviour<PlaceholderPickupMgr>
{
    public const int kDontUseFallbackPickup = -2;
    public const int kUseFallbackPickup = -1;

    public const string kPrefKey = "PickupData";

    [Serializable]
    public class Data
    {
        public float globalMinimumPickupInterval = 0f;
    }

    public const int kDayCheckFrequencySeconds = 180;

    private PlaceholderPickupMgr.Data data;

    private Dictionary<string, Pickup> pickupModelDict;
    private Dictionary<string, int> appearanceCounters;
    private Transform _transform;

    [Tooltip("Enables logging of pickup information when placeholders have been selected. It will pause the editor. Does nto work on device builds.")]
    [SerializeField]
    private bool _debug = false;

    public bool debug
    {
        get
        {
            return
#if VERBOSE_LOGGING
                _debug;
#else
                false;
#endif
        }
    }

    [Serializable]
    public class PickupData
    {
        public string identifier;
        public ePickups type;
        [ResourceMan.ResManAsset("Prefabs/Pickups/", ".prefab")]
        public string modelPath;
        [Tooltip("Minimum distance from the start")]
        public int minDistance;
        [Header("Interval based on daily pickup count")]
        public bool isIntervalPausedWhenPickupActive;
        public bool unaffectedByGlobalInterval;

        public int maxInterval;
        public int intervalDailyPickupCount;

        [Tooltip("X axis = normalised intervalDailyPickupCount \nY axis = normalised maxInterval")]
        public AnimationCurve intervalCurve =
            new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));

        public int appearancesPerRunMin = -1;
        public int appearancesPerRunMax = -1;

        public int maxPickupsPerRun = -1;
        public int maxPickupsPerDay = -1;

        public float EvaluateFrequency(int pPickupsToday)
        {
            if (intervalDailyPickupCount <= 0)
                return maxInterval;

            return maxInterval * intervalCurve.Evaluate(pPickupsToday / (float)intervalDailyPickupCount);
        }
    }

    [Serializable]
    private class Pickup
    {
        [SerializeField]
        private string editorName;

        // Data
        public PlaceholderPickupMgr.PickupData data;

        public float intervalDistance;   // The distance travelled between pickups
        public int pickupsThisRun;
        public int pickupsToday;

        public float pausedDistance;

        public int appearancesRemaining;
        public bool hasAppearancesRemaining { get { return appearancesRemaining == -1 || appearancesRemaining > 0; } }

        public bool IsPaused { get { return pausedDistance > 0; } }

        private string prefKey { get { return PlaceholderPickupMgr.kPrefKey + ":" + data.identifier; } }

        public void SetData(PickupData pData)
        {
            data = pData;
            editorName = data.identifier;
        }

        public void ResetRun()
        {
            if (data.appearancesPerRunMin != -1)
                appearancesRemaining = UnityEngine.Random.Range(data.appearancesPerRunMin, data.appearancesPerRunMax);
            else
                appearancesRemaining = -1;

            pickupsThisRun = 0;
        }

        public void OnPlace(float pPlacedDistance)
        {
            intervalDistance = -(pPlacedDistance - SingletonMonoBehaviour<MiderelController>.Instance.Distance);

            if (appearancesRemaining > 0)
                appearancesRemaining--;
        }

        public void OnStateChange(bool pEnabled)
        {
            if(pEnabled)
            {
                pickupsToday++;
                pickupsThisRun++;
            }

            if(data.isIntervalPausedWhenPickupActive)
            {
                SetPaused(pEnabled);
            }
        }

        /// <summary>
        /// Pauses the pickup whilst it is active
        /// </summary>
        public void SetPaused(bool pPause)
        {
            if(IsPaused != pPause)
            {
                if(pPause)
                {
                    pausedDistance = SingletonMonoBehaviour<MiderelController>.Instance.Distance;
                }
                else
                {
                    pausedDistance = 0;
                }
            }
        }

        public void Save()
        {
            var data = new Dictionary<string, int>(8);
            data.Add("interval", (int)this.intervalDistance);
            data.Add("pickupsToday", this.pickupsToday);

            string jsonString = Json.Serialize(data);

            SingletonMonoBehaviour<User>.Instance.SetSetting(prefKey, jsonString);
        }

        public void Load()
        {
            string jsonString = null;
            bool hasValue = SingletonMonoBehaviour<User>.Instance.GetSetting(prefKey, out jsonString);

            if (hasValue)
            {
                var data = (Dictionary<string, object>)Json.Deserialize(jsonString);
                this.intervalDistance = int.Parse(data["interval"].ToString());
                if (data.ContainsKey("pickupsToday"))
                    this.pickupsToday = int.Parse(data["pickupsToday"].ToString());
                else
                    this.pickupsToday = 0;  // Clean-start compatibility
            }
            else
            {
                this.intervalDistance = (int)data.maxInterval / 2;
            }
        }
    }

    // Internal
    [Header("~ Internal ~")]
    [SerializeField]
    private int pickupDay = 0;
    [SerializeField]
    private float globalPickupInterval = 0f; // The distance travelled since any placeholder was placed

    [SerializeField]
    private List<Pickup> pickupList;

    // Init
    public override void Awake()
    {
        base.Awake();

        _transform = transform;

        pickupModelDict = new Dictionary<string, Pickup>();
        pickupList = new List<Pickup>();
    }

    public void Initialise(Data pData, IList<PickupData> pPickupData)
    {
        this.data = pData;

        GameController.Instance.OnDidExitState += delegate(GameController.State pOldState, GameController.State pNewState)
        {
            if (pOldState == GameController.State.Endless)
            {
                Save();
            }
        };

        GameController.Instance.OnEndlessWillBeReset += delegate()
        {
            ResetRun();

            CheckForNewDay();
        };

        for (int i = 0; i < pPickupData.Count; i++)
        {
            AddPickupData(pPickupData[i]);
        }

        Load();
    }

    public void ResetRun()
    {
        globalPickupInterval = 0f;

        for(int i = 0; i < pickupList.Count; i++)
        {
            pickupList[i].ResetRun();
        }
    }

    int GetDayNow()
    {
        var totalDays = (int)(DateTime.Now- new DateTime(0)).TotalDays;  // Whilst the date changes every hour we only care about days
        return totalDays;
    }

    // Update
    private void Update()
    {
        if (GameController.Instance.state != GameController.State.Endless)
            return;

        globalPickupInterval += MiderelController.Instance.DrivingVelocityDelta;
        for(int i = 0; i < pickupList.Count; i++)
        {
            var pickup = pickupList[i];
            if(!pickup.IsPaused)
                pickup.intervalDistance += MiderelController.Instance.DrivingVelocityDelta;
        }
    }

    private void AddPickupData(PickupData pData)
    {
        if (pData.intervalDailyPickupCount > 0 && pData.intervalCurve == null)
        {
            Debug.LogError(string.Format("Placeholder Pickup Mgr Skipping pickup {0} as it has no intervalCurve BUT it does have a Modelpath - is this a mistake?", pData.type));
            return;
        }

        var pickup = new Pickup();
        pickup.SetData(pData);

        pickupList.Add(pickup);

        pickupModelDict.Add(pickup.data.modelPath, pickup);

        SingletonMonoBehaviour<PickupManager>.Instance.AddPickupEventDelegate(pData.type, delegate(ePickups pPickup, bool pEnabled)
            {
                pickup.OnStateChange(pEnabled);
            });
    }

    private void Save()
    {
        CheckForNewDay();

        var data = new Dictionary<string, string>();
        data.Add("pickupDay", GetDayNow().ToString());
        string pickupString = Json.Serialize(data);
        SingletonMonoBehaviour<User>.Instance.SetSetting(kPrefKey, pickupString);

        for(int i = 0; i < pickupList.Count; i++)
        {
            pickupList[i].Save();
        }
    }

    private void Load()
    {
        // Generic Data
        string jsonString = null;
        bool hasValue = SingletonMonoBehaviour<User>.Instance.GetSetting(kPrefKey, out jsonString);

        if (hasValue)
        {
            var data = (Dictionary<string, object>)Json.Deserialize(jsonString);
            this.pickupDay = int.Parse(data["pickupDay"].ToString());
        }
        else
        {
            this.pickupDay = GetDayNow();
        }

        for (int i = 0; i < pickupList.Count; i++)
        {
            pickupList[i].Load();
        }

        CheckForNewDay();
    }

    private bool CheckForNewDay()
    {
        if (pickupDay == GetDayNow())
            return false;

        for (int i = 0; i < pickupList.Count; i++)
        {
            pickupList[i].pickupsToday = 0;
        }

        pickupDay = GetDayNow();

        return true;
    }

    public void OverrideMaxPickups(ePickups pType, int pNum)
    {
        for (int i = 0; i < pickupList.Count; i++)
        {
            if (pickupList[i].data.type == pType)
            {
                pickupList[i].data.maxPickupsPerRun = pNum;
                break;
            }
        }
    }

    private void SelectPickup(float currentDistance, List<string> validPickupModels, bool ignoreGlobalPickupInterval, out int chosenPickupIdx)
    {
        var distToledgeMarker = currentDistance - MiderelController.Instance.Distance;

        StringBuilder log = new System.Text.StringBuilder();
        if (debug) log.AppendLine("[Pickups] Pickup requested at "+ currentDistance.ToString()+" "+ distToledgeMarker.ToString ()+ " ahead of miderel (Distance since last placeholder:"+ globalPickupInterval.ToString ()+"). Considered Pickups:");

        float[] equalizedArray = new float[validPickupModels.Count];
        float totalInterval = 0;
        for (int i = 0; i < validPickupModels.Count; i++)
        {
            if (!string.IsNullOrEmpty(validPickupModels[i]))
            {
                var pickup = pickupModelDict[validPickupModels[i]];

                if (pickup.IsPaused || pickup.hasAppearancesRemaining == false)
                    continue;

                if (!(pickup.data.unaffectedByGlobalInterval || ignoreGlobalPickupInterval) && globalPickupInterval < data.globalMinimumPickupInterval)
                    continue;

                if (currentDistance < pickup.data.minDistance)
                    continue;

                if (pickup.data.maxPickupsPerRun > 0 && pickup.pickupsThisRun >= pickup.data.maxPickupsPerRun)
                    continue;

                if (pickup.data.maxPickupsPerDay > 0 && pickup.pickupsToday >= pickup.data.maxPickupsPerDay)
                    continue;

                if(LetterPickupManager.Instance.WordActive && UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete())
                {
                    if (pickup.data.type == ePickups.MysteryBox || pickup.data.type == ePickups.GiftDice)
                        continue;
                }
                else if(pickup.data.type == ePickups.LetterPickup)
                {
                    continue;
                }

                if(pickup.data.type == ePickups.Token)
                {
                    if(SingletonMonoBehaviour<WeeklyHuntManager>.Instance.IsComplete())
                    {
                        if(SingletonMonoBehaviour<WeeklyHuntManager>.Instance.AreAllWeeksDone()
                            || SingletonMonoBehaviour<WeeklyHuntManager>.Instance.IsOverallComplete()
                            || !SingletonMonoBehaviour<WeeklyHuntManager>.Instance.CanUpsellReward())
                        {
                            continue;
                        }
                    }
                }

                if (pickup.data.type == ePickups.GiftDice && !(FacebookLoginManager.Singleton.IsLoggedIn() && GiftBoxGive.FriendCount != 0))
                    continue;

                float minFrequency = pickup.data.EvaluateFrequency(pickup.pickupsToday);
                if (pickup.intervalDistance + distToledgeMarker >= minFrequency)
                {
                    equalizedArray[i] = 1.0f;
                    totalInterval += equalizedArray[i];
                }

                if (debug) log.AppendLine(" Pickup: "+ pickup.data.identifier + " Target Frequency: " + minFrequency.ToString() + "m Actual Frequency (if selected): " + (pickup.intervalDistance + distToledgeMarker).ToString() + "m  Pickups Today:" + pickup.pickupsToday.ToString());

            }
        }

        float equalizedPickupToPick = UnityEngine.Random.Range(0f, totalInterval);
        totalInterval = 0;

        chosenPickupIdx = SingletonMonoBehaviour<LetterPickupManager>.Instance.WordActive ? kDontUseFallbackPickup : kUseFallbackPickup;

        for (int i = 0; i < validPickupModels.Count; i++)
        {
            if (equalizedArray[i] > 0)
            {
                totalInterval += equalizedArray[i];
                if (totalInterval >= equalizedPickupToPick)
                {
                    chosenPickupIdx = i;
                    break;
                }
            }
        }

        if (debug)
        {
            if (chosenPickupIdx >= 0)
                log.AppendLine("Selected:" + validPickupModels[chosenPickupIdx]);
            else
                log.AppendLine("None Valid");
            Debug.Log(log.ToString()); Debug.Break();
        }
    }

    public int SelectAndPlaceInTrack(float pickupDistanceInTrack, List<string> validPickupModels, bool ignoreGlobalPickupInterval=false)
    {
        int chosenPickupIdx=0;
        SelectPickup(pickupDistanceInTrack, validPickupModels, ignoreGlobalPickupInterval, out chosenPickupIdx);

        if (chosenPickupIdx >= 0)
        {
            var pickup = pickupModelDict[validPickupModels[chosenPickupIdx]];
            pickup.OnPlace(pickupDistanceInTrack);

            if (!pickup.data.unaffectedByGlobalInterval && !ignoreGlobalPickupInterval)
                globalPickupInterval = -(pickupDistanceInTrack - MiderelController.Instance.Distance);
        }

        return chosenPickupIdx;
    }
}

/*
 * Handles the track side of start boosts and rocket boosts in endless play. When PickupManager
 * enables either pickup, AddBoost records where the boost starts and how long it runs.
 * TryCalculateBoostEnd then stretches the boost so it ends on a track node boundary and adds the
 * matching time to the pickup. Each frame, Update clears lane items under the boost and near the
 * landing point and keeps the sky-coin cooldown. It also drives a small state machine that, for
 * start boosts, places three pickups at the landing point and returns them once that track is
 * gone.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoostPickupController : SingletonMonoBehaviour<BoostPickupController> 
{
    private const int kMaxBoosts = 3;
    
    /// <summary>
    /// Margin, in unscaled distance, applied when clearing the stretch under a boost.
    /// </summary>
    private const float kBoostDestroyLaneItemDistance = 80;

    [Header("~ Boost ~")]
    // how long after scoot should boost trigger (when time scale is not zero)
    [SerializeField] private float boostStartBufferTime = 0.5f; 
    // how long will it take to return from max boost to ground
    public float approximateBoostFallTime = 1.5f;
    /// <summary>
    /// Range passed when clearing items around the landing point.
    /// </summary>
    public float landingSiteDestroyRangeAhead = 5.0f;
    public float landingSiteDestroyRangeBehind = 5.0f;

    [Header("~ Start Boost ~")]
    [SerializeField] private PickupPathPoolData[] boostPickups = new PickupPathPoolData[3];
    [System.Serializable]
    private class PickupPathPoolData
    {
        public ePickups[] pickups;
    }

    /// <summary>
    /// Lanes that get landing pickups: all three on a three-lane track, the middle three on any
    /// other.
    /// </summary>
    private int[] pickupLaneIds_3Lanes = new int[] { 0, 1, 2 };
    private int[] pickupLaneIds_5Lanes = new int[] { 1, 2, 3 };

    [Header("~ Debug Internal ~")]
    [SerializeField] private float _startDistanceUnscaled;
    public float startDistanceUnscaled { get { return _startDistanceUnscaled; } private set { _startDistanceUnscaled = value; } }

    /// <summary>
    /// Where the boost lands, including any extension.
    /// </summary>
    public float endDistanceUnscaled
    {
        get
        {
            return _startDistanceUnscaled + boostLength + boostLengthExtension;
        }
    }

    public float boostLengthExtended
    {
        get
        {
            return boostLength + boostLengthExtension;
        }
    }

    /// <summary>
    /// The end counts as decided only once a nonzero extension is stored. An extension of exactly 0
    /// leaves it undecided, so it is recalculated on the next frame.
    /// </summary>
    public bool isBoostEndDecided
    {
        get
        {
            return boostLengthExtension != 0.0f;
        }
    }

    /// <summary>
    /// True for up to 3 seconds after a rocket ends, because Update holds skyCoinCoolDown at 3
    /// while the rocket runs.
    /// </summary>
    public bool shouldShowSkyCoins
    {
        get
        {
            return skyCoinCoolDown > 0f;
        }
    }

    [SerializeField] private float boostLength;
    [SerializeField] private float boostLengthExtension;
    [SerializeField] private float boostOutroLength;
    [SerializeField] private float skyCoinCoolDown;

    /// <summary>
    /// Done means nothing is placed. PendingPlacement is waiting to place landing pickups. InTrack
    /// means pickups are placed and held in activePickups.
    /// </summary>
    public enum PickupState
    {
        Done,
        PendingPlacement,
        InTrack,
    }
    [SerializeField] private PickupState pickupState;

    private const int kMaxActivePickups = 3;
    [SerializeField] private int startBoostCount;
    private List<AssetToken> activePickups;
    private float activePickupDistance;
    private PickupPathPool[] boostPickupPathPools;

    /// <summary>
    /// A shuffled cycle of model paths for one boost number.
    /// </summary>
    private class PickupPathPool
    {
        private List<string> pool;
        private int poolPos;

        /// <summary>
        /// Pickups without a model path are logged and left out of the pool.
        /// </summary>
        public void SetPickups(PickupPathPoolData pData)
        {
            pool = new List<string>();

            for (int i = 0; i < pData.pickups.Length; i++)
            {
                string modelPath = SingletonMonoBehaviour<PickupManager>.Instance.GetPickup(pData.pickups[i]).m_PlaceholderPickupData.modelPath;
                if (string.IsNullOrEmpty(modelPath))
                {
                    Debug.LogError("BoostPickupController requires pickups with models! " + pData.pickups[i].ToString() + " did not have a model");
                }
                else
                {
                    pool.Add(modelPath);
                }
            }
            
            Random_Shuffle.Shuffle(pool);
            poolPos = 0;
        }

        /// <summary>
        /// Advances before reading, so after a shuffle the first path returned is at index 1. A
        /// three-path pool yields 1, 2, 0, 1 and so on.
        /// </summary>
        public string GetNextPickupPath()
        {
            poolPos++;
            if (poolPos >= pool.Count)
            {
                poolPos = 0;
            }
            
            return pool[poolPos];
        }
        
        public void Shuffle()
        {
            Random_Shuffle.Shuffle(pool);
            poolPos = 0;
        }
    }

    private void InitPickupPathPool()
    {
        activePickups = new List<AssetToken>(kMaxActivePickups);

        boostPickupPathPools = new PickupPathPool[boostPickups.Length];

        for (int i = 0; i < boostPickupPathPools.Length; i++)
        {
            boostPickupPathPools[i] = new PickupPathPool();
            boostPickupPathPools[i].SetPickups(boostPickups[i]);
        }

        pickupState = PickupState.Done;
    }

    private void ShufflePickupPools()
    {
        for (int i = 0; i < boostPickupPathPools.Length; i++)
        {
            boostPickupPathPools[i].Shuffle();
        }
    }

    /// <summary>
    /// pBoostCount is 1-based, matching startBoostCount.
    /// </summary>
    private string GetNextPickupPath(int pBoostCount)
    {
        return boostPickupPathPools[pBoostCount - 1].GetNextPickupPath();
    }

    /// <summary>
    /// Hands each placed pickup back to its asset pool, last first, until the list is empty.
    /// </summary>
    private void ReturnActivePickups()
    {
        while (activePickups.Count > 0)
        {
            activePickups[activePickups.Count - 1].Return();
            activePickups.RemoveAt(activePickups.Count - 1);
        }
        activePickupDistance = -1;
    }

    /// <summary>
    /// Runs only once the boost end is decided, because placement needs the final landing distance.
    /// </summary>
    private void UpdatePickupState()
    {
        if (pickupState == PickupState.Done)
            return;

        if (!isBoostEndDecided)
            return;

        TrackNode trackNode;
        float trackLocalDistance;
        var endlessController = SingletonMonoBehaviour<GameController>.Instance.endlessController;
        // Finds the node and local distance where the landing point falls. Returns false once that
        // distance is no longer in the built track.
        bool result = endlessController.FindDistanceInTrack(endDistanceUnscaled, out trackNode, out trackLocalDistance);

        switch (pickupState)
        {
            case PickupState.PendingPlacement:
                // If the landing point is not built yet, or is not on a dynamic track, the state
                // stays pending and this retries next frame.
                if (result && trackNode.isDynamicTrack)
                {
                    DynamicTrack dyn = (DynamicTrack)trackNode.trackInstance;
                    int[] pickupLaneIds;
                    // The lane count is read from the track's first input connection.
                    if (dyn.inputConnections[0].laneCount == 3)
                        pickupLaneIds = pickupLaneIds_3Lanes;
                    else
                        pickupLaneIds = pickupLaneIds_5Lanes;

                    for (int i = 0; i < pickupLaneIds.Length; i++)
                    {
                        var curvySpline = dyn.inputConnections[0].GetLaneSpline(pickupLaneIds[i]).GetCachedFromTrack();
                        Vector3 p0 = curvySpline.InterpolateFast(trackLocalDistance);
                        Quaternion orientation = curvySpline.GetOrientationFast(trackLocalDistance);
                        // Pickups sit at sky-coin height above the lane, offset along the spline
                        // orientation.
                        Vector2 heightOffset = new Vector2(0f, SingletonMonoBehaviour<MiderelController>.Instance.m_SkyCoins_Height);

                        AssetToken pickupToken;

                        // One path is drawn per lane, so lanes can get different pickups from the
                        // same pool.
                        string pickupPath = GetNextPickupPath(startBoostCount);

                        // A lane whose asset cannot be taken from the pool is skipped; the other
                        // lanes are still placed.
                        if (endlessController.builder.layerAssetPools.TryTakeWithContext(pickupPath, trackNode.themeContext, out pickupToken))
                        {
                            pickupToken.assetTransform.position = orientation * heightOffset + p0;
                            pickupToken.assetTransform.rotation = orientation;
                            pickupToken.assetTransform.localScale.Set(1, 1, 1);

                            // Parented here, and kept until ReturnActivePickups hands them back.
                            pickupToken.assetTransform.parent = m_Transform;
                            pickupToken.assetGameObject.SetActive(true);
                            activePickups.Add(pickupToken);
                        }
                    }

                    SetPickupState(PickupState.InTrack);
                }
                break;
            case PickupState.InTrack:
                // Once the landing point is no longer found in the track, the pickups are
                // returned.
                if (!result)
                {
                    SetPickupState(PickupState.Done);
                }
                break;
        }
    }

    /// <summary>
    /// Leaving InTrack always returns the placed pickups first, so callers need not do it.
    /// </summary>
    private void SetPickupState(PickupState pNewState)
    {
        if (pickupState == PickupState.InTrack)
        {
            ReturnActivePickups();
        }
        pickupState = pNewState;
    }

    public override void Awake()
    {
        base.Awake();
    }

    void Start()
    {
        // Both pickup types feed AddBoost; the delegate ignores disabling events.
        SingletonMonoBehaviour<PickupManager>.Instance.AddPickupEventDelegate(ePickups.BoostStart, OnPickupStateChanged);
        SingletonMonoBehaviour<PickupManager>.Instance.AddPickupEventDelegate(ePickups.Rocket, OnPickupStateChanged);
        SingletonMonoBehaviour<GameController>.Instance.OnDidBeginState += OnGameStateBegan;

        InitPickupPathPool();
    }

    private void Update()
    {
        // Does nothing outside endless play or during the tutorial.
        if (SingletonMonoBehaviour<GameController>.Instance.state != GameController.State.Endless)
            return;

        if (SingletonMonoBehaviour<MiderelController>.Instance.IsTutorialState)
            return;

        bool isRocketEnabled = SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled(ePickups.Rocket);
        // While either boost runs, the end calculation is retried each frame until it succeeds,
        // and lane items along the boost are cleared.
        if (isRocketEnabled || SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled(ePickups.BoostStart))
        {
            // try to add extension
            TryCalculateBoostEnd();
            // The arguments combine the boost, extension and outro lengths with the boost start
            // relative to the current distance, each adjusted by kBoostDestroyLaneItemDistance.
            SingletonMonoBehaviour<GameController>.Instance.endlessController.DestroyLaneItems(boostLength + boostLengthExtension + boostOutroLength - kBoostDestroyLaneItemDistance, 0, startDistanceUnscaled - SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled + kBoostDestroyLaneItemDistance, TrackNodeLayerMgr.DestroyType.UnderBoost, TrackLayer.RangeType.Partial);

            float landingDistance = endDistanceUnscaled - SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled;
            // Items at the landing point are cleared only when the end is known and less than 120
            // unscaled units ahead.
            if (isBoostEndDecided && landingDistance < 120.0f)
            {
                SingletonMonoBehaviour<GameController>.Instance.endlessController.DestroyLaneItems(landingSiteDestroyRangeAhead, landingSiteDestroyRangeBehind, landingDistance + boostOutroLength, TrackNodeLayerMgr.DestroyType.BoostLandingPoint, TrackLayer.RangeType.Partial);
            }
        }

        // A rocket cancels any start-boost landing pickups and holds the sky-coin cooldown at 3
        // seconds; after the rocket, the cooldown counts down to 0.
        if (isRocketEnabled)
        {
            skyCoinCoolDown = 3.0f;

            if (pickupState != PickupState.Done)
            {
                SetPickupState(PickupState.Done);
            }
        }
        else
        {
            skyCoinCoolDown -= Time.deltaTime;
            if (skyCoinCoolDown < 0.0f)
            {
                skyCoinCoolDown = 0.0f;
            }
        }

        // Runs on every endless frame, so an InTrack state is still closed after the boost itself
        // ends.
        UpdatePickupState();
    }

    private void OnGameStateBegan(GameController.State pOldState, GameController.State pNewState)
    {
        // Only leaving endless play triggers a reset; entering it does not.
        if (pOldState == GameController.State.Endless)
        {
            Reset();
        }
    }

    private void OnPickupStateChanged(ePickups pPickup, bool pNewState)
    {
        if (pNewState)
            AddBoost(pPickup);
    }

    /// <summary>
    /// Zeroing the extension makes the end undecided again, and reshuffling gives the next run a
    /// new pickup order.
    /// </summary>
    private void Reset()
    {
        if (pickupState != PickupState.Done)
        {
            SetPickupState(PickupState.Done);
        }
        
        ShufflePickupPools();
        
        startDistanceUnscaled = 0f;
        boostLength = 0f;
        boostLengthExtension = 0f;
        skyCoinCoolDown = 0f;
        startBoostCount = 0;
    }

    // call after adding timed pickups
    private void AddBoost(ePickups pPickup)
    {
        // The upgraded duration of this pickup sets how far the boost travels.
        PickupManager.PickupHandler pickupHandler = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(pPickup);
        
        float duration = SingletonMonoBehaviour<PickupManager>.Instance.GetUpgradedDuration(pickupHandler.Pickup);
        
        // Clearing the extension forces the end to be recalculated for the new boost, even if one
        // was already running.
        boostLengthExtension = 0;
        if (pickupHandler.Pickup == ePickups.BoostStart)
        {
            // A start boost raises the count that selects its landing-pickup pool and starts at
            // the current distance. A rocket gets both its start and length from the sky-coin
            // calculation, which includes a buffer time.
            startBoostCount++;
            SingletonMonoBehaviour<MiderelController>.Instance.CalculateStartBoostDistances(duration, out boostLength);
            startDistanceUnscaled = SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled;

            SetPickupState(PickupState.PendingPlacement);
        }
        else
        {
            SingletonMonoBehaviour<MiderelController>.Instance.CalculateSkyCoinDistances(duration, boostStartBufferTime, out _startDistanceUnscaled, out boostLength);
        }
        TryCalculateBoostEnd();
    }

    /// <summary>
    /// Returns true at once if the end is already decided. Otherwise it looks for where the boost
    /// plus its fall ends and rounds that up to the next track boundary.
    /// </summary>
    private bool TryCalculateBoostEnd()
    {
        if (isBoostEndDecided)
        {
            return true;
        }

        bool isRocketEnabled = SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled(ePickups.Rocket);
        float boostSpeed = isRocketEnabled ? SingletonMonoBehaviour<MiderelController>.Instance.m_RocketBoostSpeed : SingletonMonoBehaviour<MiderelController>.Instance.m_BoostStartBaseVelocity;

        // Calculate current Miderel distance progress in trackNode
        TrackNode currentNode = SingletonMonoBehaviour<GameController>.Instance.endlessController.currentNode;
        // Subtracting how far the player is into the current node gives the distance at which that
        // node starts.
        float currentMiderelTrackPercentage = currentNode.GetApproximateTravelInTrack(SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position);
        float offsetFromStartUnscaled = SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled - currentNode.GetApproximateDistanceFromTravelInTrack(currentMiderelTrackPercentage);

        // Distance covered while falling back down: 1.5 seconds at speed 40 gives 60.
        boostOutroLength = approximateBoostFallTime * boostSpeed;

        var endlessController = SingletonMonoBehaviour<GameController>.Instance.endlessController;
        // check if bootsLength is within this node
        bool foundEnd = false;
        TrackNode trackStep = currentNode;
        float distStep = offsetFromStartUnscaled;
        float effectiveEnd = startDistanceUnscaled + boostLength + boostOutroLength;

        // Adds node lengths along child nodes, starting from the current node, until the total
        // reaches the effective end.
        while(trackStep != null) // check current node and all child nodes
        {
            distStep += trackStep.GetApproxLength();
            if (distStep < effectiveEnd)
            {
                trackStep = trackStep.GetAnyChildNode();
            }
            else
            {
                foundEnd = true; // break
                break;
            }
        }
        if (!foundEnd)
        {
            // When the built nodes run out, queued tracks continue the sum. A queued item with no
            // length yet stops the search and leaves the end undecided for now.
            for (int i = 0; i < endlessController.trackQueueCount; i++)
            {
                if (endlessController.GetTrackQueueItem(i).approxLength <= 0)
                {
                    // not ready for calculation
                    break;
                }
                distStep += endlessController.GetTrackQueueItem(i).approxLength;
                if (distStep >= effectiveEnd)
                {
                    // boost will reach end of queued track
                    foundEnd = true;
                    break;
                }
            }
        }
        if (foundEnd)
        {
            // The overshoot past the effective end becomes the extension. Example: the current
            // node starts at 900 and nodes of 200 and 300 follow, with an effective end of 1250.
            // The sum reaches 1400, so the extension is 150, which at speed 50 adds 3 seconds.
            boostLengthExtension = distStep - effectiveEnd;
            float boostTimeExtended = boostLengthExtension / boostSpeed;
            
            MoonBug.Log(string.Format("[StartBoost] Extended to end of TrackNode: {0} by {1} unscaledMeters and {2} seconds of boost pickup", trackStep != null ? trackStep.name : "(Queued)", boostLengthExtension, boostTimeExtended), false);
            
            PickupManager.PickupHandler handler = null;
            
            if (isRocketEnabled)
            {
                handler = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.Rocket);
            }
            else
            {
                handler = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.BoostStart);
            }
            
            // Extends whichever pickup is running so its timer matches the longer boost.
            handler.AddTime(boostTimeExtended);
        }
        return foundEnd;
    }
}

/*
 * Places a box trigger at a spline position on a track and gives it the layer, tag, size and name
 * stored in TriggerObjectData. It is shown or hidden by evaluating the data's behaviours when it
 * is applied and on each pickup change. It holds no pooled assets, so the range update does
 * nothing, and removal only unregisters the pickup callback and drops references.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TriggerObjectTrackView : MonoBehaviour, ITrackObjectTrackView
{
	[HideInInspector]
	public Transform _transform;
	public ITrackObjectData iData { get { return data; } }



	[HideInInspector]
	public GameObject _gameObject;

	public TriggerObjectData data;

	private BoxCollider trigger;

	protected TrackBase track;

    // Spline Management
    protected float trackSplineTf;

	protected float trackLayerScale;

	protected virtual void Awake()
	{
		_transform = transform;
		_gameObject = gameObject;

		// Awake makes sure a BoxCollider exists, reusing one already on the object or adding one.
		if (trigger == null)
		{
			trigger = _gameObject.GetComponent<BoxCollider>();
			if (trigger == null)
			{
				trigger = _gameObject.AddComponent<BoxCollider>();
			}
		}
	}

   	public virtual void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
	{
		track = pTrack;
		data = (TriggerObjectData)pData;
		trackLayerScale = pTrackLayerScale;

        var spline = pTrack.GetCachedSpline(data.splineName);
        if (spline == null)
        {
            Debug.LogError(name + " could not find spline:'" + data.splineName + "' on track:" + pTrack.name, _gameObject);
            _gameObject.SetActive(false);
            return;
        }

        // This uses the same distance formula as the model view, but the distance is only kept as
        // a local here.
        float trackSplineDist = pTrackLayerDistanceOffset + (pTrackLayerScale * data.layerSplineDist);
        trackSplineTf = spline.DistanceToTF(trackSplineDist);

        Vector3 offset;
        Quaternion orientationOffset;
        data.GetTotalSplineOffset(out offset, out orientationOffset);

        Quaternion orientationFast = spline.GetOrientationFast(trackSplineTf);
        _transform.position = spline.InterpolateFast(trackSplineTf) + orientationFast * offset;
        // The offset is rotated into the spline's frame at this point before it is added.
        _transform.rotation = orientationFast * orientationOffset;

		_gameObject.layer = data.layer;
		_gameObject.tag = data.tag;


		trigger.size = data.size;
		// With a zero center the box is centered on the placed spline point.
		trigger.center = Vector3.zero;
		trigger.enabled = true;
		// Setting a Component's name renames its GameObject.
		trigger.name = data.triggerName;

        // This must be paired with the removal in OnRemovalFromTrackV2, or the callback would keep
        // toggling this object.
        data.AddPickupDelegateForBehaviours(OnPickupStateChanged);

        this.gameObject.SetActive(data.EvaluateBehaviours(track) == eTrackObjectBehaviour.Show );
	}

    protected virtual void OnPickupStateChanged(ePickups pPickup, bool pNewState)
    {
        this.gameObject.SetActive(data.EvaluateBehaviours(track) == eTrackObjectBehaviour.Show);
    }
	public void OnRemovalFromTrackV2()
	{
		data.RemovePickupDelegateForBehaviours (OnPickupStateChanged);

		data = null;
		track = null;
		data = null;
	}
	
	public void UpdateAssetsInRangeV2(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		//NOP ATM
	}

	public bool HasAssetsInRange (float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
	{
		// The layer scale stored at application is used to compare against the view distance.
		return TrackLayer.IsInRange(iData, trackLayerScale, pDistToMiderel, pRangeAhead, pRangeBehind, pRangeType);
	}


	Transform ITrackView.transform { get { return transform; } }
	GameObject ITrackView.gameObject { get { return gameObject; } }
}

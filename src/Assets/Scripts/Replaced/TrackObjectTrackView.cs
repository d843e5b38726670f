/*
 * Places one track object on a named spline of its parent track, and borrows its model and
 * collision prefabs from a shared asset pool only while it is in range. OnAppliedToTrackV2 stores
 * the track, pool, cache and data, turns the data's layer distance into a spline position, sets
 * the transform, and registers for pickup changes. UpdateAssetsInRangeV2 then takes or returns the
 * pooled assets whenever the range test changes. OnRemovalFromTrackV2 returns them and clears the
 * references. Visibility is recomputed from EvaluateBehaviours when the object is applied and on
 * each pickup change, and in the editor a blue sphere gizmo marks the position.
 */
using UnityEngine;



[ExecuteInEditMode]
public class TrackObjectTrackView : MonoBehaviour, ITrackObjectTrackView
{
	public TrackObjectData data;
	public ITrackObjectData iData { get { return data; } }

	[HideInInspector]
	public Transform _transform;

	[HideInInspector]
	public GameObject _gameObject;

	#region GIZMOS
	protected virtual void OnDrawGizmos()
	{
		DrawGizmos (pSelected: false);
	}

	protected virtual void OnDrawGizmosSelected()
	{
		DrawGizmos (pSelected: true);
	}
	protected virtual void DrawGizmos(bool pSelected)
	{
		if (TrackSystemHelper.hideTrackGizmos)
			return;
		DrawGizmoBase (pSelected, this);
	}
	/// <summary>
	/// Static so that any ITrackView can reuse it. It resets the gizmo matrix so the radius-1
	/// sphere is drawn in world space at the view's position.
	/// </summary>
	public static void DrawGizmoBase(bool pSelected, ITrackView pView)
	{
		Gizmos.matrix = Matrix4x4.identity;
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere (pView.transform.position, 1f);

	}
	#endregion

	protected TrackLayerCache trackLayerCache;
	protected IThemedAssetPool globalAssetPool;

	/// <summary>
	/// Each token is non-null exactly while its pooled asset is held, and hasModels relies on that.
	/// </summary>
	protected AssetToken modelToken;
	protected AssetToken collisionToken;
	protected TrackObjectModel model;
	protected TrackObjectCollision collision;

	// Spline Management
	protected ICurvyBaked spline;

	// The pickup offset along the spline
	public float trackSplineTf;
	/// <summary>
	/// Distance along the spline in track units, after the layer offset and scale are applied.
	/// </summary>
	public float trackSplineDist;

	public TrackBase parentTrack;
	protected float trackLayerScale;

	/// <summary>
	/// True if either token is held, so data with only a collision prefab still counts as having
	/// models.
	/// </summary>
	public virtual bool hasModels
	{
		get
		{
			return modelToken != null || collisionToken != null;
		}
	}

    protected virtual void Awake()
	{
		_transform = transform;
		_gameObject = gameObject;
	}

	protected virtual void OnPickupStateChanged(ePickups pPickup, bool pNewState)
	{
		// Any result other than Show deactivates the object.
		_gameObject.SetActive (data.EvaluateBehaviours (parentTrack) == eTrackObjectBehaviour.Show);
	}

	public virtual void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
	{
		parentTrack = pTrack;
		globalAssetPool = pGlobalAssetPool;
		trackLayerCache = pLayerCache;
		// pData must be a TrackObjectData, or the cast throws.
		data = (TrackObjectData)pData;

        spline = pTrack.GetCachedSpline (data.splineName);

		// Without a spline the object is disabled and left unpositioned, and no pickup delegate is
		// registered.
		if (spline == null) 
		{
			Debug.LogError (name + " could not find spline:'" + data.splineName + "' on track:" + pTrack.name, _gameObject);
			_gameObject.SetActive (false);
			return;
		}

		trackLayerScale = pTrackLayerScale;
		// Example: an offset of 100, a scale of 2 and a layerSplineDist of 15 give 100 + 2 * 15 =
		// 130.
		trackSplineDist = pTrackLayerDistanceOffset + (pTrackLayerScale * data.layerSplineDist);
        trackSplineTf = spline.DistanceToTF(trackSplineDist);

        Vector3 offset;
        Quaternion orientationOffset;
        data.GetTotalSplineOffset(out offset, out orientationOffset);

        Quaternion orientationFast = spline.GetOrientationFast(trackSplineTf);
        // The data's offset is rotated by the spline orientation, so side and height offsets
        // follow the spline's frame at this point.
        _transform.position = spline.InterpolateFast(trackSplineTf) + orientationFast * offset;
        _transform.rotation = orientationFast * orientationOffset;

        // This must be matched by RemovePickupDelegateForBehaviours in OnRemovalFromTrackV2.
        data.AddPickupDelegateForBehaviours(OnPickupStateChanged);
		_gameObject.SetActive (data.EvaluateBehaviours (parentTrack) == eTrackObjectBehaviour.Show);
	}


	//The base trigger objects don't have models.  Other implementations should take a model or more if they are going to be close to the player
	public virtual void OnRemovalFromTrackV2()
	{
		if (hasModels)
			ReturnModel ();

		// Unregistering needs data, so it runs before data is cleared.
		data.RemovePickupDelegateForBehaviours (OnPickupStateChanged);

		data = null;
		parentTrack = null;
		spline = null;
		trackLayerCache = null;
		globalAssetPool = null;
	}

	public virtual void UpdateAssetsInRangeV2(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		// This local shadows the property: it holds whether assets should be held, and the
		// property holds whether they are. Assets are only taken or returned when the two differ,
		// so repeated calls in the same state never take twice.
		bool hasModels = TrackLayer.IsInRange (data, trackLayerScale, pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind, TrackLayer.RangeType.Partial);

		if (hasModels != this.hasModels)
		{
			if (hasModels)
				TakeModel ();
			else 
				ReturnModel ();
		}
	}


    protected virtual void TakeModel()
	{
		// Each asset is optional, and an empty path skips it.
		if (string.IsNullOrEmpty (data.modelPrefabPath) == false)
		{
			globalAssetPool.Take (data.modelPrefabPath, out modelToken);
			model = modelToken.GetCachedComponent<TrackObjectModel>();

			modelToken.assetTransform.parent = _transform;
			modelToken.assetTransform.localPosition = Vector3.zero;
			modelToken.assetTransform.localRotation = Quaternion.identity;
			// Only the model is stretched along z by the layer scale. The collision below keeps
			// unit scale.
			modelToken.assetTransform.localScale = new Vector3 (1f, 1f, trackLayerScale);

			modelToken.assetGameObject.SetActive (true);
		}

		if (string.IsNullOrEmpty (data.collisionPrefabPath) == false)
		{
			globalAssetPool.Take (data.collisionPrefabPath, out collisionToken);

            collision = collisionToken.GetCachedComponent<TrackObjectCollision>();

            // The grind group is only set when the collision prefab does not keep its own collider
            // names.
            if (!collision.preserveColliderNames)
                collision.SetGrindGroup(data.contiguousGroup);

            collisionToken.assetTransform.parent = _transform;
			collisionToken.assetTransform.localPosition = Vector3.zero;
			collisionToken.assetTransform.localRotation = Quaternion.identity;
			collisionToken.assetTransform.localScale = new Vector3 (1f, 1f, 1f);

			collisionToken.assetGameObject.SetActive (true);
		}
	}

    protected virtual void ReturnModel()
	{
		// The null checks make a call with nothing held harmless. Nulling the tokens makes
		// hasModels read false afterwards.
		if (collisionToken != null)
		{
			collisionToken.Return ();
			collisionToken = null;
		}
		if (modelToken != null)
		{
			modelToken.Return ();
			modelToken = null;
			model = null;
		}
	}

	public bool HasAssetsInRange(float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
	{
		return TrackLayer.IsInRange(data, trackLayerScale, pDistToMiderel, pRangeAhead, pRangeBehind, pRangeType);
	}


	/// <summary>
	/// Explicit interface members forward to the Component's own transform and gameObject.
	/// </summary>
	Transform ITrackView.transform { get { return transform; } }
	GameObject ITrackView.gameObject { get { return gameObject; } }

}

using System;
using FullInspector;
using UnityEngine;
using VacuumShaders.CurvedWorld;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class LaneWalkerTrackViewV2 : LaneWalkerTrackViewBaseV2
{
	#region Variables

	private AssetToken modelToken;
	private AssetToken collisionToken;

	#endregion

	#region General Methods

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
	}

	protected override void UpdateModelPosition(UpdateType pUpdate, float pTotalDistanceTravelled, float pCurrentCurveDistance, TrackRefSpline pCurrentCurve, float pScaleZ = 1.0f)
	{
		
		Vector3 splineOffsetPosition;
		Quaternion splineOffsetRotation;
		data.GetLaneWalkerTotalSplineOffset(pTotalDistanceTravelled, out splineOffsetPosition, out splineOffsetRotation);

		var lCachedSpline = pCurrentCurve.GetCachedFromTrack();
		var lSplineF = lCachedSpline.DistanceToTF(pCurrentCurveDistance);
		var lSplinePosition = lCachedSpline.InterpolateFast(lSplineF);
		var lSplineRotation = lCachedSpline.GetOrientationFast(lSplineF);

		// Update model
		if ((pUpdate & UpdateType.Model) == 0)
		{
			modelToken.assetTransform.position = lSplinePosition + lSplineRotation * splineOffsetPosition;
			modelToken.assetTransform.rotation = lSplineRotation * splineOffsetRotation;

			modelToken.assetTransform.localScale = new Vector3(1, 1, pScaleZ);
		}

		// Update collision
		if ((pUpdate & UpdateType.Collision) == UpdateType.Collision && collisionToken != null)
		{
			collisionToken.assetTransform.position = lSplinePosition + lSplineRotation * splineOffsetPosition;
			collisionToken.assetTransform.rotation = lSplineRotation * splineOffsetRotation;
			
			collisionToken.assetTransform.localScale = new Vector3(1, 1, pScaleZ);
		}
	}

	protected override void SetModelsActive(bool active)
	{
		modelToken.assetGameObject.SetActive(active);
		if (collisionToken != null)
			collisionToken.assetGameObject.SetActive(active);
	}

	public override bool HasModels { get { return modelToken != null; } }

	public override void TakeModels()
	{
		// Take Model
		globalAssetPool.Take(data.modelPrefabPath, out modelToken);
		modelToken.assetTransform.parent = _transform;
		modelToken.assetTransform.localPosition = Vector3.zero;
		modelToken.assetTransform.localRotation = Quaternion.identity;
		modelToken.assetTransform.localScale = Vector3.one;
		modelToken.assetGameObject.SetActive(true);

		// Take Collision
		if (!String.IsNullOrEmpty(data.collisionPrefabPath))
		{
			globalAssetPool.Take(data.collisionPrefabPath, out collisionToken);
			collisionToken.assetTransform.parent = _transform;

			var lTrackObjectCollision = collisionToken.GetCachedComponent<TrackObjectCollision>();
			if(!lTrackObjectCollision.preserveColliderNames)
			{
				lTrackObjectCollision.SetGrindGroup(data.contiguousGroup);
			}
			
			collisionToken.assetTransform.localPosition = Vector3.zero;
			collisionToken.assetTransform.localRotation = Quaternion.identity;
			collisionToken.assetTransform.localScale = new Vector3(1,1,1);
		}
	}

	public override void ReturnModels()
	{
		if(collisionToken != null)
		{
			collisionToken.Return();
			collisionToken = null;
		}

		modelToken.Return();
		modelToken = null;
	}

	#endregion
}

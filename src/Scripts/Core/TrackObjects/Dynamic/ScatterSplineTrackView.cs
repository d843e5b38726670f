/*
 * Scatters copies of one model along an offset spline. OnAppliedToTrackV2 computes every
 * instance's position, rotation, scale and distance once, through data.ScatterAlongSpline, into
 * fixed 1024-entry arrays. UpdateAssetsInRangeV2 then takes an instance from the asset pool when
 * its distance enters the view range and returns it when it leaves. actualModelCount counts the
 * tokens held.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class ScatterSplineTrackView : MonoBehaviour, ITrackObjectTrackView
{
	#region Variables


	private Vector3[] positions = new Vector3[1024];
	private Quaternion[] rotations = new Quaternion[1024];
	private Vector3[] localScales = new Vector3[1024];
	private float[] localDistances = new float[1024];

	[HideInInspector]
	public Transform _transform;
	[HideInInspector]
	public GameObject _gameObject;

	public ScatterSplineData data;
	public float trackLayerScale;

	private int targetModelCount;
	private int actualModelCount;

	private AssetToken[] modelTokens = new AssetToken[1024];

	private IThemedAssetPool globalAssetPool;
	private ICurvyBaked offsetSpline;

	private System.Random random;

	#endregion

	#region General Methods

	public ITrackObjectData iData
	{
		get { return data;}
	}

	void Awake()
	{
		// Seeded from Unity's random state, so each instance scatters differently.
		random = new System.Random(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
		_transform = transform;
		_gameObject = gameObject;
	}

	public bool HasAssetsInRange(float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
	{
		return TrackLayer.IsInRange(data, trackLayerScale, pDistToMiderel, pRangeAhead, pRangeBehind, pRangeType);
	}

	public void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache, ITrackObjectData pData,
		float pTrackLayerDistanceOffset, 
		float pTrackLayerDistanceMax, 
		float pTrackLayerScale)
	{
		data = (ScatterSplineData)pData;
		globalAssetPool = pGlobalAssetPool;
		trackLayerScale = pTrackLayerScale;

		ICurvyBaked lSpline = pTrack.GetCachedSpline(data.splineName);
		offsetSpline = data.GetOffsetSpline(lSpline);

		// Scatters over the whole offset spline, from 0 to its length. The returned count bounds
		// every later loop.
		targetModelCount = data.ScatterAlongSpline(ref positions, ref rotations, ref localScales, ref localDistances, offsetSpline, 0.0f, offsetSpline.Length, random);
	}

	public void OnRemovalFromTrackV2()
	{
		// With no tokens held, the scan is skipped.
		if (actualModelCount > 0)
		{
			for (int i = 0; i < targetModelCount; i++)
			{
				if (modelTokens[i] != null)
				{
					Return(i);
				}
			}
		}

		data = null;
		globalAssetPool = null;
		offsetSpline = null;
		targetModelCount = 0;
	}

	public void UpdateAssetsInRangeV2(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		for (int i = 0; i < targetModelCount; i++)
		{
			// Example: an instance at 30 with a view distance of 25 gives 5, which is kept when it
			// lies within [-behind, ahead].
			float lCurveDistance = localDistances[i] - pDistViewToMiderel;
			if (-pAssetRangeBehind <= lCurveDistance && lCurveDistance <= pAssetRangeAhead)
			{
				if (modelTokens[i] == null)
				{
					Take(i);
				}
			}
			else
			{
				if (modelTokens[i] != null)
				{
					Return(i);
				}
			}
		}
	}

	private void Take(int pInstance)
	{
		globalAssetPool.Take(data.modelPath, out modelTokens[pInstance]);
		modelTokens[pInstance].assetGameObject.SetActive(true);

		modelTokens[pInstance].assetTransform.parent = _transform;
		// Stored positions and rotations are world space, so they are set after parenting.
		modelTokens[pInstance].assetTransform.position = positions[pInstance];
		modelTokens[pInstance].assetTransform.rotation = rotations[pInstance];
		modelTokens[pInstance].assetTransform.localScale = localScales[pInstance];

		++actualModelCount;
	}

	private void Return(int pInstance)
	{
		modelTokens[pInstance].Return();
		modelTokens[pInstance] = null;
		--actualModelCount;
	}

	#endregion
}

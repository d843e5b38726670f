/*
 * Describes a decoration that is scattered repeatedly along a named spline, and fills
 * caller-supplied arrays with a position, rotation, scale and spline distance for each instance.
 * ScatterAlongSpline walks forward from a start distance. For each instance it draws a random
 * scale, side offset, rotation and extra gap from the supplied System.Random.
 * CaclulateMaxModelInstancesPerMeter estimates the densest possible packing from the smallest
 * scaled model plus repeatLength, and AddAssetPoolRequirements adds a count based on it to the
 * shared asset dictionary. GetOffsetSpline gives a sideways-deformed copy of a guide spline when
 * splineOffsetPos is non-zero, and MirrorAboutSpline flips the layout to the other side.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static CurvySpline;
using ResourceMan;


public class ScatterSplineData : MonoBehaviour, ITrackObjectData
{
    /// <summary>
    /// These explicit interface members forward to the inherited Unity members, so code holding an
    /// ITrackObjectData reads and renames the same component.
    /// </summary>
    string ITrackObjectData.name
    {
        get { return base.name; }
        set { base.name = value; }
    }

    GameObject ITrackObjectData.gameObject
    {
        get { return base.gameObject; }
    }
    
    Transform ITrackObjectData.transform
    {
        get { return base.transform; }
    }

    [SerializeField]
    [TrackLayerConfig]
    private int _activeConfigs = 134217727;
    
	public const int kMaxObjects = 1024;
	
	public const float kMaxObjectPerMeterApprox = 0.25f;

	public const float kMinScale = 0.05f;
	
	[SerializeField]
	[TrackLayerSplinePopup(useBuilderDir:false)]
	private string _splineName;
	/// <summary>
	/// Side and vertical offset in the spline's local frame. When it is non-zero, GetOffsetSpline
	/// builds a deformed spline from it, and MirrorAboutSpline negates only its x.
	/// </summary>
	public Vector2 splineOffsetPos;

	[ResManAsset("Prefabs/Decorations/", ".prefab")]
	public string modelPath;

	[HideInInspector]
	public Bounds modelBounds;
	
	/// <summary>
	/// Extra per-axis factor applied on top of the drawn scale when sizing the model bounds. It is
	/// not part of the scales written to pOutLocalScales.
	/// </summary>
	[HideInInspector]
	public Vector3 objBoundsScale = Vector3.one;

	/// <summary>
	/// Gap in spline distance left after the far edge of each placed instance's bounds before the
	/// next one starts. It is also added to the shortest model length in the density estimate.
	/// </summary>
	public float repeatLength = 5.0f;
	
	[HideInInspector]
	public Vector3 nonUniformScale = Vector3.one;

	[HideInInspector]
	public Vector3 nonUniformScaleRange = Vector3.one;

	[SerializeField]
	[EnumFlags(typeof(DecorationLevelFlags))]
	private DecorationLevelFlags _activeQualityFlags;
	
	[HideInInspector]
	public float uniformScale = 1.0f;
	
	[HideInInspector]
	public float uniformScaleRange = 1.0f;

	[SerializeField]
	private float _chance;

	[SerializeField]
	private bool _indestructable = false;

	
	private eTrackObjectSkyMode _skyMode;
	
	/// <summary>
	/// Upper bound of an extra random gap added before each instance. Negative values are treated
	/// as zero.
	/// </summary>
	public float repeatRange = 0.0f;
	
	public Vector2 positionOffset = Vector2.zero;

	public Vector2 positionRange = Vector2.zero;
	
	public Vector3 rotationOffset;

	public Vector3 rotationRange;

	[HideInInspector]
	public bool useNonUniformScale = false;

	public GameController.GameLayersFlags occludedByLayers;
	
	[SerializeField]
	private float _layerSplineDist;
	
	
	/// <summary>
	/// Takes the smallest extent the model can have on any axis at the low end of its scale range,
	/// adds repeatLength, and inverts the sum. Example: uniform scale 1, range 0.5, objBoundsScale
	/// one and bounds of 2x4x6 give a minimum scale of 0.75 and a shortest axis of 1.5. With
	/// repeatLength 5 the result is 1/6.5, about 0.154 per meter.
	/// </summary>
	public float CaclulateMaxModelInstancesPerMeter()
    {
	    var modelSize = modelBounds.size;
	    float minAxisLength;
	    
	    if (useNonUniformScale)
	    {
		    var minScale = nonUniformScale - Vector3.Scale(objBoundsScale, nonUniformScaleRange) * 0.5f;
			    minAxisLength = Mathf.Min(modelSize.x * minScale.x, modelSize.y * minScale.y, modelSize.z * minScale.z);
	    }
	    else
	    {
		    var minScale = uniformScale - uniformScaleRange * 0.5f;
		    var scaledSize = Vector3.Scale(objBoundsScale, modelSize);
			    minAxisLength = Mathf.Min(scaledSize.x * minScale, scaledSize.y * minScale, scaledSize.z * minScale);
	    }

	    // A sum of zero gives positive infinity under float division.
	    return 1.0f / (minAxisLength + repeatLength);
    }
    
    public int activeConfigs 
    { 
	    get { return _activeConfigs; }
	    set { _activeConfigs = value; }
    }
    
    public DecorationLevelFlags activeQualityFlags
    {
	    get { return _activeQualityFlags; }
	    set { _activeQualityFlags = value; }
    }
    
    public float chance
    {
	    get { return _chance; }
    }

    public bool indestructable
    {
	    get { return _indestructable; }
    }

    public virtual eTrackObjectSkyMode skyMode
    {
	    get { return _skyMode; }
    }
    
    public bool visibleDuringBoost
    {
	    get { return true; }
    }

    public virtual bool destroyOnBoostEnd
    {
	    get { return false; }
    }

    public string contiguousGroup
    {
	    get { return null; }
	    set { }
    }
    

    public string splineName
    {
	    get
	    {
		    return _splineName;
	    }
	    set
	    {
		    _splineName = value;
	    }
    }
    
    public float layerSplineDist
    {
	    get { return 0; }
	    set { _layerSplineDist = value; }
    }
    
    public float poolingRangeMin
    {
	    get
	    {
		    return float.MinValue;
	    }
    }
    
    public float poolingRangeMax
    {
	    get
	    {
		    return float.MaxValue;
	    }
    }

    /// <summary>
    /// Adds the computed instance count for modelPath to the shared dictionary, creating the entry
    /// when it is absent.
    /// </summary>
    public void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
    {
	    float worldChunkSize;
	    worldChunkSize = 0.0f;
	    
	    float maxObjPerMeter = CaclulateMaxModelInstancesPerMeter();
	    int desiredObjs = Mathf.CeilToInt(worldChunkSize * maxObjPerMeter);
	    
	    if (pAssetCounts.ContainsKey(modelPath))
	    {
		    pAssetCounts[modelPath] += desiredObjs;
	    }
	    else
	    {
		    pAssetCounts.Add(modelPath, desiredObjs);
	    }
    }
    
    public void AddObjectTypeRequirements(ref Dictionary<Type, int> pObjectCounts, Dictionary<string,TrackLayerCache> pTrackCaches)
    {
	   // Do nothing
    }
    

    /// <summary>
    /// Returns the guide itself when splineOffsetPos is exactly zero, so no deformed spline is
    /// built. Otherwise it deforms the guide by splineOffsetPos, keeping the guide's control point
    /// count and granularity.
    /// </summary>
    public ICurvyBaked GetOffsetSpline(ICurvyBaked pGuide)
    {
	    if (splineOffsetPos.sqrMagnitude != 0.0f) 
	    { 
		    return DeformToSpline.DeformSplineToSpline(pGuide, pGuide.ControlPointCount, pGuide.Granularity, splineOffsetPos, 0.0f, 1.0f);
	    }
	    else
	    {
		    return pGuide;
	    }
    }
    
    /// <summary>
    /// Fills the four output arrays from index 0 and returns how many entries it wrote, so each
    /// array must hold at least that many. Distances run along pSpline from pSplineStartDist, and
    /// the end is clamped to the spline length. Each pass draws the random values, sizes the
    /// rotated and scaled bounds along z, and places the instance so its bounds begin at
    /// currentSplineDist.
    /// </summary>
    public int ScatterAlongSpline(
	    ref Vector3[] pOutPositions, 
	    ref Quaternion[] pOutRotations, 
	    ref Vector3[] pOutLocalScales, 
	    ref float[] pOutDistanceOffsets, 
	    ICurvyBaked pSpline, 
	    float pSplineStartDist, 
	    float pSplineTargetLength, 
	    System.Random pRand)
    {
	    Vector3 origin = Vector3.zero;
	    
	    // A zero axis means there are no usable bounds. Returning 0 writes nothing and also avoids
	    // dividing by a zero z length further down.
	    if (modelBounds.size.x == 0 || modelBounds.size.y == 0 || modelBounds.size.z == 0) 
	    {
		    return 0;  // Bounds not calculated as there was a null object.
	    }


	    int actualNumObjects = 0;
	    
	    float currentSplineDist = pSplineStartDist;
	    float splineEnd = Mathf.Min(pSplineStartDist + pSplineTargetLength, pSpline.Length);
	    
	    while (true)
	    {
		    // Stops runaway loops from settings such as a tiny model with zero repeatLength. It
		    // breaks once more than 10000 instances have been written.
		    if (actualNumObjects > 10000)  // While loop breakout - if values provided are wrong
		    {
			    Debug.LogError("[TrackBuilder] ScatterSplineData While loop breakout - values give too much repetition", gameObject);
			    break;
		    }
		    
		    // Each axis varies by up to half its range either side of the base. For example, base
		    // 1 with range 0.4 gives 0.8 to 1.2.
		    Vector3 scale;
		    if (useNonUniformScale)
		    {
			    scale.x = nonUniformScale.x + (nonUniformScaleRange.x * pRand.NextFloat(-0.5f, 0.5f));
			    scale.y = nonUniformScale.y + (nonUniformScaleRange.y * pRand.NextFloat(-0.5f, 0.5f));
			    scale.z = nonUniformScale.z + (nonUniformScaleRange.z * pRand.NextFloat(-0.5f, 0.5f));
		    }
		    else
		    {
			    var rndScale = uniformScale + uniformScaleRange * pRand.NextFloat(-0.5f, 0.5f);
			    scale = new Vector3(rndScale,rndScale,rndScale);
		    }
		    
		    
		    // The side and vertical jitter is centred on zero, so positionOffset stays the average
		    // position.
		    Vector2 rndPosition = new Vector2(
			    positionRange.x * pRand.NextFloat(-0.5f, 0.5f), 
			    positionRange.y  * pRand.NextFloat(-0.5f, 0.5f));
		    
		    Vector2 localPosOffset = positionOffset + rndPosition;

		    Vector3 rndRotation;
		    rndRotation.x = rotationRange.x *  pRand.NextFloat(-0.5f, 0.5f);
		    rndRotation.y = rotationRange.y * pRand.NextFloat(-0.5f, 0.5f);
		    rndRotation.z = rotationRange.z * pRand.NextFloat(-0.5f, 0.5f);

		    // The random jitter is composed on the right, so it turns about the axes already
		    // rotated by rotationOffset.
		    var localRotOffset = Quaternion.Euler(rotationOffset)  * Quaternion.Euler(rndRotation);
				
		    // The bounds are scaled by the drawn scale times objBoundsScale and rotated about the
		    // origin. Their z extent is then the length this instance takes up along the spline.
		    var modelBoundsWorldSpace = Bounds_Rotate.Rotate(Bounds_ToPoints.Scale(modelBounds, Vector3.Scale(scale, objBoundsScale),origin), localRotOffset, origin);


		    currentSplineDist += pRand.NextFloat(0, Mathf.Max( 0.0f,repeatRange));
		    

		    float bound_zLen = modelBoundsWorldSpace.size.z;
		    // Fraction of the bounds' z length that lies behind the model origin. For example,
		    // bounds spanning z -1 to 3 give a length of 4 and a fraction of 0.25.
		    float bound_zRelativeOrigin = (origin.z - modelBoundsWorldSpace.min.z) / bound_zLen;

		    // This offset puts the near edge of the bounds exactly at currentSplineDist. With
		    // currentSplineDist 10 and the bounds above, the origin lands at 11 and the bounds
		    // span 10 to 14.
		    float positionDistOnSpline = currentSplineDist + (bound_zLen * bound_zRelativeOrigin);
            float min_zOnSpline = positionDistOnSpline - (bound_zLen * bound_zRelativeOrigin);
		    float max_zOnSpline = positionDistOnSpline + (bound_zLen * (1f - bound_zRelativeOrigin));

		    // An instance that ends before distance 0 is skipped without being counted, and the
		    // walk resumes past its far edge.
		    if (max_zOnSpline < 0) // Behind the player
		    {
			    currentSplineDist = max_zOnSpline + repeatLength;
			    continue;
		    }
		    
		    // The loop ends once an instance would start at or past the clamped end, so the last
		    // instance written may reach beyond that end.
		    if (min_zOnSpline >= splineEnd)
		    {
			    break;
		    }

 
		    // Check passed
			    float positionTF = pSpline.DistanceToTF(positionDistOnSpline);
			    // The orientation at the origin's distance rotates the 2D offset from the spline's
			    // local frame into world space. The result is then added to the interpolated
			    // spline point.
			    var localSplineOrientationAtPosition = pSpline.GetOrientationFast(positionTF);

			    var offsetVecRotatedToSplineFrame = localSplineOrientationAtPosition * (Vector3)localPosOffset;
			    Vector3 worldPositionOnSpline = (offsetVecRotatedToSplineFrame) + pSpline.Interpolate(positionTF);
			    
			    Quaternion worldRotationOnSpline = localSplineOrientationAtPosition * localRotOffset;
			    
			    pOutPositions[actualNumObjects] = worldPositionOnSpline;
			    pOutRotations[actualNumObjects] = worldRotationOnSpline;
			    pOutLocalScales[actualNumObjects] = scale;
			    // Stored relative to the start distance. A scatter starting at 50 records each
			    // instance's distance minus 50.
			    pOutDistanceOffsets[actualNumObjects] = (positionDistOnSpline - pSplineStartDist);
		    
			    // Update state
			    actualNumObjects++;
			    // The next instance starts repeatLength past this instance's far edge, before its
			    // own random gap is added.
			    currentSplineDist = max_zOnSpline + repeatLength;
	    }
	    
	    return actualNumObjects;
    }

    /// <summary>
    /// Negates the side components of both offsets and mirrors the fixed rotation through the YZ
    /// plane. It passes modelPath through TrackSystemHelper.TryMirrorAssetPath, which writes its
    /// result back into modelPath.
    /// </summary>
    public void MirrorAboutSpline()
    {
	    splineOffsetPos = new Vector2(-splineOffsetPos.x, splineOffsetPos.y);
	    positionOffset = new Vector2(-positionOffset.x, positionOffset.y);
	    rotationOffset = Quaternion.Euler(rotationOffset).MirrorYZPlane().eulerAngles;
	    TrackSystemHelper.TryMirrorAssetPath(modelPath, out modelPath);
    }


    
}

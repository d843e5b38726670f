/*
 * An edit-mode component that keeps a track object's transform on a spline of its parent
 * TrackLayer and previews its model. Each editor Update, except in play mode, runs RefreshAll.
 * That finds the parent layer and renames the GameObject. RefreshData then moves the transform
 * onto the nearest spline point, records the spline distance and possibly the lateral offset, and
 * recomputes the pooling range from prefab bounds across every loaded theme. Finally the mesh
 * preview is rebuilt and drawn. Gizmo callbacks redraw the preview, and subclasses override the
 * type name, prefab lookup and the build/draw hooks.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class TrackObjectLayerView : MonoBehaviour, ITrackObjectLayerView
{
    /// <summary>
    /// Serialized data for this object; when it is unset, the data getter searches the hierarchy
    /// for it.
    /// </summary>
    [SerializeField]
    private TrackObjectData _data;
    /// <summary>
    /// Not serialized; RefreshParent rebuilds it from the hierarchy, so it is resolved again after
    /// every reload.
    /// </summary>
    [NonSerialized, HideInInspector]
    private TrackLayer _parent;
    /// <summary>
    /// Holds the preview meshes built from the model prefab; RefreshVisualisation destroys and
    /// rebuilds them on each refresh.
    /// </summary>
    protected MeshVisualiser visualiser = new MeshVisualiser();
    
    public const string toolTipLockSplineOffsets = "When moving transforms around, this will force the user to change the offset from the spline by hand." +
                                                   "If disabled, moving the transform will also change the spline offset, allowing the object to be moved away from the spline.";

    /// <summary>
    /// Static, so it is shared by every view; while true, RefreshData moves the transform back onto
    /// the spline but keeps data.splineOffsetPos as it was.
    /// </summary>
    public static bool lockSplineOffsets = true;

    public const string toolTipClampPositions = "Applied when object is selected, it will clamp movement to neared meter.";
    public static bool clampPositions = true;

    [HideInInspector]
    public TrackObjectData data
    {
        get
        {
            // Lazily adopts the first ITrackObjectData found under this GameObject; if none is
            // found, null is returned and the next access searches again.
            if (_data == null)
            {
                var existingData = this.gameObject.GetInterfacesInChildren<ITrackObjectData>(true);
                if (existingData.Length > 0) _data = (TrackObjectData) existingData[0];
            }
            return _data;
        }
        set { _data = value; }
    }
    
    #region ITrackObjectLayerView
    bool ITrackObjectLayerView.enabled
    {
        get { return this.enabled; }
    }

    public MonoBehaviour viewMonoBehaviour
    {
        get { return this; }
    }

    GameObject ITrackObjectLayerView.gameObject
    {
        get { return gameObject; }
    }

    public void SetData(ITrackObjectData pData)
    {
        // The explicit cast throws InvalidCastException for data that is not a TrackObjectData.
        data = (TrackObjectData)pData;
    }

    public TrackLayer parent
    {
        get
        {
            // Unity's null check also treats a destroyed layer as null, so a removed parent
            // triggers a fresh search.
            if (_parent == null)
                RefreshParent();
            return _parent;
        }
    }
    #endregion
    
    protected virtual void Awake()
    {

    }

    public virtual Type GetExpectedModelType()
    {
        return typeof(TrackObjectModel);
    }

    public virtual Type GetExpectedCollisionType()
    {
        return typeof(TrackObjectCollision);
    }

    public void RefreshParent()
    {
        // Searches this object and then its ancestors, so the nearest TrackLayer above wins.
        _parent = this.transform.GetComponentInParent<TrackLayer>();
    }

    public virtual ResourceMan.ResManAsset GetModelPrefabPathAttrib()
    {
        // Default asset descriptors: model prefabs use the ".prefab" extension and collision
        // prefabs use ".collision.prefab"; subclasses override these.
        return new ResourceMan.ResManAsset(null, ".prefab", null, null);
    }

    public virtual ResourceMan.ResManAsset GetCollisionPrefabPathAttrib()
    {
        return new ResourceMan.ResManAsset(null, ".collision.prefab", null, null);
    }

    /// <summary>
    /// tf is the spline parameter. The point is the spline point plus the 2D data offset, rotated
    /// into the spline frame in layer space and then taken to world space. The Vector2-to-Vector3
    /// cast gives z = 0, so the offset never moves along the tangent.
    /// </summary>
    public Vector3 GetPosition(float tf)
    {
        var baked = FindCachedLocalSpline();
        var ori = baked.GetOrientationFast(tf);
        var pos = baked.InterpolateFast(tf) + ori * (Vector3)data.splineOffsetPos;
        return parent.transform.TransformPoint(pos);
    }

    public Quaternion GetRot(float tf)
    {
        var baked = FindCachedLocalSpline();
        // Composed as layer world rotation, then spline orientation at tf, then the data's Euler
        // offset rotation.
        return Matrix44_GetRotation.GetRotation(parent.transform.localToWorldMatrix) * baked.GetOrientationFast(tf) *
               Quaternion.Euler(data.splineOffsetRot);
    }

    public ICurvyBaked FindCachedLocalSpline()
    {
        if (parent)
            return parent.FindCachedLocalSpline(data.splineName);
        return null;
    }

    public virtual GameObject GetModelPrefab()
    {
        if (parent == null) return null;
        return parent.LoadThemedPrefab<GameObject>(data.modelPrefabPath);
    }

    public virtual GameObject GetCollisionPrefab()
    {
        if (parent == null) return null;
        return parent.LoadThemedPrefab<GameObject>(data.collisionPrefabPath);
    }

    protected virtual String GetTrackObjectTypeName()
    {
        return "Obj";
    }

    public virtual string GetLayerPrefixName()
    {
        // The contiguous group prefixes the type name: group "A" gives "[A-Obj]", and an empty
        // group gives "[Obj]".
        if (String.IsNullOrEmpty(data.contiguousGroup))
            return "[" + GetTrackObjectTypeName() + "]";
        return "[" + data.contiguousGroup + "-" + GetTrackObjectTypeName() + "]";
    }

    public virtual void Update()
    {
        // With ExecuteInEditMode this runs in the editor; it is skipped in play mode and when no
        // data can be found.
        if (Application.isPlaying || data == null)
            return;
        RefreshAll();
    }

    /// <summary>
    /// The parent is resolved first because the name, data and visualisation steps all read it.
    /// </summary>
    public void RefreshAll(bool includeVisualisation = true)
    {
        RefreshParent();
        RefreshName();
        RefreshData();
        if (includeVisualisation)
            RefreshVisualisation();
    }

    protected virtual void RefreshData()
    {
        // These receive the pooling range start and end along the spline.
        float ranges, rangef;
        if (parent != null)
        {
            Vector3 clampedObjPos;
            Quaternion clampedObjRot;
            Vector2 posLocal;
            float objectLocalDist;
            // If the object cannot be placed (no spline, a too-short dynamic track, or beyond
            // either end), the transform and spline fields are left as they were, but the pooling
            // range is still recomputed below.
            if (CalcTrackObjectSplineOffset(parent, data.splineName, transform.position, transform.rotation, out clampedObjPos, out clampedObjRot, out posLocal, out objectLocalDist))
            {
                transform.position = clampedObjPos;
                transform.rotation = clampedObjRot;
                // Only when unlocked does dragging the transform change the stored offset.
                // Assigning the Vector3 offset to a Vector2 keeps x and y and drops the
                // along-spline z, which is stored as a distance instead.
                if (lockSplineOffsets == false)
                {
                    data.splineOffsetPos = posLocal;
                }

                // Stored as a distance along the spline, converted from tf by
                // CalcTrackObjectSplineOffset.
                data.layerSplineDist = objectLocalDist;
            }
        }

        // The pooling range covers both the model and the collision prefab in every loaded theme.
        CalculateRangesForThemes(data, new[] { data.modelPrefabPath, data.collisionPrefabPath }, ResourceMan.ResMan.Instance.GetListOfLoadedThemes(), out ranges, out rangef);
        data.poolingRangeMin = ranges;
        data.poolingRangeMax = rangef;
    }

    /// <summary>
    /// Takes the object into layer-local space and finds the nearest point on the baked spline. The
    /// value returned with it is a tf, because it feeds GetOrientationFast and TFToDistance. The
    /// leftover vector is expressed in the spline frame at that point. On success, the outputs are
    /// the world spline point and orientation, the x/y offset, and the distance along the spline.
    /// On failure, the zeroed defaults remain.
    /// </summary>
    public static bool CalcTrackObjectSplineOffset(TrackLayer layer, string splineName, Vector3 objectWorldPos,
        Quaternion objectWorldRot, 
        out Vector3 clampedObjectWorldPos, 
        out Quaternion clampedObjectWorldRot, 
        out Vector2 posSplineLocal, 
        out float objectSplineDist)
    {
        // Out parameters must be set before any early return.
        clampedObjectWorldPos = Vector3.zero;
        clampedObjectWorldRot = Quaternion.identity;
        posSplineLocal = Vector2.zero;
        objectSplineDist = 0f;
        
        var baked = layer.FindCachedLocalSpline(splineName);
        // && binds tighter than ||, so this rejects a missing spline, or a DynamicTrackRef whose
        // length is 0.1 or less.
        if (baked == null || layer.refTrack is DynamicTrackRef && layer.dynamicLength <= 0.1f)
            return false;

        var trackXf = layer.transform;

        // our object in spline space
        var objectSplinePos = trackXf.worldToLocalMatrix.MultiplyPoint(objectWorldPos);

        // test our spline dist against the baked spline
        float objectLocalDist;
        var localPos = baked.GetNearestPointOnApproximation(objectSplinePos, out objectLocalDist);
        // In the spline frame, z lies along the orientation's forward axis, so z shows whether the
        // object sits ahead of or behind the nearest point.
        var offset = (Quaternion.Inverse(baked.GetOrientationFast(objectLocalDist)) * (objectSplinePos - localPos));

        // Clamped at the end with the offset still pointing forward means the object lies past the
        // end. For example, 3 units past gives tf = 1 and offset.z = 3, which is rejected.
        if (objectLocalDist >= 1f && offset.z > 0f)
            return false;

        if (objectLocalDist <= 0f && offset.z < 0f)
            return false;

        // Any tf outside [0,1] is also rejected.
        if (objectLocalDist < 0f || objectLocalDist > 1f)
            return false;

        localPos = trackXf.localToWorldMatrix.MultiplyPoint(localPos);

        clampedObjectWorldPos = localPos;
        // The offset rotation is not applied; the transform only carries the spline orientation.
        clampedObjectWorldRot = Matrix44_GetRotation.GetRotation(trackXf.localToWorldMatrix) * baked.GetOrientationFast(objectLocalDist);

        posSplineLocal = offset;
        objectSplineDist = baked.TFToDistance(objectLocalDist);

        return true;
    }

    /// <summary>
    /// The model path is preferred over the collision path; with neither set, the name ends in the
    /// prefix and a trailing space.
    /// </summary>
    public virtual void RefreshName()
    {
        if (data != null)
        {
            string prettyName;
            if (!String.IsNullOrEmpty(data.modelPrefabPath))
            {
                prettyName = ResourceMan.ResMan.PrettyAssetName(data.modelPrefabPath);
            }
            else if (!String.IsNullOrEmpty(data.collisionPrefabPath))
            {
                prettyName = ResourceMan.ResMan.PrettyAssetName(data.collisionPrefabPath);
            }
            else
            {
                prettyName = "";
            }
            this.name = this.GetLayerPrefixName() + " " + prettyName;
        }
    }

    /// <summary>
    /// The preview is always destroyed before it is rebuilt, so meshes from a previously assigned
    /// prefab do not linger. Drawing happens only when the object is active, has a parent and is in
    /// an active configuration.
    /// </summary>
    public void RefreshVisualisation()
    {
        RefreshParent();

        DestroyVisualisation();
        BuildVisualisation();

        if (gameObject.activeInHierarchy)
        {
            if (parent != null)
            {
                if (IsConfigActive())
                {
                    DrawVisualisation();
                }
            }
        }
    }

    /// <summary>
    /// Requires a parent, since parent is dereferenced without a check. With no configurations,
    /// everything is shown. Otherwise, a config bit must overlap and the quality bit must be set:
    /// quality 2 tests mask 1&lt;&lt;2 = 4 against activeQualityFlags.
    /// </summary>
    public bool IsConfigActive()
    {
        if (parent.configurationCount == 0)
            return true;

        bool configOk = (parent.visualisationConfigMask & data.activeConfigs) != 0;
        bool qualityOk = ((1<<((int)parent.visualisationQuality)) & (int)data.activeQualityFlags) != 0;

        return configOk && qualityOk;
    }

    protected virtual void OnDestroy()
    {
        DestroyVisualisation();
    }

    public virtual GameObject GetGameObjectForVisualisation()
    {
        return GetModelPrefab();
    }

    public virtual void DestroyVisualisation()
    {
        if (visualiser != null)
            visualiser.DestroyMeshes();
    }

    public virtual void BuildVisualisation()
    {
        if (parent != null)
        {
            var prefab = GetGameObjectForVisualisation();
            if (prefab)
                visualiser.BuildGameObject(prefab, prefab.transform.worldToLocalMatrix);
        }
    }

    /// <summary>
    /// The total offset from data is local to this transform, which RefreshData keeps on the spline
    /// point, so the result is the displaced world pose; the scale is always one.
    /// </summary>
    public virtual void GetObjectPosition(out Vector3 pos, out Quaternion rot, out Vector3 scale)
    {
        data.GetTotalSplineOffset(out pos, out rot);
        pos = this.transform.localToWorldMatrix.MultiplyPoint(pos);
        rot = Matrix44_GetRotation.GetRotation(this.transform.localToWorldMatrix) * rot;
        scale = Vector3.one;
    }

    protected virtual void DrawVisualisation()
    {
        if (parent && parent.refTrack)
        {
            Vector3 pos, scale;
            Quaternion rot;
            GetObjectPosition(out pos, out rot, out scale);
            visualiser.DrawMeshes(Matrix4x4.TRS(pos, rot, scale));
        }
    }

    #region TrackObjectData Calculation

    /// <summary>
    /// Takes the union of z ranges over every non-empty path in every theme. For example, ranges
    /// [-2,5] and [-3,4] give [-3,5]. When no prefab loads at all, both outputs are 0.
    /// </summary>
    public void CalculateRangesForThemes(ITrackObjectData pData, string[] pModels, string[] pThemes, out float pRangeMin, out float pRangeMax)
    {
        // The sentinels are chosen so that the first found range replaces them.
        float min = float.MaxValue;
        float max = float.MinValue;
        int found = 0;

        for (int model = 0; model < pModels.Length; model++)
        {
            var path = pModels[model];
            if (string.IsNullOrEmpty(path)) continue;
            for (int theme = 0; theme < pThemes.Length; theme++)
            {
                var thm = pThemes[theme];
                var prefab = ResourceMan.ResMan.Instance.LoadObjectWithTheme<UnityEngine.GameObject>(thm, path);
                if (prefab)
                {
                    float rangemin, rangemax;
                    CalculateRangeAndOriginFromModel(prefab, out rangemin, out rangemax);
                    min = Mathf.Min(min, rangemin);
                    max = Mathf.Max(max, rangemax);
                    found++;
                }
            }
        }
        if (found > 0)
        {
            pRangeMin = min;
            pRangeMax = max;
        }
        else
        {
            pRangeMin = 0f;
            pRangeMax = 0f;
        }
    }

    // internal
    public virtual void CalculateRangeAndOriginFromModel(GameObject model, out float min, out float max)
    {
        // Uses the current data offset and rotation with unit scale.
        CalculateRangeAndOriginFromModel(model, data.splineOffsetPos, Quaternion.Euler(data.splineOffsetRot), Vector3.one,
            out min, out max);
    }

    // internal
    public static void CalculateRangeAndOriginFromModel(GameObject model, Vector3 splineOffsetPos, Quaternion splineOffsetRot, Vector3 scale, out float min, out float max)
    {
        // find spline-relative model bounds
        var trackObjMatrix = Matrix4x4.TRS(splineOffsetPos, splineOffsetRot, scale);
        // These sentinels let the 0/0 fallback below detect that no mesh or collider was found.
        min = Single.MaxValue;
        max = Single.MinValue;
        if (model)
        {
            var meshFilters = model.GetComponentsInChildren<MeshFilter>(true);
            if (meshFilters.Length > 0)
            {
                // Children are measured relative to the prefab root, then placed by the spline
                // offset; only the z extent along the spline is kept.
                var mesh = GameObject_Bounds.MeshBounds(meshFilters,
                    trackObjMatrix*model.transform.worldToLocalMatrix);
                min = Mathf.Min(min, mesh.min.z);
                max = Mathf.Max(max, mesh.max.z);
            }

            // Box colliders widen the same range, so collision-only prefabs still get a pooling
            // range.
            var colliders = model.GetComponentsInChildren<BoxCollider>(true);
            if (colliders.Length > 0)
            {
                Bounds mesh = GameObject_Bounds.ColliderBounds(colliders,
                    trackObjMatrix * model.transform.worldToLocalMatrix);
                min = Mathf.Min(min, mesh.min.z);
                max = Mathf.Max(max, mesh.max.z);
            }
        }

        // A model with neither MeshFilters nor BoxColliders yields the range 0 to 0.
        if (Mathf.Approximately(min, Single.MaxValue) && Mathf.Approximately(max, Single.MinValue))
        {
            min = 0;
            max = 0;
        }
        else
        {
            // set origin position just before or after object
            if (min > 0)
                min = 0;
            // Together with the clamp above, the range always contains 0: z bounds [2,6] become
            // [0,6], and [-4,-1] become [-4,0].
            if (max < 0)
                max = 0;
        }
    }

    #endregion

    protected bool ShouldDrawGizmos()
    {
        if (parent == null || parent.refTrack == null || visualiser == null || parent.hideGizmos || !IsConfigActive())
            return false;
        return true;
    }

    protected virtual void OnDrawGizmos()
    {
        if (!ShouldDrawGizmos())
            return;
        DrawGizmos(false);
    }

    protected virtual void OnDrawGizmosSelected()
    {
        if (!ShouldDrawGizmos())
            return;
        DrawGizmos(true);
    }

    /// <summary>
    /// Returns false, so DrawGizmos draws collision volumes only when there is no model prefab and
    /// skips the pooling markers.
    /// </summary>
    protected bool IsSelectedDirectly()
    {
        return false;
    }

    /// <summary>
    /// Selection only changes the fill alpha: 0.1 when selected, fully transparent otherwise.
    /// </summary>
    protected virtual void DrawGizmos(bool selected)
    {
        if (TrackSystemHelper.hideTrackGizmos)
            return;

        Color fillColour;

        if (selected)
        {
            fillColour = new Color(0f, 0f, 1f, 0.1f);
        }
        else
        {
            fillColour = new Color(0f, 0f, 1f, 0f);
        }

        Vector3 pos, scale;
        Quaternion rot;

        GetObjectPosition(out pos, out rot, out scale);

        var gizmoTransform = Matrix4x4.TRS(pos, rot, scale);

        visualiser.DrawGizmos(fillColour, Matrix4x4.TRS(pos, rot, scale));

        var collisionModel = GetCollisionPrefab();
        // The collision prefab is drawn as the gizmo when there is no model to show.
        if (((selected && IsSelectedDirectly()) || GetModelPrefab() == null) && collisionModel) DrawCollisionGizmos(gizmoTransform, collisionModel);

        if (selected && IsSelectedDirectly()) DrawPoolingRangeGizmos();
    }

    /// <summary>
    /// Offsets the object's spline distance by the pooling range and converts each end to tf. For
    /// example, distance 100 with range [-3,5] places markers at 97 and 105.
    /// </summary>
    protected void DrawPoolingRangeGizmos()
    {
        var baked = FindCachedLocalSpline();
        var distMin = baked.DistanceToTF(data.layerSplineDist + data.poolingRangeMin);
        var distMax = baked.DistanceToTF(data.layerSplineDist + data.poolingRangeMax);

        Gizmos.color = new Color(0f, 1f, 0f, 0.5f);
        // Gizmos.matrix is left set to the last marker's frame when this returns.
        Gizmos.matrix = parent.transform.localToWorldMatrix * Matrix4x4.TRS(baked.InterpolateFast(distMin), baked.GetOrientationFast(distMin), Vector3.one);
        Gizmos.DrawCube (Vector3.zero, new Vector3 (5f, 5f, 0f));
        TrackLayer.DrawHandle(Gizmos.matrix, parent.transform.up * 5f, "Pooling Range Min");

        Gizmos.matrix = parent.transform.localToWorldMatrix * Matrix4x4.TRS(baked.InterpolateFast(distMax), baked.GetOrientationFast(distMax), Vector3.one);
        Gizmos.DrawCube (Vector3.zero, new Vector3 (5f, 5f, 0f));
        TrackLayer.DrawHandle(Gizmos.matrix, parent.transform.up * 5f, "Pooling Range Max");
    }

    /// <summary>
    /// Draws every BoxCollider and SphereCollider in the prefab as a faint green fill with a solid
    /// wireframe, placed by pGizmoTransform.
    /// </summary>
    public static void DrawCollisionGizmos(Matrix4x4 pGizmoTransform, GameObject pSourceObject)
    {
        Matrix4x4 parentXf = pGizmoTransform;
        var colliders = pSourceObject.GetComponentsInChildren<BoxCollider>(true);
        for (int i = 0, n = colliders.Length; i < n; i++)
        {
            var col = colliders[i];
            // Each collider's world transform is made relative to the prefab root and then placed
            // by the gizmo transform.
            Gizmos.matrix = parentXf * pSourceObject.transform.worldToLocalMatrix * col.transform.localToWorldMatrix;

            Gizmos.color = new Color(0f, 1f, 0f, 0.1f);
            Gizmos.DrawCube(col.center, col.size);

            Gizmos.color = new Color(0f, 1f, 0f, 1f);
            Gizmos.DrawWireCube(col.center, col.size);
        }

        var colliders2 = pSourceObject.GetComponentsInChildren<SphereCollider>(true);
        for (int i = 0, n = colliders2.Length; i < n; i++)
        {
            var col = colliders2[i];
            Gizmos.matrix = parentXf * pSourceObject.transform.worldToLocalMatrix * col.transform.localToWorldMatrix;

            Gizmos.color = new Color(0f, 1f, 0f, 0.1f);
            Gizmos.DrawSphere(col.center, col.radius);

            Gizmos.color = new Color(0f, 1f, 0f, 1f);
            Gizmos.DrawWireSphere(col.center, col.radius);
        }

        // The matrix is reset so that later gizmo calls are not drawn in the last collider's
        // frame.
        Gizmos.matrix = Matrix4x4.identity;
    }
}

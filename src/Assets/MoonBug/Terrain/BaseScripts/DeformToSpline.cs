/*
 * Builds meshes, object copies and splines that follow a spline path. The MonoBehaviour keeps
 * editor settings and, when autoRebuild is on, sets a rebuild flag whenever the spline it listens
 * to refreshes; the static methods do the actual work. DeformMesh turns each reference vertex's z
 * into a distance along the target spline, with repeat count and stretch chosen by
 * CalculateScaleAndIterations. It then places the vertex's x/y offset using the spline orientation
 * at that distance, copies attributes and triangles once per repetition, and wraps the result in a
 * new GameObject via CreateMeshFilterForMesh. The DeformSpline overloads sample a guide spline to
 * move or build another spline's control points, and the Interpolate and GetOrientationFast
 * helpers snap TF values near 0 and 1 to the end control points.
 */
using System.Collections.Generic;
using UnityEngine;
using FullInspector;
using System.Linq;
using System;

// Shortcuts:
// http://forum.unity3d.com/threads/actually-useful-vector-math-code-for-unity.335195/#post-2216747


/**
 * This class deforms a mesh, for example the Stairway mesh, along a spline.
 * It allows to deform the mesh to fill the spline, or to repeat it using different options.
 * Meshes like the stairway mesh provided, work by having open ends (no polygons) and having
 * a continuous edge mesh in the middle, that is repeatable infinitely (or seamlessly tiled).
 * In this example, the middle is just 2 edges, one with the top of the stair using top polys
 * and one with the inside of the stair using just inside stairway polys.
 */
[UnityEngine.ExecuteInEditMode]
public class DeformToSpline : MonoBehaviour {

    /// <summary>
    /// Read only by OnSplineRefreshed: while true, every refresh of the subscribed spline sets
    /// rebuild.
    /// </summary>
    public bool autoRebuild;

    /// <summary>
    /// Set to true by OnSplineRefreshed when autoRebuild is on.
    /// </summary>
    public bool rebuild;

    /// <summary>
    /// Serialized backing field for the spline property, hidden from the default inspector.
    /// </summary>
    [UnityEngine.SerializeField]
    [UnityEngine.HideInInspector]
    private CurvySpline _spline;

    /// <summary>
    /// The setter moves the OnRefresh subscription from the old spline to the new one. Assigning
    /// the spline that is already set does nothing, so the handler is not added twice through this
    /// setter. Assigning null only unsubscribes.
    /// </summary>
    public CurvySpline spline {
        get { return _spline; }
        set {
            if (_spline != value) {
                if (_spline != null) {
                    _spline.OnRefresh -= OnSplineRefreshed;
                }
                _spline = value;
                if (_spline != null) {
                    _spline.OnRefresh += OnSplineRefreshed;
                }
            }
        }
    }

    /// <summary>
    /// OnRefresh handler: it only raises the rebuild flag and does no mesh work itself.
    /// </summary>
    public void OnSplineRefreshed(CurvySplineBase sender) {
        if (autoRebuild) {
            rebuild = true;
        }
    }

    // reference mesh to deform on the spline, to create new mesh 
    public DeformToSplineReference referenceMesh;

    // to blend into the next curve when on a curve, anywhere from 0
    // to 100 pecentage of full blending
    [Range(0f, 1f)]
    public float blendIntoNextCurveSize;

    /// <summary>
    /// Turns on the polyline preview drawn by OnDrawGizmos.
    /// </summary>
    public bool drawSpline;

    public bool addMeshCollider;

    public bool hideMesh;

    /// <summary>
    /// Passed to CalculateScaleAndIterations to decide how the reference length fits the target
    /// length.
    /// </summary>
    public Mode mode;

    /// <summary>
    /// RepeatAndScale rounds to a whole number of copies and stretches them to fit exactly.
    /// OnceNoScale places one unscaled copy. ScaleToFill stretches one copy over the whole target.
    /// RepeatNoScale places as many whole unscaled copies as fit, with at least one.
    /// </summary>
    public enum Mode {
        RepeatAndScale,
        OnceNoScale,
        ScaleToFill,
        RepeatNoScale
    };

    /// <summary>
    /// Bundles an object with a distance along a reference spline and a position and rotation
    /// offset.
    /// </summary>
    public class PrefabRef {
        public GameObject obj;
        public float refSplineDistance;
        public Vector3 positionOffset;
        public Quaternion rotationOffset;
    }

    /// <summary>
    /// Samples Granularity + 1 evenly spaced TF values from 0 to 1 and draws a line between each
    /// consecutive pair. For example, a Granularity of 4 gives TF 0, 0.25, 0.5, 0.75 and 1, which
    /// is four segments. A spline must be assigned whenever drawSpline is on.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (drawSpline) {
            // Refreshes the spline before sampling so the preview matches the current control
            // points.
            spline.RefreshImmediately(true, true, false);

            Vector3 start = Vector3.zero;

            for (int i = 0; i <= spline.Granularity; i++) {

                float currentStep = ((float)i / (float)spline.Granularity);

                Vector3 pos = spline.Interpolate(currentStep);

                // The first sample only seeds start; lines begin from the second point.
                if (i > 0)
                {
                    Gizmos.DrawLine(start, pos);
                }

                start.Set(pos.x, pos.y, pos.z);
            }
        }
    }

    /// <summary>
    /// Passes a null mesh filter to DeformMesh, which skips the mesh branch and only clones
    /// refObjs. The null mesh parent and the false hideMesh flag therefore have no effect.
    /// </summary>
    public static void DuplicateObjectsAlong(Transform parentObjectsTo, DeformToSpline.Mode mode, ICurvyBaked spline, IEnumerable<GameObject> refObjs, float refCenterX, float refCenterY, float refMinZ, float refLengthZ, float targetStartTf = 0f, float targetLengthTf = 1f)
    {
        DeformMesh(null, parentObjectsTo, mode, spline, null, false, refCenterX, refCenterY, refMinZ, refLengthZ, targetStartTf, targetLengthTf, refObjs);
    }

    /// <summary>
    /// refLength must be nonzero for the modes that divide by it. Worked case with targetLength 27
    /// and refLength 10: RepeatNoScale gives 2 copies at scale 1, covering 20. ScaleToFill gives 1
    /// copy at scale 2.7. RepeatAndScale rounds 2.7 to 3 copies, and 27 - 30 = -3 gives a scale of
    /// 1 + (-3 / 10 / 3) = 0.9, so 3 × 10 × 0.9 = 27 exactly.
    /// </summary>
    public static void CalculateScaleAndIterations(Mode mode, float targetLength, float refLength, out float lengthScale, out int iterations)
    {
        switch (mode) {
            case Mode.OnceNoScale:
                lengthScale = 1.0f;
                iterations = 1;
                break;
            case Mode.RepeatNoScale:
                // The division truncates, so a target shorter than one reference still gets one
                // copy at full length, which overhangs the target.
                iterations = (int)(targetLength / refLength);
                if (iterations == 0)
                {
                    iterations = 1;
                }
                lengthScale = 1.0f;
                break;
            case Mode.ScaleToFill:
                lengthScale = targetLength / refLength;
                iterations = 1;
                break;
            case Mode.RepeatAndScale:
                iterations = Mathf.RoundToInt(targetLength / refLength);
                if (iterations == 0)
                {
                    iterations = 1;
                }
                // The leftover length, which is negative when the copies overshoot, is spread
                // evenly over the copies as an extra scale factor.
                float repeatedLength = targetLength - refLength * iterations;
                lengthScale = 1.0f + repeatedLength / refLength / iterations;
                break;
            // Any value outside the four modes yields zero copies and zero scale, so callers
            // generate nothing.
            default:
                iterations = 0;
                lengthScale = 0f;
                break;
        }
    }

    /// <summary>
    /// For each repeat, the offset is (objectRefSplineDist + repeat × refSplineLength) ×
    /// refSplineScale, measured from targetStartDist. The method stops at the first offset past
    /// targetLength, so the list can be shorter than refRepeat. Example: distance 2, reference
    /// length 10, scale 1 and target length 20 give offsets 2 and 12, then 22 ends the loop.
    /// </summary>
    public static List<float> DuplicatedObjectTFValues(float objectRefSplineDist, ICurvyBaked targetSpline, float targetStartDist, float targetLength, float refSplineScale, int refRepeat, float refSplineLength)
    {
        var TFValues = new List<float>(refRepeat);

        for (int repeat = 0; repeat < refRepeat; repeat++)
        {
            float offsetInSplineDistance = (objectRefSplineDist + repeat * refSplineLength) * refSplineScale;
            if (offsetInSplineDistance > targetLength)
            {
                return TFValues;
            }

            float tf = targetSpline.DistanceToTF(targetStartDist + offsetInSplineDistance);

            TFValues.Add(tf);
        }

        return TFValues;
    }

    // refMesh MUST be readable oir writeable through GetComponent of MeshFilter and MeshCollider etc.
    // refMeshFilter CAN be null. If so, a mesh filter will not be duplicated along spline.
    // refCenterX is refMesh minX + (maxX - minX)/2.0f
	public static void DeformMesh(Transform parentMeshesTo, Transform parentObjectsTo, DeformToSpline.Mode mode, ICurvyBaked spline, MeshFilter refMeshFilter, bool hideMesh, float refCenterX, float refCenterY, float refMinZ, float refLengthZ, float targetStartTf = 0f, float targetLengthTf = 1f, IEnumerable<GameObject> refObjs = null)
	{
        // A null refMeshFilter leaves these defaults and refMesh null, so only the refObjs branch
        // below runs. The reference mesh is its shared mesh, which is read here and not modified.
        Mesh refMesh = null;
        Matrix4x4 refMeshToSplineMatrix = Matrix4x4.identity;
        MeshRenderer refMeshRendererRef = null;
        MeshCollider refMeshColliderRef = null;
        if (refMeshFilter != null)
        {
            refMesh = refMeshFilter.sharedMesh;
            // Vertices are brought into the reference object's world space, so refCenterX,
            // refCenterY, refMinZ and refLengthZ must be measured in that same space.
            refMeshToSplineMatrix = refMeshFilter.transform.localToWorldMatrix;
            refMeshRendererRef = refMeshFilter.GetComponent<MeshRenderer>();
            refMeshColliderRef = refMeshFilter.GetComponent<MeshCollider>();
        }

        // To keep start of target mesh the same if the target spline is changed.
        Vector3 splineStartControlPoint = spline.Interpolate(targetStartTf);

        // The start distance and section length of the target part of the spline. With the
        // defaults of TF 0 and length 1, the section is the whole spline.
        float targetStartDist = spline.TFToDistance(targetStartTf);
        float targetLength = spline.TFToDistance(targetStartTf + targetLengthTf) - targetStartDist;

        float lengthScale;
        int iterations;
        // The same copy count and scale drive both the mesh copies and the object copies.
        CalculateScaleAndIterations(mode, targetLength, refLengthZ, out lengthScale, out iterations);


        if (refMesh != null)
        {
            // Bounds start at zero rather than at the first vertex, so the box always contains the
            // local origin, which is the spline start point.
            float boundMinX = 0.0f;
            float boundMinY = 0.0f;
            float boundMinZ = 0.0f;
            float boundMaxX = 0.0f;
            float boundMaxY = 0.0f;
            float boundMaxZ = 0.0f;


            // use q as flags
            int q = 0;
            // Bit flags that record which optional vertex arrays the reference has. Both 16 and 32
            // come from uv2.
            q |= (refMesh.normals.Length != 0 ? 2 : 0);
            q |= (refMesh.uv.Length != 0 ? 4 : 0);
            q |= (refMesh.uv2.Length != 0 ? 16 : 0);
            q |= (refMesh.uv2.Length != 0 ? 32 : 0);
            q |= (refMesh.tangents.Length != 0 ? 8 : 0);
            q |= (refMesh.colors.Length != 0 ? 64 : 0);
            q |= (refMesh.colors32.Length != 0 ? 128 : 0);
            q |= (refMesh.bindposes.Length != 0 ? 256 : 0);

            // Each output array is the reference array length times the copy count. An attribute
            // missing from the reference stays an empty array, so the new mesh also lacks it.
            Vector3[] vertices = new Vector3[refMesh.vertexCount * iterations];
            Vector3[] normals = new Vector3[refMesh.normals.Length * iterations];
            Vector2[] uv = new Vector2[refMesh.uv.Length * iterations];
            Vector4[] tangents = new Vector4[refMesh.tangents.Length * iterations];
            Vector2[] uv1 = new Vector2[refMesh.uv2.Length * iterations];
            Vector2[] uv2 = new Vector2[refMesh.uv2.Length * iterations];
            Color[] colors = new Color[refMesh.colors.Length * iterations];
            Color32[] colors32 = new Color32[refMesh.colors32.Length * iterations];
            Matrix4x4[] bindPoses = new Matrix4x4[refMesh.bindposes.Length * iterations];

            // Mesh array properties return copies, so they are read once here rather than for each
            // vertex.
            Vector3[] refVertices = refMesh.vertices;
            Vector3[] refNormals = refMesh.normals;
            Vector2[] refUV = refMesh.uv;
            Vector4[] refTangents = refMesh.tangents;
            Vector2[] refUV2 = refMesh.uv2;
            Vector2[] refUV3 = refMesh.uv2;
            Color[] refColors = refMesh.colors;
            Color32[] refColors32 = refMesh.colors32;
            Matrix4x4[] refBindPoses = refMesh.bindposes;

            // Performane boost: Assume splines are built in a sorted way
            // Abondon calculating splinePos the same way twice if they are the same

            float lastMeshSplineDistValue = float.PositiveInfinity;
            // The cached TF, position and orientation are reused only when consecutive vertices
            // land on exactly the same distance, so vertex order decides how often the cache hits.
            // The infinity start value above makes sure the first vertex is always computed.
            float lastTFValue = 0;
            Vector3 lastSplinePos = Vector3.zero;
            Quaternion lastSplineOrientation = Quaternion.identity;
            int performanceSaved = 0;

            // The outer loop is the copy index i and the inner loop is the reference vertex j.
            // Copy i is shifted i × refLengthZ further along before scaling.
            for (int i = 0; i < iterations; i++)
            {

                for (int j = 0; j < refMesh.vertexCount; j++)
                {
                    Vector3 vertexToSplinePos = refMeshToSplineMatrix.MultiplyPoint(refVertices[j]);

                    // Worked case: refMinZ -1, refLengthZ 2, vertex z 0.5, copy i = 1 and scale
                    // 1.1 give (0.5 + 1 + 2) × 1.1 = 3.85 units past targetStartDist.
                    float deformLength = (vertexToSplinePos.z - refMinZ + i * refLengthZ) * lengthScale;

                    // The x and y distances from the reference centre become the cross-section
                    // offset. The z part is dropped because it has already become the distance
                    // along the spline.
                    Vector3 splineOffset = new Vector3(vertexToSplinePos.x - refCenterX, vertexToSplinePos.y - refCenterY, 0);

                    // optimization: if calculating the same y value, spline point and orientation, abandon recalculating for performance
                    float splinePointTF;
                    Vector3 splinePos;
                    Quaternion splineOrientation;

                    float meshSplineDist = targetStartDist + deformLength;

                    // An exact float comparison, so only identical distances reuse the cached
                    // values.
                    if (meshSplineDist != lastMeshSplineDistValue) {
                        // do full calculation
                        splinePointTF = spline.DistanceToTF(targetStartDist + deformLength);
                        // TF at or below CLAMP_DISTANCE snaps to the first control point, and TF
                        // at or above 0.999 snaps to the last, using their stored position and
                        // rotation instead of interpolating.
                        if (splinePointTF <= CLAMP_DISTANCE) {
                            splinePos = spline.GetControlPointPos(0);
                            splineOrientation = spline.GetControlPointRot(0);
                        } else
                        if (splinePointTF >= 0.999f) {
                            splinePos = spline.GetControlPointPos(spline.ControlPointCount - 1);
                            splineOrientation = spline.GetControlPointRot(spline.ControlPointCount - 1);
                        } else {
                            splinePos = spline.Interpolate(splinePointTF);
                            splineOrientation = spline.GetOrientationFast(splinePointTF);
                        }

                        // record as last calculating
                        lastMeshSplineDistValue = meshSplineDist;
                        lastTFValue = splinePointTF;
                        lastSplinePos = splinePos;
                        lastSplineOrientation = splineOrientation;
                    } else {
                        // use previous calculations
                        splinePointTF = lastTFValue;
                        splinePos = lastSplinePos;
                        splineOrientation = lastSplineOrientation;
                        performanceSaved += 1;
                    }

                    // Copy i fills the block of indices from i × n up to (i + 1) × n, where n is
                    // the reference vertex count. Subtracting splineStartControlPoint makes
                    // vertices relative to the spline start; the new object is later moved there,
                    // so vertices end up on the spline in world space.
                    int vIndex = j + i * refVertices.Length;

                    // create mesh part as spline

                    vertices[vIndex] = splineOrientation * splineOffset + splinePos - splineStartControlPoint;

                    // Grows the running box vertex by vertex; the Bounds built from it after the
                    // loop is set on the mesh.
                    boundMinX = vertices[vIndex].x < boundMinX ? vertices[vIndex].x : boundMinX;
                    boundMinY = vertices[vIndex].y < boundMinY ? vertices[vIndex].y : boundMinY;
                    boundMinZ = vertices[vIndex].z < boundMinZ ? vertices[vIndex].z : boundMinZ;
                    boundMaxX = vertices[vIndex].x > boundMaxX ? vertices[vIndex].x : boundMaxX;
                    boundMaxY = vertices[vIndex].y > boundMaxY ? vertices[vIndex].y : boundMaxY;
                    boundMaxZ = vertices[vIndex].z > boundMaxZ ? vertices[vIndex].z : boundMaxZ;

                    // recreate the arrays that are populated
                    if ((q & 2) != 0)
                    {
                        // Normals are turned by the same spline orientation as the offset, so
                        // shading follows the bend.
                        normals[vIndex] = splineOrientation * refNormals[j];
                    }
                    if ((q & 4) != 0)
                    {
                        uv[vIndex] = refUV[j];
                    }
                    if ((q & 8) != 0)
                    {
                        tangents[vIndex] = refTangents[j];
                    }
                    if ((q & 16) != 0)
                    {
                        uv2[vIndex] = refUV2[j];
                    }
                    if (q > 16)
                    {
                        if ((q & 32) != 0)
                        {
                            uv1[vIndex] = refUV3[j];
                        }
                        if ((q & 64) != 0)
                        {
                            colors[vIndex] = refColors[j];
                        }
                        if ((q & 128) != 0)
                        {
                            colors32[vIndex] = refColors32[j];
                        }
                        // Bind poses are copied only for the first refBindPoses.Length vertex
                        // indices of each copy, into that copy's own block.
                        if ((q & 256) != 0 && j < refBindPoses.Length)
                        {
                            bindPoses[j + i * refBindPoses.Length] = refBindPoses[j];
                        }
                    }
                }
            }

            var mesh = new Mesh();
            // Depends on refMeshFilter being non-null, which holds here because refMesh came from
            // it.
            mesh.name = refMeshFilter.name + ":" + refMesh.name;

            // CREATE THE NEW MESH
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uv;
            mesh.tangents = tangents;
            mesh.uv2 = uv1;
            mesh.uv2 = uv2;
            mesh.colors = colors;
            mesh.colors32 = colors32;
            mesh.bindposes = bindPoses;
            // ignore mesh.boneWeights;
            Vector3 minP = new Vector3(boundMinX, boundMinY, boundMinZ);
            Vector3 maxP = new Vector3(boundMaxX, boundMaxY, boundMaxZ);
            // Bounds takes a centre and a size: the centre is the midpoint of min and max, and the
            // size is max minus min.
            mesh.bounds = new Bounds(((maxP - minP) * 0.5f) + minP, (maxP - minP));

            // Duplicate the triangles to each iteration and correct the triangle indexes
            int originalMeshVertexCount = refVertices.Length;

            // Each submesh's indices are repeated for every copy, shifted by the copy's vertex
            // block. Example: with 100 reference vertices, triangle (0, 1, 2) in copy 1 becomes
            // (100, 101, 102).
            for (int subMeshType = 0; subMeshType < refMesh.subMeshCount; subMeshType++)
            {
                int[] originalMeshIndices = refMesh.GetTriangles(subMeshType);
                int originalMeshTriCount = originalMeshIndices.Length;
                int[] indices = new int[originalMeshTriCount * iterations];

                for (int i = 0; i < iterations; i++)
                {

                    for (int j = 0; j < originalMeshTriCount; j++)
                    {
                        indices[j + i * originalMeshTriCount] = originalMeshIndices[j] +
                            i * originalMeshVertexCount;
                    }
                }

                mesh.SetTriangles(indices, subMeshType);
            }

            // to easy it up and see all lengths (as everything is reference), let's duplicate a MeshFilter to put this information in
            MeshFilter deformedMeshFilter = CreateMeshFilterForMesh(mesh, hideMesh ? null : refMeshRendererRef, refMeshColliderRef);

            // When hideMesh is set, no renderer reference was passed above, so no MeshRenderer is
            // added. The object is named after the renderer if there is one, and otherwise after
            // the filter.
            if (refMeshRendererRef != null)
            {
                deformedMeshFilter.name = refMeshRendererRef.name;
            }
            else
            {
                deformedMeshFilter.name = refMeshFilter.name;
            }

            // Tag and layer are copied so the generated object behaves like the reference in tag
            // and layer lookups.
            deformedMeshFilter.tag = refMeshFilter.gameObject.tag;

            deformedMeshFilter.gameObject.layer = refMeshFilter.gameObject.layer;

            // The parent is set first, and then the world position is set to the spline start,
            // which matches the start-relative vertices.
            deformedMeshFilter.transform.parent = parentMeshesTo;

            deformedMeshFilter.transform.position = splineStartControlPoint;

        }

        // if also duplicating referenced objects do so
        if (refObjs != null)
        {
            // Each reference object is cloned once per copy, using the same distance rule as the
            // mesh vertices but taking its z from its world position.
            foreach (var refObj in refObjs)
            {
                for (int repeat = 0; repeat < iterations; repeat++)
                {
                    // Example: z 3, refMinZ 0, refLengthZ 10, copy 2 and scale 0.9 give (3 + 20) ×
                    // 0.9 = 20.7 units past the section start.
                    float offsetInSplineDistance = (refObj.transform.position.z - refMinZ + repeat * refLengthZ) * lengthScale;
                    // The limit is the whole spline's Length, not the end of the target section.
                    if (offsetInSplineDistance + targetStartDist > spline.Length)
                    {
                        // skip positions beyond the spline
                        continue;
                    }

                    float tf = spline.DistanceToTF(targetStartDist + offsetInSplineDistance);

                    Vector3 positionOffset = new Vector3(refObj.transform.position.x - refCenterX, refObj.transform.position.y - refCenterY, 0);
                    // The clamped helpers place clones in world space directly; unlike mesh
                    // vertices, they are not made relative to the spline start.
                    Vector3 splineControlPos = Interpolate(spline, tf);
                    Quaternion splineControlOrientation = GetOrientationFast(spline, tf);

                    var newObject = Instantiate(refObj).transform;

                    newObject.position = (splineControlOrientation * positionOffset + splineControlPos);
                    // The clone keeps its own rotation, turned by the spline orientation at its
                    // point.
                    newObject.rotation = splineControlOrientation * newObject.rotation;

                    // Setting Transform.parent keeps the world pose assigned just above.
                    newObject.parent = parentObjectsTo;
                }
            }
        }
	}

    /// <summary>
    /// First makes the subject's control point count equal the guide's by deleting from the end or
    /// appending. It then puts each point at an evenly spaced TF within the guide section, pushed
    /// sideways by offset in the guide's local x/y. Example with 5 points, start 0.2 and length
    /// 0.4: TF values are 0.2, 0.3, 0.4, 0.5 and 0.6.
    /// </summary>
    public static void DeformSplineEqualPoints(ICurvyBaked guide, CurvySpline subject, Vector2 offset, float guideStartTf = 0f, float guideTfLength = 1f, bool refreshSubject = true)
    {
        // set controlpoint 0 to be 1st spline controlpoints 0
        if (guide.ControlPointCount > 0) {
            // The subject's own transform takes the guide's first control point pose; this is
            // skipped when the guide has no points.
            subject.Transform.position = guide.GetControlPointPos(0);
            subject.Transform.rotation = guide.GetControlPointRot(0);
        }
        while (subject.ControlPointCount > guide.ControlPointCount) {
            subject.Delete(subject.GetLastControlPoint(), false);
        }
        while (subject.ControlPointCount < guide.ControlPointCount) {
            subject.Add(null, false);
        }

        for (int i = 0; i < subject.ControlPointCount; i++) {

            float t = (float)i / (float)(subject.ControlPointCount - 1);
            float tf = guideStartTf + guideTfLength * t;

            Vector3 p = Interpolate(guide, tf);
            Quaternion o = GetOrientationFast(guide, tf);

            var cp = subject.ControlPoints[i];
            // The offset is rotated by the guide orientation, so it stays perpendicular to the
            // path as it bends.
            cp.Transform.position = p + o * new Vector3(offset.x, offset.y, 0f);
            cp.Transform.rotation = o;
        }

        if (refreshSubject) {
            subject.RefreshImmediately();
        }
    }        

    /// <summary>
    /// Same even spacing as DeformSplineEqualPoints, but the subject keeps its own control point
    /// count and its own transform.
    /// </summary>
    public static void DeformSplineToSpline(ICurvyBaked guide, CurvySpline subject, Vector2 offset, float guideStartTf = 0f, float guideTfLength = 1f, bool refreshSubject = true)
    {
        for (int i = 0; i < subject.ControlPointCount; i++) {

            float t = (float)i / (float)(subject.ControlPointCount - 1);
            float tf = guideStartTf + guideTfLength * t;

            Vector3 p = Interpolate(guide, tf);
            Quaternion o = GetOrientationFast(guide, tf);

            var t2 = subject.ControlPoints[i].transform;
            t2.position = p + o * new Vector3(offset.x, offset.y, 0f);
            t2.rotation = o;
        }

        if (refreshSubject) {
            subject.RefreshImmediately();
        }
    }


    /// <summary>
    /// Builds a new baked spline with the reference's control point count instead of editing one. A
    /// granularityOveride of -1 means the reference's granularity is used.
    /// </summary>
    public static ICurvyBaked DeformSplineToSpline(ICurvyBaked guide, ICurvyBaked reference, Vector2 offset, float guideStartTf = 0f, float guideTfLength = 1f, int granularityOveride = -1)
    {
        var positions = new Vector3[reference.ControlPointCount];
        var orientations = new Quaternion[reference.ControlPointCount];

        for (int i = 0; i < reference.ControlPointCount; i++) {

            float t = (float)i / (float)(reference.ControlPointCount - 1);
            float tf = guideStartTf + guideTfLength * t;

            Vector3 p = Interpolate(guide, tf);
            Quaternion o = GetOrientationFast(guide, tf);

            positions[i] = p + o * new Vector3(offset.x, offset.y, 0f);
            orientations[i] = o;
        }

        if (granularityOveride == -1) {
            return CurvyBakedFactory.Create(positions, orientations, reference.Granularity);
        } else {
            return CurvyBakedFactory.Create(positions, orientations, granularityOveride);
        }
    }

    /// <summary>
    /// Like the overload above, but the caller gives the point count and granularity directly.
    /// </summary>
    public static ICurvyBaked DeformSplineToSpline(ICurvyBaked guide, int controlPoints, int granularity, Vector2 offset, float guideStartTf = 0f, float guideTfLength = 1f)
    {
        var positions = new Vector3[controlPoints];
        var orientations = new Quaternion[controlPoints];

        for (int i = 0; i < controlPoints; i++) {

            float t = (float)i / (float)(controlPoints - 1);
            float tf = guideStartTf + guideTfLength * t;

            Vector3 p = Interpolate(guide, tf);
            Quaternion o = GetOrientationFast(guide, tf);

            positions[i] = p + o * new Vector3(offset.x, offset.y, 0f);
            orientations[i] = o;
        }

        return CurvyBakedFactory.Create(positions, orientations, granularity);
    }

    /// <summary>
    /// Samples the whole guide from TF 0 to 1, one point per guide control point. A granularity of
    /// -1 keeps the guide's own granularity.
    /// </summary>
    public static ICurvyBaked DeformSplineToSpline(ICurvyBaked guide, Vector2 offset, int granularity = -1)
    {
        var positions = new Vector3[guide.ControlPointCount];
        var orientations = new Quaternion[guide.ControlPointCount];

        for (int i = 0; i < guide.ControlPointCount; i++) {

            float t = (float)i / (float)(guide.ControlPointCount - 1);

            Vector3 p = Interpolate(guide, t);
            Quaternion o = GetOrientationFast(guide, t);

            positions[i] = p + o * new Vector3(offset.x, offset.y, 0f);
            orientations[i] = o;
        }

        return CurvyBakedFactory.Create(positions, orientations, granularity == -1 ? guide.Granularity : granularity);
    }

    /// <summary>
    /// Unlike the even-spacing overloads, each subject point keeps its own relative TF taken from
    /// LocalFToTF(0), and the last point is fixed at 1. Its spacing along the guide therefore
    /// follows the subject's current layout.
    /// </summary>
    public static void DeformSplineToSpline(CurvySpline guide, CurvySpline subject, Vector2 offset, float guideStartTf = 0f, float guideTfLength = 1f, bool refreshSubject = true)
    {
        var positions = new Vector3[subject.ControlPointCount];
        var orientations = new Quaternion[subject.ControlPointCount];

        for (int i = 0; i < subject.ControlPointCount; i++) {

            var cp = subject.ControlPoints[i];

            float ttfValue;

            if (cp != subject.GetLastControlPoint())
            {
                // curvy spline specific data field
                ttfValue = cp.LocalFToTF(0f);
            }
            else
            {
                ttfValue = 1f;
            }

            float tf = guideStartTf + guideTfLength * ttfValue;

            Vector3 p = Interpolate(guide, tf);
            Quaternion o = GetOrientationFast(guide, tf);

            positions[i] = p + o * new Vector3(offset.x, offset.y, 0);
            orientations[i] = o;
        }          

        // set deferred
        for (int i = 0; i < subject.ControlPointCount; i++) {

            subject.ControlPoints[i].transform.position = positions[i];
            subject.ControlPoints[i].transform.rotation = orientations[i];
        }

        if (refreshSubject) {
            subject.RefreshImmediately();
        }
    }

    

    // copy-pasted from (did a few small changes only):
    // http://answers.unity3d.com/questions/17468/split-meshes-based-on-submeshes-and-or-material-id.html

    public T[] CopyArraySelection<T>(T[] source, int[] indices)
    {
        // A null source gives null and an empty source gives an empty array, so a missing
        // attribute stays missing. Otherwise the result gathers source[indices[i]]; for example,
        // source [a, b, c] with indices [2, 0, 2] gives [c, a, c].
        if (source == null)
        {
            return null;
        }

        if (source.Length == 0)
        {
            return new T[0];
        }

        T[] result = new T[indices.Length];
        for (int i = 0; i < indices.Length; i++)
        {
            result[i] = source[indices[i]];
        }

        return result;
    }

    /// <summary>
    /// Gives every index of the submesh its own vertex, so vertices are no longer shared.
    /// newVertMap stores, for each old index, the last new slot that used it. Example: indices [5,
    /// 6, 5] give vertices [v5, v6, v5], map[5] = 2 and map[6] = 1, so a triangle (5, 6, 5) becomes
    /// (2, 1, 2).
    /// </summary>
    public Mesh ExtractSubMesh(Mesh source, int subMesh)
    {
        int[] subTri = source.GetIndices(subMesh);
        int[] newTri = new int[subTri.Length];

        Vector3[] newVert = new Vector3[subTri.Length];
        int[] newVertMap = new int[source.vertexCount];

        Vector3 minP = Vector3.zero, maxP = Vector3.zero;
        for (int i = 0; i < newVert.Length; i++)
        {
            newVert[i] = source.vertices[subTri[i]];
            newVertMap[subTri[i]] = i;

            // Unlike DeformMesh, the box is seeded with the first vertex, so it does not have to
            // include the origin.
            if (i == 0)
            {
                minP = maxP = newVert[i];
            }
            else
            {
                minP = Vector3.Min(minP, newVert[i]);
                maxP = Vector3.Max(maxP, newVert[i]);
            }

            newTri[i] = i;
        }


        // this might not be completely right... for materials refering to multiple submeshes?
        int[] originalTriangleList = source.GetTriangles(subMesh);
        for (int i = 0; i < originalTriangleList.Length; ++i)
        {
            originalTriangleList[i] = newVertMap[originalTriangleList[i]];
        }

        Mesh m = new Mesh();
        m.bounds = new Bounds(((maxP - minP) * 0.5f) + minP, (maxP - minP));
        m.vertices = newVert;
        m.SetIndices(newTri, source.GetTopology(subMesh), 0);
        // SetTriangles on submesh 0 replaces the identity indices set just above, so the remapped
        // triangle list is what the mesh keeps.
        m.SetTriangles(originalTriangleList, 0);
        m.boneWeights = CopyArraySelection<BoneWeight>(source.boneWeights, subTri);
        m.colors = CopyArraySelection<Color>(source.colors, subTri);
        m.colors32 = CopyArraySelection<Color32>(source.colors32, subTri);
        m.normals = CopyArraySelection<Vector3>(source.normals, subTri);
        m.tangents = CopyArraySelection<Vector4>(source.tangents, subTri);
        m.uv = CopyArraySelection<Vector2>(source.uv, subTri);
        m.uv2 = CopyArraySelection<Vector2>(source.uv2, subTri);
        m.uv2 = CopyArraySelection<Vector2>(source.uv2, subTri);

        // probably not right, no idea: uses all bindposes always
        m.bindposes = new Matrix4x4[source.bindposes.Length];
        source.bindposes.CopyTo(m.bindposes, 0);

        return m;
    }

    /// <summary>
    /// TF at or below this value is treated as the spline start. Most upper checks use the literal
    /// 0.999 instead; DeformMeshSimple uses 1 minus its clampDistance parameter.
    /// </summary>
    const float CLAMP_DISTANCE = 0.001f;

    // the object that was passed in should be referenced for things to work correctly in the editor (as if it's only appended to a list, things break later)
    public static MeshFilter CreateMeshFilterForMesh(Mesh m, MeshRenderer rendererRef, Collider colliderRef)
    {
        // Creates a new GameObject that holds the mesh. A MeshCollider is added only when the
        // collider reference is a MeshCollider, copying its trigger, convex and
        // smoothSphereCollisions settings. A MeshRenderer is added only when a renderer reference
        // is given, copying its shadow, light probe and material settings.
        var go = new GameObject();

        var mf = go.AddComponent<MeshFilter>();

        // The object is switched off while the mesh is assigned, then returned to its previous
        // active state.
        var wasActive = mf.gameObject.activeSelf;
        mf.gameObject.SetActive(false);
        mf.mesh = m;
        mf.gameObject.SetActive(wasActive);

        // The generated mesh is also recorded on a MeshDestroyer component attached to the same
        // object.
        var mh = go.AddComponent<MeshDestroyer>();
        mh.meshToDestroy = m;

        if (colliderRef != null)
        {
            if (colliderRef is MeshCollider)
            {
                var mcr = (MeshCollider)colliderRef;
                var mc = go.AddComponent<MeshCollider>();
                mc.isTrigger = mcr.isTrigger;
                mc.convex = mcr.convex;
                mc.smoothSphereCollisions = mcr.smoothSphereCollisions;
            }
        }

        if (rendererRef != null)
        {
            var mr = go.AddComponent<MeshRenderer>();
            mr.castShadows = rendererRef.castShadows;
            mr.receiveShadows = rendererRef.receiveShadows;
            mr.useLightProbes = rendererRef.useLightProbes;
            mr.sharedMaterials = rendererRef.sharedMaterials;
        }

        return mf;
    }

    /// <summary>
    /// Snaps to the first control point's transform position or the last one's Position near the
    /// ends, and interpolates otherwise.
    /// </summary>
    public static Vector3 Interpolate(CurvySpline spline, float tf)
    {
        if (tf <= CLAMP_DISTANCE)
        {
            return spline.GetFirstControlPoint().transform.position;
        }
        else
        if (tf >= 0.999f)
        {
            return spline.GetLastControlPoint().Position;
        }
        else
        {
            return spline.Interpolate(tf);
        }
    }

    /// <summary>
    /// Same clamping for baked splines, using their stored first and last control point positions.
    /// </summary>
    public static Vector3 Interpolate(ICurvyBaked spline, float tf)
    {
        if (tf <= CLAMP_DISTANCE)
        {
            return spline.GetFirstControlPointPos();
        }
        else
        if (tf >= 0.999f)
        {
            return spline.GetLastControlPointPos();
        }
        else
        {
            return spline.Interpolate(tf);
        }
    }

    /// <summary>
    /// Returns the first or last control point's rotation near the ends, and the spline's fast
    /// orientation in between.
    /// </summary>
    public static Quaternion GetOrientationFast(CurvySpline spline, float tf)
    {
        if (tf <= CLAMP_DISTANCE)
        {
            return spline.GetFirstControlPoint().transform.rotation;
        }
        else
        if (tf >= 0.999f)
        {
            return spline.GetLastControlPoint().transform.rotation;
        }
        else
        {
            return spline.GetOrientationFast(tf);
        }
    }

    /// <summary>
    /// Baked-spline version of the clamped orientation lookup.
    /// </summary>
    public static Quaternion GetOrientationFast(ICurvyBaked spline, float tf)
    {
        if (tf <= CLAMP_DISTANCE)
        {
            return spline.GetFirstControlPointRot();
        }
        else
        if (tf >= 0.999f)
        {
            return spline.GetLastControlPointRot();
        }
        else
        {
            return spline.GetOrientationFast(tf);
        }
    }

    /// <summary>
    /// Places one copy with no repetition. Each vertex's z after meshToSpline, times splineScale,
    /// is its distance past splineStartTf, and its x/y is used as the offset directly with no
    /// centre subtraction. Example: scale 2 and z 3 place the vertex 6 units along. The result is
    /// shifted by -meshCenter and returned without a GameObject.
    /// </summary>
    public static Mesh DeformMeshSimple(Mesh refMesh, Matrix4x4 meshToSpline, ICurvyBaked spline, float splineStartTf, float splineScale, Vector3 meshCenter, float clampDistance = CLAMP_DISTANCE)
    {
        float targetStartDist = spline.TFToDistance(splineStartTf);

        // Fixed at one copy, so the loops and index arithmetic below reduce to a single pass.
        int iterations = 1;

        float boundMinX = 0.0f;
        float boundMinY = 0.0f;
        float boundMinZ = 0.0f;
        float boundMaxX = 0.0f;
        float boundMaxY = 0.0f;
        float boundMaxZ = 0.0f;

        // use q as flags
        int q = 0;
        q |= (refMesh.normals.Length != 0 ? 2 : 0);
        q |= (refMesh.uv.Length != 0 ? 4 : 0);
        q |= (refMesh.uv2.Length != 0 ? 16 : 0);
        q |= (refMesh.uv2.Length != 0 ? 32 : 0);
        q |= (refMesh.tangents.Length != 0 ? 8 : 0);
        q |= (refMesh.colors.Length != 0 ? 64 : 0);
        q |= (refMesh.colors32.Length != 0 ? 128 : 0);
        q |= (refMesh.bindposes.Length != 0 ? 256 : 0);

        Vector3[] vertices = new Vector3[refMesh.vertexCount * iterations];
        Vector3[] normals = new Vector3[refMesh.normals.Length * iterations];
        Vector2[] uv = new Vector2[refMesh.uv.Length * iterations];
        Vector4[] tangents = new Vector4[refMesh.tangents.Length * iterations];
        Vector2[] uv1 = new Vector2[refMesh.uv2.Length * iterations];
        Vector2[] uv2 = new Vector2[refMesh.uv2.Length * iterations];
        Color[] colors = new Color[refMesh.colors.Length * iterations];
        Color32[] colors32 = new Color32[refMesh.colors32.Length * iterations];
        Matrix4x4[] bindPoses = new Matrix4x4[refMesh.bindposes.Length * iterations];

        Vector3[] refVertices = refMesh.vertices;
        Vector3[] refNormals = refMesh.normals;
        Vector2[] refUV = refMesh.uv;
        Vector4[] refTangents = refMesh.tangents;
        Vector2[] refUV2 = refMesh.uv2;
        Vector2[] refUV3 = refMesh.uv2;
        Color[] refColors = refMesh.colors;
        Color32[] refColors32 = refMesh.colors32;
        Matrix4x4[] refBindPoses = refMesh.bindposes;

        // Performane boost: Assume splines are built in a sorted way
        // Abondon calculating splinePos the same way twice if they are the same

        float lastMeshSplineDistValue = float.PositiveInfinity;
        float lastTFValue = 0;
        Vector3 lastSplinePos = Vector3.zero;
        Quaternion lastSplineOrientation = Quaternion.identity;
        int performanceSaved = 0;

        for (int i = 0; i < iterations; i++)
        {

            for (int j = 0; j < refMesh.vertexCount; j++)
            {
                Vector3 mPos = meshToSpline.MultiplyPoint(refVertices[j]);

                // Only a scale is applied here; meshToSpline must already put the mesh's start at
                // z = 0 and its centre at x/y = 0.
                float deformLength = (mPos.z) * splineScale;

                Vector3 splineOffset = new Vector3(mPos.x, mPos.y, 0);

                // optimization: if calculating the same y value, spline point and orientation, abandon recalculating for performance
                float splinePointTF;
                Vector3 splinePos;
                Quaternion splineOrientation;

                float meshSplineDist = targetStartDist + deformLength;

                if (meshSplineDist != lastMeshSplineDistValue) {
                    // do full calculation
                    splinePointTF = spline.DistanceToTF(targetStartDist + deformLength);
                    // Both ends use the same clampDistance margin, so the default snaps below
                    // 0.001 and above 0.999.
                    if (splinePointTF <= 0f + clampDistance) {
                        splinePos = spline.GetControlPointPos(0);
                        splineOrientation = spline.GetControlPointRot(0);
                    }
                    else
                    if (splinePointTF >= 1f - clampDistance) {
                        splinePos = spline.GetControlPointPos(spline.ControlPointCount - 1);
                        splineOrientation = spline.GetControlPointRot(spline.ControlPointCount - 1);
                    }
                    else {
                        splinePos = spline.InterpolateFast(splinePointTF);
                        splineOrientation = spline.GetOrientationFast(splinePointTF);
                    }

                    // record as last calculating
                    lastMeshSplineDistValue = meshSplineDist;
                    lastTFValue = splinePointTF;
                    lastSplinePos = splinePos;
                    lastSplineOrientation = splineOrientation;
                }
                else
                {
                    // use previous calculations
                    splinePointTF = lastTFValue;
                    splinePos = lastSplinePos;
                    splineOrientation = lastSplineOrientation;
                    performanceSaved += 1;
                }

                // With one copy, i is always 0, so vIndex is simply j.
                int vIndex = j + i * vertices.Length;

                // create mesh part as spline

                vertices[vIndex] = splineOrientation * splineOffset + splinePos - meshCenter;

                // As in DeformMesh, the box starts at zero, so it always includes the origin after
                // the meshCenter shift.
                boundMinX = vertices[vIndex].x < boundMinX ? vertices[vIndex].x : boundMinX;
                boundMinY = vertices[vIndex].y < boundMinY ? vertices[vIndex].y : boundMinY;
                boundMinZ = vertices[vIndex].z < boundMinZ ? vertices[vIndex].z : boundMinZ;
                boundMaxX = vertices[vIndex].x > boundMaxX ? vertices[vIndex].x : boundMaxX;
                boundMaxY = vertices[vIndex].y > boundMaxY ? vertices[vIndex].y : boundMaxY;
                boundMaxZ = vertices[vIndex].z > boundMaxZ ? vertices[vIndex].z : boundMaxZ;


                // recreate the arrays that are populated
                if ((q & 2) != 0)
                {
                    normals[vIndex] = splineOrientation * refNormals[j];
                }
                if ((q & 4) != 0)
                {
                    uv[vIndex] = refUV[j];
                }
                if ((q & 8) != 0)
                {
                    tangents[vIndex] = refTangents[j];
                }
                if ((q & 16) != 0)
                {
                    uv2[vIndex] = refUV2[j];
                }
                if (q > 16)
                {
                    if ((q & 32) != 0)
                    {
                        uv1[vIndex] = refUV3[j];
                    }
                    if ((q & 64) != 0)
                    {
                        colors[vIndex] = refColors[j];
                    }
                    if ((q & 128) != 0)
                    {
                        colors32[vIndex] = refColors32[j];
                    }
                    if ((q & 256) != 0 && j < refBindPoses.Length)
                    {
                        bindPoses[j + i * refBindPoses.Length] = refBindPoses[j];
                    }
                }
            }
        }

        var mesh = new Mesh();
        mesh.name = refMesh.name;

        // CREATE THE NEW MESH
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uv;
        mesh.tangents = tangents;
        mesh.uv2 = uv1;
        mesh.uv2 = uv2;
        mesh.colors = colors;
        mesh.colors32 = colors32;
        mesh.bindposes = bindPoses;
        // ignore mesh.boneWeights;
        Vector3 minP = new Vector3(boundMinX, boundMinY, boundMinZ);
        Vector3 maxP = new Vector3(boundMaxX, boundMaxY, boundMaxZ);
        mesh.bounds = new Bounds(((maxP - minP) * 0.5f) + minP, (maxP - minP));

        // Duplicate the triangles to each iteration and correct the triangle indexes
        int originalMeshVertexCount = vertices.Length / iterations;

        // With one copy, each submesh's triangle indices are written unchanged.
        for (int subMeshType = 0; subMeshType < refMesh.subMeshCount; subMeshType++)
        {
            int[] originalMeshIndices = refMesh.GetTriangles(subMeshType);
            int originalMeshTriCount = originalMeshIndices.Length;
            int[] indices = new int[originalMeshTriCount * iterations];

            for (int i = 0; i < iterations; i++)
            {

                for (int j = 0; j < originalMeshTriCount; j++)
                {
                    indices[j + i * originalMeshTriCount] = originalMeshIndices[j] +
                        i * originalMeshVertexCount;
                }
            }

            mesh.SetTriangles(indices, subMeshType);
        }

        // The mesh is not attached to any object; the caller owns it and must assign it or destroy
        // it.
        return mesh;

    }
}

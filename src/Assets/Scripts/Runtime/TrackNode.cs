/*
 * Wraps one track piece in a tree of connected pieces. It puts the piece under this node and
 * builds it, precomputes the offsets and lengths between its input and output connections, and
 * owns one layer manager per LayerMgrId. Range updates and view destruction always start at the
 * root: FindRoot turns a distance measured to this node into a distance to the root by adding
 * ancestor lengths, then the walk goes down through the children, subtracting each node's
 * approximate length. Initialise must run before AddTrackLayers and before any query, because it
 * creates childNodes, the layer managers and the baked connection tables. The search helpers walk
 * the tree using IEvaluator predicates.
 */
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

public class TrackNode : MonoBehaviour
{

    /// <summary>
    /// Sizes layerMgrs and bounds every layer loop. Bit i of a LayerMgrFlags mask is tested against
    /// layerMgrs[i], so this must equal the number of LayerMgrId values.
    /// </summary>
    public const int kLayerIdMax = 4;
    public enum LayerMgrId
    {
        BaseMesh = 0,
        Decoration = 1,
        LaneItem = 2,
        BoostLayer = 3,
    }

    [System.FlagsAttribute]
    public enum LayerMgrFlags
    {
        /// <summary>
        /// Each flag is 1 shifted by its matching id, e.g. LaneItem = 1 &lt;&lt; 2 = 4, so the
        /// loops' 1 &lt;&lt; i tests line up with layerMgrs indices.
        /// </summary>
        BaseMesh = 1 << (int)LayerMgrId.BaseMesh,
        Decoration = 1 << (int)LayerMgrId.Decoration,
        LaneItem = 1 << (int)LayerMgrId.LaneItem,
        BoostLayer = 1 << (int)LayerMgrId.BoostLayer,
        /// <summary>
        /// Sets bits 0 to 14. The loops only test bits below kLayerIdMax, so the extra bits have no
        /// effect.
        /// </summary>
        All = 0x7FFF,
    }
    /// <summary>
    /// Indexed by LayerMgrId; every entry stays null until Initialise fills it.
    /// </summary>
    TrackNodeLayerMgr[] layerMgrs = new TrackNodeLayerMgr[kLayerIdMax];

    public TrackBuilder parentBuilder;
    public TrackNodePool parentPool;
    public TrackNode parentNode;
    /// <summary>
    /// One slot per output connection of the track. A null slot is a free output, which is what
    /// EvaluateHasEmptyOutputs and FindTips look for.
    /// </summary>
    public TrackNode[] childNodes;
    public TrackBase trackInstance;
    public float speed;
    /// <summary>
    /// Indexed [input][output] and filled by BakeConnectionDeltas.
    /// </summary>
    float[][] connectionLengths;
    [HideInInspector, SerializeField]
    Quaternion[][] connectionDeltaRotations;
    [HideInInspector, SerializeField]
    Vector3[][] connectionDeltaPositions;
    [SerializeField]
    ResourceMan.Context _themeContext = null;
    public ResourceMan.Context themeContext
    {
        get { return _themeContext; }
        private set { _themeContext = value; }      
    }
    public bool isDynamicTrack;
    public string trackPrefabPath
    {
        // Reads through parentPool, so parentPool must already be set, normally by Initialise.
        get { return parentPool.trackPrefabInfo.trackPrefabPath; }
    }

    public void Initialise(TrackBuilder pParentBuilder, TrackNodePool pParentPool, TrackBase pInstance)
    {
        parentBuilder = pParentBuilder;
        parentPool = pParentPool;
        trackInstance = pInstance;
        // The array is sized to the track's output count, so output ids map one to one onto child
        // slots.
        childNodes = new TrackNode[pInstance.outputConnections.Count];
        isDynamicTrack = pInstance is DynamicTrack;

        // Places the track under this node with an identity local transform, so it starts at the
        // node's origin before any ConnectChild move.
        trackInstance.transform.parent = transform;
        trackInstance.transform.localPosition = Vector3.zero;
        trackInstance.transform.localScale = Vector3.one;
        trackInstance.transform.localRotation = Quaternion.identity;
        trackInstance.parentNode = this;
        // Any existing instance is destroyed first, so BuildInstance never builds on top of an
        // earlier one.
        if (trackInstance.HasInstance())
        {
            trackInstance.DestroyInstance();
        }
        trackInstance.BuildInstance();
        trackInstance.SetSplineAutoRefresh(false);

        // Baked after the instance is built and placed, so the deltas use the connection poses the
        // track has at this point.
        BakeConnectionDeltas();


        // create layer mgrs
        for (int i = 0; i < layerMgrs.Length; i++)
        {
            // Each manager gets a new child GameObject named after its layer, e.g.
            // "LayerMgr:BaseMesh", placed at the node origin with no rotation.
            layerMgrs[i] = new GameObject("LayerMgr:" + ((LayerMgrId)i).ToString()).AddComponent<TrackNodeLayerMgr>();
            layerMgrs[i].transform.parent = transform;
            layerMgrs[i].transform.localPosition = Vector3.zero;
            layerMgrs[i].transform.localRotation = Quaternion.identity;
            layerMgrs[i].parentNode = this;
        }
    }
    /// <summary>
    /// Stores speed and theme context, then gives each non-null meta to its layer's manager
    /// together with its config index (-1 by default). A null meta leaves that manager untouched.
    /// </summary>
    public void AddTrackLayers(
        float pSpeed, Context pThemeContext,
        TrackLayerMeta pLaneItemMeta,
        TrackLayerMeta pBaseMeshMeta,
        TrackLayerMeta pBoostLayerMeta = null,
        TrackLayerMeta pDecorationMeta = null,
        int pLaneItemConfigIdx = -1,
        int pBaseMeshConfigIdx = -1,
        int pDecorationConfigIdx = -1,
        int pBoostLayerConfigIdx = -1
    )
    {
        speed = pSpeed;
        themeContext = pThemeContext;
        if (pLaneItemMeta != null)
        {
            layerMgrs[(int)LayerMgrId.LaneItem].SetLayer(pLaneItemMeta, pThemeContext, pLaneItemConfigIdx);
        }
        if (pBaseMeshMeta != null)
        {
            layerMgrs[(int)LayerMgrId.BaseMesh].SetLayer(pBaseMeshMeta, pThemeContext, pBaseMeshConfigIdx);
        }
        if (pDecorationMeta != null)
        {
            layerMgrs[(int)LayerMgrId.Decoration].SetLayer(pDecorationMeta, pThemeContext, pDecorationConfigIdx);
        }
        if (pBoostLayerMeta != null)
        {
            layerMgrs[(int)LayerMgrId.BoostLayer].SetLayer(pBoostLayerMeta, pThemeContext, pBoostLayerConfigIdx);
        }
    }

    /// <summary>
    /// The id is cast straight to an index, so only the LayerMgrId values below kLayerIdMax are
    /// valid.
    /// </summary>
    public TrackNodeLayerMgr GetLayerMgr(LayerMgrId id)
    {
        return layerMgrs[(int)id];
    }
    public void OnTrackTakenFromPool()
    {
    }
    /// <summary>
    /// Clears every layer manager. The null check covers a node whose managers were never created.
    /// </summary>
    public void OnTrackReturnToToPool()
    {
        for (int i = 0; i < layerMgrs.Length; i++)
        {
            if (layerMgrs[i] != null)
            {
                layerMgrs[i].ClearLayer();
            }
        }
    }
    public void ReturnAllViewObjects(LayerMgrFlags pLayers)
    {
        for (int i = 0; i < layerMgrs.Length; i++)
        {
            int layerFlag = 1 << i;
            // Example: pLayers = BaseMesh | LaneItem = 5; at i = 2 the flag is 4, and 5 & 4 == 4,
            // so LaneItem returns its views. Layers without a meta are skipped.
            if (((int)pLayers & layerFlag) == layerFlag && layerMgrs[i].layerMeta != null)
            {
                layerMgrs[i].ReturnAllViewObjects();
            }
        }
    }
    public void UpdateViewAssetsInRange(float pMiderelDistanceToThisTrack, float pObjectRangeAhead, float pObjectRangeBehind, float pAssetRangeAhead, float pAssetRangeBehind, TrackLayer.RangeType pRangeType, LayerMgrFlags pUpdateLayers)
    {
        // A negative distance means the track is ahead. The node is out of range when its start
        // lies more than pObjectRangeAhead ahead, or when its end (distance minus length) lies
        // more than pObjectRangeBehind behind. Example: length 20, behind range 30, distance 55
        // gives 35 > 30, so all views are returned.
        if (pMiderelDistanceToThisTrack < -pObjectRangeAhead || (pMiderelDistanceToThisTrack - GetApproxLength()) > pObjectRangeBehind)
        {
            ReturnAllViewObjects(pUpdateLayers);
        }
        else
        {
            int count = layerMgrs.Length;                            
            // The theme context stays active only while this node's layers update. Every push is
            // matched by the pop below.
            parentBuilder.layerAssetPools.PushThemeContext(themeContext);
            for (int i = 0; i < count; i++)
            {
                int layerFlag = 1 << i;
                if (((int)pUpdateLayers & layerFlag) == layerFlag && layerMgrs[i].layerMeta != null)
                {
                    layerMgrs[i].UpdateViewAssetsInRange(parentBuilder.layerAssetPools, pMiderelDistanceToThisTrack, pObjectRangeAhead, pObjectRangeBehind, pAssetRangeAhead, pAssetRangeBehind, pRangeType);
                }
            }
            parentBuilder.layerAssetPools.PopThemeContext();
        }
    }

    private void UpdateDownTree(float pMiderelDistanceToThisTrack, float pObjectRangeAhead, float pObjectRangeBehind, float pAssetRangeAhead, float pAssetRangeBehind, TrackLayer.RangeType pRangeType, LayerMgrFlags pUpdateLayers)
    {
        UpdateViewAssetsInRange(pMiderelDistanceToThisTrack, pObjectRangeAhead, pObjectRangeBehind, pAssetRangeAhead, pAssetRangeBehind, pRangeType, pUpdateLayers);

        // Children begin where this node ends, so each branch receives this node's distance minus
        // its length, e.g. 10 - 20 = -10.
        float distToNext = pMiderelDistanceToThisTrack - GetApproxLength();
        for (int i = 0; i < childNodes.Length; i++)
        {
            if (childNodes[i])
            {
                childNodes[i].UpdateDownTree(distToNext, pObjectRangeAhead, pObjectRangeBehind, pAssetRangeAhead, pAssetRangeBehind, pRangeType, pUpdateLayers);
            }
        }
    }

    public void UpdateNodeTree(float pMiderelDistanceToThisTrack, float pObjectRangeAhead, float pObjectRangeBehind, float pAssetRangeAhead, float pAssetRangeBehind, TrackLayer.RangeType pRangeType = TrackLayer.RangeType.Partial, LayerMgrFlags pUpdateLayers = LayerMgrFlags.All)
    {
        float miderelDistanceToRoot;
        // The asset ranges are clamped to the object ranges, e.g. an asset range ahead of 80 with
        // an object range ahead of 50 becomes 50. Because the walk starts at the root, the whole
        // tree updates, not only this node's subtree.
        FindRoot(pMiderelDistanceToThisTrack, out miderelDistanceToRoot).UpdateDownTree(miderelDistanceToRoot, pObjectRangeAhead, pObjectRangeBehind, Mathf.Min(pAssetRangeAhead, pObjectRangeAhead), Mathf.Min(pAssetRangeBehind, pObjectRangeBehind), pRangeType, pUpdateLayers);
    }

    private void DestroyViewsInRange(float pTrackToMiderelDistance, float pDestroyDistanceAhead, float pDestroyDistanceBehind, TrackLayer.RangeType pRangeType, LayerMgrFlags pLayers, TrackNodeLayerMgr.DestroyType pDestroyType)
    {
        for (int i = 0; i < layerMgrs.Length; i++)
        {
            LayerMgrFlags layerFlag = (LayerMgrFlags)(1 << i);
            // Same bit test as ReturnAllViewObjects, done on typed flags.
            if ((pLayers & layerFlag) == layerFlag && layerMgrs[i].layerMeta != null)
            {
                layerMgrs[i].DestroyViewsInRange(pTrackToMiderelDistance, pDestroyDistanceAhead, pDestroyDistanceBehind, pRangeType, pDestroyType);
            }
        }
    }
    private void DestroyViewsInRangeDownTree(float pTrackToMiderelDistance, float pDestroyDistanceAhead, float pDestroyDistanceBehind, TrackLayer.RangeType pRangeType, LayerMgrFlags pLayers, TrackNodeLayerMgr.DestroyType pDestroyType)
    {
        DestroyViewsInRange(pTrackToMiderelDistance, pDestroyDistanceAhead, pDestroyDistanceBehind, pRangeType, pLayers, pDestroyType);

        // Children start where this node ends, as in UpdateDownTree.
        float distToNext = pTrackToMiderelDistance - GetApproxLength();
        for (int i = 0; i < childNodes.Length; i++)
        {
            if (childNodes[i])
            {
                childNodes[i].DestroyViewsInRangeDownTree(distToNext, pDestroyDistanceAhead, pDestroyDistanceBehind, pRangeType, pLayers, pDestroyType);
            }
        }
    }
    public void DestroyViewsInRangeFromTreeRoot(float pTrackToMiderelDistance, float pDestroyDistanceAhead, float pDestroyDistanceBehind, TrackLayer.RangeType pRangeType, LayerMgrFlags pLayers, TrackNodeLayerMgr.DestroyType pDestroyType)
    {            
        float miderelDistanceToRoot;
        // Starts from the root like UpdateNodeTree, but passes the destroy distances through
        // without clamping.
        FindRoot(pTrackToMiderelDistance, out miderelDistanceToRoot).DestroyViewsInRangeDownTree(miderelDistanceToRoot, pDestroyDistanceAhead, pDestroyDistanceBehind, pRangeType, pLayers, pDestroyType);
    }

    /// <summary>
    /// Returns a 0..1 position along the track. A dynamic track uses the parameter of the nearest
    /// point on the cached first alignment spline. A static track uses local z against its bounds,
    /// e.g. bounds min z -5, size 20, local z 5 gives (5 + 5) / 20 = 0.5.
    /// </summary>
    public float GetApproximateTravelInTrack(Vector3 pPos)
    {
        
        // treat travel length as always 0 to 1 vertically
        if(isDynamicTrack)
        {
            DynamicTrack track = ((DynamicTrack)trackInstance);
          
            float pTravelT;
            track.GetCachedSpline((CurvySpline)track.alignmentSplines[0]).GetNearestPointOnApproximation(pPos, out pTravelT);
         
            return pTravelT;
        }
        else
        {
            return Mathf.Clamp01((trackInstance.transform.InverseTransformPoint(pPos).z - trackInstance.localBounds.min.z) / trackInstance.localBounds.size.z);
        }

    }
    /// <summary>
    /// A static track returns clamped T times length, e.g. 0.5 gives 10 and 1.4 gives 20 for length
    /// 20. A dynamic track converts T through the spline with no clamp here.
    /// </summary>
    public float GetApproximateDistanceFromTravelInTrack(float pTravelT)
    {        
        // treat distance as unwarped length along z
        if (isDynamicTrack)
        {
            DynamicTrack track = ((DynamicTrack)trackInstance);
            return track.GetCachedSpline((CurvySpline)track.alignmentSplines[0]).TFToDistance(pTravelT);
        }
        else
        {
            return Mathf.Clamp01(pTravelT) * GetApproxLength();
        }
    }
    public TrackNode GetAnyChildNode()
    {
        // Returns the first non-null child in output order, or null when every slot is empty.
        for (int i = 0; i < childNodes.Length; i++)
        {
            if (childNodes[i] != null)
            {
                return childNodes[i];
            }
        }
        return null;
    }
    public float GetApproxLength()
    {
        // A dynamic track reports its path length; any other track reports its bounds depth along
        // z.
        if(isDynamicTrack)
        {
            return ((DynamicTrack)trackInstance).dynamicPath.Length;
        }
        return trackInstance.localBounds.size.z;
    }

    /// <summary>
    /// For each input j and output k, stores the rotation from input to output (Inverse(inputRot) *
    /// outputRot) and the position difference. A static track's length is the straight-line
    /// distance. For any other track, the lengths stay 0 except [0][0], which takes the dynamic
    /// path length, so the track must have at least one input and one output and is treated as a
    /// DynamicTrack.
    /// </summary>
    public void BakeConnectionDeltas()
    {
        int inputCount = trackInstance.inputConnections.Count;
        int outputCount = trackInstance.outputConnections.Count;
        connectionDeltaRotations = new Quaternion[inputCount][];
        connectionDeltaPositions = new Vector3[inputCount][];
        connectionLengths = new float[inputCount][];
        bool isStaticTrack = trackInstance is StaticTrack;
        for (int j = 0; j < inputCount; j++)
        {
            connectionDeltaRotations[j] = new Quaternion[outputCount];
            connectionDeltaPositions[j] = new Vector3[outputCount];
            connectionLengths[j] = new float[outputCount];
            for (int k = 0; k < outputCount; k++)
            {
                Vector3 inputPos, outputPos;
                Quaternion inputRot, outputRot;
                trackInstance.GetConnectionPosRot(TrackConnectionDirection.Input, j, out inputPos, out inputRot);
                trackInstance.GetConnectionPosRot(TrackConnectionDirection.Output, k, out outputPos, out outputRot);

                connectionDeltaRotations[j][k] = Quaternion.Inverse(inputRot) * outputRot;
                connectionDeltaPositions[j][k] = outputPos - inputPos;
                if (isStaticTrack)
                {
                    connectionLengths[j][k] = connectionDeltaPositions[j][k].magnitude;
                }
            }
        }
        if (!isStaticTrack)
        {
            connectionLengths[0][0] = ((DynamicTrack)trackInstance).dynamicPath.Length;
        }
    }


    public float GetConnectionLength(int pInputId, int pOutputId)
    {
        // Not bounds-checked. Ids must be within the counts baked by BakeConnectionDeltas.
        return connectionLengths[pInputId][pOutputId];
    }

    public int GetOutputIdOfChild(TrackNode pChild)
    {
        for (int i = 0; i < childNodes.Length; i++)
        {
            if (childNodes[i] == pChild)
            {
                return i;
            }
        }
        // Returns -1 when pChild is not a direct child of this node.
        return -1;
    }

    /// <summary>
    /// Links the two nodes both ways, moves the child's track so its input connection pose meets
    /// this track's output pose, links the tracks, then lets the child finish its movement.
    /// </summary>
    public void ConnectChild(TrackNode childNode, int outputId = 0, int childTrackInputId = 0)
    {
        childNodes[outputId] = childNode;
        childNode.parentNode = this;

        Vector3 p1;
        Quaternion r1;
        trackInstance.GetConnectionPosRot(TrackConnectionDirection.Output, outputId, out p1, out r1);
        var m1 = Matrix4x4.TRS(p1, r1, Vector3.one);

        Vector3 p2;
        Quaternion r2;
        childNode.trackInstance.GetConnectionPosRot(TrackConnectionDirection.Input, childTrackInputId, out p2, out r2);
        var m2 = Matrix4x4.TRS(p2, r2, Vector3.one);

        // m1 is this node's output pose and m2 is the child's input pose. m1 * m2.inverse maps the
        // input pose onto the output pose, and that mapping is applied to the child track's
        // transform.
        Matrix4x4 delta = m1 * m2.inverse;

        Transform child = childNode.trackInstance.transform;
        child.position = delta.MultiplyPoint(child.position);
        child.rotation = delta.GetRotation() * child.rotation;

        // Runs after the move, so the tracks are linked at their final placement.
        trackInstance.ConnectOutput(outputId, childNode.trackInstance, childTrackInputId);

        childNode.FinaliseNodeMovement();
    }

    public void FinaliseNodeMovement()
    {
        trackInstance.OnTrackMoveCompleted();
    }

    /// <summary>
    /// Detaches from the parent first, then clears both sides of every child link, and finally
    /// drops every connection on the track itself.
    /// </summary>
    public void Disconnect()
    {
        if (parentNode)
        {
            parentNode.DisconnectChild(this);
        }
        for (int i = 0; i < childNodes.Length; i++)
        {
            if (childNodes[i] != null)
            {
                childNodes[i].parentNode = null;
                childNodes[i] = null;
            }
        }
        trackInstance.DisconnectAll();
    }

    protected void DisconnectChild(TrackNode child)
    {
        for (int i = 0; i < childNodes.Length; i++)
        {
            // Only the first slot holding this child is cleared.
            if (childNodes[i] == child)
            {
                childNodes[i].parentNode = null;
                childNodes[i] = null;
                return;
            }
        }
    }

    public TrackNode FindRoot()
    {
        TrackNode root = this;

        // Follows parentNode links until it reaches a node with no parent.
        while (true)
        {
            if (root.parentNode == null)
            {
                return root;
            }
            root = root.parentNode;
        }
    }

    public TrackNode FindRoot(float pMiderelDistanceToThisTrack, out float pMiderelDistanceToRoot)
    {
        pMiderelDistanceToRoot = pMiderelDistanceToThisTrack;
        TrackNode root = this;

        while (true)
        {
            if (root.parentNode == null)
            {
                return root;
            }
            root = root.parentNode;
            // Adds each ancestor's length but not this node's. Example: distance 10 to this node,
            // parent length 20, grandparent length 30 gives 60 to the root.
            pMiderelDistanceToRoot += root.GetApproxLength();
        }
    }

    public TrackNode FindNode(IEvaluator<TrackNode> func)
    {
        TrackNode root = FindRoot();
        // The root is tested first, then its descendants, so the whole tree is searched whichever
        // node this is called on.
        return func.Evaluate(root) ? root : root.FindNodeInDescendants(func);
    }

    public TrackNode FindNodeInDescendants(IEvaluator<TrackNode> func)
    {
        // Tests all direct children before recursing into any of them, and returns the first match
        // in output order.
        for (int i = 0; i < childNodes.Length; i++)
        {
            if (childNodes[i] != null && func.Evaluate(childNodes[i]))
            {
                return childNodes[i];
            }
        }
        for (int i = 0; i < childNodes.Length; i++)
        {
            if (childNodes[i] != null)
            {
                TrackNode result = childNodes[i].FindNodeInDescendants(func);
                if (result != null)
                {
                    return result;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Appends the root and every descendant of the root except this node and its subtree, so
    /// branches next to this path are included too. Adds nothing when this node is the root.
    /// </summary>
    public List<TrackNode> FindAllPrevious(ref List<TrackNode> prev)
    {
        TrackNode root = FindRoot();
        if (root != this)
        {
            prev.Add(root);
            root.FindAllDescendants(ref prev, this);
        }
        return prev;
    }

    public void FindAllDescendants(ref List<TrackNode> outChildNodes, TrackNode exclude = null)
    {
        for (int i = 0; i < childNodes.Length; i++)
        {
            // An excluded node is skipped together with its whole subtree.
            if (childNodes[i] != null && childNodes[i] != exclude)
            {
                outChildNodes.Add(childNodes[i]);
                childNodes[i].FindAllDescendants(ref outChildNodes, exclude);
            }
        }
    }
    /// <summary>
    /// Adds matching direct children before deeper matches. This node itself is not tested.
    /// </summary>
    public void FindNodesInDescendants(ref List<TrackNode> found, IEvaluator<TrackNode> func)
    {
        for (int i = 0; i < childNodes.Length; i++)
        {
            if (childNodes[i] != null && func.Evaluate(childNodes[i]))
            {
                found.Add(childNodes[i]);
            }
        }
        for (int i = 0; i < childNodes.Length; i++)
        {
            if (childNodes[i] != null)
            {
                childNodes[i].FindNodesInDescendants(ref found, func);
            }
        }
    }
    /// <summary>
    /// Counts the nodes on the longest downward path including this one: a leaf returns 1, and a
    /// node with one leaf child returns 2.
    /// </summary>
    public int FindMaxDepth(int currentDepth = 0)
    {
        currentDepth += 1;
        int maxDepth = currentDepth;
        for (int i = 0; i < childNodes.Length; i++)
        {
            if (childNodes[i] != null)
            {
                maxDepth = Mathf.Max(maxDepth, childNodes[i].FindMaxDepth(currentDepth));
            }
        }
        return maxDepth;
    }

    /// <summary>
    /// Shared by all nodes. Reset overwrites the target before each search.
    /// </summary>
    private static EvaluateIsTrackBase EvaluatorIsTrackBase = new EvaluateIsTrackBase();
    private static EvaluateHasEmptyOutputs EvaluatorHasEmptyOutputs = new EvaluateHasEmptyOutputs();
    public TrackNode FindNodeWithTrack(TrackBase track)
    {
        var search = FindNode(EvaluatorIsTrackBase.Reset(track));
        return search;
    }
    /// <summary>
    /// Collects this node and any of its descendants that have at least one free output. A node
    /// with no outputs is never counted.
    /// </summary>
    public void FindTips(ref List<TrackNode> nodes)
    {
        if (EvaluatorHasEmptyOutputs.Evaluate(this))
        {
            nodes.Add(this);
        }
        FindNodesInDescendants(ref nodes, EvaluatorHasEmptyOutputs);
    }

    public interface IEvaluator<T>
    {
        bool Evaluate(T value);
    }
    private class EvaluateIsTrackBase : IEvaluator<TrackNode>
    {
        public TrackBase target;
        public EvaluateIsTrackBase Reset(TrackBase track)
        {
            target = track;
            return this;
        }
        public bool Evaluate(TrackNode node)
        {
            return target == node.trackInstance;
        }
    }
    /// <summary>
    /// Returns true when any output slot is null. A node with zero outputs returns false.
    /// </summary>
    private class EvaluateHasEmptyOutputs : IEvaluator<TrackNode>
    {
        public bool Evaluate(TrackNode node)
        {
            for (int i = 0; i < node.childNodes.Length; i++)
            {
                if (node.childNodes[i] == null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

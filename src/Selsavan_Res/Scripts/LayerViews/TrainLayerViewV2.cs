/*
 * Previews a train as one mesh per carriage laid nose to tail along the spline, with pickup meshes
 * on each carriage. BuildVisualisation loads each carriage's model, collision and pickup prefabs
 * into parallel arrays indexed by carriage. DrawCarriages walks those arrays, accumulating
 * half-lengths to place each carriage, and is used both for drawing meshes and for gizmos.
 * DestroyVisualisation empties and nulls all of them.
 */
using System;
using UnityEngine;

public class TrainLayerViewV2 : LaneWalkerLayerViewV2
{

    /// <summary>
    /// These four arrays all match carriageData in length; a slot stays null when its carriage's
    /// prefabs failed to load.
    /// </summary>
    private TrainCarriageModel[] carriageModels;
    private TrainCarriageCollision[] carriageCollision;
    private MeshVisualiser[] carriageMeshes;
    private MeshVisualiser[] pickupMeshes;

    public TrainDataV2 trainData
    {
        // The cast throws if the data is not TrainDataV2.
        get { return (TrainDataV2)this.data; }
    }

    protected override String GetTrackObjectTypeName()
    {
        return "TrainV2";
    }

    public override void RefreshName()
    {
        if (data != null)
        {
            String s = "";
            if (trainData.carriageData != null)
            {
                // Three carriages name the object with "3x Carriage" after the prefix.
                s = trainData.carriageData.Length + "x Carriage";
            }
            
            this.name = this.GetLayerPrefixName() + " " + s;
        }
    }

    public override void DestroyVisualisation()
    {
        if (carriageMeshes != null)
        {
            for (int i = 0; i < carriageMeshes.Length; i++)
            {
                if (carriageMeshes[i] != null)
                {
                    carriageMeshes[i].DestroyMeshes();
                }
            }
        }
        // Nulling the arrays makes DrawCarriages and DrawGizmos skip until BuildVisualisation runs
        // again.
        carriageMeshes = null;
        carriageModels = null;
        carriageCollision = null;

        if (pickupMeshes != null)
        {
            for (int i = 0; i < pickupMeshes.Length; i++)
            {
                if (pickupMeshes[i] != null)
                {
                    pickupMeshes[i].DestroyMeshes();
                }
            }
            
        }
        pickupMeshes = null;
    }

    public override void BuildVisualisation()
    {
        if (parent != null)
        {
            if (trainData.carriageData != null)
            {
                carriageMeshes = new MeshVisualiser[trainData.carriageData.Length];
                pickupMeshes = new MeshVisualiser[trainData.carriageData.Length];

                carriageModels = new TrainCarriageModel[carriageMeshes.Length];
                carriageCollision = new TrainCarriageCollision[carriageMeshes.Length];

                for (int i = 0; i < trainData.carriageData.Length; ++i)
                {
                    var data = trainData.carriageData[i];

                    var prefab = parent.LoadThemedPrefab<GameObject>(data.carriageModel); 
                    // A missing model or collision prefab leaves every slot for that carriage
                    // null, and the carriage is not drawn.
                    if (prefab == null) continue;
                    
                    var collisionPrefab = parent.LoadThemedPrefab<GameObject>(data.carriageCollision);
                    if (collisionPrefab == null) continue;

                    carriageModels[i] = prefab.GetComponent<TrainCarriageModel>();
                    carriageCollision[i] = collisionPrefab.GetComponent<TrainCarriageCollision>();

                    carriageMeshes[i] = new MeshVisualiser();
                    carriageMeshes[i].BuildGameObject(prefab, prefab.transform.worldToLocalMatrix);


                    if (!String.IsNullOrEmpty(data.pickupModel))
                    {
                        var pickup = parent.LoadThemedPrefab<GameObject>(data.pickupModel);
                        // A missing pickup prefab only skips the pickup: the carriage's model,
                        // collision and mesh are already set, so it is still drawn.
                        if (pickup == null) continue;
                        pickupMeshes[i] = new MeshVisualiser();
                        pickupMeshes[i].BuildGameObject(pickup, pickup.transform.worldToLocalMatrix);
                    }
                }
            }
        }
    }

    protected override void DrawVisualisation()
    {
        DrawCarriages(false);
    }

    private void DrawCarriages(bool gizmoMode)
    {
        if (parent != null && parent.refTrack != null && carriageMeshes != null && !String.IsNullOrEmpty(trainData.splineName))
        {
            TrainDataV2.GetTotalTrainLength(carriageCollision);

            var baked = FindCachedLocalSpline();
            if (baked == null)
            {
                Debug.LogError("Baked Spline not found: " + data.splineName, gameObject);
                return;
            }

            // A positive speedFactor turns every carriage 180° about Y.
            Quaternion turnRot = trainData.speedFactor > 0f ? Quaternion.Euler(0, 180, 0) : Quaternion.identity;

            var distPerCarriage = 0f;

            // zm scales carriage lengths along the spline and the mesh z scale.
            var zm = data.CalculateScaleZRelativeToMiderel();
            // Above 1, carriages are walked last to first, so the last carriage is placed nearest
            // the start point.
            var reverse = data.speedFactor > 1f;

            int prevX = -1; // can't use null, so using -1 as non-initialized
            for (int i = 0; i < carriageMeshes.Length; i++)
            {
                int j;
                if (reverse)
                {
                    j = carriageMeshes.Length - 1 - i;
                }
                else
                {
                    j = i;
                }
                if (carriageMeshes[j] != null)
                {
                    // Each step adds half this carriage's length plus half the last drawn one's.
                    // With lengths 10 and 8 and zm 1, the first centre is at 5 and the second at 5
                    // + 5 + 4 = 14.
                    var halfLen = carriageCollision[j].carriageLength*0.5f;
                    // prevX is the last carriage actually drawn, so skipped null slots add no
                    // length.
                    if (prevX != -1) halfLen += carriageCollision[prevX].carriageLength*0.5f;
                    halfLen *= zm;
                    distPerCarriage += halfLen;

                    // Carriages trail back from the train's spline distance in the direction set
                    // by trainData.direction.
                    var pos = trainData.layerSplineDist - (trainData.direction*distPerCarriage);

                    float tf = baked.DistanceToTF(pos);

                    Vector3 localPos;
                    Quaternion localRot;

                    // The lateral offset is evaluated at the carriage's own distance back from the
                    // start, so it can vary along the train.
                    trainData.GetLaneWalkerTotalSplineOffset(data.startDistance - distPerCarriage, out localPos, out localRot);

                    var ori = baked.GetOrientationFast(tf);
                    var pos3 = baked.InterpolateFast(tf) + ori*localPos;
                    var rot = ori*localRot;

                    // The absolute value keeps the z scale positive even if zm is negative.
                    var m = parent.transform.localToWorldMatrix*Matrix4x4.TRS(pos3, rot*turnRot, new Vector3(1, 1, Mathf.Abs(zm)));

                    if (gizmoMode)
                    {
                        if (!String.IsNullOrEmpty(trainData.carriageData[j].carriageCollision))
                        {
                            var collPrefab = parent.LoadThemedPrefab<GameObject>(trainData.carriageData[j].carriageCollision);
                            if (collPrefab != null)
                                TrackObjectLayerView.DrawCollisionGizmos(m, collPrefab);
                        }

                        carriageMeshes[j].DrawGizmos(new Color(0f, 1f, 0f, 0f), m);
                    }
                    else
                    {
                        carriageMeshes[j].DrawMeshes(m);
                    }

                    if (pickupMeshes != null)
                    {
                        if (pickupMeshes[j] != null)
                        {
                            var cd = trainData.carriageData[j];
                            // k holds the pickup count, and n runs from 0 to k-1.
                            for (int k = cd.pickupCount, n = 0; n < k; n++)
                            {
                                var offset = new Vector3(0f, PickupManager.GetInstanceOrPrefab().m_PickupYOffset, cd.GetPickupOffsetZ(n, carriageCollision[j].carriagePickupLength));
                                // The pickup position is computed on the model prefab and taken
                                // into its local space, so the carriage matrix can place it.
                                var localPickupPos = carriageModels[j].transform.InverseTransformPoint(carriageModels[j].GetPickupPosFromOffset(carriageCollision[j], offset));
                                var pickupmp = m*Matrix4x4.TRS(localPickupPos + new Vector3(0, cd.pickupOffsetY, 0),
                                    Quaternion.identity, Vector3.one);
                                if (gizmoMode)
                                {
                                    pickupMeshes[j].DrawGizmos(new Color(0f, 1f, 0f, 0f), pickupmp);
                                }
                                else
                                {
                                    pickupMeshes[j].DrawMeshes(pickupmp);
                                }
                            }
                        }
                    }

                    prevX = j;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same early-outs as ShouldDrawGizmos and also needs the spline; the base call draws
    /// the single preview visualiser before the carriages.
    /// </summary>
    protected override void DrawGizmos(bool selected)
    {
        if (parent == null || parent.refTrack == null || visualiser == null || parent.hideGizmos || !IsConfigActive())
            return;

        if (FindCachedLocalSpline() == null)
            return;

        base.DrawGizmos(selected);

        var spline = trainData.splineName;
        if (string.IsNullOrEmpty(spline))
            return;

        if (carriageMeshes == null) return;
        for (int i = 0; i < carriageMeshes.Length; i++)
        {
            // This returns rather than continues, so one unloaded carriage suppresses every
            // carriage gizmo.
            if (carriageMeshes[i] == null) return;
        }

        // The base call can leave Gizmos.matrix set, so it is reset before the carriages are
        // drawn.
        Gizmos.matrix = Matrix4x4.identity;


        DrawCarriages(true);
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void Update()
    {
        base.Update();
    }
}

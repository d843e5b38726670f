/*
 * A track piece whose layout comes from a reference object: each pass clones that reference under
 * this transform and refreshes the splines attached to the clone. Connection poses and the editor
 * outline are read off the reference and carried into this track's space, so they work before any
 * instance has been built.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class StaticTrack : TrackBase
{
    /// <summary>
    /// Builds a new GameObject carrying this component and runs Initialize on it before handing it
    /// back.
    /// </summary>
    public static StaticTrack Create()
    {
        var go = new GameObject("Static Track").AddComponent<StaticTrack>();
        go.Initialize();
        return go;
    }

    /// <summary>
    /// Both properties hide the base versions and cast to StaticTrackRef, so a stored reference or
    /// instance of another TrackRefBase type throws InvalidCastException.
    /// </summary>
    public new StaticTrackRef staticReference { get { return (StaticTrackRef)reference; } }
    public new StaticTrackRef staticInstance { get { return (StaticTrackRef)instance; } }

    protected override TrackRefBase BuildPassInstance()
    {
        var result = (StaticTrackRef)Object.Instantiate(staticReference);
        result.transform.parent = transform;
        // A zeroed local pose puts the clone exactly on this track's transform.
        result.transform.localPosition = Vector3.zero;
        result.transform.localRotation = Quaternion.identity;
        // Copying the name drops the "(Clone)" suffix that Object.Instantiate adds.
        result.name = staticReference.name;
        List<TrackRefSpline> connectedSplines = new List<TrackRefSpline>();

        // Alignment and lane splines are gathered into one list so that each spline touching the
        // clone is refreshed before the clone is returned.
        result.FindConnectedAlignmentSplines(ref connectedSplines, true);
        result.FindConnectedLaneSplines(ref connectedSplines, true);

        for (int i = 0; i < connectedSplines.Count; i++)
        {
            connectedSplines[i].RefreshImmediately();
        }

        return result;
    }

    /// <summary>
    /// Moves a by b's offset from bReference and turns it by b's rotation relative to bReference;
    /// with bReference at (0,0,0), b at (2,0,0) and aReference at (5,0,0), a ends at (7,0,0).
    /// </summary>
    void PositionARelativeToB(Transform a, Transform aReference, Transform b, Transform bReference)
    {
        var diff = b.position - bReference.position;
        var rotDiff = Quaternion.Inverse(bReference.rotation) * b.rotation;

        a.position = aReference.position + diff;
        a.rotation = rotDiff * aReference.rotation;
    }

    public override void GetConnectionPosRot(TrackConnectionDirection dir, int connId, out Vector3 pos, out Quaternion rot)
    {
        Transform cpTrans;
        // connId must be a valid index into the chosen inputs or outputs collection.
        if (dir == TrackConnectionDirection.Input)
        {
            cpTrans = reference.inputs[connId].alignmentSplineCP.transform;
        }
        else
        {
            cpTrans = reference.outputs[connId].alignmentSplineCP.transform;
        }

        // The control point pose belongs to the reference, so its position goes through the full
        // reference-to-instance matrix and its rotation through that matrix's rotation part.
        Matrix4x4 trsfMat = GetReferenceToInstanceMatrix();
        pos = trsfMat.MultiplyPoint(cpTrans.position);
        rot = Matrix44_GetRotation.GetRotation(trsfMat) * cpTrans.rotation;
    }

    protected override void DrawGizmos(bool selected)
    {
        base.DrawGizmos(selected);
        // The outline only stands in for the track while there is a reference but no built
        // instance.
        if (reference && !HasInstance())
        {
            Bounds b = new Bounds();
            bool first = true; // because Bounds are initialized with the world origo
            List<TrackRefSpline> connectedSplines = new List<TrackRefSpline>();
            reference.FindAllConnectedSplines(ref connectedSplines, true);

            foreach (var spl in connectedSplines)
            {
                // Null entries in the spline list are skipped.
                if (spl == null)
                    continue;

                foreach (var cp in spl.ControlPoints)
                {
                    if (first)
                    {
                        b.center = cp.Position;
                        first = false;
                    }
                    else
                    {
                        b.Encapsulate(cp.Position);
                    }                    
                }
            }

            // The box is shifted by the offset between this transform and the reference's,
            // ignoring rotation; with no control points it stays zero-sized.
            b.center = transform.position + b.center - reference.transform.position;

            if (selected)
                Gizmos.color = new Color(1f, 1f, 1f);
            else
                Gizmos.color = new Color(0.75f, 0.75f, 0.75f);

            Gizmos.DrawWireCube(b.center, b.size);
        }
    }
}

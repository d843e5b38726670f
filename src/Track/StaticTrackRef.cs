/*
 * A track reference that connects only where an output and the target input are symmetrical. It
 * fails validation unless each alignment control point at its inputs and outputs is turned about
 * the vertical axis by a multiple of 45 degrees relative to the root. It produces a StaticTrack
 * bound to itself.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class StaticTrackRef : TrackRefBase
{
    private const float AngleIncrement = 45.0f;

    public static void Create()
    {
        TrackRefBase.Create<StaticTrackRef>(nameof(StaticTrackRef));
    }

    public override bool CanConnectOutputTo(int outputId, TrackRefBase target, int targetInputId)
    {
        return TrackRefConnectionPoint.AreConnectionsSymetrical(outputs[outputId], target.inputs[targetInputId]);
    }

    public override bool ValidateSetupForReference(bool logErrors = true)
    {
        bool success = base.ValidateSetupForReference(logErrors);

        foreach (List<TrackRefConnectionPoint> cpLs in new List<TrackRefConnectionPoint>[] { inputs, outputs })
        {
            foreach (TrackRefConnectionPoint cp in cpLs)
            {
                if (cp.alignmentSplineCP == null)
                {
                    continue;
                }
                Quaternion rotToRootSpace = Quaternion.Inverse(transform.rotation) * cp.alignmentSplineCP.transform.rotation;
                // Yaw relative to the root is snapped to the nearest 45 degrees and compared
                // within 0.0001: a yaw of 90 passes, while 30 rounds to 45 and is 15 off, so it
                // fails.
                if (Mathf.Abs(Mathf.Round(rotToRootSpace.eulerAngles.y / AngleIncrement) * AngleIncrement - rotToRootSpace.eulerAngles.y) > 0.0001f)
                {
                    if (logErrors)
                    {
                        Debug.LogError("[TrackBuilder] Expected control points at ends of alignment curves to be in 45 degree increments to reduce floating point error.", cp.alignmentSplineCP.gameObject);
                    }
                    success = false;
                }
            }
        }


        return success;
    }

    public override TrackBase CreateTrackPiece()
    {
        StaticTrack newTrack = StaticTrack.Create();
        newTrack.SetReference(this);
        return newTrack;
    }
}

/*
 * Handles trigger objects: the name shows the trigger's name, and the gizmos add a green box of
 * the data's size at the object's pose on top of the base preview.
 */
using System;
using UnityEngine;

public class TriggerObjectLayerView : TrackObjectLayerView
{
    /// <summary>
    /// Hides the base data with a typed view; the cast throws if the data is not TriggerObjectData.
    /// </summary>
    public new TriggerObjectData data
    {
        get
        {
            return (TriggerObjectData) base.data;
        }
    }

    protected override void RefreshData()
    {
        base.RefreshData();
    }

    public override void RefreshName()
    {
        // An empty trigger name is flagged in the object name so it stands out in the hierarchy.
        if (String.IsNullOrEmpty(data.triggerName))
        {
            this.name = this.GetLayerPrefixName() + " !!! UNNAMED !!!";
            return;
        }

        this.name = this.GetLayerPrefixName() + " " + data.triggerName;
    }

    protected override String GetTrackObjectTypeName()
    {
        return "Trigger";
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDrawGizmos()
    {
        if (!ShouldDrawGizmos())
            return;
        DrawGizmos(false);
    }

    protected override void OnDrawGizmosSelected()
    {
        if (!ShouldDrawGizmos())
            return;
        DrawGizmos(true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    /// <summary>
    /// The base preview is drawn first, then the box is centred on the offset pose with a faint
    /// fill and a solid wireframe. Gizmos.matrix stays set to that pose afterwards.
    /// </summary>
    protected override void DrawGizmos(bool selected)
    {
        base.DrawGizmos(selected);

        Vector3 pos, scale;
        Quaternion rot;
        GetObjectPosition(out pos, out rot, out scale);
        Gizmos.matrix = Matrix4x4.TRS(pos, rot, scale);
        Gizmos.color = new Color(0f, 1f, 0f, 0.05f);
        Gizmos.DrawCube (Vector3.zero, data.size);

        Gizmos.color = new Color(0f, 1f, 0f, 1f);
        Gizmos.DrawWireCube (Vector3.zero, data.size);
    }
}

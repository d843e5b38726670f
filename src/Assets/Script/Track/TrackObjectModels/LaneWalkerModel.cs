/*
 * Track object model whose Awake and gizmo callbacks only forward to the base class.
 */
using UnityEngine;

public class LaneWalkerModel : TrackObjectModel
{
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
}

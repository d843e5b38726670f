/*
 * Track object model that leaves its Awake setup to the base class.
 */
using UnityEngine;

public class DeformableObjModel : TrackObjectModel
{
    protected override void Awake()
    {
        base.Awake();
    }

    public void ChangeMesh()
    {
    }
}

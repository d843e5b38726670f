// A rotation reflected in the YZ plane (left and right
// swapped), as a track object mirrored across the track takes it.
using UnityEngine;

public static class Quaternion_MirrorYZPlane
{
    public static Quaternion MirrorYZPlane(this Quaternion rotation)
    {
        return new Quaternion(rotation.x, -rotation.y, -rotation.z, rotation.w);
    }
}

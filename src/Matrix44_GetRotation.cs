// The rotation part of a transform matrix.
using UnityEngine;

public static class Matrix44_GetRotation
{
    public static Quaternion GetRotation(this Matrix4x4 m)
    {
        return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
    }
}

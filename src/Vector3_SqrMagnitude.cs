// The squared length of a vector, as a call.
using UnityEngine;

public static class Vector3_SqrMagnitude
{
    public static float SqrMagnitude(this Vector3 vector)
    {
        return vector.sqrMagnitude;
    }
}

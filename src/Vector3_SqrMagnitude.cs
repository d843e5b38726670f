// Replacement for the game's Vector3_SqrMagnitude extension.
using UnityEngine;

public static class Vector3_SqrMagnitude
{
    public static float SqrMagnitude(this Vector3 vector)
    {
        return vector.sqrMagnitude;
    }
}

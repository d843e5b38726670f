/*
 * Gives the angle between two vectors, negative when their cross product points against the
 * normal.
 */
using UnityEngine;

public class Vector3Utilities {
    public static float SignedAngle(Vector3 a, Vector3 b, Vector3 normal) {
        float angle = Vector3.Angle(a, b);
        float sign = Mathf.Sign(Vector3.Dot(normal, Vector3.Cross(a, b)));
        return angle * sign;
    }
}

/*
 * Computes axis-aligned bounds that enclose a box after it is rotated about a pivot or transformed
 * by a matrix. Both methods move the eight corners of the input box and then fit a new box around
 * them. For example, a unit cube centered on the pivot and turned 45 degrees about Y grows to
 * about 1.414 in X and Z, while Y stays 1.
 */
using UnityEngine;

// public: rotates this bounds around a given pivot by a quaternion and returns the new (axis-aligned) bounds
public static class Bounds_Rotate
{
    public static Bounds Rotate(this Bounds b, Quaternion rot, Vector3 pivot)
    {
        var min = b.min;
        var max = b.max;

        Vector3[] points = new Vector3[8];
        points[0] = rot * (new Vector3(min.x, min.y, min.z) - pivot) + pivot;
        points[1] = rot * (new Vector3(max.x, min.y, min.z) - pivot) + pivot;
        points[2] = rot * (new Vector3(min.x, max.y, min.z) - pivot) + pivot;
        points[3] = rot * (new Vector3(max.x, max.y, min.z) - pivot) + pivot;
        points[4] = rot * (new Vector3(min.x, min.y, max.z) - pivot) + pivot;
        points[5] = rot * (new Vector3(max.x, min.y, max.z) - pivot) + pivot;
        points[6] = rot * (new Vector3(min.x, max.y, max.z) - pivot) + pivot;
        points[7] = rot * (new Vector3(max.x, max.y, max.z) - pivot) + pivot;

        // The result is centered on the corners' average before Encapsulate runs. A new Bounds
        // sits at the origin with zero size, and growing it from there would also pull in the
        // origin.
        Bounds result = new Bounds();
        for (int i = 0; i < 8; i++)
            result.center += points[i];
        result.center = result.center / 8;
        for (int i = 0; i < 8; i++)
            result.Encapsulate(points[i]);
        return result;
    }

    public static Bounds Tranform(this Bounds b, Matrix4x4 trans)
    {
        var min = b.min;
        var max = b.max;

        Vector3[] points = new Vector3[8];
        // MultiplyPoint applies the matrix's translation as well as its rotation and scale.
        points[0] = trans.MultiplyPoint(new Vector3(min.x, min.y, min.z));
        points[1] = trans.MultiplyPoint(new Vector3(max.x, min.y, min.z));
        points[2] = trans.MultiplyPoint(new Vector3(min.x, max.y, min.z));
        points[3] = trans.MultiplyPoint(new Vector3(max.x, max.y, min.z));
        points[4] = trans.MultiplyPoint(new Vector3(min.x, min.y, max.z));
        points[5] = trans.MultiplyPoint(new Vector3(max.x, min.y, max.z));
        points[6] = trans.MultiplyPoint(new Vector3(min.x, max.y, max.z));
        points[7] = trans.MultiplyPoint(new Vector3(max.x, max.y, max.z));

        Bounds result = new Bounds();
        for (int i = 0; i < 8; i++)
            result.center += points[i];
        result.center = result.center / 8;
        for (int i = 0; i < 8; i++)
            result.Encapsulate(points[i]);
        return result;
    }
}

/*
 * Converts bounds to their eight corners and scales bounds about a pivot.
 */
using UnityEngine;

public static class Bounds_ToPoints
{
	public static Vector3[] ToPoints(this Bounds b)
	{
		// Corners are listed with x changing fastest, then y, then z, the same order Rotate and
		// Tranform use.
		return new Vector3[]
		{
			new Vector3(b.min.x, b.min.y, b.min.z),
		    new Vector3(b.max.x, b.min.y, b.min.z),
		    new Vector3(b.min.x, b.max.y, b.min.z),
		    new Vector3(b.max.x, b.max.y, b.min.z),
		    new Vector3(b.min.x, b.min.y, b.max.z),
		    new Vector3(b.max.x, b.min.y, b.max.z),
		    new Vector3(b.min.x, b.max.y, b.max.z),
		    new Vector3(b.max.x, b.max.y, b.max.z)
		};
	}



    public static Bounds Scale(this Bounds b, Vector3 scale, Vector3 pivot)
    {
        // Center (2,0,0) with the pivot at the origin and scale (2,2,2) gives center (4,0,0) and
        // doubled extents.
        b.center = Vector3.Scale(b.center - pivot, scale) + pivot;
        b.extents = Vector3.Scale(b.extents, scale);
        return b;
    }
}

using UnityEngine;

/// <summary>
/// Factory for <see cref="ICurvyBaked"/>. 
/// </summary>
public class CurvyBakedFactory
{
    /// <summary>
    /// If set to <c>true</c> only <see cref="CurvyBaked"/> are created
    /// </summary>
    public static bool disableStraightLines;

	/// <summary>
	/// Create an ICurvyBaked instance from a spline.
	/// </summary>
	/// <param name="source">Spline to bake</param>
	/// <param name="granularity">If set to -1, the splines granularity is used</param>
	public static ICurvyBaked Create(CurvySpline source, int granularity = -1)
		{
			// Uses the identity matrix, so output stays in the spline's own coordinates.
			return Create(source, Matrix4x4.identity,granularity);
		}

	/// <summary>
	/// Create an ICurvyBaked instance from a spline.
	/// </summary>
	/// <param name="source">Spline to bake</param>
	/// <param name="transform">Transform Matrix (usual TRS)</param>
	/// <param name="granularity">If set to -1, the splines granularity is used</param>
	public static ICurvyBaked Create(CurvySpline source, Matrix4x4 transform, int granularity = -1)
	{
		// Splines straight within 0.01 become a two-point line, and granularity is ignored for
		// them. The rotation applies the first control point's rotation, then the matrix rotation.
		if (!disableStraightLines && CurvySpline_IsStraightLine.IsStraightLine(source, 0.01f))
		{
		    return new CurvyBakedLine(
			    source.name, 
			    transform.MultiplyPoint(source.ControlPoints[0].Position), 
			    transform.MultiplyPoint(source.ControlPoints[source.ControlPointCount-1].Position), 
                transform.GetRotation() * source.ControlPoints[0].Transform.rotation);
        }
        else
			return new CurvyBaked(source, transform, granularity);
	}

	/// <summary>
	/// Create an ICurvyBaked instance from control point positions and rotations (optional)
	/// </summary>
	/// <param name="controlPointPositions"> Token positions array</param>
	/// <param name="controlPointRotations"> Optional token rotations array</param>
	/// <param name="granularity">The number of Samples per token </param>
	public static ICurvyBaked Create(Vector3[] controlPointPositions, Quaternion[] controlPointRotations = null, int granularity = 20)
	{
		// The positions array must hold at least one element. With null rotations the line uses
		// the identity rotation.
		if (!disableStraightLines && CurvySpline_IsStraightLine.IsStraightLine(controlPointPositions, controlPointRotations, 0.01f))
		{
			return new CurvyBakedLine(null,
				controlPointPositions[0],
				controlPointPositions[controlPointPositions.Length - 1],
			    controlPointRotations == null ? Quaternion.identity: controlPointRotations[0]);
		}
			// disableStraightLines is static, so setting it affects every caller.
			return new CurvyBaked(controlPointPositions, controlPointRotations, granularity);
	}
}

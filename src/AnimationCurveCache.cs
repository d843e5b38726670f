/*
 * Snapshots a spline's sampled approximation data in each control point's local space and writes
 * it back in world space, so the cached shape follows the control points if their transforms move
 * in between. CurvySplineLocalCache holds one ControlPointCache per index from 0 to spline.Count -
 * 1. Capture must run before Restore, which walks segments and expects the spline to still have at
 * least that many entries.
 */
using UnityEngine;

public class CurvySplineLocalCache
{
	public CurvySplineLocalCache.ControlPointCache[] segments;

	public void Capture(CurvySpline spline)
	{
		this.segments = new CurvySplineLocalCache.ControlPointCache[spline.Count];
		for (int i = 0; i < this.segments.Length; i++)
		{
			CurvySplineLocalCache.ControlPointCache controlPointCache = new CurvySplineLocalCache.ControlPointCache();
			controlPointCache.Capture(spline[i]);
			this.segments[i] = controlPointCache;
		}
	}

	public void Restore(CurvySpline spline)
	{
		for (int i = 0; i < this.segments.Length; i++)
		{
			this.segments[i].Restore(spline[i]);
		}
	}

	public class ControlPointCache
	{
		public Vector3[] Approximation;

		public Vector3[] ApproximationUp;

		public Vector3[] ApproximationT;

		public void Capture(CurvySplineSegment cp)
		{
			// Each array holds Granularity + 1 entries; with Granularity 20 that is 21 samples.
			int num = cp.Spline.Granularity + 1;
			this.Approximation = new Vector3[num];
			this.ApproximationUp = new Vector3[num];
			this.ApproximationT = new Vector3[num];
			Matrix4x4 worldToLocalMatrix = cp.Transform.worldToLocalMatrix;
			for (int i = 0; i < num; i++)
			{
				// Positions go through MultiplyPoint so the transform's translation is removed;
				// the up and tangent directions use MultiplyVector, which ignores translation.
				this.Approximation[i] = worldToLocalMatrix.MultiplyPoint(cp.Approximation[i]);
				this.ApproximationUp[i] = worldToLocalMatrix.MultiplyVector(cp.ApproximationUp[i]);
				this.ApproximationT[i] = worldToLocalMatrix.MultiplyVector(cp.ApproximationT[i]);
			}
		}

		public void Restore(CurvySplineSegment cp)
		{
			Matrix4x4 localToWorldMatrix = cp.Transform.localToWorldMatrix;
			// Granularity is read again from the live spline, so it must not exceed its value at
			// Capture time or the cached arrays are indexed out of range.
			int num = cp.Spline.Granularity + 1;
			for (int i = 0; i < num; i++)
			{
				cp.Approximation[i] = localToWorldMatrix.MultiplyPoint(this.Approximation[i]);
				cp.ApproximationUp[i] = localToWorldMatrix.MultiplyVector(this.ApproximationUp[i]);
				cp.ApproximationT[i] = localToWorldMatrix.MultiplyVector(this.ApproximationT[i]);
			}
		}
	}
}

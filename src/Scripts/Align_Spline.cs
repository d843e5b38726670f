using System;
using UnityEngine;

[ExecuteInEditMode]
public class AlignSpline : MonoBehaviour
{
	public CurvySpline incommingAlign;  // spline that is already existing (path leads to target)
	public CurvySpline outgoingAlign;   // spline that will be incomming (origin is at the target)
	private CurvySpline targetSpline;   // spline that we gonna align/manipulate

	public bool execute;
	public bool executeAlways;

	public float alignDistance = 5.0f;

	public const int kMinCPsPerConn = 3;

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(execute || executeAlways)
		{
			Align(alignDistance);
			execute = false;
		}
	}

	public void Align(float distance)
	{
		targetSpline = transform.GetComponent<CurvySpline>();
	
		AlignSpline.Align(targetSpline, incommingAlign, outgoingAlign, distance, AlignSpline.kMinCPsPerConn);
	}

	/// <summary>
	/// Writes control point positions on targetSpline; the position and rotation for a side are
	/// used only when its flag is set.
	/// </summary>
	public static void Align(CurvySpline targetSpline, bool alignIn, Vector3 posIncomming, Quaternion rotIncomming, bool alignOut, Vector3 posOutgoing, Quaternion rotOutgoing, float alignDistanceIn, float alignDistanceOut, int minCPsPerConn = AlignSpline.kMinCPsPerConn)
	{
		if(targetSpline == null)
			return;

		if(!alignIn && !alignOut)
			return;

		// count the number of alignments we're going to make
		// is single it'll just be the number of controll points to align
		// is both then we need the number of controll points on each end + one extra in the middle to allow us to create a curve
		int count = 0;
		if(alignIn)
			++count;
		if(alignOut)
			++count;

		// if the spline isn't initialized then initialize it as we're gonna need to set it's control point positions
		if(targetSpline.IsInitialized == false)
		{
			targetSpline.RefreshImmediately();
		}

		// if we don't have enough control points, create some
		// how many control points do we need? count * default + middle control point
		int cpneeded = (count * minCPsPerConn);
		if(count == 1)
			cpneeded += 1;

		// do we have enough?
		int newpoints = cpneeded - targetSpline.ControlPointCount;
		// if less than 0, we're good
		// if 0 or more, we need to create some
		if(newpoints > 0)
		{
			while(newpoints-- > 0)
				targetSpline.Add( CurvySpline_GetLastControlPoint.GetFirstControlPoint(targetSpline), false);
		}

		// do the alignments
		if(alignIn)
			AlignSpline.AlignToIncommingSpline(targetSpline, posIncomming, rotIncomming, minCPsPerConn, alignDistanceIn);
		
		if(alignOut)
			AlignSpline.AlignToOutgoingSpline(targetSpline, posOutgoing, rotOutgoing, minCPsPerConn, alignDistanceOut);

		// refresh it so that the chnges we've made occur
		targetSpline.RefreshImmediately();
	}

	public static void Align(CurvySpline targetSpline, CurvySpline incommingAlign, CurvySpline outgoingAlign, float alignDistance, int minCPsPerConn = AlignSpline.kMinCPsPerConn)
	{
		if(targetSpline == null)
			return;

		if(incommingAlign == null && outgoingAlign == null)
			return;

		Vector3 posIncomming;
		Vector3 posOutgoing;

		Quaternion rotIncomming;
		Quaternion rotOutgoing;

		if(incommingAlign != null)
		{
			// if the spline isn't initialized then initialize it as we're gonna need it's last position for the alignment
			if(incommingAlign.IsInitialized == false)
				incommingAlign.RefreshImmediately();

			// The incoming spline joins at its last control point; the outgoing spline joins at
			// its first.
			posIncomming = CurvySpline_GetLastControlPoint.GetLastControlPoint(incommingAlign).Position;
			rotIncomming = CurvySpline_GetLastControlPoint.GetLastControlPoint(incommingAlign).transform.rotation;
		}
		else
		{
			// These values are ignored, because the matching align flag passed on is false.
			posIncomming = Vector3.zero;
			rotIncomming = Quaternion.identity;
		}

		if(outgoingAlign != null)
		{
			// if the spline isn't initialized then initialize it as we're gonna need it's first position for the alignment
			if(outgoingAlign.IsInitialized == false)
				outgoingAlign.RefreshImmediately();

			posOutgoing = CurvySpline_GetLastControlPoint.GetFirstControlPoint(outgoingAlign).Position;
			rotOutgoing = CurvySpline_GetLastControlPoint.GetFirstControlPoint(outgoingAlign).transform.rotation;
		}
		else
		{
			posOutgoing = Vector3.zero;
			rotOutgoing = Quaternion.identity;
		}

		AlignSpline.Align(targetSpline, incommingAlign != null, posIncomming, rotIncomming, outgoingAlign != null, posOutgoing, rotOutgoing, alignDistance, alignDistance, minCPsPerConn);
	}

	public static void AlignToIncommingSpline(CurvySpline target, Vector3 posIn, Quaternion rotIn, int alignCPs, float alignDistance)
	{
		// Offsets grow with the square of the fraction: 3 points over distance 5 give 0, 1.25 and
		// 5.
		Vector3 direction = (rotIn * Vector3.forward);
		direction.Normalize();

		for(int i = 0; i < alignCPs; ++i)
		{
			// An alignCPs of 1 makes this 0/0, which is NaN.
			float percent = ((float)i/((float)alignCPs-1));
			float off = alignDistance * (percent*percent);
			target.ControlPoints[i].transform.position = posIn + new Vector3(direction.x * off, direction.y * off, direction.z * off);

			// set rotation of first control point to that of the spline
			if(i == 0)
				target.ControlPoints[i].transform.rotation = rotIn;
		}
	}

	public static void AlignToOutgoingSpline(CurvySpline target, Vector3 posOut, Quaternion rotOut, int alignCPs, float alignDistance)
	{
		// Vector3.back places the points behind the outgoing start, counting down from the last
		// control point.
		Vector3 direction = (rotOut * Vector3.back);
		direction.Normalize();

		for(int i = 0; i < alignCPs; ++i)
		{
			float percent = ((float)i/((float)alignCPs-1));
			float off = alignDistance * (percent*percent);
			int index = (target.ControlPointCount-1)-i;
			target.ControlPoints[index].transform.position = posOut + new Vector3(direction.x * off, direction.y * off, direction.z * off);

			// set rotation of last control point to that of the spline
			if(index == target.ControlPointCount-1)
				target.ControlPoints[index].transform.rotation = rotOut;
		}
	}
}

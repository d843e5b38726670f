/*
 * Spline type owned by a DynamicTrack. Create makes a new object carrying the component.
 * CreateDefault makes an open, straight two-point spline 10 units along z, oriented by its control
 * points. The overloads copy properties from another spline when one is given and otherwise return
 * a plain new spline.
 */
using UnityEngine;

public class DynamicTrackSpline : SplineTBase<DynamicTrack> {

	public static DynamicTrackSpline Create() {
		var go = new GameObject("DynamicTrackSpline", new System.Type[] { typeof(DynamicTrackSpline) });
		var cSpline = go.GetComponent<DynamicTrackSpline>();
		return cSpline;
	}

	public static DynamicTrackSpline CreateDefault() {
		var spline = Create();
		spline.Closed = false;
		spline.Orientation = CurvyOrientation.ControlPoints;
		spline.Add(new Vector3[] { 
			new Vector3(0.0f,0.0f,0.0f), 
			new Vector3(0.0f,0.0f,10.0f) });
		return spline;
	}

	public static DynamicTrackSpline Create( CurvySpline takeOptionsFrom ) {
		var spline = Create();
		if (takeOptionsFrom) {
			spline.CopyPropertiesFrom(takeOptionsFrom, true);
		}
		return spline;
	}

	public static DynamicTrackSpline Create( DynamicTrackSpline takeOptionsFrom ) {
		if (takeOptionsFrom) {
			return Create(takeOptionsFrom as CurvySpline);
		} else {
			return Create();
		}
	}

	// Use this for initialization
	void Start() {
	}
}

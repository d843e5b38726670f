/*
 * A track piece whose shape follows an editable spline, dynamicPath, with its input at the path's
 * first control point and its output at the last. Building an instance from a DynamicTrackRef
 * bends the reference's alignment and lane splines along a baked copy of the path, keeping each
 * spline's sideways and vertical offset from the start. The instance's output is then moved to the
 * bent splines' end points. While an instance exists, the path's own handles are hidden. When the
 * piece is selected, green splines mark the maximum width on both sides.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class DynamicTrack : TrackBase {

	/// <summary>
	/// The width gizmo offsets half of this, 18 units, to each side of the path.
	/// </summary>
	public const float maxTrackWidth = 36.0f;

	[HideInInspector]
	public DynamicTrackSpline dynamicPath;

	public float staticAlignDistanceIn = 30.0f;
	public float staticAlignDistanceOut = 30.0f;

	[System.NonSerialized]
	public bool alwaysShowMaxWidthSplines = false;

	public static DynamicTrack Create() {
		var go = new GameObject("Dynamic Track");
		var track = go.AddComponent<DynamicTrack>();
		track.Initialize();
		return track;
	}

	public DynamicTrackRef dynReference { get { return (reference as DynamicTrackRef); } }

	public DynamicTrackRef dynInstance { 
		get {
			return (instance as DynamicTrackRef);
		} 
	}

	protected override void Start() {
		base.Start();
	}

	public override void Initialize() {
		// Path
		dynamicPath = DynamicTrackSpline.CreateDefault();
		dynamicPath.transform.parent = this.transform;
		dynamicPath.owner = this;
		dynamicPath.transform.localPosition = Vector3.zero;
		dynamicPath.transform.localRotation = Quaternion.identity; // Why not? Always identity!

		// GetNextTrack and GetPrevTrack read only index 0 of these connections.
		AddConnectionPoint(TrackConnectionDirection.Input, -1);
		AddConnectionPoint(TrackConnectionDirection.Output, -1);

		base.Initialize();
	}

	public override void CaptureSplineLocalCache() {
		base.CaptureSplineLocalCache();

		CurvySplineLocalCache tmp = new CurvySplineLocalCache();
		tmp.Capture(dynamicPath);
		dynamicPath.skipDeinitialiseOnDisable = true; // We want Capture to persist

		// The capture is stored keyed by dynamicPath, alongside whatever the base call added.
		splineLocalCache.Add(dynamicPath, tmp);
	}

	public override void SetSplineAutoRefresh( bool autoRefresh ) {
		base.SetSplineAutoRefresh(autoRefresh);
		this.dynamicPath.AutoRefresh = autoRefresh;
	}

	public override void SetReference(TrackRefBase reference) {
		base.SetReference(reference);
	}

	public override CurvySpline FindSpline( string name ) {
		// Matching the path's name first means it takes priority over the base lookup.
		if (name == dynamicPath.name) {
			return dynamicPath;
		}
		return base.FindSpline(name);
	}

	public TrackBase GetNextTrack() {
		if (outputConnections[0].HasConnection()) {
			return outputConnections[0].other.parentTrack;
		}
		return null;
	}

	public TrackBase GetPrevTrack() {
		if (inputConnections[0].HasConnection()) {
			return inputConnections[0].other.parentTrack;
		}
		return null;
	}

	public void DisconnectOutput() {
		DisconnectOutput(0);
	}

	public void DisconnectInput() {
		DisconnectInput(0);
	}

	public override void DisconnectOutput(int outputId) {
		base.DisconnectOutput(outputId);
	}

	public override void ConnectOutput(int outputId, TrackBase target, int targetInputId) {
		base.ConnectOutput(outputId, target, targetInputId);
	}

	public override void DestroyInstance() {
		base.DestroyInstance();
	}

	public override void GetConnectionPosRot(TrackConnectionDirection dir, int connId, out Vector3 pos, out Quaternion rot) {
		Transform cpTransform;
		// Uses world position and rotation, so connected pieces line up in world space.
		if (dir == TrackConnectionDirection.Input)
			cpTransform = dynamicPath.GetFirstControlPoint().transform;
		else
			cpTransform = dynamicPath.GetLastControlPoint().transform;

		pos = cpTransform.position;
		rot = cpTransform.rotation;
	}

	#region Track Ref Pass.

	protected override TrackRefBase BuildPassInstance() {
		// The path must be built before it is interpolated and baked below.
		if (!dynamicPath.IsInitialized) {
			dynamicPath.RefreshImmediately();
		}

		var newInstance = GameObject.Instantiate(dynReference);
		newInstance.transform.parent = this.transform;
		// The instance is placed at the path's start point.
		newInstance.transform.position = dynamicPath.Interpolate(0.0f);
		newInstance.name = reference.name;

		var uniqueSplines = new List<TrackRefSpline>();
		newInstance.FindConnectedAlignmentSplines(ref uniqueSplines, true);
		newInstance.FindConnectedLaneSplines(ref uniqueSplines, true);

		var thisTransform = this.transform;
		// Both searches fill one list. Each spline's start is measured in this track's local space
		// relative to the input alignment point. For example, a lane starting at local (3, 0.5, 0)
		// with the alignment at the origin is bent with offset (3, 0.5).
		Vector3 startOffset = thisTransform.InverseTransformPoint(newInstance.GetConnections(TrackConnectionDirection.Input)[0].alignmentSplineCP.Position);

		var bakedPath = CurvyBakedFactory.Create(dynamicPath, -1);

		foreach (var spline in uniqueSplines) {
			spline.RefreshImmediately();
			Vector3 posOffset = thisTransform.InverseTransformPoint(spline[0].Position) - startOffset;
			DeformToSpline.DeformSplineEqualPoints(bakedPath, spline, new Vector2(posOffset.x, posOffset.y), 0.0f, 1.0f, false);
			// Copying the baked path's granularity keeps the bent spline's sampling in step with
			// the path.
			spline.Granularity = bakedPath.Granularity;
			spline.RefreshImmediately();
		}

		// The ref for dynamic track needs to act as an intermediary so remap the outputs to the final control points
		var refOutput = newInstance.outputs[0];
		// The output's alignment point and each lane point are replaced by the last control point
		// of their now-bent spline, so the next track attaches at the deformed ends.
		newInstance.outputs[0].alignmentSplineCP = refOutput.alignmentSplineCP.Spline.GetLastControlPoint();
		for (int l = 0; l < refOutput.laneCount; l++) {
			refOutput.laneCPs[l] = refOutput.laneCPs[l].Spline.GetLastControlPoint();
		}

		return newInstance;
	}

	// Override base and show/hide child splines marked dynamicOnly appropriately
	protected override void SetInstance(TrackRefBase newInstance) {
		// Path handles are shown only when there is no instance to edit around.
		dynamicPath.ShowConnections = dynamicPath.ShowOrientation = dynamicPath.ShowControlPoints = (newInstance == null);

		if (newInstance != null) {
			var uniqueSplines = new List<TrackRefSpline>();
			newInstance.FindConnectedAlignmentSplines(ref uniqueSplines, true);
			foreach (var spline in uniqueSplines) {
				spline.ShowGizmos = CurvySpline.GizmoVisibility.OnlySelected;
			}
		}
		base.SetInstance(newInstance);
	}

	#endregion

	#region Gizmo
	protected override void DrawGizmos(bool selected) {
		// Nothing is drawn until the path is initialized, because baking needs it.
		if (dynamicPath.IsInitialized) {
			base.DrawGizmos(selected);

			// Draw Max Side Width
			if (selected || alwaysShowMaxWidthSplines) {
				var bakedPath = CurvyBakedFactory.Create(dynamicPath, -1);

				// Offsets are ±maxTrackWidth/2 along x, giving one line on each side of the path.
				var left = DeformToSpline.DeformSplineToSpline(bakedPath, 100, bakedPath.Granularity, new Vector2(maxTrackWidth / 2.0f, 0.0f), 0.0f, 1.0f);
				left.ShowControlPoints = false;
				left.ShowApproximation = false;
				left.ShowOrientation = false;
				left.ShowTangents = false;
				left.DrawGizmos(selected, Color.green, -1);
				var right = DeformToSpline.DeformSplineToSpline(bakedPath, 100, bakedPath.Granularity, new Vector2(-maxTrackWidth / 2.0f, 0.0f), 0.0f, 1.0f);
				right.ShowControlPoints = false;
				right.ShowApproximation = false;
				right.ShowOrientation = false;
				right.ShowTangents = false;
				right.DrawGizmos(selected, Color.green, -1);
			}
		}
	}
	#endregion
}

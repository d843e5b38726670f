/*
 * Spins wheel transforms to match how far the object moved since the last call, and also runs in
 * edit mode. OnEnable records the starting position. Each UpdateWheels call turns the distance
 * travelled into degrees of roll about every wheel's local X axis, then stores the new position
 * for the next call. Validation checks the wheels only when some are assigned.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SidePopperModel : TrackObjectModel
{
	public Transform[] wheels;
	public float wheelRadius;
	public Vector3 lastPosition;

	protected override void Awake ()
	{
		base.Awake ();
	}

	protected override void OnDrawGizmos ()
	{
		base.OnDrawGizmos ();
	}
	protected override void OnDrawGizmosSelected ()
	{
		base.OnDrawGizmosSelected ();
	}

	public override void DrawGizmos (bool pSelected)
	{
		base.DrawGizmos (pSelected);
	}

	public override void RunValidation ()
	{
		if (wheels != null && wheels.Length > 0) {

			// UpdateWheels divides by the circumference, so a zero radius would make the wheels
			// useless.
			if (wheelRadius == 0)
				throw new ValidationException ("Wheel radius cannot be zero in SidePopperModel", gameObject);

			for (int i = 0; i < wheels.Length; i++) {
				if (wheels [i] == null)
					throw new ValidationException ("Null Wheel on SidePopperModel at index:" + i, gameObject);
			}
		}
	}

	void OnEnable ()
	{
		// Relies on Awake having set _transform, which Unity runs before OnEnable.
		lastPosition = _transform.position;
	}

	public void UpdateWheels ()
	{
		// Skips the work when there is nothing to turn or the radius is zero, which would divide
		// by zero below.
		if (wheels == null || wheels.Length == 0 || wheelRadius == 0)
			return;

		var distance = Vector3.Distance (lastPosition, _transform.position);
		// With wheelRadius 0.5 the circumference is about 3.14, so moving 1.57 units gives 180
		// degrees.
		var circumference = 2 * Mathf.PI * wheelRadius;

		// distance / circumference = rotation / 360
		// dist / circumference = rot / 360
		//dist * 360 / circumference = rot

		var rotationDegrees = 360 * distance / circumference;


		var plane = new Plane (_transform.forward, _transform.position);
		// True when lastPosition lies on the forward side of the plane through the current
		// position, meaning the move since the last call went against the forward direction.
		var facingForward = (plane.GetSide (lastPosition) == plane.GetSide (_transform.position + _transform.forward));

		// The sign flips so the wheels roll the other way in that case.
		if (facingForward) {
			rotationDegrees = -rotationDegrees;
		}

		for (int i = 0; i < wheels.Length; i++) {
			if (wheels [i] != null) {
				wheels [i].Rotate (new Vector3 (rotationDegrees, 0, 0));
			}
		}

		// Storing the position makes the next call measure only the new movement.
		lastPosition = _transform.position;
	}
}

/*
 * Base model for a train carriage that holds its mesh and truck transforms. Subclasses react to
 * placement and per-frame view updates through two virtual hooks. UpdateForSetup places the trucks
 * along local Z around the carriage origin and resets the meshes to that origin. Gizmos mark each
 * assigned part with a small wire sphere and, when a collision object is being visualised, draw
 * its boxes at this carriage's transform.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrainCarriageModel : TrackObjectModel
{
	public Transform carriageMeshes;
	public Transform frontTruck;
	public Transform backTruck;

	public float truckSpacing;

	protected override void Awake ()
	{
		base.Awake ();
	}

	public virtual void OnPlacedInTrack (int carriageIndex)
	{
	}

	public virtual void OnViewUpdate ()
	{
	}

	void UpdateForSetup ()
	{
		if (frontTruck) {
			// With truckSpacing 10, the front truck sits at local z -5 and the back truck at +5.
			frontTruck.transform.position = transform.TransformPoint (Vector3.forward * truckSpacing * -0.5f);
			frontTruck.transform.localRotation = Quaternion.identity;
		}
		if (backTruck) {
			backTruck.transform.position = transform.TransformPoint (Vector3.forward * truckSpacing * 0.5f);
			backTruck.transform.localRotation = Quaternion.identity;
		}
		if (carriageMeshes) {
			carriageMeshes.transform.localPosition = Vector3.zero;
			carriageMeshes.transform.localRotation = Quaternion.identity;
		}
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

		// Draws the collision's boxes with this model's matrix rather than the collision object's
		// own.
		if (visualiseCollisionObj != null)
			visualiseCollisionObj.GetComponent<TrainCarriageCollision> ().DrawGizmosForModel (this, pSelected);

		// The collision drawing leaves the model's matrix set, and the spheres below use world
		// positions.
		Gizmos.matrix = Matrix4x4.identity;

		if (frontTruck) {
			Gizmos.DrawWireSphere (frontTruck.transform.position, 0.25f);
		}
		if (backTruck) {
			Gizmos.DrawWireSphere (backTruck.transform.position, 0.25f);
		}
		if (carriageMeshes) {
			Gizmos.DrawWireSphere (carriageMeshes.transform.position, 0.25f);
		}
	}

	public Vector3 GetPickupPosFromOffset (TrainCarriageCollision pCollision, Vector3 pOffset)
	{
		// The pickup offset plus pOffset is taken in carriageMeshes' local space and returned in
		// world space.
		return carriageMeshes.TransformPoint (pCollision.carriagePickupOffset + pOffset);
	}
}

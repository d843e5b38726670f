/*
 * Draws a carriage's pickup and body volumes as gizmos. The pickup is a flat strip at the pickup
 * height and the body a thin vertical slab at half that height. Both are drawn at the collision's
 * own transform or, through DrawGizmosForModel, at a carriage model's transform.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrainCarriageCollision : TrackObjectCollision
{
	public float carriageLength;

	public Vector3 carriagePickupOffset;
	public float carriagePickupLength;

	protected override void Awake ()
	{
		base.Awake ();
	}

	void OnDrawGizmos ()
	{
		base.OnDrawGizmos ();

		DrawGizmosForTransform (this.transform.localToWorldMatrix, false);
	}

	void OnDrawGizmosSelected ()
	{
		base.OnDrawGizmosSelected ();

		DrawGizmosForTransform (this.transform.localToWorldMatrix, true);
	}

	public void DrawGizmosForModel (TrainCarriageModel pModel, bool pSelected)
	{
		DrawGizmosForTransform (pModel.transform.localToWorldMatrix, pSelected);
	}

	void DrawGizmosForTransform (Matrix4x4 localToWorld, bool pSelected)
	{
		Gizmos.matrix = localToWorld;
		if (pSelected)
			Gizmos.color = new Color (0.1f, 0.1f, 1.0f);
		else
			Gizmos.color = Color.gray;

		// Width 1, zero height and carriagePickupLength deep, centred at the pickup height; the x
		// and z of the offset are ignored.
		Gizmos.DrawCube (new Vector3 (0, carriagePickupOffset.y, 0), new Vector3 (1, 0, carriagePickupLength));
		// Zero width, height 1 and carriageLength deep, centred halfway up to the pickup height.
		Gizmos.DrawCube (new Vector3 (0, carriagePickupOffset.y * 0.5f, 0), new Vector3 (0, 1, carriageLength));
	}
}

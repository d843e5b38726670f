/*
 * Collision component that shows its length as a gizmo ray, blue when selected and gray otherwise.
 */
using UnityEngine;

public class SidePopperCollision : TrackObjectCollision
{
	public float length;

	protected override void Awake ()
	{
		base.Awake ();
	}

	public void OnDrawGizmos ()
	{
		DrawGizmos (false);
	}

	public void OnDrawGizmosSelected ()
	{
		DrawGizmos (true);
	}

	private void DrawGizmos (bool pSelected)
	{
		Gizmos.matrix = this.transform.localToWorldMatrix;
		if (pSelected)
			Gizmos.color = new Color (0.1f, 0.1f, 1.0f);
		else
			Gizmos.color = Color.gray;

		Vector3 s = this.transform.position - Vector3.forward * length * 0.5f;
		Vector3 h = Vector3.forward * length;
		// The ray spans length units, starting half a length back so it is centred on the start
		// point.
		Gizmos.DrawRay (s, h);

		// Resets the matrix so later gizmo drawing is unaffected.
		Gizmos.matrix = Matrix4x4.identity;
	}
}

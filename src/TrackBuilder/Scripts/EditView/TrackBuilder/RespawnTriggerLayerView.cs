/*
 * Previews a respawn trigger: on top of the base trigger gizmos it draws a green sphere of radius
 * 1 at the object's position.
 */
using UnityEngine;

public class RespawnTriggerLayerView : TriggerObjectLayerView
{
	public new RespawnTriggerData data
	{
		get { return (RespawnTriggerData)base.data; }
	}

	protected override string GetTrackObjectTypeName()
	{
		return "Respawn";
	}

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void OnDrawGizmos()
	{
		DrawGizmos(false);
	}

	protected override void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	protected override void DrawGizmos(bool selected)
	{
		base.DrawGizmos(selected);

		// Draw the explicit gizmo.
		Gizmos.color = Color.green;
		// Identity matrix, so the sphere is placed in world space rather than under a matrix left
		// by the base gizmos.
		Gizmos.matrix = Matrix4x4.identity;
		Gizmos.DrawSphere(transform.position, 1.0f);
	}
}

/*
 * Enlarges culling bounds: on Awake it replaces the shared mesh's bounds with a box of
 * sizeOverride around the original centre, and it draws that box as a wire gizmo.
 */
using UnityEngine;

[RequireComponent (typeof (MeshFilter))]
public class MeshBoundsExtender: MonoBehaviour
{
	public Vector3 sizeOverride;

	private void Awake ()
	{
		var mesh = GetComponent<MeshFilter> ().sharedMesh;
		var bounds = new Bounds (mesh.bounds.center, sizeOverride);
		// Editing sharedMesh changes the bounds for every object that uses this mesh asset.
		mesh.bounds = bounds;
	}

	private void OnDrawGizmos ()
	{
		BoundsCube (Color.blue);
	}

	private void BoundsCube (Color color)
	{
		// Draws in local space so the box follows the object's rotation and scale, then the matrix
		// is reset.
		Gizmos.matrix = this.transform.localToWorldMatrix;
		var mesh = GetComponent<MeshFilter> ().sharedMesh;

		Gizmos.color = color;
		Gizmos.DrawWireCube (mesh.bounds.center, sizeOverride);
		Gizmos.matrix = Matrix4x4.identity;
	}

	private void OnDrawGizmosSelected ()
	{
		BoundsCube (Color.cyan);
	}
}

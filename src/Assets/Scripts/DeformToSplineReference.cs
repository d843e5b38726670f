using UnityEngine;

// IMPORTANT: Use this script so that unity serializes these member variables
// and doesn't call the constructor and perform intialisation of member variables
// in a constructor, which won't get called during serialisation
[ExecuteInEditMode]
public class DeformToSplineReference : MonoBehaviour {

	/// <summary>
	/// Z length of one mesh repeat. While autoCalculateRepeatBounds is on, this is overwritten from
	/// the mesh bounds.
	/// </summary>
	public float repeatLengthZ = 10.0f;
	public float repeatMinZ;
	public bool autoCalculateRepeatBounds = true;

	public Mesh GetSharedMesh() {
		var meshFilter = GetComponent<MeshFilter>();
		if(meshFilter != null) {
			return meshFilter.sharedMesh;
		}
		return null;
	}

	// Use this for initialization
	void Awake() {
		if (autoCalculateRepeatBounds) {
			if (GetSharedMesh() != null) {
				CalcRepeatBounds();
			}
		}
	}

	// Update is called once per frame
	void Update() {
		// With ExecuteInEditMode this also runs in the editor, so the bounds follow mesh edits
		// every frame. Turn off autoCalculateRepeatBounds to keep values set by hand.
		if (autoCalculateRepeatBounds) {
			if (GetSharedMesh() != null) {
				CalcRepeatBounds();
			}
		}
	}

	/// <summary>
	/// Uses the mesh's local bounds. For example, z from -2 to 8 gives repeatMinZ -2 and
	/// repeatLengthZ 10.
	/// </summary>
	void CalcRepeatBounds() {
		Mesh mesh = GetSharedMesh();
		repeatMinZ = mesh.bounds.min.z;
		repeatLengthZ = mesh.bounds.size.z;
	}

	// Only visible in Scene view:
	public void OnDrawGizmosSelected() {
		var mesh = GetSharedMesh();

		float x = 0.0f;

		var bottomLeft = new Vector3(x, mesh.bounds.min.y, 0.0f);
		var topLeft = new Vector3(x, mesh.bounds.min.y, 0.0f);
		var topRight = new Vector3(x, mesh.bounds.min.y, 0.0f);
		var bottomRight = new Vector3(x, mesh.bounds.min.y, 0.0f);

		bottomLeft.z = topLeft.z = repeatMinZ;
		topRight.z = bottomRight.z = repeatMinZ + repeatLengthZ;
		bottomLeft.x = bottomRight.x = mesh.bounds.min.x;
		topLeft.x = topRight.x = mesh.bounds.max.x;

		bottomLeft = transform.TransformPoint(bottomLeft);
		topLeft = transform.TransformPoint(topLeft);
		topRight = transform.TransformPoint(topRight);
		bottomRight = transform.TransformPoint(bottomRight);

		Gizmos.DrawLine(bottomLeft, topLeft);
		Gizmos.DrawLine(topLeft, topRight);
		Gizmos.DrawLine(topRight, bottomRight);
		Gizmos.DrawLine(bottomRight, bottomLeft);

		float yy = 0.0f;

		var upVec = new Vector3(yy, mesh.bounds.size.y, 0.0f);

		Gizmos.DrawLine(bottomLeft, bottomLeft + upVec);
		Gizmos.DrawLine(topLeft, topLeft + upVec);
		Gizmos.DrawLine(topRight, topRight + upVec);
		Gizmos.DrawLine(bottomRight, bottomRight + upVec);

		Gizmos.DrawLine(bottomLeft + upVec, topLeft + upVec);
		Gizmos.DrawLine(topLeft + upVec, topRight + upVec);
		Gizmos.DrawLine(topRight + upVec, bottomRight + upVec);
		Gizmos.DrawLine(bottomRight + upVec, bottomLeft + upVec);
	}
}

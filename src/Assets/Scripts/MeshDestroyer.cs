/*
 * Destroys the referenced mesh when this component is destroyed.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MeshDestroyer : MonoBehaviour {
	public Mesh meshToDestroy;

	void OnDestroy() {
		Destroy(meshToDestroy);
	}
}

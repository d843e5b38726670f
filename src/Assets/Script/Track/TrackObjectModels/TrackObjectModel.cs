/*
 * Base component for track object visuals that also runs in edit mode. Awake caches its transform
 * and GameObject. Both gizmo callbacks route into one overridable DrawGizmos with a selection
 * flag. Validation rejects missing meshes and any mesh collider.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrackObjectModel : MonoBehaviour, ValidationUtility.IValidatable
{
	public static bool drawCollision = true;

	[HideInInspector]
	public Transform _transform;
	[HideInInspector]
	public GameObject _gameObject;

	/// <summary>
	/// Not saved with the scene or prefab; subclasses such as TrainCarriageModel read it when
	/// drawing gizmos.
	/// </summary>
	[System.NonSerialized]
	public GameObject visualiseCollisionObj;

	public virtual void RunValidation ()
	{
		ValidationUtility.CheckMissingMeshes (gameObject);
		// The search includes inactive children, so a disabled mesh collider also fails
		// validation.
		if (gameObject.GetComponentsInChildren<MeshCollider> (true).Length > 0)
			throw new ValidationException ("Did not expect mesh colliders on any objects in the project as they cost FPS and require an increase in mesh data size ", gameObject);
	}

	protected virtual void Awake ()
	{
		_transform = this.transform;
		_gameObject = gameObject;
	}

	protected virtual void OnDrawGizmos ()
	{
		DrawGizmos (false);
	}
	protected virtual void OnDrawGizmosSelected ()
	{
		DrawGizmos (true);
	}
	public virtual void DrawGizmos (bool pSelected)
	{
	}
}

/*
 * Caches every collider under the object in Awake, including inactive ones, and records their
 * original names. Those names are then overwritten to encode a grind group and later restored.
 * SetGrindGroup writes the prefix plus the group onto every collider, FindGrindGroup reads it back
 * from one collider, and ResetColliderNames restores the recorded names unless
 * preserveColliderNames is set. Awake must run before these naming methods, since they index the
 * cached arrays.
 */
using System.Linq;
using UnityEngine;

public class TrackObjectCollision : MonoBehaviour, ValidationUtility.IValidatable
{
	[HideInInspector]
	public Transform _transform;
	[HideInInspector]
	public GameObject _gameObject;

	[HideInInspector]
	public Collider[] colliders;
	[HideInInspector]
	public string[] defaultColliderNames;

	public CollisionCutsceneInfo cutsceneInfo;

	public string metricDeathName;

	public const string kGrindGroupPrefix = "Grind:";

	public const string kPreserveColliderNamesToolTip = "This assumes the object won't be grindable as it stops the grind groups working on this object, so you won't build up your grind multiplier. But is useful for some special colliders";

	[Tooltip (kPreserveColliderNamesToolTip)]
	public bool preserveColliderNames = false;

	protected virtual void Awake ()
	{
		_transform = this.transform;
		_gameObject = gameObject;

		colliders = _gameObject.GetComponentsInChildren<Collider> (true);

		// Parallel to colliders: entry i holds the name colliders[i] had in Awake, which
		// SetGrindGroup(null) restores.
		defaultColliderNames = new string[colliders.Length];
		for (int i = 0; i < colliders.Length; ++i) {
			defaultColliderNames [i] = colliders [i].name;
		}
	}

	public virtual void RunValidation ()
	{
		if (gameObject.GetComponentsInChildren<MeshCollider> (true).Length > 0)
			throw new ValidationException ("Did not expect mesh colliders on any objects in the project as they cost FPS and require an increase in mesh data size ", gameObject);

		if (cutsceneInfo.type != eCollisionCutsceneType.None && cutsceneInfo.marker == null)
			throw new ValidationException ("Expected cutscene marker to be setup as it is flagged to be used", gameObject);

		// The Transform search includes this object's own transform, so the marker may be the root
		// or any descendant, active or not.
		if (cutsceneInfo.type != eCollisionCutsceneType.None && cutsceneInfo.marker != null && gameObject.GetComponentsInChildren<Transform> (true).Contains (cutsceneInfo.marker) == false)
			throw new ValidationException ("Expected cutscene marker to be a child of this object", gameObject);
		
		// Together with the checks above, a marker must be set exactly when a cutscene type other
		// than None is chosen.
		if (cutsceneInfo.type == eCollisionCutsceneType.None && cutsceneInfo.marker != null)
			throw new ValidationException ("Expected cutscene marker to be null as it is NOT flagged to be used", gameObject);

		if (string.IsNullOrEmpty (metricDeathName))
			throw new ValidationException ("Expected metricDeathName to be set", gameObject);
	}

	public void ResetColliderNames ()
	{
		if (preserveColliderNames == true)
			return;

		// A null group takes the restore branch, putting back the names recorded in Awake.
		SetGrindGroup (null);
	}

	public void SetGrindGroup (string pName)
	{
		if (string.IsNullOrEmpty (pName) == false) {
			// For example, group "Rail1" renames every collider to "Grind:Rail1", so all of them
			// report the same group.
			var lName = kGrindGroupPrefix + pName;
			for (int i = 0; i < colliders.Length; ++i) {
				colliders [i].name = lName;
			}

		} else {
			for (int i = 0; i < colliders.Length; ++i) {
				colliders [i].name = defaultColliderNames [i];
			}
		}
	}

	public static string FindGrindGroup (Collider collider)
	{
		// "Grind:Rail1" yields "Rail1", a bare "Grind:" yields an empty string, and any other name
		// yields null.
		if (collider.name.StartsWith (kGrindGroupPrefix)) {
			return collider.name.Substring (kGrindGroupPrefix.Length);
		} else {
			return null;
		}
	}

	public void OnDrawGizmos ()
	{
		DrawGizmos (false);
	}

	public void OnDrawGizmosSelected ()
	{
		DrawGizmos (true);
	}

	void DrawGizmos (bool pSelected)
	{
	}
}

/// <summary>
/// Pairs a collision cutscene type with the transform that positions it; RunValidation ties the two
/// together.
/// </summary>
[System.Serializable]
public class CollisionCutsceneInfo
{
	public eCollisionCutsceneType type;

	[Tooltip ("Set a transform to be used to position the collision cutscene. Ensure useCutsceneMarker is enabled.")]
	public Transform marker;
}

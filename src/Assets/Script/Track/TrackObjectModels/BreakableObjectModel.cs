/*
 * Holds the references for a breakable track object: the intact and broken models, an optional
 * sound, a particle name and a transform that places the particles. Validation adds checks for the
 * original model, placeholder and particle name to the base mesh checks. In play mode, Awake logs
 * an error with the prefab path when the original model is missing.
 */
using UnityEngine;


public class BreakableObjectModel: TrackObjectModel
	, ValidationUtility.IValidatable
{
	public GameObject original;

	public GameObject broken;

	[Tooltip ("You only need to set this if the object is indestructible, as destructable sfx are played by miderel")]
	public AudioClip sfx;

	[TrackParticleName]
	public string particlesName;
	public Transform particlePlaceholder;

	public override void RunValidation ()
	{
		base.RunValidation ();

		if (original == null) {
			throw new ValidationException ("Original model is not setup on BreakableObjectModel", gameObject);
		}

		if (particlePlaceholder == null) {
			throw new ValidationException ("particlePlaceholder is not setup on BreakableObjectModel to determine which way to fire particles on break", gameObject);
		}

		if (string.IsNullOrEmpty (particlesName))
			throw new ValidationException ("Particles haven't been chosen.", gameObject);
	}

	protected override void Awake ()
	{
		base.Awake ();

		// The error is only logged while playing, so edit-time loading stays quiet and validation
		// reports the problem instead.
		if (Application.isPlaying) {
			if (original == null) {
				Debug.LogError ("[Track] BreakableObjectModel is not setup on prefab: " + TrackSystemHelper.TryGetPrefabPath (gameObject), gameObject);
			}
		}
	}

	/// <summary>
	/// These public callbacks hide the base ones and forward to them, so drawing still runs through
	/// the overridable DrawGizmos.
	/// </summary>
	public void OnDrawGizmos ()
	{
		base.OnDrawGizmos ();
	}
	public void OnDrawGizmosSelected ()
	{
		base.OnDrawGizmosSelected ();
	}

	public override void DrawGizmos (bool selected)
	{
		base.DrawGizmos (selected);
	}
}

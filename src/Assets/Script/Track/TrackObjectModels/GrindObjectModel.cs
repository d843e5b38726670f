using UnityEngine;


[System.Obsolete]
public class GrindObjectModel: TrackObjectModel
	, IAssetTokenMessages
{
	/// <summary>
	/// this is needed to allow for a trick mat to actually have material we can swap out
	/// we can't use the shared mesh on the meshfilter because we don't want to change the colour or texture of all the grind objects
	/// </summary>
	public MeshRenderer[] trickMeshTargets = null;

	public static Material trickMaterials = null;
	private Material[] originalMaterials = null;

	protected override void Awake ()
	{
		base.Awake ();

		// originalMaterials is index-aligned with trickMeshTargets; a null target leaves a null
		// slot.
		if (trickMeshTargets != null) {
			originalMaterials = new Material[trickMeshTargets.Length];
			for (int i = 0; i < trickMeshTargets.Length; i++) {
				if (trickMeshTargets [i] == null) {
					Debug.LogError ("TrickMeshTargets has null elements! Clear or set these in the GrindObjectModel:" + gameObject.name, gameObject);
				} else {
					originalMaterials [i] = (trickMeshTargets [i]).sharedMaterial;
				}
			}
		}
	}

	public void ApplyTrickMaterial (Material pTrickMat)
	{
		for (int i = 0; i < trickMeshTargets.Length; i++) {
			// Renderer.material makes a per-renderer copy, so other grind objects keep their look.
			trickMeshTargets [i].material = pTrickMat;
		}
	}

	public void RestoreOriginalMaterials ()
	{
		if (trickMeshTargets != null) {
			for (int i = 0; i < trickMeshTargets.Length; i++) {
				// sharedMaterial points the renderer back at the cached material instead of its
				// own copy.
				trickMeshTargets [i].sharedMaterial = originalMaterials [i];
			}
		}
	}

	public void OnTakenFromPool ()
	{
	}
	/// <summary>
	/// Pooled objects return with their original materials, so the next user gets no trick
	/// material.
	/// </summary>
	public void OnReturnToPool ()
	{
		RestoreOriginalMaterials ();
	}
}

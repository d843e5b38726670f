/*
 * On any trigger entry, this hides the dynamite mesh and plays the explosion particles. Taking the
 * instance from the pool shows the mesh again.
 */
using UnityEngine;

public class DynamiteExplosionEffect : MonoBehaviour, IAssetTokenMessages
{
	// parent Declarations

	private MeshRenderer[] targetMesh;
	private GameObject parent;
	private ParticleSystem[] targetParticles;

	public void OnTakenFromPool ()
	{
		targetMesh[0].enabled = true;
	}

	public void OnReturnToPool ()
	{
	}

	void OnTriggerEnter (Collider other)
	{
		targetParticles[0].Play ();
		targetMesh[0].enabled = false;
	}

	public void Awake ()
	{
		parent = this.transform.parent.gameObject;
		if (parent != null)
		{
			targetMesh = parent.GetComponentsInChildren<MeshRenderer>(true);
			// Scans the parent's direct children for one named "CFX_Explosion" and keeps its
			// particle systems. If several match, the last one wins. Only element 0 of each array
			// is used.
			for (int i = 0; i < parent.transform.childCount; i++)
			{
				if (parent.transform.GetChild (i).gameObject.GetComponentsInChildren<ParticleSystem> (true) != null && parent.transform.GetChild (i).gameObject.name == "CFX_Explosion")
				{
					targetParticles = parent.transform.GetChild (i).gameObject.GetComponentsInChildren<ParticleSystem> (true);
				}
			}
		}
	}
}

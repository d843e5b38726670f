/*
 * Stops this object's particle system, cached on Awake, once no camera renders the object anymore.
 */
using UnityEngine;

public class EndParticles : MonoBehaviour
{
	// private fields
	private ParticleSystem m_ParticleSystem;

	// Private methods
	private void Awake()
	{
		m_ParticleSystem = GetComponent<ParticleSystem>();
	}

	private void OnBecameInvisible()
	{
		if (m_ParticleSystem != null)
		{
			m_ParticleSystem.Stop();
		}
	}
}

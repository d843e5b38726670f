/*
 * Steps every particle system found under this object by unscaled frame time times speed, so they
 * keep animating while Time.timeScale is zero.
 */
using UnityEngine;

public class UnscaledTimeParticles : MonoBehaviour
{
	public float speed = 1.0f;

    private ParticleSystem[] systems;

    private void Awake()
    {
        systems = GetComponentsInChildren<ParticleSystem>(true);
    }

    private void Update()
    {
        for (int i = 0; i < systems.Length; i++)
        {
			systems[i].Simulate(Time.unscaledDeltaTime*speed, true, false);
        }
    }
}

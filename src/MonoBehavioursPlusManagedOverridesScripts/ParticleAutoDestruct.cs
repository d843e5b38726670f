using System.Collections;
using UnityEngine;
/// <summary>
/// Particle World Objects (Raygun, TNT explosions) cause a permanent
/// drain on performance if they are left running.
/// This component deactivates the parent object once a particle system has finished its cycle
/// for World Objects.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class ParticleAutoDestruct : MonoBehaviour
{
  public GameObject m_Parent;

  private void OnEnable()
  {
    // The coroutine waits before first touching m_Parent, so the default assigned below is in
    // place by then.
    StartCoroutine ("CheckIfAlive");
    if (m_Parent == null)
      m_Parent = this.gameObject;
  }
  IEnumerator CheckIfAlive()
  {
    ParticleSystem ps = this.GetComponent<ParticleSystem> ();
    while (ps != null) {
      // Polling every half second means deactivation can lag the end of the effect by up to 0.5 s.
      // IsAlive(true) also counts child systems.
      yield return new WaitForSeconds (0.5f);
      if (!ps.IsAlive (true)) {
        m_Parent.SetActive (false);
        break;
      }
    }
  }
}

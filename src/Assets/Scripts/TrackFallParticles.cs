/*
 * When a kart enters, this plays every particle system under each assigned entry. The switch
 * blocks replays until a kart exits the trigger.
 */
using UnityEngine;

[System.Obsolete("Can we delete this")]
public class TrackFallParticles : MonoBehaviour {
	public ParticleSystem[] trackParticles;

	private bool lTriggerSwitch = true;

	void OnTriggerEnter (Collider other) {
		if (other.tag == "Kart" && lTriggerSwitch) {
			lTriggerSwitch = false;
			for (int i = 0; i < trackParticles.Length; i++) {
				if (trackParticles [i] != null) {
					foreach (ParticleSystem particle in trackParticles[i].gameObject.GetComponentsInChildren<ParticleSystem>()) { particle.Play (); }
				}
			}
		}
	}
	
	void OnTriggerExit(Collider other){
		if(other.tag == "Kart"){
			lTriggerSwitch = true;
		}
	}
}

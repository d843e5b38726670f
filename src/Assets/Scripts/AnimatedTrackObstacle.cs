/*
 * When a Kart-tagged collider enters, this plays the "Base Stack" animation; when it leaves, the
 * clip is sampled at time 0 to reset the pose.
 */
using UnityEngine;
using System.Collections;

[System.Obsolete("This is obsolete right? Can be deleted? OnTriggerExit does not get called anymore.")]
public class AnimatedTrackObstacle : MonoBehaviour {

	void OnTriggerEnter (Collider other) {
		if (other.tag == "Kart") 
		{
			gameObject.GetComponent<Animation>().Play("Base Stack"); 
		}
	}

	void OnTriggerExit(Collider other){
		if (other.tag == "Kart"){
			this.GetComponent<Animation>().clip.SampleAnimation(this.gameObject, 0f);
		}
	}



}

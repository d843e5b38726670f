/*
 * On Awake, sets a random yaw in whole degrees from 0 to 359 and a random height scale from 0.6 to
 * 1.
 */
using UnityEngine;

public class MountainTallCentreStartRotation : MonoBehaviour
{
	void Awake ()
	{
		transform.rotation = Quaternion.Euler (0.0f, Random.Range (0, 360), 0.0f);
		transform.localScale = new Vector3 (1.0f, Random.Range (0.6f, 1.0f), 1.0f);
	}
}

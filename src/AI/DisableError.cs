/*
 * When disabled during play, it sets its GameObject active again, so deactivating the object
 * doesn't stick.
 */
using UnityEngine;

public class DisableError : MonoBehaviour
{
	void OnEnable()
	{
	
	}

	void OnDisable()
	{
		if (Application.isPlaying)
		{
			gameObject.SetActive(true);
		}
	}
}

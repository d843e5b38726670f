/*
 * Forwards every trigger entry on this object's collider to the singleton MiderelController, whose
 * internal handler reacts to it.
 */
using UnityEngine;

public class MiderelCollisionDelegation : MonoBehaviour 
{
	// Private fields
	private GameObject m_GameObject;

	// Private methods
	private void Start () 
	{
		m_GameObject = gameObject;
	}

	private void OnTriggerEnter(Collider collider)
	{
		var miderelController = SingletonMonoBehaviour<MiderelController>.Instance;
		miderelController.OnTriggerEnterInternal (collider);
	}
}

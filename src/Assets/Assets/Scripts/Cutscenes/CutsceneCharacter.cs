/*
 * Each frame copies this object's world position and rotation onto the MiderelController
 * singleton's transform, making it follow this object.
 */
using UnityEngine;

public class CutsceneCharacter : MonoBehaviour
{
	private Transform m_Transform;

	// Unity methods
	private void Awake()
	{
		m_Transform = GetComponent<Transform>();
	}
	private void Update()
	{
		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position	= m_Transform.position;
		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.rotation	= m_Transform.rotation;
	}
}

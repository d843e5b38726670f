/*
 * Pins this object to a named bone, copying its world position and rotation in LateUpdate, after
 * other updates have run.
 */
using UnityEngine;

public class FollowBone : MonoBehaviour
{
	// public fields
	public string m_BoneName = "";

	// private fields
	private Transform m_Transform;
	private Transform m_BoneTransform;

	// Private methods
	private void LateUpdate ()
	{
		if (m_Transform != null && m_BoneTransform != null) {
			m_Transform.position = m_BoneTransform.position;
			m_Transform.rotation = m_BoneTransform.rotation;
		}
	}

	private void OnEnable ()
	{
		m_Transform = transform;

		var miderelController = SingletonMonoBehaviour<MiderelController>.Instance;
		// Find resolves the name or slash path beneath the rig root's parent; a miss leaves null,
		// so LateUpdate copies nothing.
		m_BoneTransform = miderelController.m_MiderelRigTransformRoot.parent.Find (m_BoneName);
	}

	private void OnDisable ()
	{
		m_BoneTransform = null;
	}
}

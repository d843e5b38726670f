/*
 * Exposes a serialized array of offset vectors for other components to read.
 */
using UnityEngine;

public class CameraCharacterOffset : MonoBehaviour {

	public Vector3[] m_CharacterOffset;
}

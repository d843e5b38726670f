/*
 * On Awake, turns this object on or off according to the serialized m_Google flag alone.
 */
using UnityEngine;

public class PlatformRequirement : MonoBehaviour
{
	private void Awake()
	{
		base.gameObject.SetActive(this.m_Google);
	}

	[SerializeField]
	private bool m_ChinaSafe;

	[SerializeField]
	private bool m_Google;

	[SerializeField]
	private bool m_iOS;

	[SerializeField]
	private bool m_WebPlayer;
}

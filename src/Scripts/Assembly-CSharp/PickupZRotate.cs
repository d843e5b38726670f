/*
 * Spins the object about its local Z axis each frame, using m_ZRotate sampled at accumulated time
 * and multiplied by m_ZRotateScale as the angle in degrees.
 */
using UnityEngine;

public class PickupZRotate : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		this._animTime += Time.deltaTime;
		float z = this.m_ZRotate.Evaluate(this._animTime) * this.m_ZRotateScale;
		base.transform.localRotation = Quaternion.Euler(0f, 0f, z);
	}

	public float m_ZRotateScale = 5f;

	public AnimationCurve m_ZRotate;

	private float _animTime;
}

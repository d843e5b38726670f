/*
 * Turns a pickup's glow toward the main camera each frame while spinning and scaling its child
 * Glowy_1 along a curve. OnEnable resets the spin and curve time so a re-enabled object restarts
 * its animation. Start caches the camera in a static shared by all instances.
 */
using UnityEngine;

public class PickupGlow : MonoBehaviour
{
	public AnimationCurve m_ScaleCurve;

	private static Transform m_Camera = null;
	private static Vector3 m_Rotation = Vector3.zero;
	private Transform m_Transform;
	private Transform m_TransformGlow1;
	private float m_Spin1;
	private float m_Spin2 = 60.0f;
	private float m_Time;

	void Start()
	{
		m_Transform = base.transform;
		m_TransformGlow1 = base.transform.Find("Glowy_1");

		if (m_Camera == null)
		{
			m_Camera = CameraController.Instance.mainCameraTransform;
		}
	}

	void OnEnable()
	{
		m_Time = 0.0f;
		m_Spin1 = 0.0f;
		m_Spin2 = 60.0f;
	}

	void Update()
	{
		if (m_Camera != null)
		{
			m_Transform.LookAt(m_Camera.position);
		}

		if (m_TransformGlow1 != null)
		{
			// Keeps the child's current x and y angles and replaces only z with the accumulated
			// spin of 50 degrees per second.
			m_Rotation = m_TransformGlow1.localRotation.eulerAngles;
			m_Spin1 += 50.0f * Time.deltaTime;
			m_Rotation.z = m_Spin1;
			m_TransformGlow1.localRotation = Quaternion.Euler(m_Rotation);

			m_TransformGlow1.localScale = Vector3.one * m_ScaleCurve.Evaluate(m_Time);
		}

		m_Time += Time.deltaTime;
	}
}

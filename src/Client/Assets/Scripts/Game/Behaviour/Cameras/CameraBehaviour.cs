/*
 * Base camera mode that a controller drives. Each frame, subclasses compute the protected position
 * and rotation in InternalUpdate, and InterpolateUpdateResults then copies them onto the cached
 * transform. DoShake adds a curve-driven offset to position, and UpdateCurvedWorld adds this
 * mode's weighted bend values to a shared curved-world controller. m_Transform is only assigned in
 * Reset, so Reset has to run before InterpolateUpdateResults.
 */
using System;
using UnityEngine;
using VacuumShaders.CurvedWorld;

public class CameraBehaviour : MonoBehaviour
{
	public CameraBehaviour returnBehaviour;

	[Range(1, 179)]
	public float fieldOfView = 60f;
	public float transitionTime = 1f;
	[Header("~ Shake ~")]
	public AnimationCurve m_Shake;
	public Vector3 m_ShakeAmplify = Vector3.zero;
	public Vector3 m_TimeAmplify = Vector3.zero;
	/// <summary>
	/// Length in seconds of the shake countdown. The shake offset is only scaled down during its
	/// final second.
	/// </summary>
	public float m_ShakeFade = 1;
	Vector3 m_ShakeTime = Vector3.zero;
	Vector3 m_ShakePos = Vector3.zero;

	private bool m_UseShake = false;
	private float m_ShakeAmount = 0;

	 [Header("~ Curved World ~")]
	public AnimationCurve XAxisBendCurve;
	public float XAxisBendDuration;
	public float XAxisBendMax;
	public float XAxisBendMin;
	private float _xBendTimer = 0;

	public AnimationCurve YAxisBendCurve;
	public float YAxisBendDuration;
	public float YAxisBendMax;
	public float YAxisBendMin;
	private float _yBendTimer = 0;

	//========================================================
	public bool CamersShake
	{
		// The getter reads the remaining countdown, not m_UseShake. The setter always restarts the
		// countdown from m_ShakeFade.
		get { return m_ShakeAmount > 0; }
		set
		{
			m_UseShake = value;
			m_ShakeAmount = m_ShakeFade;
		}
	}
	
	public CameraController controller { get; set; }
	public Transform m_Transform { get; protected set; }

	protected Vector3 position;
	protected Quaternion rotation;
	
	protected bool inUse;

	public virtual void InternalUpdate()
	{

	}

	//========================================================
	internal void DoShake(bool lPause)
	{
		if (m_UseShake)
		{
			// Don't Update on pause
			if (!lPause)
			{
				// This counts down only while unpaused. When paused, the last computed m_ShakePos
				// is still added each frame.
				m_ShakeAmount -= Time.deltaTime;
				
				if (m_ShakeAmount < 0)
				{
					m_ShakeAmount = 0;
					m_UseShake = false;
				}
				
				// Each axis advances its own time along the same curve at its own rate, so the
				// axes can drift out of phase.
				m_ShakeTime += Time.deltaTime * m_TimeAmplify;

				m_ShakePos.x = m_ShakeAmplify.x * m_Shake.Evaluate(m_ShakeTime.x);
				m_ShakePos.y = m_ShakeAmplify.y * m_Shake.Evaluate(m_ShakeTime.y);
				m_ShakePos.z = m_ShakeAmplify.z * m_Shake.Evaluate(m_ShakeTime.z);
			}

			// Example with m_ShakeFade 2: the full offset is applied for the first second, then
			// scaled linearly from 1 down to 0 over the last second.
			if (m_ShakeAmount < 1)
				position += m_ShakePos * m_ShakeAmount;
			else
				position += m_ShakePos;
		}
	}

    public virtual void InterpolateUpdateResults()
    {
        m_Transform.localPosition = position;
        m_Transform.localRotation = rotation;
    }

	//========================================================
	internal void UpdateCurvedWorld(CurvedWorld_GlobalController _CurvedWorldController, float weight)
	{
		// The bend timers only advance while this mode has full weight, so the curve holds still
		// during a blend.
		if (weight >= 1)
		{
			// update our timers
			_xBendTimer += Time.deltaTime;
			_yBendTimer += Time.deltaTime;
		}

		// check for looping
		if (_xBendTimer > XAxisBendDuration)
		{
			_xBendTimer = 0;
		}
		
		if (_yBendTimer > YAxisBendDuration)
		{
			_yBendTimer = 0;
		}
		
		// Maps a curve value in -1..1 onto Min..Max. Example: Min 2, Max 6 gives half 2 and offset
		// = curve*2 + 4, so the result spans 2..6.
		float xhalf = (XAxisBendMax - XAxisBendMin) / 2;
		float yhalf = (YAxisBendMax - YAxisBendMin) / 2;
		
		float xOffset = (XAxisBendCurve.Evaluate(_xBendTimer/XAxisBendDuration) * xhalf) + (xhalf + XAxisBendMin);
		float yOffset = (YAxisBendCurve.Evaluate(_yBendTimer/YAxisBendDuration) * yhalf) + (yhalf + YAxisBendMin);
		
		// The offsets are added rather than assigned, so weighted contributions from several calls
		// in a frame sum.
		_CurvedWorldController._V_CW_X_Bend_Size_GLOBAL += xOffset * weight; // vanishing point length
		_CurvedWorldController._V_CW_Y_Bend_Size_GLOBAL += yOffset * weight; // vanishing point height
	}
	
	public virtual void Reset()
	{
		// Caches the transform that InterpolateUpdateResults writes to.
		m_Transform = transform;

		rotation = Quaternion.identity;
	}
	
	//========================================================
	public virtual void BeginUse()
	{
		m_UseShake = false;
		inUse = true;

		// reset the curved world timers
		_xBendTimer = 0;
		_yBendTimer = 0;
	}
	
	//========================================================
	public virtual void EndUse()
	{
		m_UseShake = false;
		inUse = false;
	}

	//========================================================
	protected void ApplyReturnBehaviour()
	{
		// Hands control to the configured follow-up mode through the controller.
		if (returnBehaviour != null && controller != null)
		{
			controller.BeginUse(returnBehaviour, true);
		}
	}
}

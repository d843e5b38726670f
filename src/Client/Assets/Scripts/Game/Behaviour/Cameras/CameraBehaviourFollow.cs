/*
 * Chase camera that sits behind the player along the lane heading. It yaws and offsets sideways
 * according to the player's lateral position. Curves sampled at the absolute X position are
 * mirrored by sign, so they only describe one side. Shake is applied last, on top of the computed
 * position.
 */
using UnityEngine;

public class CameraBehaviourFollow : CameraBehaviour
{
	public float height = 1;
	public float distance = 3;
	
	[Range(-180, 180)]
	public float pitch = 0;

	[Range(-180, 180)]
	public float m_YRoataionOffset = 0;

	[Range(-10, 10)]
	public float m_FocusOffset = 0;

	public bool m_StaticHeight;

	public AnimationCurve m_LaneRotationCurve;
	public float m_LaneRotation;

	public AnimationCurve m_LaneDistanceCurve;

	private Vector3 m_tVector3 = Vector3.zero;
	private Vector3 m_tDelta = Vector3.zero;
	private Vector3 m_tLaneOrientation = Vector3.zero;

	//========================================================
	public override void InternalUpdate()
	{
		base.InternalUpdate ();

		m_tLaneOrientation	= SingletonMonoBehaviour<MiderelController>.Instance.InterpolatedLaneOrientation.eulerAngles;
		
		// Backward direction from the focus point: the lane heading plus the yaw offset. The
		// camera is placed distance*AspectScale along the negative of this vector.
		m_tDelta = Quaternion.Euler(m_tLaneOrientation.x, m_tLaneOrientation.y + m_YRoataionOffset, 0) * Vector3.forward;

        //Detect if miderel is at the extremes of lanes and turn on overdraw if so
        float miderelXPos = SingletonMonoBehaviour<MiderelController>.Instance.FloorPosition.x;
        // Overdraw is turned on while the player is more than 5 units from centre on either side.
        if (miderelXPos < -5f || miderelXPos > 5f)
        {
            SingletonMonoBehaviour<CameraCullController>.Instance.EnableOverdraw = true;
        }
        else
        {
            SingletonMonoBehaviour<CameraCullController>.Instance.EnableOverdraw = false;
        }

		// Example: X -3, curve(3) = 0.5, m_LaneRotation 10 gives an extra yaw of -5 degrees.
		if (miderelXPos < 0)
		{
			m_tVector3.y = m_tLaneOrientation.y + m_YRoataionOffset + -m_LaneRotationCurve.Evaluate(Mathf.Abs(miderelXPos)) * m_LaneRotation;	
		}
		else
		{
            m_tVector3.y = m_tLaneOrientation.y + m_YRoataionOffset + m_LaneRotationCurve.Evaluate(miderelXPos) * m_LaneRotation;
		}

        // The lane pitch is negated so the camera counters the lane tilt before the inspector
        // pitch is added.
        m_tVector3.x =-m_tLaneOrientation.x + pitch;
		m_tVector3.z = 0;
		rotation.eulerAngles = m_tVector3;

		m_tVector3 = Vector3.zero;
		m_tVector3.y = height;

		if (!m_StaticHeight)
		{
			m_tVector3 += SingletonMonoBehaviour<MiderelController>.Instance.FloorPosition;

            if (miderelXPos < 0)
            {
                // The player's X is replaced by the lane distance curve rather than offset by it,
                // so sideways follow is shaped entirely by the curve.
                m_tVector3.x = -m_LaneDistanceCurve.Evaluate(Mathf.Abs(miderelXPos));
            }
            else
            {
                m_tVector3.x = m_LaneDistanceCurve.Evaluate(miderelXPos);
            }

			position = m_tVector3 - m_tDelta * (distance * controller.AspectScale);

			// Shifts the look point along the lane heading without the yaw offset.
			position += (Quaternion.Euler(m_tLaneOrientation.x, m_tLaneOrientation.y, 0) * (Vector3.forward * m_FocusOffset));//Focus offset, to move the focus point of the camera other than the players center
		}
		else
		{
			// Static height ignores the player's floor position and follows only the interpolated
			// lane position plus height.
			position = SingletonMonoBehaviour<MiderelController>.Instance.InterpolatedLanePosition + m_tVector3 - m_tDelta * (distance * controller.AspectScale);
		}

		DoShake(false);
	}
	
	//========================================================
	public override void Reset()
	{
		base.Reset();
		
		if (controller != null && controller.focusTransform)
		{
			rotation = controller.focusTransform.localRotation * Quaternion.Euler(pitch, 0, 0);
			position = Vector3.zero;
		}
	}
	
	
	//========================================================
	public override void BeginUse()
	{
		base.BeginUse();
	}
}

/*
 * Boss camera placed ahead of the player and yawed 180 degrees plus an offset, so it faces back
 * along the lane. The position is the floor position plus an offset and a forward distance,
 * rotated about the floor position. It adds no shake.
 */
using UnityEngine;

public class CameraBehaviourFollowBoss : CameraBehaviour 
{
	public float xOffset = 0;
	public float yOffset = 0;
	public float zOffset = 0;

	public float distance = 0;
	
	[Range(-180, 180)]
	public float pitch = 0;
	[Range(-180, 180)]
	public float roll = 0;

	[Range(-180, 180)]
	public float m_YRoataionOffset = 0;
	
	public bool m_SwitchLanes = false;
	
	private Vector3 m_tVector3 = Vector3.zero;
	private Vector3 m_tDelta = Vector3.zero;
	private Vector3 m_tLaneOrientation = Vector3.zero;
	private Vector3 m_tScrtchVector = Vector3.zero;

	//========================================================
	public override void InternalUpdate()
	{
		m_tLaneOrientation	= SingletonMonoBehaviour<MiderelController>.Instance.InterpolatedLaneOrientation.eulerAngles;
		
		// get the heading of the camera
		m_tDelta = Quaternion.Euler(m_tLaneOrientation.x, m_tLaneOrientation.y, 0) * -Vector3.forward;
		m_tVector3.y = m_tLaneOrientation.y + 180 + m_YRoataionOffset;
		m_tVector3.x =-m_tLaneOrientation.x + pitch;
		m_tVector3.z = roll;
		rotation.eulerAngles = m_tVector3;

		// In this mode, the offset vector is also used as the Euler angles for rotating the camera
		// about the floor position.
		if (m_SwitchLanes)
		{
			m_tVector3.x = xOffset;
			m_tVector3.y = yOffset;
			m_tVector3.z = zOffset;

			position = SingletonMonoBehaviour<MiderelController>.Instance.FloorPosition + m_tVector3 - m_tDelta * distance;
			position -= SingletonMonoBehaviour<MiderelController>.Instance.FloorPosition;
			
			position = Quaternion.Euler(m_tVector3) * position;
			
			position += SingletonMonoBehaviour<MiderelController>.Instance.FloorPosition;
		}
		else
		{
			m_tVector3.x = xOffset;
			m_tVector3.y = yOffset;
			m_tVector3.z = zOffset;

			// m_tScrtchVector keeps the floor position as the pivot, and the rotation about it is
			// yaw-only, by m_YRoataionOffset.
			position = m_tScrtchVector = SingletonMonoBehaviour<MiderelController>.Instance.FloorPosition;
			
			position += m_tVector3 - m_tDelta * distance;
			
			m_tVector3 = Vector3.zero;
			m_tVector3.y = m_YRoataionOffset;
			
			position -= m_tScrtchVector;
			position = Quaternion.Euler(m_tVector3) * position;
			position += m_tScrtchVector;
		}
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

/*
 * Places the camera above and behind a tracked object along the interpolated lane orientation.
 * Each update builds a direction from lane pitch and yaw. It computes one point behind the floor
 * position and one behind the object's transform, and blends them by m_MovementPercent. It then
 * sets rotation to the lane yaw with negated lane pitch plus the pitch offset.
 */
using UnityEngine;

public class CameraBehaviourFollowSkateboard : CameraBehaviour
{
	public float height = 1f;		// Height from focused car
	public float distance = 3f;		// Distance from focused car
	
	[Range(-180.0f, 180.0f)]
	public float pitch = 0f;		// Pitch of camera
	
	Vector3 m_tPositionOffset 	= Vector3.zero;
	Vector3 m_tDelta			= Vector3.zero;
	Vector3 m_tEuler			= Vector3.zero;
	
	[Range(0f,1f)]
	public float m_MovementPercent;
	
	public override void InternalUpdate()
	{
		m_tEuler = SingletonMonoBehaviour<MiderelController>.Instance.InterpolatedLaneOrientation.eulerAngles;
		m_tDelta = Quaternion.Euler (m_tEuler.x,m_tEuler.y,0) * Vector3.forward;
		
		m_tPositionOffset 		= Vector3.zero;
		m_tPositionOffset.y 	= height;
		
		// The distance is scaled by AspectScale, which CameraController sets to 1.5, so a distance
		// of 3 puts the camera 4.5 units back.
		position 	= SingletonMonoBehaviour<MiderelController>.Instance.FloorPosition + (m_tPositionOffset) - (m_tDelta) * (distance * controller.AspectScale);
		
		// m_MovementPercent 0 keeps the floor-based point and 1 follows the object's transform
		// fully.
		position 	= Vector3.Lerp(position,SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position + (m_tPositionOffset) - (m_tDelta) * (distance * controller.AspectScale),m_MovementPercent);
		
		// The vector is reused for Euler angles: x = pitch - lane pitch, y = lane yaw, no roll.
		m_tPositionOffset.y 	= m_tEuler.y;
		m_tPositionOffset.x 	= -m_tEuler.x + pitch;
		m_tPositionOffset.z 	= 0;
		
		rotation.eulerAngles	= m_tPositionOffset;
	}
	
	public override void Reset()
	{
		base.Reset();

		if(controller != null && controller.focusTransform)
		{	      
			// The start rotation is the focus transform's local rotation tilted by pitch; position
			// is cleared until the first update.
			rotation 	= controller.focusTransform.localRotation * Quaternion.Euler (pitch,0,0);
			position	= Vector3.zero;
		}
	}
	
	public override void BeginUse()
	{
		base.BeginUse ();
	}
}

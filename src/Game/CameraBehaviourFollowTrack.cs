/*
 * Positions the camera at a height and distance from the interpolated lane position along the lane
 * direction turned by m_YRoataionOffset, then aims it at the tracked object. The rotation comes
 * from LookAt on m_Transform and is copied back into rotation.
 */
using UnityEngine;

public class CameraBehaviourFollowTrack : CameraBehaviour
{
	public float m_Height = 1f;		// Height from focused car
	public float m_Distance = 3f;		// Distance from focused car
	
	[Range(-180.0f, 180.0f)]
	public float m_YRoataionOffset = 0f;
	
	Vector3 m_tVector3 				= Vector3.zero;
	Vector3 m_tDelta				= Vector3.zero;
	Vector3 m_tLaneOrientation 		= Vector3.zero;
	
	public override void InternalUpdate()
	{	
		m_tLaneOrientation 			= SingletonMonoBehaviour<MiderelController>.Instance.InterpolatedLaneOrientation.eulerAngles;
		// m_tDelta points backwards and is subtracted below, so a positive m_Distance moves the
		// camera ahead along the turned lane direction. A yaw offset of 180 places it behind
		// instead.
		m_tDelta 					= Quaternion.Euler (m_tLaneOrientation.x,m_tLaneOrientation.y + m_YRoataionOffset,0) * -Vector3.forward;
		position 					= SingletonMonoBehaviour<MiderelController>.Instance.InterpolatedLanePosition;
		m_tVector3 					= Vector3.zero;
		m_tVector3.y 				= m_Height;
		position 					+= (m_tVector3) - (m_tDelta) * m_Distance;
		// The transform is moved before LookAt so the aim is computed from the new position.
		m_Transform.position 		= position;
		m_Transform.LookAt(SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform);
		rotation 					= m_Transform.rotation;
	}
	
	public override void Reset()
	{
		base.Reset();

		if(controller != null && controller.focusTransform)
		{	      
			rotation 	= Quaternion.identity;
			position	= Vector3.zero;
		}
	}
	
	public override void BeginUse()
	{
		base.BeginUse ();
	}
}

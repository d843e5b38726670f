using UnityEngine;

public class CameraBehaviourPanAround : CameraBehaviour {

	/// <summary>
	/// Degrees. The angle accumulates without wrapping, which Cos and Sin tolerate.
	/// </summary>
	protected float 	angle;
	public float 	m_StartAngle;
	public float 	m_Speed 	= 1;
	
	public float 	m_Height 	= 1;			// Height from focused car
	public float 	m_Distance 	= 3;			// Distance from focused car
	public float 	m_CarHeight = 1;		// extra height to the car focus position [allows the camera to focus slightly above the car]
	
	private float 	ml_Rad;
	
	Vector3 		m_HeightVector 	= Vector3.zero;
	Vector3 		m_CarHeightVector 	= Vector3.zero;
	Vector3 		m_OffestVector 	= Vector3.zero;
	
	public override void InternalUpdate ()
	{
	    // Without use or a focus, position and rotation keep their last values.
	    if(inUse && controller != null && controller.focusTransform != null)
		{
			// Advances m_Speed degrees per second.
			angle 		+= Time.deltaTime*m_Speed;
			
			// Degrees to radians. At 0 the offset lies along the focus's right axis; at 90 (π/2)
			// it lies along forward. This traces a circle of radius m_Distance, raised by
			// m_Height.
			ml_Rad 		= angle*Mathf.PI/180;
		    
			// Heights are re-read every frame, so inspector changes take effect while running.
			m_HeightVector.y 		= m_Height;
			
			m_CarHeightVector.y 		= m_CarHeight;
			
			// The way the x and z offset position is calculated from the car position.
			m_OffestVector 			= controller.focusTransform.transform.right*Mathf.Cos(ml_Rad) + 
			                          controller.focusTransform.transform.forward*Mathf.Sin(ml_Rad);
			
			// Camera position.
			position 			= 
				controller.focusTransform.localPosition + m_OffestVector*(m_Distance) + m_HeightVector;
		    
		   	// Camera rotation. Lock to car [ with a little be extra height to the focus position ].
		    rotation			= 
				Quaternion.LookRotation(controller.focusTransform.localPosition - position + m_CarHeightVector);
		}
	}
	
	public override void Reset()
	{
		base.Reset();
		// Reset and BeginUse both restart the pan from m_StartAngle.
		angle						= m_StartAngle;
		
		m_HeightVector.y 			= m_Height;
		
		m_CarHeightVector.y 		= m_CarHeight;
	}
	
	public override void BeginUse()
	{
		base.BeginUse ();
		angle						= m_StartAngle;
		
		m_HeightVector.y 			= m_Height;
		
		m_CarHeightVector.y 		= m_CarHeight;
	}
}

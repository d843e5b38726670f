/*
 * Cutscene camera that copies a target transform's pose plus an offset. NewCameraPositon either
 * snaps to a new target or starts a timed blend. During the blend, Update interpolates with the
 * m_Tween curve from the current target to the new one, then adopts the new target and offset when
 * time runs out.
 */
using UnityEngine;

public class CameraBehaviourFollowCutscene : CameraBehaviour
{
    public float m_CameraMovementSpeed = 1;
    public Vector3 m_Offset = Vector3.zero;

    public Transform m_CameraTransform;

    private Vector3 m_NewOffset = Vector3.zero;

    public AnimationCurve m_Tween;

    private Transform m_NewCameraTransform;
    private float m_NewCameraTime;
    private float m_NewCameraTimeDelta;

	public override void InternalUpdate()
    {
        if (m_CameraTransform != null)
        {
            if (m_NewCameraTransform != null)
            {
                // Unscaled time lets blends progress while the game time scale is zero.
                m_NewCameraTime -= Time.unscaledDeltaTime;

                if (m_NewCameraTime <= 0)
                {
                    m_CameraTransform = m_NewCameraTransform;
                    m_Offset = m_NewOffset;
                    m_NewCameraTransform = null;

                    rotation = m_CameraTransform.rotation;
                    position = m_CameraTransform.position + m_Offset;
                }
                else
                {
                    // m_NewCameraTimeDelta is 1/lTime. Example: lTime 2 with 0.5 s left gives
                    // alpha 1 - 0.25 = 0.75.
                    float alpha = 1 - (m_NewCameraTime * m_NewCameraTimeDelta);

                    rotation = Quaternion.Slerp(m_CameraTransform.rotation, m_NewCameraTransform.rotation, m_Tween.Evaluate(alpha));
                    // Vector3.Slerp treats the points as directions from the world origin and
                    // lerps their lengths, so the path arcs rather than running straight.
                    position = Vector3.Slerp(m_CameraTransform.position + m_Offset, m_NewCameraTransform.position + m_NewOffset, m_Tween.Evaluate(alpha));
                }

                // Passing true freezes the shake countdown during the blend while still applying
                // the current offset.
                DoShake(true);
            }
            else
            {
                rotation = m_CameraTransform.rotation;
                position = m_CameraTransform.position + m_Offset;

                DoShake(false);
            }
        }
	}

	public override void Reset()
    {
        base.Reset();

        m_NewCameraTransform = null;
        m_NewOffset = Vector3.zero;
    }

    // Animate a new position
    public void NewCameraPositon(Transform lPos, Vector3 lOffset, float lTime)
    {
        if (lPos != null)
        {
            // don't use any behaviour if her is nothing active or no time
            if (m_CameraTransform == null || (lTime <= 0.01f))
            {
                m_CameraTransform = lPos;
                m_Offset = lOffset;
                m_NewCameraTransform = null;
                return;
            }

            m_NewCameraTime = lTime;
            m_NewCameraTimeDelta = 1f / lTime;
            m_NewCameraTransform = lPos;
            m_NewOffset = lOffset;
        }
    }
}

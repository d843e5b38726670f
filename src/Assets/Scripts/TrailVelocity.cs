/*
 * In LateUpdate, after every Update of the frame, drives a particle trail from the skateboard
 * according to the game state. In Endless it can follow the board's position and set start speed
 * to driving velocity plus m_Offset. In Intro it resets the rotation to identity. In MainMenu it
 * can copy the board's rotation and position and set start speed to m_Offset alone. Other states
 * leave the trail untouched.
 */
using UnityEngine;

public class TrailVelocity : MonoBehaviour
{
    public bool m_Parient;
    public bool m_UpdateVelocity;
    public float m_Offset;
    private Transform m_Transform;

    private ParticleSystem m_ParticleSystem;

    void Awake()
    {
        m_Transform = GetComponent<Transform>();
        // The world rotation starts at identity. In Endless only the position is updated, so the
        // rotation stays fixed there.
        m_Transform.rotation = Quaternion.identity;
        m_ParticleSystem = GetComponent<ParticleSystem>();
    }
    
    void LateUpdate()
    {
        switch (SingletonMonoBehaviour<GameController>.Instance.state)
        {
            case GameController.State.Endless:
                if (m_Parient)
                {
                    // Unlike the MainMenu branch, this branch reads SkateboardTransform without
                    // checking it for null.
                    m_Transform.position = SingletonMonoBehaviour<MiderelController>.Instance.SkateboardTransform.position;
                }

                if (m_UpdateVelocity)
                {
                    m_ParticleSystem.startSpeed = SingletonMonoBehaviour<MiderelController>.Instance.DrivingVelocity + m_Offset;
                }
                break;
            case GameController.State.Intro:
                m_Transform.rotation = Quaternion.identity;
                break;
            case GameController.State.MainMenu:
                if (m_Parient)
                {
                    if (SingletonMonoBehaviour<MiderelController>.Instance.SkateboardTransform != null)
                    {
                        m_Transform.rotation = SingletonMonoBehaviour<MiderelController>.Instance.SkateboardTransform.rotation;
                        m_Transform.position = SingletonMonoBehaviour<MiderelController>.Instance.SkateboardTransform.position;
                    }
                }
                if (m_UpdateVelocity)
                {
                    // In the menu, start speed is the offset alone, without any driving velocity.
                    m_ParticleSystem.startSpeed = m_Offset;
                }
                break;
        }
    }
}

/*
 * Base component for collectible pickups: each enable registers it with PickupManager and resets
 * its attraction state, and disable releases it. Attract moves it toward a point at a speed that
 * grows each frame.
 */
using UnityEngine;

public class PickupBase : MonoBehaviour, ValidationUtility.IValidatable {
	[EnumFlagsAttribute(typeof(eBehaviour))]
	public eBehaviour m_BehaviourFlags;

	[System.NonSerializedAttribute]
	public bool m_Static = true;

	[HideInInspector]
	public Transform m_Transform;
	[HideInInspector]
	public CoinPickup m_CoinPickup;

	[HideInInspector]
	public bool m_AttractMagnet = false;
	[HideInInspector]
	public bool m_AttractDoubleJump = false;

	bool m_InternalStatic = true;
	public bool InternalStatic { get { return m_InternalStatic; } }

	
	float m_Velocity;
	/// <summary>
	/// Static scratch vector shared by all pickups, written and used within one Attract call.
	/// </summary>
	static Vector3 m_tDirection;

	public virtual void Awake()
	{
		m_Transform = GetComponent<Transform>();
	}

	public virtual void OnDestroy()
	{
	}

	public virtual void OnEnable()
	{
		m_AttractMagnet = false;
		m_AttractDoubleJump = false;
		// Copied on each enable so runtime changes do not persist.
		m_InternalStatic = m_Static;
		m_Velocity = 0.0f;
		PickupManager.Instance.CollectionRegisterPickup(this);
	}

	public virtual void OnDisable()
	{
		PickupManager.Instance.CollectionReleasePickup(this);
	}

	public virtual void OnPickup()
	{
	}

	/// <summary>
	/// Speed accumulates: strength 10 at 0.1-second frames gives speeds 1, 2, 3, moving 0.1, 0.2,
	/// 0.3.
	/// </summary>
	public void Attract( Vector3 lPos, float lStrength )
	{
		m_tDirection = lPos - m_Transform.position;
		m_tDirection.Normalize();
		m_Velocity += lStrength*Time.deltaTime;
		m_Transform.position += m_tDirection*m_Velocity*Time.deltaTime;
	}

	[System.FlagsAttribute]
	public enum eBehaviour 
	{ 
		/// <summary>
		/// Bit values let the flags combine.
		/// </summary>
		IgnoredByMagnet = 1, 
		IgnoredByPickup = 2,
		DontDisableOnCollect = 4,
        NoCoinRotation = 8,
	}

    public virtual void RunValidation()
    {
        ValidationUtility.CheckMissingMeshes(this.gameObject);
    }
}

using UnityEngine;


/// <summary>
/// Relays Unity collision and trigger callbacks on this object as events that other objects can
/// subscribe to.
/// </summary>
public class CollisionEventListener : MonoBehaviour 
{
	/// <summary>
	/// *** THIS IS ONE- WAY COUPLING- STRICTLY SP CONFLICT RESOLUTION**
	/// Event triggered when collision occurs.
	/// </summary>
	public event System.Action<Collision> CollisionEnter;

	/// <summary>
	/// Raised for trigger contacts with the other collider.
	/// </summary>
	public event System.Action<Collider> TriggerEnter;
    
	/// <summary>
	/// *** THIS IS ONE- WAY COUPLING- STRICTLY SP CONFLICT RESOLUTION**
	/// Standard Unity method called when collision occurs on this game object.
	/// </summary>
	/// <param name='pCollision'>
	/// Collision.
	/// </param>
    public void OnCollisionEnter(Collision pCollision) 
    { 
		if (CollisionEnter != null)
		{
            CollisionEnter(pCollision);
		}
    }

	public void OnTriggerEnter(Collider pOtherCollider)
	{
		if (TriggerEnter != null)
		{
			TriggerEnter(pOtherCollider);
		}
	}
}

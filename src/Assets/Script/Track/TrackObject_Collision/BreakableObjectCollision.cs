/*
 * Turns contacts on a breakable object into one event. Awake subscribes to the collision and
 * trigger events of every CollisionEventListener among its children, and both handlers raise
 * OnBreakableCollision with this component as the sender. Besides the base checks, validation
 * requires a collider tagged Obstacle or ObstacleNoKill on layer 11, and listeners on the children
 * when the root has no collider.
 */
using System;
using System.Linq;

public class BreakableObjectCollision : TrackObjectCollision
{
	protected override void Awake ()
	{
		base.Awake ();

		// Includes inactive children, so listeners are wired even if their objects are enabled
		// later.
		var eventListenerList = GetComponentsInChildren<CollisionEventListener> (true);
		for (int index = 0; index < eventListenerList.Length; index++) {
			eventListenerList[index].CollisionEnter += OnCollisionEnter;
			eventListenerList[index].TriggerEnter += OnTriggerEnter;
		}
	}

	public override void RunValidation ()
	{
		base.RunValidation ();
		ValidateHasCollision ();
		ValidateCollisionSetup ();
	}

	public void ValidateHasCollision ()
	{
		if (GetComponent<UnityEngine.Collider> () == null && GetComponentsInChildren<UnityEngine.Collider> (true).Length == 0)
			throw new Exception ("No Colliders BreakableObjectCollision " + TrackSystemHelper.TryGetPrefabPath (gameObject));

		var kObstacleTag = "Obstacle";
		var kObstacleNoKillTag = "ObstacleNoKill";
		// Only one matching collider is needed; any collider with another tag or layer is ignored
		// by this check.
		var hasObstacle = GetComponentsInChildren<UnityEngine.Collider> (true).Any (collider => (collider.tag == kObstacleTag || collider.tag == kObstacleNoKillTag) && collider.gameObject.layer == 11);
		if (hasObstacle == false) {
			throw new Exception ("Expected at least one collider with tag:" + kObstacleTag + " or "+kObstacleNoKillTag+" and game layer:" + GameController.GameLayers.Obstacle);
		}
	}

	public event BreakableCollision OnBreakableCollision;
	public delegate void BreakableCollision (BreakableObjectCollision pSender);

	public void ValidateCollisionSetup ()
	{
		ValidateHasCollision ();
		// A collider on the root gets Unity's collision messages directly, so listeners are only
		// required when the root has none.
		if (GetComponent<UnityEngine.Collider> () == null && GetComponentsInChildren<CollisionEventListener> (true).Length == 0) {
			throw new Exception ("No CollisionEventListener's on child colliders to pass collision message to BreakableObjectCollision " + TrackSystemHelper.TryGetPrefabPath (gameObject));
		}
	}

	/// <summary>
	/// Named after Unity's message, so a collider on this GameObject calls it directly, while child
	/// colliders reach it through the listeners.
	/// </summary>
	public void OnCollisionEnter (UnityEngine.Collision pCollision)
	{
		// With no subscribers the contact is ignored.
		if (OnBreakableCollision != null)
			OnBreakableCollision (this);
	}

	public void OnTriggerEnter (UnityEngine.Collider pOtherCollider)
	{
		if (OnBreakableCollision != null)
			OnBreakableCollision (this);
	}
}

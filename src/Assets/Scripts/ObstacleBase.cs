/*
 * Base for obstacles; subclasses override the empty kart-collision hook.
 */
using UnityEngine;

public class ObstacleBase : MonoBehaviour
{
	public virtual void OnCollidedWithKart ()
	{
	}
}

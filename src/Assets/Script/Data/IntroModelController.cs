/*
 * Exposes two inspector-assigned references, a UV animator and a transform, as read-only
 * properties for other scripts.
 */
using UnityEngine;

public class IntroModelController : MonoBehaviour
{
	[SerializeField]
	AnimateUVs _UVAnimator;
	[SerializeField]
	Transform _PeteCarpetPosition;

	public AnimateUVs carpetAnimator
	{
		get { return _UVAnimator; }
	}

	public Transform peteCarpetPosition
	{
		get { return _PeteCarpetPosition; }
	}

}

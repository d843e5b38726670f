using UnityEngine;

/// <summary>
/// Object that Bobs up and down and optionally rotates.
/// </summary>
public class PickupBob : MonoBehaviour 
{
	public AnimationCurve m_YAxisCurve;
	public AnimationCurve m_YRotCurve;

	Vector3 _scratchPos;
	float _animTime;

	public void OnEnable()
	{
		_animTime = 0f;
	}

	/// <summary>
	/// Only y of the local position is driven; x and z stay 0. A rotation curve value of 1 is a
	/// full turn.
	/// </summary>
	void Update () 
	{
		_animTime += Time.deltaTime;
		_scratchPos.y = m_YAxisCurve.Evaluate( _animTime );
		transform.localPosition = _scratchPos;

		if(m_YRotCurve!=null)
		{
			transform.localRotation = Quaternion.Euler( 0f, m_YRotCurve.Evaluate( _animTime )*360f, 0f );
		}
	}
}

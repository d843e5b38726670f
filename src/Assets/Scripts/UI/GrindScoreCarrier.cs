/*
 * Animates a flying score label. Each reset moves it to m_clone's local position and launches its
 * 2D rigidbody with a random force, and once m_physicsTime passes Update makes the body kinematic.
 * SpotScore schedules FinishAnimation one second later, which tweens position, scale and rotation.
 * AnimCompleteCallback then asks the endless HUD to destroy the carrier and queues m_score as a
 * grind or a spot score.
 */
using UnityEngine;

public class GrindScoreCarrier : MonoBehaviour
{
	public Vector2 m_minVelocity;
	public Vector2 m_maxVelocity;

	public float m_physicsTime;
	public Transform m_clone;
	public Transform m_target;
	public int m_score;

	private Vector2 _scratchVector;
	private Rigidbody2D _rigidBody;
	private TweenPosition _tweenPos;
	private TweenScale _tweenScale;
	private TweenRotation _tweenRotation;
	private float _timer;
	private UILabel _text;
	private bool _isReady;
	private bool _SpotScore;

	/// <summary>
	/// The position and scale tweens are rewound and disabled so that they play only when
	/// FinishAnimation starts them.
	/// </summary>
	public void Awake()
	{
		_rigidBody = transform.GetComponent<Rigidbody2D>();
		_text = transform.GetComponent<UILabel>();
		_tweenPos = transform.GetComponent<TweenPosition>();
		_tweenPos.ResetToBeginning();
		_tweenPos.enabled = false;
		_tweenScale = transform.GetComponent<TweenScale>();
		_tweenScale.ResetToBeginning();
		_tweenScale.enabled = false;
		_tweenRotation = transform.GetComponent<TweenRotation>();
	}

	public void Start()
	{
		ResetPhysics();
	}

	/// <summary>
	/// The body is made dynamic and its velocity cleared before the new force, so each launch
	/// starts from rest at the clone's position.
	/// </summary>
	public void ResetPhysics()
	{
		
		_rigidBody.isKinematic = false;
		_rigidBody.velocity = Vector2.zero;
		_rigidBody.angularVelocity = 0f;
		this._timer = m_physicsTime;
		ResetAnimations();
		transform.localPosition = new Vector3(m_clone.transform.localPosition.x, m_clone.transform.localPosition.y, m_clone.transform.localPosition.z);
		ApplyForce();
		_isReady = true;
	}

	private void ApplyForce()
	{
			
		// Each axis is chosen at random between its minimum and maximum. A positive x negates the
		// rotation target each time, so it changes sign on every such call.
		_scratchVector.Set(Random.Range(m_minVelocity.x, m_maxVelocity.x), Random.Range(m_minVelocity.y, m_maxVelocity.y));

		if (_scratchVector.x > 0f)
		{
			_tweenRotation.to.z *= -1f;
		}

		_rigidBody.AddForce(_scratchVector);
	}

	public void Update()
	{
		if (_rigidBody != null && _isReady)
		{
			// Uses scaled time, so the timer is paused while Time.timeScale is 0.
			_timer -= Time.deltaTime;
			if (_timer < 0f)
			{
				_rigidBody.isKinematic = true;
			}
		}
	}

	public void SpotScore()
	{
		_SpotScore = true;
		Invoke("FinishAnimation", 1f);
	}

	public void ResetAnimations()
	{
		foreach (UITweener comp in gameObject.GetComponents<UITweener>())
		{
			comp.ResetToBeginning();
			comp.enabled = false;
		}

		// All tweens are rewound and disabled, and then the rotation tween is enabled again so
		// that the label spins during the physics phase.
		gameObject.GetComponent<TweenRotation>().enabled = true;
	}

	public void FinishAnimation()
	{
		// The flight starts from wherever physics left the label.
		_tweenPos.SetStartToCurrentValue();
		_tweenPos.PlayForward();
		_tweenScale.PlayForward();
		_tweenRotation.PlayReverse();
	}

	public void AnimCompleteCallback()
	{
		HUDEndlessPage hud = UI.Instance.GetHUDEndlessPage;
		hud.DestroyCarrier(gameObject);
		ResetAnimations();
		// The flag set by SpotScore decides which HUD queue receives m_score.
		if (!_SpotScore)
		{
			hud.QueueGrindScore(m_score);
		}
		else
		{
			hud.QueueSpotScore(m_score);
		}
	}
}

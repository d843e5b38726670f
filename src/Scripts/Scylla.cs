/*
 * Drives a chasing boss that follows the player in the Endless state. While BossFollowPlayer is
 * set, LateUpdate moves it each frame: the first frame turns it toward the player, shows it, and
 * starts the looping run animation and engine sound. m_Distance then climbs to 1 over
 * m_ChaseDistanceTime seconds and is mapped through m_ScyllaDistanceCurve into the distance given
 * to FollowManager, with bobbing added once it reaches 1. Stopping the chase lets m_Distance fall
 * back to 0, after which ScyllaEnd hides and resets everything. Horn clips come from a shuffle bag
 * at random intervals.
 */
using UnityEngine;

public class Scylla : SingletonMonoBehaviour<Scylla>
{
	public Transform m_Scylla;

	public Transform m_ScyllaSub;

	public Transform m_AnimationRoot;

	public AnimationCurve m_ScyllaDistanceCurve;

	public AnimationCurve m_ScyllaBob;

	public Animation m_Animation;

	public float m_StartDistance = 0.8f;

	[Header("Audio")]
	public AudioSource m_EngineSound;

	public AudioSource m_HornSound;

	public AudioClip[] m_HornClips;

	[Range(0f, 1f)]
	public float m_EngineVolume;

	[Range(0f, 1f)]
	public float m_HornVolume;

	private bool m_ScyllaActive;

	private float m_ScyllaTimer;

	private float m_Distance;

	private float m_ScyllaDistance = 2f;

	private float m_ChaseDistanceTime = 1f;

	private bool m_BossFollowPlayer;

	private bool m_DoChase;

	private float m_HornTime;

	private bool m_DebugAutoPlay;

	private float m_DebugTimeToAttack;

	private ShuffleBag<AudioClip> m_AudioShuffle;

	/// <summary>
	/// Setting true arms the chase and restarts the bob timer. Setting false stops only the chase
	/// and leaves m_BossFollowPlayer true, so LateUpdate keeps running the retreat until ScyllaEnd
	/// clears it. Either value cancels pending Invoke calls.
	/// </summary>
	public bool BossFollowPlayer
	{
		get
		{
			return m_BossFollowPlayer;
		}
		set
		{
			if (value)
			{
				m_BossFollowPlayer = true;
				m_ScyllaTimer = 0f;
			}
			m_DoChase = value;
			CancelInvoke();
		}
	}

	public override void Awake()
	{
		base.Awake();
		m_ScyllaSub.gameObject.SetActive(value: true);
		ResetScylla();
	}

	private void Start()
	{
		m_AudioShuffle = new ShuffleBag<AudioClip>(m_HornClips);
	}

	/// <summary>
	/// Both volumes are multiplied by Time.timeScale, so a time scale of 0 silences the engine and
	/// horn.
	/// </summary>
	private void LateUpdate()
	{
		if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless && BossFollowPlayer)
		{
			ScyllaChaseMovement();
			m_EngineSound.volume = m_EngineVolume * Time.timeScale;
			m_HornSound.volume = m_HornVolume * Time.timeScale;
			if (m_ScyllaActive)
			{
				m_HornTime -= Time.deltaTime;
				if (m_HornTime < 0f)
				{
					// Each horn blast is followed by a random wait of 0.5 to 3 seconds.
					m_HornTime = Random.Range(0.5f, 3f);
					m_HornSound.PlayOneShot(m_AudioShuffle.Next());
				}
			}
		}
	}

	public void ResetScylla()
	{
		m_Scylla.localPosition = Vector3.zero;
		m_Scylla.localRotation = Quaternion.identity;
		m_ScyllaSub.localPosition = Vector3.zero;
		m_ScyllaSub.localRotation = Quaternion.identity;
		m_AnimationRoot.localPosition = Vector3.zero;
		m_AnimationRoot.localRotation = Quaternion.identity;
	}

	public void ScyllaEnd()
	{
		CancelInvoke();
		m_ScyllaActive = false;
		m_BossFollowPlayer = false;
		m_DoChase = false;
		m_Distance = 0f;
		m_ScyllaSub.localPosition = Vector3.zero;
		m_ScyllaSub.gameObject.SetActive(value: false);
		m_Animation.Stop();
		m_EngineSound.Stop();
		ResetScylla();
	}

	/// <summary>
	/// Starts the approach at m_StartDistance, 0.8 by default, instead of 0, so the curve begins
	/// near its end.
	/// </summary>
	public void ScyllaStartChase()
	{
		m_Distance = m_StartDistance;
	}

	private void ScyllaChaseMovement()
	{
		if (m_DoChase)
		{
			if (!m_ScyllaActive)
			{
				ResetScylla();
				m_ScyllaActive = true;
				m_Scylla.LookAt(SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position);
				m_ScyllaSub.gameObject.SetActive(value: true);
				m_Animation.Play("OnFoot_Cycle");
				m_Animation["OnFoot_Cycle"].wrapMode = WrapMode.Loop;
				m_EngineSound.Play();
			}
			m_ScyllaSub.gameObject.SetActive(value: true);
			if (m_Distance < 1f)
			{
				// Example: with m_ChaseDistanceTime 1 and 0.02 s frames, the value rises by 0.02
				// per frame, so starting from 0.8 it reaches 1 after 10 frames.
				m_Distance += 1f / m_ChaseDistanceTime * Time.deltaTime;
				if (m_Distance >= 1f)
				{
					m_Distance = 1f;
				}
				m_ScyllaDistance = m_ScyllaDistanceCurve.Evaluate(m_Distance);
			}
			else
			{
				Vector3 zero = Vector3.zero;
				m_ScyllaTimer += Time.deltaTime;
				// The bob curve is sampled at three rates: full rate scaled to a tenth for
				// vertical sway, a fifth of the rate for sideways sway, and a tenth of the rate
				// run backwards as jitter on the distance.
				zero.y = m_ScyllaBob.Evaluate(m_ScyllaTimer) * 0.1f;
				zero.x = m_ScyllaBob.Evaluate(m_ScyllaTimer * 0.2f);
				m_ScyllaDistance = m_ScyllaDistanceCurve.Evaluate(m_Distance) + m_ScyllaBob.Evaluate(-(m_ScyllaTimer * 0.1f));
				m_ScyllaSub.localPosition = zero;
			}
			SingletonMonoBehaviour<FollowManager>.Instance.UpdateDistance(m_ScyllaDistance, m_Scylla);
		}
		else if (m_Distance > 0f)
		{
			// The retreat runs at one unit per second whatever m_ChaseDistanceTime is, so from 1
			// it takes one second to reach 0 and end.
			m_Distance -= Time.deltaTime;
			SingletonMonoBehaviour<FollowManager>.Instance.UpdateDistance(m_ScyllaDistanceCurve.Evaluate(m_Distance), m_Scylla);
			if (m_Distance <= 0f)
			{
				ScyllaEnd();
			}
		}
	}
}

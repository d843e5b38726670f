using UnityEngine;

public class PlaySFX : MonoBehaviour, ValidationUtility.IValidatable
{
	public AudioClip[] ObstacleSFX;

	private Transform _transform;
	private AudioSource _audioSource;
	private bool isMiderelInRange;
	private float distance;
	private float time;
	public float cutOffDistance = 30f;
	public float targetTime;
	public PerformanceDetector.PerformanceLevel minimumPerformance = PerformanceDetector.PerformanceLevel.HIGH;

	void Awake()
	{
		// Destroy takes effect after the frame, so the rest of Awake still runs.
		if (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel < minimumPerformance)
		{
			GameObject.Destroy(this);
		}

		//Cache audio source and transform
		_transform = transform;
		// Prefers a source on this object, otherwise the first one in children, including inactive
		// ones.
		if (gameObject.GetComponent<AudioSource>() == null)
		{
			AudioSource[] tAudioSources = gameObject.GetComponentsInChildren<AudioSource>(true);
			if(tAudioSources.Length > 0)
			{
				_audioSource = tAudioSources[0];
			}
			else if (ObstacleSFX.Length == 0) //Only worry about lack of audio source IF we have some sounds to play, this way for obstacles like BalloonWall we don't care about them.
			{
				// With no source and no clips there is nothing to play, so updates stop.
				enabled = false; //Disable and return, don't need more events if we just have to check for the audio source
			}
			else
			{
				DebugUtil.LogError(name + " expected an audio source on the object to play sfx, but none were found", gameObject);
			}
		}
		else
		{
			_audioSource = gameObject.GetComponent<AudioSource>();
		}
	}

	void OnEnable()
	{
		isMiderelInRange = false;
		_audioSource.Stop();
		// Each enable rearms the trigger at full volume.
		_audioSource.volume = 1;
	}
	void Update()
	{
		if(SingletonMonoBehaviour<GameController>.Instance.state != GameController.State.Endless)
		{
			return;
		}

		// Positive while this object is ahead of Miderel along z.
		distance = _transform.position.z - SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position.z;

		// Time to arrival is frozen once the sound has triggered.
		if(!isMiderelInRange)
		{
			time = distance / SingletonMonoBehaviour<MiderelController>.Instance.DrivingVelocity;
		}

		// Only fade out if we are behind Miderel
		if (distance < 0.0f)
		{
			// Fades linearly to silence at cutOffDistance behind. For example, 15 behind with a
			// cut-off of 30 gives 0.5; Lerp clamps past that point.
			_audioSource.volume = Mathf.Lerp(1.0f, 0.0f, distance / -cutOffDistance);
		}

		// Plays at most once per enable, when the estimated arrival time drops to targetTime.
		if (time <= targetTime && !isMiderelInRange)
		{
			PlayObstacleSFX();
			isMiderelInRange = true;
		}
	}

	void PlayObstacleSFX()
	{
		if (ObstacleSFX.Length == 0)
		{
			return;
		}
		_audioSource.clip = ObstacleSFX[Random.Range(0, ObstacleSFX.Length)];
		_audioSource.PlayOneShot(_audioSource.clip);
	}

	public void RunValidation()
	{
		// Clips must be non-null, and a source must exist whenever any clip is set.
		if (ObstacleSFX != null && ObstacleSFX.Length > 0)
		{
			for (int arrayIndex = 0; arrayIndex < ObstacleSFX.Length; arrayIndex++)
			{
				if (ObstacleSFX[arrayIndex] == null)
				{
					throw new ValidationException("Expected non-null SFX in ObstaclesSFX for:" + name, gameObject);
				}
			}
			if (gameObject.GetComponentsInChildren<AudioSource>(true).Length == 0)
			{
				throw new ValidationException(name + " has sounds but no audio source on CarraigeMesh!", gameObject);
			}
		}
	}
}

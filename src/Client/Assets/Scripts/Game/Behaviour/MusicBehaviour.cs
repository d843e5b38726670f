/*
 * Plays either a music track or an ambient loop through the object's single AudioSource. Music
 * plays while OnOff is true and ambient plays otherwise. Setting playing or PlayingAmbient only
 * queues a clip. Update then fades the current clip out at m_FadeoutSpeed per unscaled second,
 * stops it, and PlayQueuedMusic starts the queued clip half a second later. When nothing is
 * pending, Update instead runs the pause fade states set by PauseMusic.
 */
using UnityEngine;

public class MusicBehaviour : SingletonMonoBehaviour<MusicBehaviour>
{
	public enum Music
	{
		/// <summary>
		/// None is -1, so the remaining values index m_Music and m_Ambient directly (Menu 0, Game
		/// 1).
		/// </summary>
		None = -1,
		Menu,
		Game
	}
	public enum eAmbient
	{
		None = -1,
		Bridge,
		RoadTransition,
		VegasDay,
		VegasNight,
		Theatre
	}
	
	enum eMusicState
	{
		Off = 0,
		Ambient,
		Music
	}

	enum ePauseState
	{
		FaneIn = 0,
		Normal,
		FadeOut
	}

	public AudioPoolClip[] m_Music;										// all available musics
	public AudioPoolClip[] m_Ambient;									// all available ambients
		
	public float m_FadeoutSpeed = 1.0f;									// the speed of the fadeout
	
	private Music m_QueuedMusic = Music.None;							// the music we want to play (when old one fades)
	private Music m_CurrentMusic = Music.None;							// the current music playing
	private eAmbient m_CurrentAmbient = eAmbient.None;					// the current ambient playing
	private eAmbient m_QueuedAmbient = eAmbient.None;					// the current ambient queued

	private AudioSource m_MusicSource;									// our music source
	
	private float m_Volume;												// the volume of the music
	private float m_VolumeMax;											// the max volume of the music

	private bool m_MusicOn = true;										// the music should be on
	private bool m_SoundOn = true;										// the sound effect should be on

	private bool m_PlayOtherMusic;
	private bool m_PlayOtherAmbient;

	private eMusicState m_MusicState = eMusicState.Off;
	private ePauseState m_PauseState = ePauseState.Normal;

	public Music playing
	{
		get{ return m_CurrentMusic; }
		set
		{
			// Re-assigning the current track is ignored unless a change is already pending, in
			// which case the queue is overwritten.
			if (m_CurrentMusic != value || m_PlayOtherMusic)
			{
				m_PlayOtherMusic = true;
				m_QueuedMusic = value;
			}
		}
	}

	public eAmbient PlayingAmbient
	{
		get{ return m_CurrentAmbient; }
		set
		{
			if (m_CurrentAmbient != value || m_PlayOtherAmbient)
			{
				m_PlayOtherAmbient = true;
				m_QueuedAmbient = value;
			}
		}
	}

	public bool OnOff
	{
		get{ return m_MusicOn; }
		set
		{
			m_MusicOn = value;
		
			if (m_MusicSource !=  null)
			{
				// Switching music off re-queues the current or pending ambient, so Update fades
				// the music out and starts ambient on the same source.
				if (!m_MusicOn)
				{
					MusicVolume();

					if (m_QueuedAmbient != eAmbient.None)
					{
						m_PlayOtherAmbient = true;
						PlayingAmbient = m_QueuedAmbient;
					}
					else
					{
						m_PlayOtherAmbient = true;
						m_QueuedAmbient = m_CurrentAmbient;
					}
				}
				else
				{
					// Switching music on re-queues the current track when nothing is pending, so
					// the ambient fades out and the music restarts.
					if (m_QueuedMusic != Music.None)
					{
						m_PlayOtherMusic = true;
					}
					else
					{
						m_PlayOtherMusic = true;
						m_QueuedMusic = m_CurrentMusic;
					}

					// With sound off, the source is stopped outright, so the next Update finds it
					// idle and starts the queued music without fading.
					if (!m_SoundOn)
						m_MusicSource.Stop();
				}
			}
		}
	}
	
	public bool SoundOnOff
	{
		set
		{
			m_SoundOn = value;

			if (m_MusicOn)
			{
				m_MusicState = eMusicState.Music;
			}
			else
			{
				// While music is off, the sound flag only changes the ambient volume through
				// MusicVolume.
				MusicVolume();
		
				if (value)
				{
					m_MusicState = eMusicState.Ambient;
				}
				else
				{
					m_MusicState = eMusicState.Off;
				}
			}
		}
	}
	
	public override void Awake()
	{
		base.Awake();
		
		m_MusicSource = GetComponent<AudioSource>();
	}

	void Update()
	{
		// The && operators bind first: a music change is pending with music on, or an ambient
		// change is pending with music off.
		if (m_MusicOn && (m_PlayOtherMusic) || (!m_MusicOn && m_PlayOtherAmbient))
		{
			// if we have a sound to play - we really should do otherwise why did we call this function...
			if (m_MusicSource.isPlaying)
			{
				// Example: volume 0.8 at speed 1 reaches silence after 0.8 unscaled seconds.
				m_Volume -= Time.unscaledDeltaTime * m_FadeoutSpeed;
				
				if (m_Volume > 0)
				{
					MusicVolume();
				}
				else
				{
					m_Volume = 0;
					m_MusicSource.Stop();
				}
			}
			else
			{
				// If the queue holds None, nothing starts and the flag stays set, so queuing None
				// fades out and leaves the source silent.
				PlayQueuedMusic();
			}
		}
		else
		{
			// handle fanein and fade out
			switch (m_PauseState)
			{
			    case ePauseState.FaneIn:
					// Pause fades run at twice the change-over fade speed.
					m_Volume += Time.unscaledDeltaTime * (m_FadeoutSpeed * 2.0f);
					
					if (m_Volume >= m_VolumeMax)
					{
						m_Volume = m_VolumeMax;
						m_PauseState = ePauseState.Normal;
					}
					
					MusicVolume();
					break;
				
				case ePauseState.FadeOut:
					m_Volume -= Time.unscaledDeltaTime * (m_FadeoutSpeed * 2.0f);
					
					if (m_Volume <= 0)
					{
						m_Volume = 0;
						// Pause rather than Stop, so PauseMusic(false) can resume from the same
						// point.
						m_MusicSource.Pause();
						m_PauseState = ePauseState.Normal;
					}
					
					MusicVolume();
					break;
			}
		}
	}

	//========================================================
	private void PlayQueuedMusic()
	{
		if (m_MusicOn)
		{
			if (m_QueuedMusic != Music.None)
			{
				m_PauseState = ePauseState.Normal;
				
				m_MusicSource.ignoreListenerVolume = true;
				m_MusicSource.clip = m_Music[(int)m_QueuedMusic].m_Clip;
				m_MusicSource.loop = m_Music[(int)m_QueuedMusic].m_Loop;
				m_Volume = m_Music[(int)m_QueuedMusic].m_Volume;
				// m_VolumeMax is the target the pause fade-in climbs back to.
				m_VolumeMax = m_Volume;
				
				MusicVolume();

				// Playback is scheduled 0.5 s ahead on the DSP clock.
				m_MusicSource.PlayScheduled(UnityEngine.AudioSettings.dspTime + 0.5);
				
				m_CurrentMusic = m_QueuedMusic;
				m_QueuedMusic = Music.None;
				m_PlayOtherMusic = false;
				m_PlayOtherAmbient = false;
			}
		}
		else
		{
			if (m_QueuedAmbient != eAmbient.None)
			{
				m_PauseState = ePauseState.Normal;
				
				m_MusicSource.ignoreListenerVolume = true;
				m_MusicSource.clip = m_Ambient[(int)m_QueuedAmbient].m_Clip;
				m_MusicSource.loop = m_Ambient[(int)m_QueuedAmbient].m_Loop;
				m_Volume = m_Ambient[(int)m_QueuedAmbient].m_Volume;
				m_VolumeMax = m_Volume;
				
				MusicVolume();

				m_MusicSource.PlayScheduled(UnityEngine.AudioSettings.dspTime + 0.5);
				
				m_CurrentAmbient = m_QueuedAmbient;
				m_QueuedAmbient = eAmbient.None;
				m_PlayOtherAmbient = false;
				m_PlayOtherMusic = false;
			}
		}
	}

	//=========================================================
	/// <summary>
	/// Pauses the music.
	/// </summary>
	/// <param name="lPause">If set to <c>true</c> l pause.</param>
	public void PauseMusic(bool lPause)
	{
		if (m_MusicSource != null)
		{
			if (lPause == true)
			{
				m_PauseState = ePauseState.FadeOut;
			}
			else
			{
				// Play resumes the paused clip, and the fade-in starts from the current m_Volume,
				// which is 0 after a finished fade-out.
				m_MusicSource.Play();
				m_PauseState = ePauseState.FaneIn;
			}
		}
	}
	
	private void MusicVolume()
	{
		// Ambient still plays at volume 0 when sound is off, while music always uses m_Volume.
		if (!m_MusicOn)
		{
			if (m_SoundOn)
			{
				m_MusicSource.volume = m_Volume;
			}
			else
			{
				m_MusicSource.volume = 0;
			}
		}
		else
		{
			m_MusicSource.volume = m_Volume;
		}
	}
}

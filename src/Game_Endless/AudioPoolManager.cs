/*
 * Keeps a fixed pool of AudioSources created in Start and plays each clip on the first idle one.
 * It returns null when all are busy. Delayed clips wait in a list counted down every frame and
 * then play at pitch 1. Every frame the object also copies MiderelController's x and z. It follows
 * y only during a boost and otherwise stays at 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioPoolManager : SingletonMonoBehaviour<AudioPoolManager>
{
    /// <summary>
    /// A clip waiting to play; m_Time is the remaining delay in seconds.
    /// </summary>
    public class AudioPoolClipTimed
    {
        public AudioPoolClip m_AudioPoolClip;

        public float m_Time;

        public AudioPoolClipTimed(AudioPoolClip lAudioPoolClip, float lTime)
        {
            m_AudioPoolClip = lAudioPoolClip;
            m_Time = lTime;
        }
    }

    private List<AudioSource> m_AudiosSourceStack;

    private List<AudioPoolClipTimed> m_TimedAudio;

    /// <summary>
    /// Pool size, fixed at Start. More simultaneous sounds than this get no source.
    /// </summary>
    public int m_PreLoatCount = 16;

    private AudioListener m_Listener;

    private AudioListener m_DummyListener;

    private void Start()
    {
        AudioSource lAudioSource = null;

        m_Transform = transform;
        m_Listener = transform.GetComponentInChildren<AudioListener>();
        m_AudiosSourceStack = new List<AudioSource>();
        for (int i = 0; i < m_PreLoatCount; i++)
        {
            GameObject lNewGameObject = new GameObject { name = "PickupAudio" };
            lAudioSource = lNewGameObject.AddComponent<AudioSource>();
            Generic.ObjectAttach(lNewGameObject.transform, m_Transform);
            m_AudiosSourceStack.Add(lAudioSource);
        }

        m_DummyListener = new GameObject("Dummy Audio Listener").AddComponent<AudioListener>();
        m_DummyListener.gameObject.SetActive(false);
        m_DummyListener.transform.position = new Vector3(1000f, -100000f, 1000f);

        m_TimedAudio = new List<AudioPoolClipTimed>();
    }

    private void Update()
    {
        if (m_TimedAudio.Count > 0)
        {
            // Walks backwards so RemoveAt does not skip the next entry.
            for (int i = m_TimedAudio.Count - 1; i >= 0; i--)
            {
                // Counts down in scaled time, so timers hold while timeScale is 0.
                m_TimedAudio[i].m_Time -= Time.deltaTime;
                if (m_TimedAudio[i].m_Time <= 0f)
                {
                    m_TimedAudio[i].m_AudioPoolClip.PlayClip();
                    m_TimedAudio.RemoveAt(i);
                }
            }
        }

        // Height stays 0 unless a boost is active.
        var lDist = 0f;
        if (MiderelController.Instance.BoostState != MiderelController.eBoostState.None)
        {
            lDist = MiderelController.Instance.m_MiderelTransform.position.y;
        }
        m_Transform.position = new Vector3(MiderelController.Instance.m_MiderelTransform.position.x, lDist,
                                MiderelController.Instance.m_MiderelTransform.position.z);
    }

    public void PlayClipTimed(AudioPoolClip lPoolClip, float lTime)
    {
        m_TimedAudio.Add(new AudioPoolClipTimed(lPoolClip, lTime));
    }

    public AudioSource PlayClip(AudioPoolClip lPoolClip, float lPitch)
    {
        return PlayClip(lPoolClip.m_Clip, lPoolClip.m_Volume, lPoolClip.m_Loop, lPitch);
    }

    public AudioSource PlayClip(AudioClip lClip, float lVolume, bool lLoop = false, float lPitch = 1f)
    {
        // A looping source stays busy until it is stopped, so long loops permanently shrink the
        // free pool.
        for (int i = 0; i < m_AudiosSourceStack.Count; i++)
        {
            var source = m_AudiosSourceStack[i];
            if (!source.isPlaying)
            {
                source.clip = lClip;
                source.pitch = lPitch;
                source.loop = lLoop;
                source.volume = lVolume;
                source.Play();
                return source;
            }
        }
        return null;
    }
}

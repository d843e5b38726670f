/*
 * Serializable sound description that asks the pool manager to play it now or after a delay. A
 * null clip makes both calls do nothing.
 */
using UnityEngine;

[System.Serializable]
public class AudioPoolClip
{
    public AudioClip m_Clip;

    [Range(0f, 1f)]
    public float m_Volume = 0.5f;

    public bool m_Loop;

    [HideInInspector]
    public AudioSource m_AudioSource;

    public AudioSource PlayClip(float lPitch = 1f)
    {
        if (m_Clip != null)
        {
            // Keeps the returned source, which is null when every pooled source is busy.
            return m_AudioSource = AudioPoolManager.Instance.PlayClip(this, lPitch);
        }

        return null;
    }

    public void PlayClipTimed(float lTime)
    {
        if (m_Clip != null)
        {
            AudioPoolManager.Instance.PlayClipTimed(this, lTime);
        }
    }
}

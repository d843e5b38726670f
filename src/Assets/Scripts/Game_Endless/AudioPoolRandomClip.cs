/*
 * Picks one of several pooled clips at random each time it is played.
 */
using UnityEngine;

[System.Serializable]
public class AudioPoolRandomClip
{
    public AudioPoolClip[] m_Clips;

    [HideInInspector]
    public AudioSource m_AudioSource;

    public AudioSource PlayClip(float lPitch = 1f)
    {
        if (m_Clips != null && m_Clips.Length > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so each clip is equally
            // likely. A null or empty array plays nothing.
            return m_AudioSource = AudioPoolManager.Instance.PlayClip(m_Clips[Random.Range(0, m_Clips.Length)], lPitch);
        }

        return null;
    }

    public void PlayClipTimed(float lTime)
    {
        if (m_Clips != null && m_Clips.Length > 0)
        {
            AudioPoolManager.Instance.PlayClipTimed(m_Clips[Random.Range(0, m_Clips.Length)], lTime);
        }
    }
}

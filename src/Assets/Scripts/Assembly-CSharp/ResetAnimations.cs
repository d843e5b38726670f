/*
 * Whenever enabled, puts every Animation on this object and its children back at its first frame:
 * Rewind, Play and Sample apply the starting pose, then Stop halts playback.
 */
using UnityEngine;

public class ResetAnimations : MonoBehaviour
{
    void OnEnable()
    {
        DoReset();
    }

    public void DoReset()
    {
        Animation[] anims = GetComponentsInChildren<Animation>();

        for (int i = 0; i < anims.Length; i++)
        {
            anims[i].Rewind();
            anims[i].Play();
            anims[i].Sample();
            anims[i].Stop();
        }
    }
}

// Stand-in for NGUI's UIPlaySound (outside code, not served): holds the clip a button would play; nothing plays.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
    public AudioClip audioClip;
}

// Stand-in for NGUI's UIProgressBar (outside code, not served): holds its value between 0 and 1.
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    [SerializeField] private float m_Value = 1f;

    public float value
    {
        get { return m_Value; }
        set { m_Value = Mathf.Clamp01(value); }
    }
}

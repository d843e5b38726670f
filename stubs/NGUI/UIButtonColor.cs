// Stand-in for NGUI's UIButtonColor (outside code, not served): holds the state a button shows.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal,
        Hover,
        Pressed,
        Disabled
    }

    protected State m_State;

    public void SetState(State state, bool instant)
    {
        m_State = state;
    }
}

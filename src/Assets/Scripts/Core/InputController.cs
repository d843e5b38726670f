/*
 * Keeps one flag per direction, tap and double tap, plus a tilt value, and also keeps the previous
 * frame's flags so callers can detect when a flag turns on or off. Update must run before new
 * states are set each frame, because it copies the current flags into the previous set and then
 * clears them.
 */
using UnityEngine;

public class InputController
{
    public enum State
    {
        Left,
        Right,
        Up,
        Down,
        Tap,
        DoubleTap,
        _Count
    }

    public Vector3 m_TapPosition = Vector3.zero;

    /// <summary>
    /// Both arrays are sized by _Count, so every enum member before _Count has its own slot.
    /// </summary>
    protected bool[] states = new bool[(int)State._Count];
    protected bool[] statesLast = new bool[(int)State._Count];
    public float m_Tilt;

    public void Update()
    {
        for (int i = 0; i < states.Length; i++)
        {
            statesLast[i] = states[i];
            states[i] = false;
        }
    }

    public bool IsActive(State state)
    {
        int istate = (int)state;
        return states[istate];
    }

    public bool WasActivated(State state)
    {
        int istate = (int)state;
        // True only on the first frame a state is set after a frame in which it was not set.
        return states[istate] && !statesLast[istate];
    }

    public bool WasDeactivated(State state)
    {
        int istate = (int)state;
        return !states[istate] && statesLast[istate];
    }

    public void SetState(State state, bool active)
    {
        if ((int)state < (int)State._Count)
        {
            states[(int)state] = active;
        }
    }

    public void Reset()
    {
        for (int i = 0; i < states.Length; i++)
        {
            statesLast[i] = false;
            states[i] = false;
        }
    }
}

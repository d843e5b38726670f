/*
 * Turns the first touch into directional swipe, tap and double-tap flags on an InputController it
 * owns, and sets tilt from the accelerometer. In the endless state, while time is running, Update
 * clears the last flags and then passes touch phases to ProcessSwipe. ProcessSwipe records the
 * press point, asks the point callback to classify the drag, and records a tap on release if no
 * swipe was found. m_IsDown, m_NspDownAt and m_Detected carry one gesture across frames, and Reset
 * clears them along with the flags. Mouse and joystick input are read only through the public
 * methods, which Update does not call.
 */
using System;
using UnityEngine;

public class SwipeInterpreter : SingletonMonoBehaviour<SwipeInterpreter>
{
    protected enum SwipeState
    {
        Begin,
        Moving,
        End,
        Cancel
    }

    private delegate bool ProcessPointCallback(Vector3 position);

    /// <summary>
    /// Seconds allowed between a recorded tap and the next one for the second to count as a double
    /// tap.
    /// </summary>
    public float m_TapTolerance = 1f;
    /// <summary>
    /// Start blends the two swipe deltas by screen aspect into m_Aspect.
    /// </summary>
    public float m_SwipeDelta_4_3 = 0.6f;
    public float m_SwipeDelta_16_9 = 0.6f;

    private bool m_IsDown;
    private Vector3 m_NspDownAt = new Vector3(0f, 0f, 0f);
    private bool m_Detected;
    /// <summary>
    /// Minimum drag length in pixels before a swipe counts. Start overwrites it with 4% of screen
    /// height, for example 43.2 on a screen 1080 pixels tall.
    /// </summary>
    private float m_SwipeMinDist = 40.0f;
    [SerializeField]
    private float m_Aspect = 0.6f;
    private InputController m_InputController;
    public InputController InputController
    {
        get
        {
            return m_InputController;
        }
    }

    private ProcessPointCallback m_ProcessPointCallback;
    public bool NormalSwipeControl
    {
        set
        {
            // Any assignment installs ProcessPoint as the classifier that ProcessSwipe invokes.
            m_ProcessPointCallback = ProcessPoint;
        }
    }

    private float m_TapTime;

    public override void Awake()
    {
        base.Awake();

        m_InputController = new InputController();
        // Runs in Awake so the callback is already set before any touch can reach ProcessSwipe.
        NormalSwipeControl = true;
    }

    // Use this for initialization
    void Start()
    {
        m_SwipeMinDist = (float)Screen.height * 0.04f;
        // AspectDelta 0 gives the 4:3 value and 1 gives the 16:9 value. With both defaults at 0.6,
        // the result is 0.6 for any aspect.
        m_Aspect = Mathf.Lerp(m_SwipeDelta_4_3, m_SwipeDelta_16_9, SingletonMonoBehaviour<AspectControl>.Instance.AspectDelta);
    }

    // Update is called once per frame
    void Update()
    {
        if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
        {
            if (Time.timeScale > 0.0f)
            {
                // Flags are cleared before this frame's touch is read, so a swipe or tap is
                // visible for only one frame.
                this.InputController.Update();
                if (Input.touches.Length > 0)
                {
                    ProcessSwipeFromTouch(Input.touches[0]);
                }

                // Tilt is overwritten every frame with the raw accelerometer x, unclamped on this
                // path.
                m_InputController.m_Tilt = Input.acceleration.x;
            }
        }
    }
    
    //Gather Input 

    public void ProcessSwipeFromTouch(Touch touch)
    {
        switch (touch.phase)
        {
            case TouchPhase.Began:
                ProcessSwipe(SwipeState.Begin, touch.position);
                break;
            case TouchPhase.Moved:
                ProcessSwipe(SwipeState.Moving, touch.position);
                break;
            case TouchPhase.Ended:
                ProcessSwipe(SwipeState.End, touch.position);
                break;
            case TouchPhase.Canceled:
                ProcessSwipe(SwipeState.Cancel, touch.position);
                break;
        }
    }

    public void ProcessSwipeFromMouse()
    {
        // The mouse phase is worked out from the button state against m_IsDown: a press while up
        // is Begin, a release while down is End, and holding while down is Moving.
        bool lActive = Input.GetMouseButton(0);

        bool lProcessed = false;

        if (lActive && !m_IsDown)
        {
            lProcessed = true;
            ProcessSwipe(SwipeState.Begin, Input.mousePosition);
        }
        else if (!lActive && m_IsDown)
        {
            lProcessed = true;
            ProcessSwipe(SwipeState.End, Input.mousePosition);
        }
        else if (lActive && m_IsDown)
        {
            lProcessed = true;
            ProcessSwipe(SwipeState.Moving, Input.mousePosition);
        }

        // The joystick is read only when the button is up and no press is in progress.
        if (!lProcessed)
        {
            ProcessSwipeFromJoystick();
        }
    }

    public void ProcessSwipeFromJoystick()
    {
        if (Input.GetAxis("Horizontal") > 0.5f)
        {
            m_InputController.SetState(InputController.State.Right, true);
            m_Detected = true;
        }
        else if (Input.GetAxis("Horizontal") < -0.5f)
        {
            m_InputController.SetState(InputController.State.Left, true);
            m_Detected = true;
        }
        // Horizontal and vertical are checked separately, so a diagonal stick sets two flags in
        // the same frame.
        if (Input.GetAxis("Vertical") > 0.5f)
        {
            m_InputController.SetState(InputController.State.Up, true);
            m_Detected = true;
        }
        else if (Input.GetAxis("Vertical") < -0.5f)
        {
            m_InputController.SetState(InputController.State.Down, true);
            m_Detected = true;
        }

        // Tilt is scroll wheel plus accelerometer x, clamped to [-1, 1]. For example, 0.1 plus
        // 0.95 gives 1.05, which becomes 1.
        m_InputController.m_Tilt = Input.GetAxis("Mouse ScrollWheel");
        m_InputController.m_Tilt += Input.acceleration.x;
        m_InputController.m_Tilt = Mathf.Clamp(m_InputController.m_Tilt, -1.0f, 1.0f);
    }

    protected void ProcessSwipe(SwipeState state, Vector3 position)
    {
        switch (state)
        {
            case SwipeState.Begin:
                // A Begin that arrives while a press is already in progress is ignored, so the
                // start point does not move.
                if (!m_IsDown)
                {
                    StartPoint(position);
                    m_Detected = false;
                }
                break;
            case SwipeState.Moving:
                // Once a swipe is found for this press, later moves are skipped, so each press
                // yields at most one swipe.
                if (!m_Detected)
                {
                    if (!m_IsDown)
                    {
                        // When no Begin was seen, the first moving point becomes the start, so the
                        // callback sees zero distance on that call.
                        StartPoint(position);
                    }
                    m_Detected = m_ProcessPointCallback(position);
                }
                break;
            case SwipeState.End:
                if (m_IsDown)
                {
                    if (!m_Detected)
                    {
                        // Checking again on release catches a quick flick whose moves never passed
                        // the threshold.
                        m_Detected = m_ProcessPointCallback(position);
                    }
                    if (!m_Detected)
                    {
                        // Example: a tap at 10.0s sets m_TapTime to 10.0, and a second at 10.4s
                        // with tolerance 1 is a DoubleTap. Resetting m_TapTime to 0 makes a third
                        // tap at 10.8s a plain Tap again.
                        if (Time.timeSinceLevelLoad - m_TapTime < m_TapTolerance)
                        {
                            m_InputController.SetState(InputController.State.DoubleTap, true);
                            m_TapTime = 0f;
                        }
                        else
                        {
                            m_InputController.SetState(InputController.State.Tap, true);
                            m_TapTime = Time.timeSinceLevelLoad;
                        }
                        // The reported tap position is where the press began, not where it was
                        // released.
                        InputController.m_TapPosition = m_NspDownAt;
                    }
                }
                m_IsDown = false;
                break;
            case SwipeState.Cancel:
                // Cancel ends the press without checking for a swipe or tap.
                m_IsDown = false;
                break;
        }
    }

    private void StartPoint(Vector3 position)
    {
        m_IsDown = true;
        m_NspDownAt = position;
    }

    private bool ProcessPoint(Vector3 position)
    {
        // Vector2.Distance takes the Vector3 arguments as Vector2, so z is dropped.
        if (Vector2.Distance(position, m_NspDownAt) > m_SwipeMinDist)
        {
            Vector2 vector = position - m_NspDownAt;
            vector.Normalize();
            // Example: a drag of (-100, 50) normalizes to (-0.894, 0.447); |y| is within 0.6 and x
            // is negative, so it is Left. A drag of (30, 100) gives (0.287, 0.958), which is Up.
            if (vector.x < 0f && vector.y >= -m_Aspect && vector.y <= m_Aspect)
            {
                m_InputController.SetState(InputController.State.Left, true);
            }
            else if (vector.x > 0f && vector.y >= -m_Aspect && vector.y <= m_Aspect)
            {
                m_InputController.SetState(InputController.State.Right, true);
            }
            else if (vector.y > 0f)
            {
                m_InputController.SetState(InputController.State.Up, true);
            }
            else
            {
                if (vector.y >= 0f)
                {
                    return false;
                }

                m_InputController.SetState(InputController.State.Down, true);
            }
            return true;
        }
        return false;
    }

    private bool ProcessPointSquare(Vector3 position)
    {
        // Needs twice the usual distance. Every component beyond ±0.25 sets a flag, so a drag
        // normalized to (0.6, 0.8) sets both Up and Right. A unit vector always has a component of
        // at least about 0.707, so at least one flag is set.
        if (Vector2.Distance(position, m_NspDownAt) > m_SwipeMinDist * 2.0f)
        {
            Vector2 vector = position - m_NspDownAt;
            vector.Normalize();
            float num = 0.25f;

            if (vector.y > num)
            {
                m_InputController.SetState(InputController.State.Up, true);
            }
            else if (vector.y < -num)
            {
                m_InputController.SetState(InputController.State.Down, true);
            }
            if (vector.x < -num)
            {
                m_InputController.SetState(InputController.State.Left, true);
            }
            else if (vector.x > num)
            {
                m_InputController.SetState(InputController.State.Right, true);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears all gesture state and both flag sets, so the next touch starts a fresh press with no
    /// pending double tap.
    /// </summary>
    public void Reset()
    {
        m_InputController.Reset();
        m_Detected = false;
        m_IsDown = false;
        m_NspDownAt = Vector3.zero;
        m_TapTime = 0f;
    }
}

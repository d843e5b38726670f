// Stand-in for UnityEngine.Input (Unity engine): the touches, mouse, keys, axes and tilt that the host feeds in.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static Touch[] s_Touches = new Touch[0];
        private static readonly bool[] s_MouseButtons = new bool[3];
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();

        public static Touch[] touches
        {
            get { return (Touch[])s_Touches.Clone(); }
        }

        public static Vector3 mousePosition { get; private set; }

        public static Vector3 acceleration { get; private set; }

        public static bool GetMouseButton(int button)
        {
            return button >= 0 && button < s_MouseButtons.Length && s_MouseButtons[button];
        }

        public static float GetAxis(string axisName)
        {
            return s_Axes.TryGetValue(axisName, out float lValue) ? lValue : 0f;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_KeysUp.Contains(key);
        }

        // The host's side. Touches and released keys last for the next frame only; the rest stays until changed.
        public static void SetTouches(params Touch[] touches)
        {
            s_Touches = (Touch[])touches.Clone();
        }

        public static void SetMouse(int button, bool pressed, Vector3 position)
        {
            s_MouseButtons[button] = pressed;
            mousePosition = position;
        }

        public static void SetAxis(string axisName, float value)
        {
            s_Axes[axisName] = value;
        }

        public static void SetAcceleration(Vector3 value)
        {
            acceleration = value;
        }

        public static void ReleaseKey(KeyCode key)
        {
            s_KeysUp.Add(key);
        }

        internal static void EndFrame()
        {
            s_Touches = new Touch[0];
            s_KeysUp.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            System.Array.Clear(s_MouseButtons, 0, s_MouseButtons.Length);
            s_Axes.Clear();
            mousePosition = acceleration = Vector3.zero;
        }
    }
}

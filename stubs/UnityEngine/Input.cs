// Stand-in for UnityEngine.Input (Unity engine): the touches and released keys that the host feeds in; this player has
// no mouse, axes or tilt.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static Touch[] s_Touches = new Touch[0];
        private static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();

        public static Touch[] touches
        {
            get { return (Touch[])s_Touches.Clone(); }
        }

        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        public static Vector3 acceleration
        {
            get { return Vector3.zero; }
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_KeysUp.Contains(key);
        }

        // The host's side. Touches and released keys last for the next frame only.
        public static void SetTouches(params Touch[] touches)
        {
            s_Touches = (Touch[])touches.Clone();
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
    }
}

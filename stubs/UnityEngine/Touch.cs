// Stand-in for UnityEngine.Touch (Unity engine): one finger on the screen, as the host feeds it to Input.
namespace UnityEngine
{
    public struct Touch
    {
        public TouchPhase phase { get; set; }

        public Vector2 position { get; set; }
    }
}

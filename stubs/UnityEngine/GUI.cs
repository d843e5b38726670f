// Stand-in for UnityEngine.GUI (Unity engine): the immediate-mode debug GUI, which this player does not draw.
namespace UnityEngine
{
    public static class GUI
    {
        public static bool enabled { get; set; } = true;

        public static void DragWindow()
        {
        }
    }
}

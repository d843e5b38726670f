// Stand-in for UnityEngine.GUI (Unity engine): immediate-mode drawing; draws nothing.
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

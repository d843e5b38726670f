// Stand-in for UnityEngine.GUILayout (Unity engine): immediate-mode layout; draws nothing, no button is pressed and
// no field is edited.
namespace UnityEngine
{
    public static class GUILayout
    {
        public static void Label(string text)
        {
        }

        public static bool Button(string text)
        {
            return false;
        }

        public static string TextField(string text)
        {
            return text;
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount)
        {
            return selected;
        }

        public static void Space(float pixels)
        {
        }

        public static void BeginVertical(string style)
        {
        }

        public static void EndVertical()
        {
        }

        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }
    }
}

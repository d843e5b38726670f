// Stand-in for UnityEngine.GUILayout (Unity engine): the immediate-mode debug GUI, which this player does not draw:
// no button is ever pressed and fields keep their value.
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

        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(string style)
        {
        }

        public static void EndVertical()
        {
        }
    }
}

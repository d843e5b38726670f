// Stand-in for UnityEngine.TextAsset (Unity engine): the text of a file of the Resources.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}

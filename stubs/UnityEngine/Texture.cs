// Stand-in for UnityEngine.Texture (Unity engine): an image that this player does not draw; holds its size and filter mode.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;
        public FilterMode filterMode;

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }
    }
}

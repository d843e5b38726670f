// Stand-in for UnityEngine.Texture2D (Unity engine): an image that this player does not draw; holds its size.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public Texture2D()
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
        }

        public bool Resize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            return true;
        }

        // Nothing was drawn, so there are no pixels to read.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
        }

        public void Apply(bool updateMipmaps = true)
        {
        }
    }
}

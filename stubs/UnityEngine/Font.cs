// Stand-in for UnityEngine.Font (Unity engine): a font that this player does not draw.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        // No glyph is drawn, so none need be made ready.
        public void RequestCharactersInTexture(string characters, int size)
        {
        }
    }
}

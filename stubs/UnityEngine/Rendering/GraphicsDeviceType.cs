// Stand-in for UnityEngine.Rendering.GraphicsDeviceType (Unity engine): this player renders nothing.
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4
    }
}

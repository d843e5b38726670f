// Stand-in for UnityEngine.WrapMode (Unity engine): replacement math that does the real work.
namespace UnityEngine
{
    // How time outside a curve's or clip's range is treated.
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }
}

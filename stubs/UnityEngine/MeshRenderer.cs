// Stand-in for UnityEngine.MeshRenderer (Unity engine): draws nothing; holds what is set on it.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}

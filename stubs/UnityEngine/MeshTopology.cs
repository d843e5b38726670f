// Stand-in for UnityEngine.MeshTopology (Unity engine): how a sub-mesh's indices make shapes.
namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0
    }
}

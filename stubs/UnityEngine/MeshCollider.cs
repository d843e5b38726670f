// Stand-in for UnityEngine.MeshCollider (Unity engine): a mesh shape that holds what is set on it.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public bool convex;
        public bool smoothSphereCollisions;
    }
}

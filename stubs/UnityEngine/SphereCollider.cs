// Stand-in for UnityEngine.SphereCollider (Unity engine): a sphere shape that holds its centre and radius.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }
}

// Stand-in for UnityEngine.BoxCollider (Unity engine): a box shape that holds its centre and size.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }
}

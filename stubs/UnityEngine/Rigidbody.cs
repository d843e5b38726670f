// Stand-in for UnityEngine.Rigidbody (Unity engine): a body that this player does not simulate; moving it moves its Transform.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 position
        {
            get { return transform.position; }
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }
    }
}

// Stand-in for UnityEngine.Rigidbody2D (Unity engine): a 2D body that this player does not simulate; it holds what is set on it.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public bool isKinematic;
        public Vector2 velocity;
        public float angularVelocity;

        // Nothing is simulated, so a force changes nothing.
        public void AddForce(Vector2 force)
        {
        }
    }
}

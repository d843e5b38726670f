// Stand-in for UnityEngine.Collision (Unity engine): a contact between two colliders; nothing collides in this player.
namespace UnityEngine
{
    public class Collision
    {
    }
}

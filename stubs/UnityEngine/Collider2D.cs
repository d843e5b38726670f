// Stand-in for UnityEngine.Collider2D (Unity engine): a 2D shape that this player does not simulate.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
    }
}

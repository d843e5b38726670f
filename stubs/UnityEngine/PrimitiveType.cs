// Stand-in for UnityEngine.PrimitiveType (Unity engine): the shapes that GameObject.CreatePrimitive makes.
namespace UnityEngine
{
    public enum PrimitiveType
    {
        Cube = 3
    }
}

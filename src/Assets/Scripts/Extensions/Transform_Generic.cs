// Generic's attach and clear-out as calls on a transform.
using UnityEngine;

public static class Transform_Generic
{
    public static void ObjectAttach(this Transform transform, Transform parent)
    {
        Generic.ObjectAttach(transform, parent);
    }

    public static void DestroyChildren(this Transform transform)
    {
        Generic.DestroyChildren(transform);
    }
}

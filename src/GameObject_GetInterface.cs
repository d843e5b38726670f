// The component of a GameObject (or of it and its
// parents) that implements an interface.
using UnityEngine;

public static class GameObject_GetInterface
{
    public static T GetInterface<T>(this GameObject gameObject) where T : class
    {
        return gameObject.GetComponent<T>();
    }

    public static T GetInterfaceInParent<T>(this GameObject gameObject) where T : class
    {
        return gameObject.GetComponentInParent<T>();
    }
}

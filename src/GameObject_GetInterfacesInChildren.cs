// The components below a GameObject that
// implement an interface.
using UnityEngine;

public static class GameObject_GetInterfacesInChildren
{
    public static T[] GetInterfacesInChildren<T>(this GameObject gameObject, bool includeInactive = false) where T : class
    {
        return gameObject.GetComponentsInChildren<T>(includeInactive);
    }
}

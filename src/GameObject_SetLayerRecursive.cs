// The layer of a GameObject and all below it.
using UnityEngine;

public static class GameObject_SetLayerRecursive
{
    public static void SetLayerRecursive(this GameObject gameObject, int layer)
    {
        UIUtil.SetLayerRecursive(gameObject, layer);
    }
}

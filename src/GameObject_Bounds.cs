// The bounds of a model's meshes or box colliders, in the space that
// boundsTransform maps the world to.
using UnityEngine;

public static class GameObject_Bounds
{
    /// <summary>
    /// Each mesh's local bounds pass through its object's local-to-world matrix and then through
    /// boundsTransform. Filters without a shared mesh are skipped.
    /// </summary>
    public static Bounds MeshBounds(MeshFilter[] filters, Matrix4x4 boundsTransform)
    {
        // Nullable so that the first box starts the total; a zero-size box at the origin would
        // stretch it. With no boxes at all, a default Bounds is returned.
        Bounds? lResult = null;
        foreach (MeshFilter lFilter in filters)
        {
            if (lFilter.sharedMesh != null)
            {
                lResult = Add(lResult, lFilter.sharedMesh.bounds.Tranform(boundsTransform * lFilter.transform.localToWorldMatrix));
            }
        }
        return lResult ?? new Bounds();
    }

    public static Bounds ColliderBounds(BoxCollider[] colliders, Matrix4x4 boundsTransform)
    {
        Bounds? lResult = null;
        foreach (BoxCollider lCollider in colliders)
        {
            // A box collider's center and size are in its object's local space, hence the same
            // matrix chain as for meshes.
            lResult = Add(lResult, new Bounds(lCollider.center, lCollider.size).Tranform(boundsTransform * lCollider.transform.localToWorldMatrix));
        }
        return lResult ?? new Bounds();
    }

    private static Bounds Add(Bounds? pTotal, Bounds pBounds)
    {
        if (pTotal == null)
        {
            return pBounds;
        }
        Bounds lTotal = pTotal.Value;
        lTotal.Encapsulate(pBounds);
        return lTotal;
    }
}

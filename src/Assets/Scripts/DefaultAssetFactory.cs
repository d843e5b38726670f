/*
 * Creates pooled tokens by copying one fixed reference object, passing the requesting pool and
 * instance id through to AssetToken.InstantiateFromReference.
 */
using UnityEngine;

public class DefaultAssetFactory : IAssetFactory
{
    private UnityEngine.Object referenceObject;

    public DefaultAssetFactory(UnityEngine.Object pReferenceObject)
    {
        referenceObject = pReferenceObject;
    }

    public AssetToken Create(IAssetPool pRequestingPool, int pInstanceId)
    {
        return AssetToken.InstantiateFromReference(pRequestingPool, referenceObject, pInstanceId);
    }
}

#region

using UnityEngine;

#endregion

/// <summary>
/// Creates a token for a given requesting pool and GameObject instance id.
/// </summary>
public interface IAssetFactory
{
    /// <summary>
    /// Allocate a new AssetToken
    /// </summary>
    /// <param name="pRequestingPool">The pool we're allocating the token for.</param>
    /// <param name="pInstanceId">The Internal/GameObject InstanceId</param>
    /// <returns></returns>
    AssetToken Create(IAssetPool pRequestingPool, int pInstanceId);
}

#region


#endregion

/// <summary>
///     Interface for all Asset Pools to implement.
///     This is typically used internally by Asset Tokens only but is provided as an abstract.
/// </summary>
public interface IAssetPool
{
    /// <summary>
    /// Internal method
    /// </summary>
    /// <param name="pToken"></param>
    void Return(AssetToken pToken);
}

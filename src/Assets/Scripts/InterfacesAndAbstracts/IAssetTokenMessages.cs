/// <summary>
/// Abstract of methods that will be invoked on the IAssetManager after the object is used from the Pool
/// Use this to reset all temporal values like count variables, etc. to have the asset newly initiated.
/// </summary>
public interface IAssetTokenMessages
{
    /// <summary>
    /// Pairs with OnReturnToPool; reset per-use state here so a reused asset starts as if new.
    /// </summary>
    void OnTakenFromPool();

    void OnReturnToPool();
}

#region


#endregion

/// <summary>
///     Display Part I
/// </summary>
public interface ILoadPresentMessages
{
    /// <summary>
    ///     Message will be presented soon.
    /// </summary>
    void OnWillPresentForLoad();

    /// <summary>
    ///     Message was presented.
    /// </summary>
    void OnDidPresentForLoad();
}

#region


#endregion

/// <summary>
///     Common interface for all messages, this is kind of a base class. Just for simplicity all message methods will start
///     with "On" + "Message" + <Methodname>. Not sure if that's the best way.
/// </summary>
public interface IMessage
{
    void MessageSetup(MessageManager.MessageData pMsg);

    bool ReadyToDisplayMessage();

    void OnMessageManagerWillShow();

    bool IsScreenActive { get; }

    /// <summary>
    /// Test data comes back through an out parameter, so implementations must assign pMessageData
    /// on every return path.
    /// </summary>
    void OnTestMessage(out object pMessageData);
}

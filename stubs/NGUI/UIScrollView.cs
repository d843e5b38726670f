// Stand-in for NGUI's UIScrollView (outside code, not served): holds its movement and drag callbacks; nothing scrolls.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
        Custom
    }

    public delegate void OnDragNotification();

    public Movement movement;
    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;

    public UIPanel panel
    {
        get { return GetComponent<UIPanel>(); }
    }

    // The content is not laid out against the view: there is nothing to move back.
    public void ResetPosition()
    {
    }
}

// The component beside a shop or list grid that scrolls its view back to the start.
using UnityEngine;

public class FFGrid : MonoBehaviour
{
    public void ResetPosition()
    {
        UIScrollView lScrollView = GetComponentInParent<UIScrollView>();
        if (lScrollView != null)
        {
            lScrollView.ResetPosition();
        }
    }
}

// Stand-in for NGUI's UIEventTrigger (outside code, not served): a click or double click sent to its GameObject runs its list.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
    public static UIEventTrigger current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    public List<EventDelegate> onDoubleClick = new List<EventDelegate>();

    private void OnClick()
    {
        Execute(onClick);
    }

    private void OnDoubleClick()
    {
        Execute(onDoubleClick);
    }

    private void Execute(List<EventDelegate> pList)
    {
        if (current != null)
        {
            return;
        }
        current = this;
        try
        {
            EventDelegate.Execute(pList);
        }
        finally
        {
            current = null;
        }
    }
}

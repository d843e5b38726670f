// Stand-in for NGUI's UICamera (outside code, not served): NGUI's input; clicks come as messages, so no press is ever held.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static int CountInputSources()
    {
        return 0;
    }
}

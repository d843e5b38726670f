// Stand-in for Camera Filter Pack's colour filter (outside code, not served): an image effect that holds its colour and draws nothing.
using UnityEngine;

public class CameraFilterPack_Color_RGB : MonoBehaviour
{
    public static Color ChangeColorRGB;

    public Color ColorRGB;
}

// Stand-in for Camera Filter Pack's image effects (outside code, not served): the filters that the game adds to its camera
// by name; each draws nothing.
using UnityEngine;

/// <summary>
/// Each filter class here is an empty component. Added to a camera, it changes nothing on screen
/// and holds no settings, whereas a Camera Filter Pack filter has tuning fields and redraws the
/// camera's image through its shader every frame.
/// </summary>
public class CameraFilterPack_AAA_SuperHexagon : MonoBehaviour
{
}

public class CameraFilterPack_AAA_WaterDrop : MonoBehaviour
{
}

public class CameraFilterPack_Blur_Bloom : MonoBehaviour
{
}

public class CameraFilterPack_Blur_Blurry : MonoBehaviour
{
}

public class CameraFilterPack_Blur_DitherOffset : MonoBehaviour
{
}

public class CameraFilterPack_Blur_Dithering2x2 : MonoBehaviour
{
}

public class CameraFilterPack_Blur_Focus : MonoBehaviour
{
}

public class CameraFilterPack_Blur_GaussianBlur : MonoBehaviour
{
}

public class CameraFilterPack_Blur_Movie : MonoBehaviour
{
}

public class CameraFilterPack_Blur_Noise : MonoBehaviour
{
}

public class CameraFilterPack_Blur_Regular : MonoBehaviour
{
}

public class CameraFilterPack_Blur_Steam : MonoBehaviour
{
}

public class CameraFilterPack_Color_BrightContrastSaturation : MonoBehaviour
{
}

public class CameraFilterPack_Color_Chromatic_Aberration : MonoBehaviour
{
}

public class CameraFilterPack_Color_Contrast : MonoBehaviour
{
}

public class CameraFilterPack_Color_GrayScale : MonoBehaviour
{
}

public class CameraFilterPack_Color_Invert : MonoBehaviour
{
}

public class CameraFilterPack_Color_Noise : MonoBehaviour
{
}

public class CameraFilterPack_Color_Sepia : MonoBehaviour
{
}

public class CameraFilterPack_Color_Switching : MonoBehaviour
{
}

public class CameraFilterPack_Colors_Brightness : MonoBehaviour
{
}

public class CameraFilterPack_Colors_HSV : MonoBehaviour
{
}

public class CameraFilterPack_Colors_HUE_Rotate : MonoBehaviour
{
}

public class CameraFilterPack_Colors_Threshold : MonoBehaviour
{
}

public class CameraFilterPack_Distortion_BigFace : MonoBehaviour
{
}

public class CameraFilterPack_Distortion_BlackHole : MonoBehaviour
{
}

public class CameraFilterPack_Distortion_Dream : MonoBehaviour
{
}

public class CameraFilterPack_Distortion_Dream2 : MonoBehaviour
{
}

public class CameraFilterPack_Distortion_FishEye : MonoBehaviour
{
}

public class CameraFilterPack_Distortion_Flag : MonoBehaviour
{
}

public class CameraFilterPack_Distortion_Half_Sphere : MonoBehaviour
{
}

public class CameraFilterPack_Distortion_Heat : MonoBehaviour
{
}

public class CameraFilterPack_Distortion_Lens : MonoBehaviour
{
}

public class CameraFilterPack_Distortion_Noise : MonoBehaviour
{
}

public class CameraFilterPack_Distortion_Water_Drop : MonoBehaviour
{
}

public class CameraFilterPack_Distortion_Wave_Horizontal : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_CellShading : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_CellShading2 : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_Comics : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_Crosshatch : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_Halftone : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_Laplacian : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_Manga : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_Manga2 : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_Manga3 : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_Manga4 : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_Manga5 : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_Manga_Color : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_Toon : MonoBehaviour
{
}

public class CameraFilterPack_Edge_BlackLine : MonoBehaviour
{
}

public class CameraFilterPack_Edge_Edge_filter : MonoBehaviour
{
}

public class CameraFilterPack_Edge_Golden : MonoBehaviour
{
}

public class CameraFilterPack_Edge_Neon : MonoBehaviour
{
}

public class CameraFilterPack_Edge_Sigmoid : MonoBehaviour
{
}

public class CameraFilterPack_Edge_Sobel : MonoBehaviour
{
}

public class CameraFilterPack_FX_8bits : MonoBehaviour
{
}

public class CameraFilterPack_FX_8bits_gb : MonoBehaviour
{
}

public class CameraFilterPack_FX_Ascii : MonoBehaviour
{
}

public class CameraFilterPack_FX_Dot_Circle : MonoBehaviour
{
}

public class CameraFilterPack_FX_Drunk : MonoBehaviour
{
}

public class CameraFilterPack_FX_Funk : MonoBehaviour
{
}

public class CameraFilterPack_FX_Grid : MonoBehaviour
{
}

public class CameraFilterPack_FX_Hexagon : MonoBehaviour
{
}

public class CameraFilterPack_FX_Hexagon_Black : MonoBehaviour
{
}

public class CameraFilterPack_FX_InverChromiLum : MonoBehaviour
{
}

public class CameraFilterPack_FX_Mirror : MonoBehaviour
{
}

public class CameraFilterPack_FX_Psycho : MonoBehaviour
{
}

public class CameraFilterPack_FX_Spot : MonoBehaviour
{
}

public class CameraFilterPack_FX_ZebraColor : MonoBehaviour
{
}

public class CameraFilterPack_FX_superDot : MonoBehaviour
{
}

public class CameraFilterPack_Oculus_NightVision1 : MonoBehaviour
{
}

public class CameraFilterPack_Oculus_NightVision2 : MonoBehaviour
{
}

public class CameraFilterPack_Oculus_NightVision3 : MonoBehaviour
{
}

public class CameraFilterPack_Pixelisation_OilPaint : MonoBehaviour
{
}

public class CameraFilterPack_Pixelisation_OilPaintHQ : MonoBehaviour
{
}

public class CameraFilterPack_Sharpen_Sharpen : MonoBehaviour
{
}

public class CameraFilterPack_TV_50 : MonoBehaviour
{
}

public class CameraFilterPack_TV_80 : MonoBehaviour
{
}

public class CameraFilterPack_TV_ARCADE : MonoBehaviour
{
}

public class CameraFilterPack_TV_ARCADE_2 : MonoBehaviour
{
}

public class CameraFilterPack_TV_Artefact : MonoBehaviour
{
}

public class CameraFilterPack_TV_Chromatical : MonoBehaviour
{
}

public class CameraFilterPack_TV_CompressionFX : MonoBehaviour
{
}

public class CameraFilterPack_TV_Distorted : MonoBehaviour
{
}

public class CameraFilterPack_TV_Old : MonoBehaviour
{
}

public class CameraFilterPack_TV_Old_Movie : MonoBehaviour
{
}

public class CameraFilterPack_TV_PlanetMars : MonoBehaviour
{
}

public class CameraFilterPack_TV_Posterize : MonoBehaviour
{
}

public class CameraFilterPack_TV_Rgb : MonoBehaviour
{
}

public class CameraFilterPack_TV_Vcr : MonoBehaviour
{
}

public class CameraFilterPack_TV_Video3D : MonoBehaviour
{
}

public class CameraFilterPack_TV_Videoflip : MonoBehaviour
{
}

public class CameraFilterPack_TV_Vintage : MonoBehaviour
{
}

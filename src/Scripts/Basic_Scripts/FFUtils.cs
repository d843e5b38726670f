// The device's language code and a snapshot of a render texture.
using System.Globalization;
using UnityEngine;

public static class FFUtils
{
    // The device language as the platform names it, e.g. "en", "pt_BR", "zh_CN".
    public static string GetLanguageCode()
    {
        return CultureInfo.CurrentUICulture.Name.Replace('-', '_');
    }

    public static Texture2D RenderTextureToTexture2D(RenderTexture renderTexture)
    {
        RenderTexture lActive = RenderTexture.active;
        RenderTexture.active = renderTexture;
        Texture2D lTexture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
        lTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, false);
        lTexture.Apply();
        RenderTexture.active = lActive;
        return lTexture;
    }
}

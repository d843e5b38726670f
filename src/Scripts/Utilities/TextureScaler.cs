using UnityEngine;


/// <summary>
/// Scales by drawing the texture into a temporary render texture and reading the pixels back.
/// </summary>
public class TextureScaler{
	public static Texture2D scaled(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear){
		Rect texR = new Rect(0,0,width,height);
		_gpu_scale(src,width,height,mode);
		
		//Get rendered data back to a new texture
		Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, true);
		// Resized first so the read fills width by height pixels.
		result.Resize(width, height);
		// ReadPixels copies from the active render target, so it must run before _release_rt
		// clears that target.
		result.ReadPixels(texR,0,0,true);
		result.Apply(true);
		_release_rt();
		return result;
	}
	
	
	public static void scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear){
		Rect texR = new Rect(0,0,width,height);
		_gpu_scale(tex,width,height,mode);
		
		//Update new texture
		tex.Resize(width, height);
		// Same ordering as in scaled: read before the render target is released.
		tex.ReadPixels(texR,0,0,true);
		tex.Apply(true);
		_release_rt();
	}
	
	// Resets the render target and frees the RTT used by _gpu_scale.
	static void _release_rt(){
		RenderTexture rt = RenderTexture.active;
		RenderTexture.active = null;
		if (rt != null) rt.Release();
	}
	
	// Internal unility that renders the source texture into the RTT - the scaling method itself.
	static void _gpu_scale(Texture2D src, int width, int height, FilterMode fmode){
		//We need the source texture in VRAM because we render with it
		src.filterMode = fmode;
		// The filter mode set above stays on the source after scaling. Apply(true) also rebuilds
		// its mipmaps.
		src.Apply(true);

		//Using RTT for best quality and performance
		Graphics.SetRenderTarget( new RenderTexture(width, height, 32) );
		
		//Setup orthographic projection view
		GL.LoadPixelMatrix(0,1,1,0);
		// The pixel matrix maps 0..1 onto the whole target with y running down, so the unit rect
		// below fills it.
		GL.Clear(true, true, new Color(0f,0f,0f,0f));
		// Render the source texture into the buffer.
		Graphics.DrawTexture (new Rect(0,0,1,1), src);
	}
}

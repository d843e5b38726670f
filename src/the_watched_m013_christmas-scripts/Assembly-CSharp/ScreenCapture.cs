/*
 * Renders a camera off-screen into a Texture2D. Each public entry point sets up temporary state
 * (the blur on or off, the camera aspect and clear flags, or a UI panel activated and ticked by
 * broadcast messages), calls DoCapture, and then restores that state. DoCapture renders into a
 * temporary RenderTexture sized to the passed texture, or to lSize square, reads the pixels back
 * and puts the previous render target back.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class ScreenCapture : SingletonMonoBehaviour<ScreenCapture>
{
	public Texture2D CaptureScreenshot(Camera lCamera, int lSize, Texture2D lTexture, bool lBlur)
	{
		this.m_BlurEffect.enabled = lBlur;
		lTexture = this.DoCapture(lCamera, lTexture, lSize, lSize);
		this.m_BlurEffect.enabled = false;
		return lTexture;
	}

	public Texture2D CaptureScreenshot(Camera lCamera, int lSize, float lAspect)
	{
		this.m_BlurEffect.enabled = false;
		float aspect = lCamera.aspect;
		CameraClearFlags clearFlags = lCamera.clearFlags;
		lCamera.aspect = lAspect;
		// Recomputes the projection so the new aspect takes effect for this render; it is reset
		// again after the old aspect is restored.
		lCamera.ResetProjectionMatrix();
		lCamera.clearFlags = CameraClearFlags.Color;
		Texture2D result = this.DoCapture(lCamera, null, lSize, lSize);
		lCamera.aspect = aspect;
		lCamera.clearFlags = clearFlags;
		lCamera.ResetProjectionMatrix();
		return result;
	}

	public Texture2D CaptureScreenshotUI(Camera lCamera, UIPanel lPanel, int lSize, Texture2D lTexture)
	{
		lPanel.gameObject.SetActive(true);
		// Messages are broadcast so the panel's widgets run their setup and update before the
		// single render.
		lPanel.BroadcastMessage("Start");
		lPanel.BroadcastMessage("Update");
		lPanel.BroadcastMessage("LateUpdate");
		lTexture = this.DoCapture(lCamera, lTexture, lSize, lSize);
		lPanel.gameObject.SetActive(false);
		return lTexture;
	}

	private Texture2D DoCapture(Camera lCamera, Texture2D lTexture, int lWidth, int lHeight)
	{
		GameObject gameObject = lCamera.gameObject;
		bool activeSelf = gameObject.activeSelf;
		// The camera object must be active to render; its earlier active state is restored at the
		// end.
		gameObject.SetActive(true);
		if (lTexture == null)
		{
			lTexture = new Texture2D(lWidth, lHeight, TextureFormat.ARGB32, false);
		}
		else
		{
			// A passed texture keeps its own size, which overrides the requested width and height.
			lWidth = lTexture.width;
			lHeight = lTexture.height;
		}
		RenderTexture temporary = RenderTexture.GetTemporary(lWidth, lHeight);
		temporary.DiscardContents(true, true);
		RenderTexture active = RenderTexture.active;
		lCamera.targetTexture = temporary;
		RenderTexture.active = temporary;
		lCamera.Render();
		// ReadPixels copies from RenderTexture.active, so the temporary target must already be
		// active here.
		lTexture.ReadPixels(new Rect(0f, 0f, (float)lWidth, (float)lHeight), 0, 0, false);
		lTexture.Apply();
		lTexture.name = "ScreenCapture";
		RenderTexture.active = active;
		lCamera.targetTexture = null;
		RenderTexture.ReleaseTemporary(temporary);
		gameObject.SetActive(activeSelf);
		return lTexture;
	}

	public BlurOptimized m_BlurEffect;
}

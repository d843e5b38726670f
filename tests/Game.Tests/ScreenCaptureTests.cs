using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Game.Tests
{
    // Job 33: screenshots from a camera.
    public class ScreenCaptureTests : Player
    {
        [Fact]
        public void AScreenshotIsTakenFromTheCameraAndLeavesItAsItWas()
        {
            GameObject lCapture = new GameObject("ScreenCapture");
            ScreenCapture lScreenCapture = lCapture.AddComponent<ScreenCapture>();
            lScreenCapture.m_BlurEffect = lCapture.AddComponent<BlurOptimized>();
            Camera lCamera = new GameObject("ShotCamera").AddComponent<Camera>();
            lCamera.gameObject.SetActive(false);
            lCamera.aspect = 1.5f;
            lCamera.clearFlags = CameraClearFlags.Depth;

            Texture2D lBlurred = lScreenCapture.CaptureScreenshot(lCamera, 128, null, true);
            Texture2D lReused = lScreenCapture.CaptureScreenshot(lCamera, 64, lBlurred, false);
            Texture2D lSquare = lScreenCapture.CaptureScreenshot(lCamera, 32, 1f);

            Assert.Equal(new[] { 128, 128 }, new[] { lBlurred.width, lBlurred.height });
            Assert.Equal("ScreenCapture", lBlurred.name);
            Assert.Same(lBlurred, lReused);
            Assert.Equal(128, lReused.width);
            Assert.Equal(32, lSquare.width);
            Assert.False(lScreenCapture.m_BlurEffect.enabled);
            Assert.False(lCamera.gameObject.activeSelf);
            Assert.Null(lCamera.targetTexture);
            Assert.Equal(1.5f, lCamera.aspect);
            Assert.Equal(CameraClearFlags.Depth, lCamera.clearFlags);
        }
    }
}

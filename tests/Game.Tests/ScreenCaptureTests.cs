/*
 * Three captures run back to back, and only after all of them are the camera's state and the blur
 * effect compared with what was read beforehand.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: screenshots of the scene's main camera, which is left as it was.
    public class ScreenCaptureTests : HostGame
    {
        [Fact]
        public void AScreenshotIsTakenFromTheMainCameraAndLeavesItAsItWas()
        {
            StartGame();
            Camera lCamera = CameraController.Instance.mainCamera;
            // Read before capturing so the final asserts can compare against them.
            float lAspect = lCamera.aspect;
            CameraClearFlags lClear = lCamera.clearFlags;

            Texture2D lBlurred = ScreenCapture.Instance.CaptureScreenshot(lCamera, 128, null, true);
            // Handing back the first texture returns that same object, and the later asserts still
            // expect 128 by 128 after this request for 64.
            Texture2D lReused = ScreenCapture.Instance.CaptureScreenshot(lCamera, 64, lBlurred, false);
            Texture2D lSquare = ScreenCapture.Instance.CaptureScreenshot(lCamera, 32, 1f);

            Assert.Equal(new[] { 128, 128 }, new[] { lBlurred.width, lBlurred.height });
            Assert.Same(lBlurred, lReused);
            Assert.Equal(32, lSquare.width);
            Assert.False(ScreenCapture.Instance.m_BlurEffect.enabled);
            Assert.True(lCamera.gameObject.activeSelf);
            Assert.Null(lCamera.targetTexture);
            Assert.Equal(lAspect, lCamera.aspect);
            Assert.Equal(lClear, lCamera.clearFlags);
        }
    }
}

using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: the main camera wears the player's filter; a run starts under the theme's start camera,
    // then the follow camera stays behind the troll down the track.
    public class CameraTests : HostGame
    {
        [Fact]
        public void TheCameraWearsTheSavedFilterAndFollowsTheTrollThroughARun()
        {
            // Saved before the start, so the camera puts the filter on when the game loads.
            ObscuredPrefs.SetString("Outfit_Filter", "CameraFilterPack_Color_Sepia");
            StartGame();
            CameraController lCamera = CameraController.Instance;
            Assert.NotNull(lCamera.mainCamera.GetComponent<CameraFilterPack_Color_Sepia>());

            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Assert.Equal("Camera_FollowThemeStart", lCamera.CurrentBehaviour.name);
            // 100 units in, the theme's start camera has given way to the follow camera.
            Assert.True(StepUntil(() => MiderelController.Instance.Distance > 100f, 900));
            Assert.Equal("Camera_Follow", lCamera.CurrentBehaviour.name);
            // Above and behind him: 1 up, 3 back scaled by the aspect.
            Vector3 lTroll = MiderelController.Instance.FloorPosition;
            // 3 back times an aspect of 1.5 gives 4.5 behind the troll.
            Assert.Equal(lTroll.z - 4.5f, lCamera.mainCameraTransform.position.z, 2);
            Assert.Equal(lTroll.y + 1f, lCamera.mainCameraTransform.position.y, 2);
        }
    }
}

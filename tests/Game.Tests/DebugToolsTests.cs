/*
 * Checks that a game started to its main menu applies the Core transition list to the main camera
 * and the curved-world fog, that the character info window borrows one of the window manager's
 * child frames and releases it, and that the debug camera filter manager switches the camera's
 * filters one at a time. Each test starts the game itself and acts only by sending messages.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: the zone's fog, sky and clear colour; a framed window; the camera filter test.
    public class DebugToolsTests : HostGame
    {
        [Fact]
        public void TheMainMenuSetsTheFogSkyAndClearColourOfTheThemesZone()
        {
            StartGame();
            TransitionList lCore = EffectsManager.Instance.FindTransitionList("Core");
            CameraController lCamera = CameraController.Instance;
            Assert.Equal(lCore.cameraClearColor, lCamera.mainCamera.backgroundColor);
            // Same, not Equal: the sky quad must hold the very material object of the list.
            Assert.Same(lCore.skyQuadMaterial, lCamera.mainCameraSkyQuad.sharedMaterial);
            Assert.Equal(lCore.fogColor, lCamera.CurvedWorldController._V_CW_Fog_Color_GLOBAL);
            Assert.Equal(lCore.fogEnd, lCamera.CurvedWorldController._V_CW_Fog_End_GLOBAL);
        }

        [Fact]
        public void TheCharacterWindowTakesAFrameAndGivesItBackOnceClosed()
        {
            StartGame();
            Transform lFrames = FFWindowManager.Instance.transform;
            Send("MainMenuScreen", "Character_InfoWindow");
            Assert.True(Shown("Character InfoWindow"));
            // While the window shows, exactly one of the window manager's child frames is active.
            Assert.Single(lFrames.Cast<Transform>(), lFrame => lFrame.gameObject.activeSelf);

            // The same message again closes the window; the 20 frames give the close time to
            // finish before the frames are checked.
            Send("MainMenuScreen", "Character_InfoWindow");
            Step(20);
            Assert.False(Shown("Character InfoWindow"));
            Assert.DoesNotContain(lFrames.Cast<Transform>(), lFrame => lFrame.gameObject.activeSelf);
        }

        [Fact]
        public void TheFilterTestAddsEveryFilterToTheMainCameraAndShowsOneAtATime()
        {
            StartGame();
            // Filters are found by type-name prefix among all the main camera's Behaviours, and
            // all start disabled.
            Behaviour[] lFilters = Array.FindAll(Camera.main.GetComponents<Behaviour>(), lFilter => lFilter.GetType().Name.StartsWith("CameraFilterPack_"));
            Assert.Equal(93, lFilters.Length);
            Assert.DoesNotContain(lFilters, lFilter => lFilter.enabled);

            Send("DebugCameraFXManager", "NextFilter");
            // From no filter, the next one is SuperHexagon.
            Assert.True(((Behaviour)Camera.main.GetComponent("CameraFilterPack_AAA_SuperHexagon")).enabled);
            Send("DebugCameraFXManager", "PrevFilter");
            // Stepping back from SuperHexagon turns on TV_Vintage and leaves it the only filter
            // enabled.
            Assert.Equal(new[] { "CameraFilterPack_TV_Vintage" }, lFilters.Where(lFilter => lFilter.enabled).Select(lFilter => lFilter.GetType().Name));
            Send("DebugCameraFXManager", "ClearFilter");
            Assert.DoesNotContain(lFilters, lFilter => lFilter.enabled);
        }
    }
}

using UnityEngine;
using WellFired;
using Xunit;

namespace Game.Tests
{
    // Cutscenes: a character's cutscene played on the cutscene camera and stopped, and the fade the cutscenes use.
    public class CutsceneTests : Player
    {
        [Fact]
        public void ACharacterCutscenePlaysOnTheCutsceneCameraAndStops()
        {
            CutsceneManager lCutscenes = RunScene.Cutscenes("Miderel_Wave");
            GameObject lProp = RunScene.Child(lCutscenes.m_CutsceneObjects, "Prop");
            USSequencer lWave = lCutscenes.m_CutsceneList[0].m_Cutscene;

            RunScene.Step(1);
            Assert.False(lCutscenes.IsPlaying);
            Assert.False(lCutscenes.CutsceneCameraGameObject);
            Assert.False(lProp.activeSelf);
            Assert.Equal(-1f, lCutscenes.CutsceneCamera.projectionMatrix[3, 2]);

            // The menu plays the character's idle cutscene by name; one it lacks is only reported.
            lCutscenes.PlayCutscene("Miderel_Missing");
            Assert.False(lCutscenes.IsPlaying);
            lCutscenes.PlayCutscene("Miderel_Wave", true);
            Assert.True(lCutscenes.IsPlaying);
            Assert.True(lWave.gameObject.activeSelf);
            Assert.True(lCutscenes.CutsceneCameraGameObject);

            lCutscenes.StopCutscene();
            Assert.False(lCutscenes.IsPlaying);
            Assert.False(lWave.gameObject.activeSelf);
            Assert.False(lCutscenes.CutsceneCameraGameObject);
        }

        [Fact]
        public void TheFadeEventCoversTheScreenAlongItsCurveAndHidesItsPanelAtTheEnd()
        {
            Transform lRoot = RunScene.Root();
            UIPanel lFlash = RunScene.Panel(lRoot, "CutsceneFlash");
            RunScene.Child(lFlash.transform, "ManagedSprite CutsceneFlash").AddComponent<UISprite>();
            UI lUi = RunScene.Ui(lRoot);
            USNGUIFadeScreenEvent lFade = RunScene.Add<USNGUIFadeScreenEvent>();
            lFade.fadeColour = Color.white;

            lFade.FireEvent();
            Assert.True(lFlash.gameObject.activeSelf);
            Assert.Equal(0f, lFlash.alpha);
            lFade.ProcessEvent(0.5f);
            Assert.Equal(0.5f, lFlash.alpha, 3);
            lFade.ProcessEvent(2f);
            Assert.Equal(1f, lFlash.alpha);
            Assert.Equal(Color.white, lUi.GetSprite("ManagedSprite CutsceneFlash").color);
            lFade.EndEvent();
            Assert.False(lFlash.gameObject.activeSelf);
        }
    }
}

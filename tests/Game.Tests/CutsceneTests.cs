using System;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: the theme's intro model with its carpet; the troll's idle cutscene at the main menu,
    // and the fade that the first one holds, which covers the screen through the cutscene flash.
    public class CutsceneTests : HostGame
    {
        [Fact]
        public void TheMainMenuPlaysAnIdleCutsceneAndItsFadeCoversTheScreen()
        {
            StartGame();
            Assert.NotNull(GameController.Instance.introController.carpetAnimator);
            CutsceneManager lCutscenes = CutsceneManager.Instance;
            Assert.True(StepUntil(() => lCutscenes.IsPlaying, 300));
            // Only one cutscene's object is active at a time.
            Assert.Single(Array.FindAll(lCutscenes.m_CutsceneList, lItem => lItem.m_Cutscene.gameObject.activeSelf));

            // The fade event along its curve, as its sequence plays it.
            USNGUIFadeScreenEvent lFade = lCutscenes.m_CutsceneList[0].m_Cutscene.GetComponentInChildren<USNGUIFadeScreenEvent>(true);
            lFade.FireEvent();
            Assert.True(Shown("CutsceneFlash"));
            lFade.ProcessEvent(0.5f);
            // Halfway into the fade, the panel's alpha is 0.5.
            Assert.Equal(0.5f, UI.Instance.GetPanel("CutsceneFlash").alpha, 3);
            // The flash sprite is tinted with the event's colour.
            Assert.Equal(lFade.fadeColour, UI.Instance.GetSprite("ManagedSprite CutsceneFlash").color);
            // Ending the event hides the flash.
            lFade.EndEvent();
            Assert.False(Shown("CutsceneFlash"));
        }
    }
}

using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: the main menu plays its music from the start; the settings' buttons turn music and
    // sound off and save it; a run then plays the ambient sound in the music's place, on and on, each coin picked up clinks,
    // a barrier sounds as the troll nears it, and after the crash the sound goes on at the end screen.
    public class AudioTests : HostGame
    {
        [Fact]
        public void TheMenuMusicPlaysFromTheStartAndWithMusicOffARunPlaysTheAmbientSoundACoinClinksABarrierSoundsAsTheTrollNearsItAndTheEndScreenPlaysOn()
        {
            StartGame();
            AudioSource lMusic = MusicBehaviour.Instance.GetComponent<AudioSource>();
            Assert.True(lMusic.isPlaying);
            Assert.Same(MusicBehaviour.Instance.m_Music[(int)MusicBehaviour.Music.Menu].m_Clip, lMusic.clip);
            Send("MainMenuScreen", "ShowSettingsScreen");
            Send("SettingsScreen", "SettingsMusicCallback");
            // One tap each turns music and sound off, and both are saved to the user's settings.
            Send("SettingsScreen", "SettingsSoundCallback");
            User.Instance.GetSetting("Music", out bool lMusicOn);
            User.Instance.GetSetting("Sound", out bool lSoundOn);
            Assert.False(lMusicOn || lSoundOn);
            // With sound off the whole listener is muted, so the music source can play on unheard.
            Assert.Equal(0f, AudioListener.volume);

            Send("SettingsScreen", "HideMenu");
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Swipe(-1f);
            PlaySFX lBarrier = null;
            // The barrier is the first PlaySFX whose source has a clip; up to 600 steps.
            Assert.True(StepUntil(() => (lBarrier = Array.Find(UnityEngine.Object.FindObjectsOfType<PlaySFX>(), lSfx => lSfx.GetComponent<AudioSource>().clip != null)) != null, 600));
            float lAhead = lBarrier.transform.position.z - MiderelController.Instance.m_MiderelTransform.position.z;
            // The sound started with the troll at most speed times targetTime away, e.g. 20 units
            // a second times 1.5 seconds gives at most 30 ahead.
            Assert.InRange(lAhead, 0f, MiderelController.Instance.DrivingVelocity * lBarrier.targetTime);
            Assert.Same(lBarrier.ObstacleSFX[0], lBarrier.GetComponent<AudioSource>().clip);
            AudioPoolClip lClink = Field<Pickup[]>(PickupManager.Instance, "m_Pickups")[0].m_AudioOnPickedUp;
            // A coin was picked up, so the pickup's source holds the clink.
            Assert.True(UI.Instance.m_Coins > 0);
            Assert.Same(lClink.m_Clip, lClink.m_AudioSource.clip);
            Assert.True(lMusic.isPlaying);
            // With music off, the music source plays the theatre ambience, not the menu music.
            Assert.Same(MusicBehaviour.Instance.m_Ambient[(int)MusicBehaviour.eAmbient.Theatre].m_Clip, lMusic.clip);

            // The crash's save-me screen pauses it; the end screen lets it go on.
            Assert.True(StepUntil(() => UISingletonScreen<SaveMeScreen>.Instance.IsScreenActive, 300));
            // The save-me screen stops the source within 60 steps.
            Assert.True(StepUntil(() => !lMusic.isPlaying, 60));
            Assert.True(StepUntil(() => UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive, 300));
            Assert.True(lMusic.isPlaying);
        }
    }
}

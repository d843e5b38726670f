using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Music and sound: what plays at the menu, and the settings' music and sound buttons.
    public class AudioTests : Player
    {
        private static AudioPoolClip Clip(bool pLoop)
        {
            return new AudioPoolClip { m_Clip = new AudioClip(), m_Loop = pLoop, m_Volume = 0.5f };
        }

        [Fact]
        public void MenuMusicPlaysAndTheSettingsButtonsTurnMusicAndSoundOffAndSaveIt()
        {
            RunScene.Add<User>();
            RunScene.Add<MyGamezSDKHelper>();
            GameController lGame = RunScene.Game();
            GameObject lMusicObject = new GameObject("Music");
            AudioSource lSource = lMusicObject.AddComponent<AudioSource>();
            MusicBehaviour lMusic = lMusicObject.AddComponent<MusicBehaviour>();
            lMusic.m_Music = new[] { Clip(true), Clip(true) };
            lMusic.m_Ambient = new[] { Clip(true), Clip(true), Clip(true), Clip(true), Clip(true) };
            RunScene.Add<AudioController>();
            SettingsScreen lSettings = RunScene.Idle<SettingsScreen>();

            lGame.UpdateMusicMainMenu();
            RunScene.Step(2);
            Assert.True(lSource.isPlaying);
            Assert.Same(lMusic.m_Music[(int)MusicBehaviour.Music.Menu].m_Clip, lSource.clip);

            lSettings.gameObject.SendMessage("SettingsMusicCallback");
            lSettings.gameObject.SendMessage("SettingsSoundCallback");
            RunScene.Step(60);
            bool lMusicOn, lSoundOn;
            User.Instance.GetSetting("Music", out lMusicOn);
            User.Instance.GetSetting("Sound", out lSoundOn);
            Assert.False(lMusicOn);
            Assert.False(lSoundOn);
            Assert.Equal(0f, AudioListener.volume);
            Assert.Same(lMusic.m_Ambient[(int)MusicBehaviour.eAmbient.Theatre].m_Clip, lSource.clip);
        }
    }
}

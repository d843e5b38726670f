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

        [Fact]
        public void CoinSoundsPlayFromThePoolRisingInPitchThroughAQuickRunOfCoins()
        {
            RunScene.Add<User>();
            RunScene.Add<MissionManager>().m_GroupCount = 0;
            MiderelController lMiderel = RunScene.Idle<MiderelController>();
            lMiderel.m_MiderelTransform = lMiderel.transform;
            typeof(MiderelController).GetField("m_GameController", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(lMiderel, RunScene.Game());
            RunScene.Ui(RunScene.Root());
            RunScene.Add<AudioPoolManager>().m_PreLoatCount = 4;
            AudioPoolClip lClink = Clip(false);
            PickupManager lPickups = RunScene.Pickups(new Pickup
            {
                m_Name = PickupManager.kPickup_CoinSmall, m_Type = ePickups.Coin, m_Value = 1, m_PitchChange = true, m_AudioOnPickedUp = lClink,
                m_PlaceholderPickupData = new PlaceholderPickupMgr.PickupData()
            });
            RunScene.Step(1);

            float[] lPitches = new float[4];
            for (int i = 0; i < 4; i++)
            {
                // Three coins half a second apart, then one after a pause.
                RunScene.Step(i == 0 || i == 3 ? 60 : 15);
                lPickups.OnPickup(null, PickupManager.kPickup_CoinSmall, true);
                Assert.Same(lClink.m_Clip, lClink.m_AudioSource.clip);
                lPitches[i] = lClink.m_AudioSource.pitch;
            }
            Assert.Equal(new[] { 1f, 1.01f, 1.02f, 1f }, lPitches);
        }

        [Fact]
        public void AnObstacleSoundsAsMiderelNearsItAndFadesBehindHim()
        {
            RunScene.Add<User>();
            GameController lGame = RunScene.Game();
            RunScene.Idle<SwipeInterpreter>();
            RunScene.Add<PerformanceDetector>().calculatePerformanceLevel();
            MiderelController lMiderel = RunScene.Idle<MiderelController>();
            lMiderel.m_MiderelTransform = lMiderel.transform;
            typeof(MiderelController).GetField("m_DrivingVelocity", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(lMiderel, 20f);
            lGame.StartEndless();
            GameObject lObstacle = new GameObject("BalloonWall");
            lObstacle.SetActive(false);
            lObstacle.transform.position = new Vector3(0f, 0f, 30f);
            AudioSource lSource = lObstacle.AddComponent<AudioSource>();
            PlaySFX lSfx = lObstacle.AddComponent<PlaySFX>();
            lSfx.ObstacleSFX = new[] { new AudioClip() };
            lSfx.targetTime = 1f;
            lSfx.minimumPerformance = PerformanceDetector.PerformanceLevel.LOW;
            lObstacle.SetActive(true);

            RunScene.Step(2);
            Assert.Null(lSource.clip);
            lMiderel.transform.position = new Vector3(0f, 0f, 15f);
            RunScene.Step(1);
            Assert.Same(lSfx.ObstacleSFX[0], lSource.clip);
            lMiderel.transform.position = new Vector3(0f, 0f, 45f);
            RunScene.Step(1);
            Assert.Equal(0.5f, lSource.volume, 3);
        }
    }
}

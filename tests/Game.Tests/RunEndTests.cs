using System.Reflection;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The end of a run: the save-me chance after a crash, paid with gems.
    public class RunEndTests : Player
    {
        private UI m_Ui;
        private SaveMeScreen m_SaveMe;
        private GameController m_Game;

        private static void Set(object pTarget, string pField, object pValue)
        {
            pTarget.GetType().GetField(pField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(pTarget, pValue);
        }

        private static T Get<T>(object pTarget, string pField)
        {
            return (T)pTarget.GetType().GetField(pField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(pTarget);
        }

        // The game scene's parts that the crash, the save-me screen and the end screens reach.
        private void Arrange(int pBestScore, int pGems)
        {
            User lUser = RunScene.Add<User>();
            lUser.SetSetting("BestScore", pBestScore);
            lUser.SetSetting("Currency_Gems", pGems);
            RunScene.Add<LocalisationManager>();
            RunScene.Add<ToastManager>();
            RunScene.Add<MissionManager>().m_GroupCount = 0;
            m_Game = RunScene.Game();
            GameObject lMusic = new GameObject("Music");
            lMusic.AddComponent<AudioSource>();
            MusicBehaviour lTracks = lMusic.AddComponent<MusicBehaviour>();
            lTracks.m_Music = new[] { new AudioPoolClip(), new AudioPoolClip() };
            lTracks.m_Ambient = new[] { new AudioPoolClip(), new AudioPoolClip(), new AudioPoolClip(), new AudioPoolClip(), new AudioPoolClip() };
            RunScene.Cutscenes();
            MiderelController lMiderel = RunScene.Wire(RunScene.Idle<MiderelController>(), 1);
            Set(lMiderel, "m_GameController", m_Game);
            AnimationManager lAnimations = lMiderel.m_MiderelAnimationManager;
            lAnimations.m_Animation = lAnimations.gameObject.AddComponent<Animation>();
            lAnimations.m_AnimationList.Add(new AnimationManager.AnimationItem { m_Name = "Outfits_HighscoreIdle" });
            CharacterManager lCharacters = RunScene.Idle<CharacterManager>();
            lCharacters.m_CharacterIndex = 0;
            Set(lCharacters, "m_CurrentCharacter", new CharacterManager.CharacterData
            {
                m_CharacterWindowPosition = new GameObject("Window").transform,
                m_EyeTexture = new[] { new Texture2D(), new Texture2D() },
                m_MouthTexture = new[] { new Texture2D() }
            });
            lCharacters.m_SegmentMaterial = new[] { new Material(), new Material(), new Material() };
            RunScene.Idle<SwipeInterpreter>();
            RunScene.Wired<Scylla>(true);
            RunScene.Add<FacebookLoginManager>();
            RunScene.Add<StoreManager>();
            RunScene.Pickups();
            RunScene.Idle<MiderelAdverts>();
            RunScene.Idle<MiderelVideoRecorder>();
            RunScene.Idle<WeeklyHuntManager>().m_huntData = new[] { new WeeklyHuntData(), new WeeklyHuntData(), new WeeklyHuntData() };
            RunScene.Idle<ChallengeManager>();
            RunScene.Idle<FFAchievementManager>();
            ((Behaviour)new GameObject("LetterPickupManager").AddComponent(typeof(UI).Assembly.GetType("LetterPickupManager"))).enabled = false;
            Transform lRoot = RunScene.Root("SaveMeInternal", "SaveMeGemsInternal", "HUDInternal", "ScoreEndFlowInner", "Resume", "FlashDeath", "Fade", "GrindCombo");
            GameObject lMultiplier = RunScene.Child(lRoot.Find("HUDInternal"), "ManagedLabel ScoreMultiplier");
            lMultiplier.AddComponent<UILabel>();
            lMultiplier.AddComponent<TweenColor>();
            RunScene.Child(lRoot.Find("HUDInternal"), "ManagedSprite GrindManual").AddComponent<UISprite>();
            lRoot.Find("GrindCombo").gameObject.AddComponent<GrindComboPage>();
            RunScene.Child(lRoot.Find("GrindCombo"), "RailScore");
            m_Ui = RunScene.Ui(lRoot);
            RunScene.Wire(RunScene.Screen<HUDEndlessPage>(m_Ui), 1).m_rightGrid.gameObject.AddComponent<TweenPosition>();
            m_SaveMe = RunScene.Wire(RunScene.Screen<SaveMeScreen>(m_Ui));
            RunScene.Child(m_SaveMe.transform, "SaveMe Gems Cost").AddComponent<UILabel>();
            RunScene.Wire(RunScene.Screen<SaveMeGemsPopup>(m_Ui), 1).m_Popup = true;
            RunScene.Screen<GoalsEndScreen>(m_Ui);
            RunScene.Screen<DailyChallengeEndScreen>(m_Ui);
            RunScene.Screen<CelebrityScoopEndFlow>(m_Ui);
            RunScene.Screen<PurchaseTutorial>(m_Ui);
            RunScene.Screen<UsernameEntryPage>(m_Ui);
            RunScene.Wire(RunScene.Screen<ScoreEndFlow>(m_Ui));
        }

        // The run's HUD is up; Miderel crashes, which offers the save-me.
        private static void Crash()
        {
            UISingletonScreen<HUDEndlessPage>.Instance.ShowMenu();
            MiderelController.Instance.Death();
            RunScene.Step(2);
        }

        [Fact]
        public void PayingAGemSavesTheRunAndDoublesTheNextPrice()
        {
            Arrange(500, 3);
            m_Ui.AddScore(120);

            Crash();
            UILabel lCost = m_SaveMe.transform.Find("SaveMe Gems Cost").GetComponent<UILabel>();
            Assert.Equal("1", lCost.text);
            SaveMeTile lTop = Get<SaveMeTile>(m_SaveMe, "m_TopTile");
            Assert.True(lTop.gameObject.activeSelf);
            Assert.Equal("GPG_achievements", Get<UISprite>(lTop, "m_Sprite").spriteName);

            m_SaveMe.gameObject.SendMessage("SaveMeWithGems");
            RunScene.Step(150);
            int lGems;
            User.Instance.GetSetting("Currency_Gems", out lGems);
            Assert.Equal(2, lGems);
            Assert.False(m_SaveMe.IsScreenActive);
            Assert.Equal(GameController.State.Endless, m_Game.state);
            Assert.True(UISingletonScreen<HUDEndlessPage>.Instance.IsScreenActive);

            Crash();
            Assert.Equal("2", lCost.text);
        }
    }
}

using System.Reflection;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The end of a run: the save-me chance after a crash, then the end screens with the run's score and coins.
    public class RunEndTests : Player
    {
        private UI m_Ui;
        private SaveMeScreen m_SaveMe;
        private ScoreEndFlow m_ScoreEnd;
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
            Transform lRoot = RunScene.Root("SaveMeInternal", "SaveMeGemsInternal", "HUDInternal", "ScoreEndFlowInner", "Resume", "FlashDeath", "Fade", "GrindCombo", "TopRunResultsInternal");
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
            m_ScoreEnd = RunScene.Wire(RunScene.Screen<ScoreEndFlow>(m_Ui));
            Get<GameObject>(m_ScoreEnd, "m_ScoreGroup").AddComponent<TweenScale>();
            Get<GameObject>(m_ScoreEnd, "m_ScoreGroup").AddComponent<TweenPosition>();
            foreach (string lFocal in new[] { "m_FocalControllerRonaldo", "m_FocalControllerMiderel" })
            {
                Get<Transform>(m_ScoreEnd, lFocal).gameObject.AddComponent<TweenScale>();
                Get<Transform>(m_ScoreEnd, lFocal).gameObject.AddComponent<TweenPosition>();
            }
            foreach (string lCounter in new[] { "m_ScoreLabel", "m_GoldLabel" })
            {
                Get<AudioSource>(Get<BlurCounter>(m_ScoreEnd, lCounter), "m_ScoreCountStart").clip = new AudioClip();
            }
            // The score's intro tween plays when the screen's panel shows, and starts the count when it ends.
            TweenPosition lIntro = Get<TweenPosition>(m_ScoreEnd, "m_InitialScoreTween");
            lIntro.transform.parent = m_Ui.GetPanel("ScoreEndFlowInner").transform;
            lIntro.onFinished.Add(new EventDelegate(m_ScoreEnd.StartCounting));
        }

        // The run's HUD is up; Miderel crashes, which offers the save-me.
        private static void Crash()
        {
            UISingletonScreen<HUDEndlessPage>.Instance.ShowMenu();
            MiderelController.Instance.Death();
            RunScene.Step(2);
        }

        [Fact]
        public void WhenTheSaveMeChancePassesTheScoreScreenShowsTheRunAndSavesItsCoinsAndBest()
        {
            Arrange(500, 0);
            m_Ui.AddScore(700);
            m_Ui.AddCoins(40);

            Crash();
            Assert.True(m_SaveMe.IsScreenActive);
            RunScene.Step(120);
            Assert.False(m_SaveMe.IsScreenActive);
            Assert.Equal(GameController.State.Result, m_Game.state);
            Assert.True(m_ScoreEnd.IsScreenActive);
            RunScene.Step(60);
            int lCoins, lBest;
            User.Instance.GetSetting("Currency_Coins", out lCoins);
            User.Instance.GetSetting("BestScore", out lBest);
            Assert.Equal(40, lCoins);
            Assert.Equal(700, lBest);
            Assert.Equal("40", Get<UILabel>(Get<BlurCounter>(m_ScoreEnd, "m_GoldLabel"), "m_PrimaryLabel").text);
            Assert.Equal("700", Get<UILabel>(Get<BlurCounter>(m_ScoreEnd, "m_ScoreLabel"), "m_PrimaryLabel").text);
            Assert.True(Get<GameObject>(m_ScoreEnd, "m_HighScoreBanner").activeSelf);
            Assert.True(Get<GameObject>(m_ScoreEnd, "m_TileGroup").activeSelf);
        }

        [Fact]
        public void LastWeeksTopRunCountsUpToItsMedalTapByTap()
        {
            Arrange(500, 0);
            m_Ui.m_MainCameraGO = new GameObject("MainCamera");
            TopRunResults lTopRun = RunScene.Wire(RunScene.Screen<TopRunResults>(m_Ui));
            foreach (string lFocal in new[] { "m_FocalControllerRonaldo", "m_FocalControllerMiderel" })
            {
                Get<Transform>(lTopRun, lFocal).gameObject.AddComponent<TweenScale>();
                Get<Transform>(lTopRun, lFocal).gameObject.AddComponent<TweenPosition>().onFinished.Add(new EventDelegate(lTopRun.CharacterTransitionComplete));
            }
            Get<AudioSource>(Get<BlurCounter>(lTopRun, "m_ScoreLabel"), "m_ScoreCountStart").clip = new AudioClip();

            // The top runs page's "see results" button, for a gold medal in week 12.
            RunScene.Step(1);
            lTopRun.ShowMenu(1500, 12, "Gold");
            RunScene.Step(2);
            int lWeek;
            User.Instance.GetSetting("TopRunWeek", out lWeek);
            Assert.Equal(12, lWeek);
            Assert.True(Get<GameObject>(lTopRun, "m_IntroGroup").activeSelf);

            lTopRun.OnPressed();
            lTopRun.OnPressed();
            RunScene.Step(60);
            Assert.Equal("1500", Get<UILabel>(Get<BlurCounter>(lTopRun, "m_ScoreLabel"), "m_PrimaryLabel").text);
            Assert.True(Get<GameObject>(lTopRun, "m_ScoreGroup").activeSelf);
            Assert.True(Get<GameObject>(lTopRun, "m_MedalBurst").activeSelf);
            Assert.Equal("m_Gold(Clone)", MiderelController.Instance.m_CutsceneMysteryBox.transform.GetChild(MiderelController.Instance.m_CutsceneMysteryBox.transform.childCount - 1).name);
            Assert.False(m_Ui.m_MainCameraGO.activeSelf);

            lTopRun.OnPressed();
            Assert.False(lTopRun.IsScreenActive);
            Assert.True(m_Ui.m_MainCameraGO.activeSelf);
        }
    }
}

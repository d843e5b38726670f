using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Pickups: coins collected into the run's count, and a timed power-up (the magnet) with its HUD bar and upgrade.
    public class PickupTests : Player
    {
        private static void Set(object pTarget, string pField, object pValue)
        {
            pTarget.GetType().GetField(pField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(pTarget, pValue);
        }

        private static GameObject Child(Transform pParent, string pName)
        {
            GameObject lObject = new GameObject(pName);
            lObject.transform.parent = pParent;
            return lObject;
        }

        // The HUD's pickup bar prefab: icon, dial and quantity, with the tweens that bring it in and out.
        private static GameObject PickupBarPrefab()
        {
            GameObject lBar = new GameObject("PickupBar");
            lBar.SetActive(false);
            PickupBar lPickupBar = lBar.AddComponent<PickupBar>();
            lPickupBar.icon = Child(lBar.transform, "Icon").AddComponent<UISprite>();
            lPickupBar.quantity = Child(lBar.transform, "Quantity").AddComponent<UILabel>();
            lPickupBar.tweenPosition = Child(lBar.transform, "Tween").AddComponent<TweenPosition>();
            lPickupBar.tweenAlpha = lPickupBar.icon.gameObject.AddComponent<TweenAlpha>();
            Set(lPickupBar, "progressBar", Child(lBar.transform, "Progress").AddComponent<UISprite>());
            Set(lPickupBar, "_dialPivot", Child(lBar.transform, "Dial").AddComponent<UIWidget>());
            return lBar;
        }

        private static PickupBase Place<T>(string pTag, float pZ) where T : PickupBase
        {
            GameObject lObject = new GameObject(pTag);
            lObject.SetActive(false);
            lObject.tag = pTag;
            lObject.transform.position = new Vector3(0f, 0f, pZ);
            T lPickup = lObject.AddComponent<T>();
            if (lPickup is CoinPickup lCoin)
            {
                lCoin.coinTransform = lObject.transform;
                lCoin.glowRenderer = Child(lObject.transform, "Glow").AddComponent<MeshRenderer>();
                lCoin.coinModel = Child(lObject.transform, "Coin");
                lCoin.footballModel = Child(lObject.transform, "Football");
            }
            lObject.SetActive(true);
            return lPickup;
        }

        private UI m_Ui;
        private HUDEndlessPage m_Hud;
        private PickupManager m_Pickups;

        private static Pickup Kind(string pName, ePickups pType, int pValue, float pDuration = 0f, float pUpgradeDuration = 0f)
        {
            return new Pickup { m_Name = pName, m_Type = pType, m_Value = pValue, m_Duration = pDuration, m_UpgradeDuration = pUpgradeDuration, m_PlaceholderPickupData = new PlaceholderPickupMgr.PickupData() };
        }

        // A run's pickups: the manager, Miderel who hears the power-ups begin and end, and the HUD with its pickup bars.
        private void Arrange()
        {
            RunScene.Add<User>().SetSetting("Upgrade_Magnet", 1);
            RunScene.Add<LocalisationManager>();
            RunScene.Add<MissionManager>().m_GroupCount = 0;
            Set(RunScene.Idle<MiderelController>(), "m_GameController", RunScene.Game());
            RunScene.Add<OutfitPowerManager>();
            Transform lRoot = RunScene.Root("HUDInternal");
            Child(lRoot.Find("HUDInternal"), "ManagedLabel ScoreMultiplier").AddComponent<UILabel>();
            m_Ui = RunScene.Ui(lRoot);
            m_Hud = RunScene.Screen<HUDEndlessPage>(m_Ui);
            GameObject lBar = PickupBarPrefab();
            m_Hud.m_pickupBar = m_Hud.m_pickupBarSmall = m_Hud.m_pickupBarNoSkateboards = m_Hud.m_grindScoreCarrier = m_Hud.m_subScoreCarrier = lBar;
            m_Hud.m_assetPool = Child(m_Hud.transform, "Pool").transform;
            m_Hud.m_leftGrid = Child(m_Hud.transform, "LeftGrid").AddComponent<UIGrid>();
            m_Hud.Initialise();
            m_Pickups = RunScene.Pickups(
                Kind(PickupManager.kPickup_CoinSmall, ePickups.Coin, 1),
                Kind(PickupManager.kPickup_Magnet, ePickups.Magnet, 0, 10f, 5f),
                Kind(PickupManager.kPickup_CoinMultiplier, ePickups.CoinMultiplier, 0, 10f),
                Kind(PickupManager.kPickup_ScoreMultiplier, ePickups.ScoreMultiplier, 0, 10f));
            RunScene.Step(1);
        }

        // What PickupManager's Update does each frame while the run is on.
        private void Run(float pSeconds)
        {
            for (int i = 0; i < pSeconds * 30; i++)
            {
                RunScene.Step(1);
                m_Pickups.UpdatePickups();
            }
        }

        [Fact]
        public void AMagnetDrawsACoinInForTheRunAndEndsAfterItsUpgradedTime()
        {
            Arrange();
            PickupBase lCoin = Place<CoinPickup>(PickupManager.kPickup_CoinSmall, 3f);
            PickupBase lMagnet = Place<PickupBase>(PickupManager.kPickup_Magnet, 1f);
            Run(1f);
            Assert.False(lMagnet.gameObject.activeSelf);
            Assert.False(lCoin.gameObject.activeSelf);
            Assert.Equal(1, m_Ui.m_Coins);
            Assert.Equal(1, m_Ui.MagnetCoins);
            Assert.True(m_Pickups.Magnet);
            PickupBar lShown = m_Hud.m_leftGrid.GetComponentInChildren<PickupBar>();
            Assert.Equal("Icon_Graphic_Magnet", lShown.icon.spriteName);
            Assert.Equal(15f, m_Pickups.GetActivePickupHandler(ePickups.Magnet).Duration);

            Run(15f);
            Assert.False(m_Pickups.Magnet);
            Assert.Null(m_Pickups.GetActivePickupHandler(ePickups.Magnet));
        }

        [Fact]
        public void TheMultipliersDoubleCoinsAndScoreWhileTheyLast()
        {
            Arrange();
            Place<PickupBase>(PickupManager.kPickup_CoinMultiplier, 0f);
            Place<PickupBase>(PickupManager.kPickup_ScoreMultiplier, 0.5f);
            Run(1f);
            Place<CoinPickup>(PickupManager.kPickup_CoinSmall, 0f);
            Run(0.1f);
            m_Ui.AddScoreMultiplier(10);
            Assert.Equal(2, m_Ui.m_Coins);
            Assert.Equal(20, m_Ui.m_Score);
            Assert.Equal("x2", m_Ui.GetLabel("ManagedLabel ScoreMultiplier").text);

            Run(10f);
            Place<CoinPickup>(PickupManager.kPickup_CoinSmall, 0f);
            Run(0.1f);
            m_Ui.AddScoreMultiplier(10);
            Assert.Equal(3, m_Ui.m_Coins);
            Assert.Equal(30, m_Ui.m_Score);
            Assert.Equal("x1", m_Ui.GetLabel("ManagedLabel ScoreMultiplier").text);
        }
    }
}

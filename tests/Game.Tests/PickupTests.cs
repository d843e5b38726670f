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

        [Fact]
        public void AMagnetDrawsACoinInForTheRunAndEndsAfterItsUpgradedTime()
        {
            RunScene.Add<User>().SetSetting("Upgrade_Magnet", 1);
            RunScene.Add<LocalisationManager>();
            RunScene.Add<MissionManager>().m_GroupCount = 0;
            Set(RunScene.Idle<MiderelController>(), "m_GameController", RunScene.Game());
            RunScene.Add<OutfitPowerManager>();
            Transform lRoot = RunScene.Root("HUDInternal");
            UI lUi = RunScene.Ui(lRoot);
            HUDEndlessPage lHud = RunScene.Screen<HUDEndlessPage>(lUi);
            GameObject lBar = PickupBarPrefab();
            lHud.m_pickupBar = lHud.m_pickupBarSmall = lHud.m_pickupBarNoSkateboards = lHud.m_grindScoreCarrier = lHud.m_subScoreCarrier = lBar;
            lHud.m_assetPool = Child(lHud.transform, "Pool").transform;
            lHud.m_leftGrid = Child(lHud.transform, "LeftGrid").AddComponent<UIGrid>();
            lHud.Initialise();

            PickupManager lPickups = RunScene.Pickups(
                new Pickup { m_Name = PickupManager.kPickup_CoinSmall, m_Type = ePickups.Coin, m_Value = 1, m_PlaceholderPickupData = new PlaceholderPickupMgr.PickupData() },
                new Pickup { m_Name = PickupManager.kPickup_Magnet, m_Type = ePickups.Magnet, m_Duration = 10f, m_UpgradeDuration = 5f, m_PlaceholderPickupData = new PlaceholderPickupMgr.PickupData() });
            RunScene.Step(1);

            PickupBase lCoin = Place<CoinPickup>(PickupManager.kPickup_CoinSmall, 3f);
            PickupBase lMagnet = Place<PickupBase>(PickupManager.kPickup_Magnet, 1f);
            // What PickupManager's Update does each frame while the run is on.
            for (int i = 0; i < 30; i++)
            {
                RunScene.Step(1);
                lPickups.UpdatePickups();
            }
            Assert.False(lMagnet.gameObject.activeSelf);
            Assert.False(lCoin.gameObject.activeSelf);
            Assert.Equal(1, lUi.m_Coins);
            Assert.Equal(1, lUi.MagnetCoins);
            Assert.True(lPickups.Magnet);
            PickupBar lShown = lHud.m_leftGrid.GetComponentInChildren<PickupBar>();
            Assert.Equal("Icon_Graphic_Magnet", lShown.icon.spriteName);
            Assert.Equal(15f, lPickups.GetActivePickupHandler(ePickups.Magnet).Duration);

            for (int i = 0; i < 30 * 15; i++)
            {
                RunScene.Step(1);
                lPickups.UpdatePickups();
            }
            Assert.False(lPickups.Magnet);
            Assert.Null(lPickups.GetActivePickupHandler(ePickups.Magnet));
        }
    }
}

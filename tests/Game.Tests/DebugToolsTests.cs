using ResourceMan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 35: the effects and window tools: the zone's fog and sky, and the framed windows that slide in and out.
    public class DebugToolsTests : Player
    {
        [Fact]
        public void TheZoneOfTheTrackThemeSetsItsFogSkyAndClearColour()
        {
            CameraController lCamera = CameraTests.Rig();
            EffectsManager lEffects = new GameObject("EffectsManager").AddComponent<EffectsManager>();
            Material lNightSky = new Material();
            lEffects.m_Settings.Add(new TransitionList { zoneName = "VegasDay", renderChange = true, fogColor = Color.white, BloomCurve = new AnimationCurve() });
            lEffects.m_Settings.Add(new TransitionList { zoneName = "VegasNight", renderChange = true, fogColor = Color.blue, fogStart = 20f, fogEnd = 300f, cameraClearColor = Color.black, skyQuadMaterial = lNightSky, BloomCurve = new AnimationCurve() });
            PlayerLoop.Step(0.1f);

            // The last theme of the track's context that has settings names the zone, as the game asks when it places the troll.
            string lZone = lEffects.FindZoneName(new Context { themes = new[] { "Core", "VegasNight" } });
            Assert.Equal("VegasNight", lZone);
            lEffects.DoEffect(lZone);
            PlayerLoop.Step(0.1f);

            Assert.Equal(Color.blue, RenderSettings.fogColor);
            Assert.Equal(300f, RenderSettings.fogEndDistance);
            Assert.Equal(Color.black, lCamera.mainCamera.backgroundColor);
            Assert.Same(lNightSky, lCamera.mainCameraSkyQuad.sharedMaterial);
            Assert.Equal(Color.blue, lCamera.GetComponent<MiderelCurvedWorldController>()._V_CW_Fog_Color_GLOBAL);
        }

        [Fact]
        public void AWindowTakesAFrameFromTheManagerSlidesInAndOutAndGivesItBack()
        {
            GameObject lManager = new GameObject("FFWindowManager");
            lManager.SetActive(false);
            FFWindowManager lWindows = lManager.AddComponent<FFWindowManager>();
            lWindows.m_WindowMovemnt_In = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
            GameObject lFrame = Child(lManager, "Frame");
            lFrame.AddComponent<UIPanel>();
            UISprite lBackground = Child(lFrame, "Background").AddComponent<UISprite>();
            Child(lBackground.gameObject, "FadeBackground").AddComponent<UIButton>();
            Child(lBackground.gameObject, "BlurredBackground").AddComponent<UIButton>();
            GameObject lTextureFrame = Child(lFrame, "Texture Frame");
            UISprite lSprite = lTextureFrame.AddComponent<UISprite>();
            lTextureFrame.AddComponent<BoxCollider2D>();
            Child(lTextureFrame, "Texture Decal").AddComponent<UITexture>().mainTexture = new Texture2D(512, 512, TextureFormat.ARGB32, false);
            lManager.SetActive(true);
            Assert.False(lFrame.activeSelf);

            GameObject lShop = new GameObject("ShopWindow");
            lShop.SetActive(false);
            FFWindow lWindow = lShop.AddComponent<FFWindow>();
            lWindow.m_Animate = true;
            lWindow.m_TintBackground = true;
            lWindow.m_Width = 300;
            lWindow.m_Height = 200;
            lWindow.m_StartPosition = new Vector3(0f, -500f, 0f);
            lShop.SetActive(true);

            Assert.True(lFrame.activeSelf);
            Assert.True(lFrame.transform.Find("Background/FadeBackground").gameObject.activeSelf);
            Assert.False(lFrame.transform.Find("Background/BlurredBackground").gameObject.activeSelf);
            Assert.Equal(300, lSprite.width);
            Assert.Equal(new Vector2(300f, 200f), lTextureFrame.GetComponent<BoxCollider2D>().size);
            PlayerLoop.Step(0.25f);
            Assert.Equal(0.5f, lBackground.alpha, 3);
            Assert.Equal(-250f, lShop.transform.localPosition.y, 3);
            PlayerLoop.Step(0.25f);
            Assert.False(lWindow.IsAnimating);
            Assert.Equal(1f, lBackground.alpha);
            Assert.Equal(Vector3.zero, lShop.transform.localPosition);

            lWindow.CloseWindow();
            PlayerLoop.Step(0.5f);
            Assert.Equal(0f, lBackground.alpha);
            Assert.Equal(lWindow.m_StartPosition, lShop.transform.localPosition);
            lShop.SetActive(false);
            Assert.False(lFrame.activeSelf);
        }

        [Fact]
        public void TheFilterTestAddsEveryFilterToTheMainCameraAndShowsOneAtATime()
        {
            GameObject lMain = new GameObject("Main Camera") { tag = "MainCamera" };
            lMain.AddComponent<Camera>();
            new GameObject("DebugCameraFXManager").AddComponent<DebugCameraFXManager>();
            PlayerLoop.Step(0.1f);
            Behaviour[] lFilters = System.Array.FindAll(lMain.GetComponents<Behaviour>(), pFilter => pFilter.GetType().Name.StartsWith("CameraFilterPack_"));
            Assert.Equal(93, lFilters.Length);
            Assert.DoesNotContain(lFilters, pFilter => pFilter.enabled);

            DebugCameraFXManager.Instance.NextFilter();
            Assert.True(((Behaviour)lMain.GetComponent("CameraFilterPack_AAA_SuperHexagon")).enabled);
            DebugCameraFXManager.Instance.PrevFilter();
            Assert.Equal(new[] { "CameraFilterPack_TV_Vintage" }, System.Array.ConvertAll(System.Array.FindAll(lFilters, pFilter => pFilter.enabled), pFilter => pFilter.GetType().Name));
            DebugCameraFXManager.Instance.ClearFilter();
            Assert.DoesNotContain(lFilters, pFilter => pFilter.enabled);
        }

        private static GameObject Child(GameObject pParent, string pName)
        {
            GameObject lChild = new GameObject(pName);
            lChild.transform.SetParent(pParent.transform);
            return lChild;
        }
    }
}

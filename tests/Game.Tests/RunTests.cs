using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class RunTests : Player
    {
        private readonly ITestOutputHelper m_Out;
        public RunTests(ITestOutputHelper pOut) { m_Out = pOut; PlayerLoop.AddedComponentsAreSceneContent = false; }

        [Fact]
        public void ARun()
        {
            PlayerLoop.RegisterScene(0, "Landing", Program.BuildLandingScene);
            PlayerLoop.RegisterScene(1, "Game", Program.BuildGameScene);
            SceneManager.LoadScene(0);
            for (int i = 0; i < 300 && GameController.Instance?.state != GameController.State.MainMenu; i++)
            {
                PlayerLoop.Step(1f / 30f);
            }
            for (int i = 0; i < 30; i++) PlayerLoop.Step(1f / 30f);
            GameObject.Find("MainMenu").SendMessage("Callback_StartGame");
            for (int i = 0; i < 500; i++)
            {
                if (i == 100) { Input.SetTouches(new Touch { phase = TouchPhase.Began, position = new Vector2(Screen.width / 2f, Screen.height / 2f) }); }
                if (i == 101) { Input.SetTouches(new Touch { phase = TouchPhase.Moved, position = new Vector2(Screen.width / 2f - Screen.height / 4f, Screen.height / 2f) }); }
                if (i == 102) { Input.SetTouches(new Touch { phase = TouchPhase.Ended, position = new Vector2(Screen.width / 2f - Screen.height / 4f, Screen.height / 2f) }); }
                PlayerLoop.Step(1f / 30f);
                if (i % 10 == 0)
                {
                    MiderelController m = MiderelController.Instance;
                    User.Instance.GetSetting("Currency_Coins", out int lCoins);
                    m_Out.WriteLine($"  coins={lCoins} ui={UI.Instance.m_Coins} score={UI.Instance.m_Score}");
                    foreach (TrackNode n in GameController.Instance.endlessController.builder.activeTracks) { var mg = n.GetLayerMgr(TrackNode.LayerMgrId.LaneItem); m_Out.WriteLine($"  node {n.name} {n.trackInstance.transform.position} {mg.layerMeta?.layerPath} children={mg.transform.childCount} data={(mg.layerMeta == null ? -1 : mg.layerMeta.GetConfigCache(mg.layerConfigIdx).orderedTrackObjectData.Length)} it={mg.layerTrackCache?.iterations}"); }
                    foreach (Collider c in Object.FindObjectsOfType<Collider>()) m_Out.WriteLine($"   {c.name} {c.gameObject.layer} {c.tag} {c.transform.position} {c.gameObject.activeInHierarchy} {c.enabled}");
                    m_Out.WriteLine($"{i} {GameController.Instance.state} pos={m.m_MiderelTransform.position} lane={m.InterpolatedLanePosition} d={m.Distance} node={GameController.Instance.endlessController.currentNode?.name}");
                }
            }
        }
    }
}

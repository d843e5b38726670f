using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
    // Builds the parts of the game scene that a test needs, as the scene holds them: the UI root with its panels and
    // screens, and the game's singletons. The screens' singletons are static, so each new screen replaces the last test's.
    internal static class RunScene
    {
        public static T Add<T>(Transform pParent = null) where T : MonoBehaviour
        {
            GameObject lObject = new GameObject(typeof(T).Name);
            lObject.transform.parent = pParent;
            return lObject.AddComponent<T>();
        }

        // Added, but kept from starting: for a singleton whose Start needs the whole scene.
        public static T Idle<T>() where T : MonoBehaviour
        {
            T lBehaviour = Add<T>();
            lBehaviour.enabled = false;
            return lBehaviour;
        }

        public static GameController Game()
        {
            GameObject lObject = new GameObject("GameController");
            lObject.AddComponent<MoonBug>();
            GameController lGame = lObject.AddComponent<GameController>();
            lGame.enabled = false;
            return lGame;
        }

        // The UI root, with the named panels under it; UI comes last (Ui), once the panels that it collects are in.
        public static Transform Root(params string[] pPanels)
        {
            typeof(UIScreen).GetField("m_Stack", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new List<UIScreen>());
            Transform lRoot = new GameObject("UI Root").transform;
            foreach (string lName in pPanels)
            {
                Panel(lRoot, lName);
            }
            return lRoot;
        }

        public static UI Ui(Transform pRoot)
        {
            return Add<UI>(pRoot);
        }

        public static UIPanel Panel(Transform pRoot, string pName, params string[] pLabels)
        {
            GameObject lPanel = new GameObject(pName);
            lPanel.transform.parent = pRoot;
            foreach (string lLabel in pLabels)
            {
                GameObject lObject = new GameObject(lLabel);
                lObject.transform.parent = lPanel.transform;
                lObject.AddComponent<UILabel>();
            }
            return lPanel.AddComponent<UIPanel>();
        }

        public static T Screen<T>(UI pUi) where T : UIScreen
        {
            typeof(UISingletonScreen<T>).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return Add<T>(pUi.transform.parent);
        }

        public static void Step(int pFrames, float pTime = 1f / 30f)
        {
            for (int i = 0; i < pFrames; i++)
            {
                PlayerLoop.Step(pTime);
            }
        }
    }
}

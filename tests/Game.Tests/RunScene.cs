using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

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

        // Added with its serialised object fields wired before it wakes, as a scene object is; idle keeps it from starting.
        public static T Wired<T>(bool pIdle) where T : MonoBehaviour
        {
            GameObject lObject = new GameObject(typeof(T).Name);
            lObject.SetActive(false);
            T lBehaviour = Wire(lObject.AddComponent<T>(), 1);
            lBehaviour.enabled = !pIdle;
            lObject.SetActive(true);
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

        // The pickup manager with the pickups given, and what its Start reaches: the camera and the daily events.
        public static PickupManager Pickups(params Pickup[] pPickups)
        {
            Idle<DailyEventManager>();
            CameraController lCameras = Idle<CameraController>();
            lCameras.mainCamera = new GameObject("MainCamera").AddComponent<Camera>();
            lCameras.mainCameraTransform = lCameras.mainCamera.transform;
            PickupManager lPickups = Add<PickupManager>();
            typeof(PickupManager).GetField("m_CoinMaterial", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lPickups, new Material());
            typeof(PickupManager).GetField("m_Pickups", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lPickups, pPickups);
            lPickups.m_PickupCollection = lPickups.m_MagnetTransform = lPickups.m_DoubleJumpTransform = Child(lPickups.transform, "Miderel").transform;
            return lPickups;
        }

        // The cutscene manager with its cameras and the cutscenes named (each inactive until played).
        public static CutsceneManager Cutscenes(params string[] pNames)
        {
            CutsceneManager lCutscenes = Add<CutsceneManager>();
            Transform lRoot = lCutscenes.transform;
            lCutscenes.m_CutsceneCameraGameObject = Child(lRoot, "CutsceneCamera");
            lCutscenes.m_CutsceneCameraGameObject.AddComponent<Camera>();
            lCutscenes.m_SubCutsceneCameraGameObject = Child(lRoot, "SubCutsceneCamera");
            lCutscenes.m_SubCutsceneCamera = lCutscenes.m_SubCutsceneCameraGameObject.AddComponent<Camera>();
            lCutscenes.m_CutsceneObjects = Child(lRoot, "CutsceneObjects").transform;
            lCutscenes.m_CutsceneList = Array.ConvertAll(pNames, lName => new CutsceneManager.CutsceneItem { m_Name = lName, m_Cutscene = Child(lRoot, lName).AddComponent<WellFired.USSequencer>() });
            return lCutscenes;
        }

        public static GameObject Child(Transform pParent, string pName)
        {
            GameObject lObject = new GameObject(pName);
            lObject.transform.parent = pParent;
            return lObject;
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
            return Add<T>(pUi.transform.parent);
        }

        // Gives each of the component's serialised object fields that is still empty its own child object, as the
        // scene's objects fill them (singletons and screens aside: the scene holds one of each); pDepth levels down.
        public static T Wire<T>(T pComponent, int pDepth = 2) where T : Component
        {
            for (Type lType = pComponent.GetType(); lType != typeof(MonoBehaviour) && lType != null; lType = lType.BaseType)
            {
                foreach (FieldInfo lField in lType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type lFieldType = lField.FieldType;
                    bool lSerialised = lField.IsPublic || lField.IsDefined(typeof(SerializeField), false);
                    if (!lSerialised || lField.IsNotSerialized || lField.GetValue(pComponent) as Object != null || !typeof(Object).IsAssignableFrom(lFieldType)
                        || lFieldType.IsAbstract || typeof(UIScreen).IsAssignableFrom(lFieldType) || IsSingleton(lFieldType))
                    {
                        continue;
                    }
                    GameObject lChild = new GameObject(lField.Name);
                    lChild.transform.parent = pComponent.transform;
                    object lValue = lFieldType == typeof(GameObject) ? lChild : lFieldType == typeof(Transform) ? lChild.transform
                        : typeof(Component).IsAssignableFrom(lFieldType) ? lChild.AddComponent(lFieldType) : null;
                    if (lValue == null)
                    {
                        Object.DestroyImmediate(lChild);
                        continue;
                    }
                    lField.SetValue(pComponent, lValue);
                    if (pDepth > 1 && lValue is MonoBehaviour lBehaviour)
                    {
                        Wire(lBehaviour, pDepth - 1);
                    }
                }
            }
            return pComponent;
        }

        private static bool IsSingleton(Type pType)
        {
            for (Type lType = pType; lType != null; lType = lType.BaseType)
            {
                if (lType.IsGenericType && lType.GetGenericTypeDefinition() == typeof(SingletonMonoBehaviour<>))
                {
                    return true;
                }
            }
            return false;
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

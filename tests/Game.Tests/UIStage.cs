using System;
using System.Collections.Generic;
using EvneDor;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
    // A player with the game's UI root, its panels and the managers that the screens reach for, as the game scene holds them.
    public abstract class UIStage : Player
    {
        protected GameObject m_Root;

        // The UI root with the named panels and the managed labels, the managers the game keeps beside it.
        protected UI Stage(params string[] pPanels)
        {
            m_Root = new GameObject("UI Root");
            foreach (string lPath in pPanels)
            {
                GameObject lParent = m_Root;
                foreach (string lName in lPath.Split('/'))
                {
                    lParent = lParent.transform.Find(lName)?.gameObject ?? Child(lParent, lName);
                }
                lParent.AddComponent<UIPanel>();
            }
            Child(m_Root, "ManagedLabel MainMenuBoards").AddComponent<UILabel>();
            new GameObject("User").AddComponent<User>();
            new GameObject("LocalisationManager").AddComponent<LocalisationManager>();
            new GameObject("FuzzNet").AddComponent<FuzzNetWWWSpool>();
            GameObject lGame = new GameObject("GameController");
            lGame.AddComponent<MoonBug>();
            // The game's start is left out (disabled); the offline server client that it would make is set.
            GameController lController = lGame.AddComponent<GameController>();
            lController.selnoRelter = new AuthenticatedFuzzNetter(new List<string>());
            lController.enabled = false;
            new GameObject("StoreManager").AddComponent<StoreManager>();
            return Child(m_Root, "UI").AddComponent<UI>();
        }

        protected static GameObject Child(GameObject pParent, string pName)
        {
            GameObject lChild = new GameObject(pName);
            lChild.transform.parent = pParent.transform;
            return lChild;
        }

        protected T Screen<T>(string pPanel, params string[] pLabels) where T : MonoBehaviour
        {
            T lScreen = m_Root.transform.Find(pPanel).gameObject.AddComponent<T>();
            foreach (string lLabel in pLabels)
            {
                typeof(T).GetField(lLabel).SetValue(lScreen, Child(lScreen.gameObject, lLabel).AddComponent<UILabel>());
            }
            return lScreen;
        }

        // The prefab's parts: each empty serialised object or component field of the game's own components gets a child.
        protected static T Built<T>(GameObject pObject) where T : Component
        {
            T lComponent = pObject.AddComponent<T>();
            Fill(lComponent);
            return lComponent;
        }

        private static void Fill(Component pComponent)
        {
            for (Type lOwner = pComponent.GetType(); lOwner.Assembly == typeof(UI).Assembly; lOwner = lOwner.BaseType)
            {
                foreach (FieldInfo lField in lOwner.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type lType = lField.FieldType;
                    if ((lField.IsPublic || lField.IsDefined(typeof(SerializeField), false)) && lField.GetValue(pComponent) == null && !lType.IsAbstract
                        && (lType == typeof(GameObject) || typeof(Component).IsAssignableFrom(lType)))
                    {
                        GameObject lChild = Child(pComponent.gameObject, lField.Name);
                        Component lPart = lType == typeof(GameObject) ? null : lChild.AddComponent(lType);
                        lField.SetValue(pComponent, lPart != null ? (object)lPart : lChild);
                        if (lPart != null && lType.Assembly == typeof(UI).Assembly)
                        {
                            Fill(lPart);
                        }
                    }
                }
            }
        }
    }
}

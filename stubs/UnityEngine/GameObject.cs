// Stand-in for UnityEngine.GameObject (Unity engine): components, active state, tag, layer, Find and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        private readonly Transform m_Transform;
        private bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        // A prefab's root: an asset outside the scene, whose scripts do not run; its copies do.
        internal bool m_Asset;
        private string m_Tag = "Untagged";

        /// <summary>
        /// Any int is taken, unlike Unity, which accepts only layers 0 to 31 and reports an error
        /// for others.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            PlayerLoop.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type lType in components)
            {
                AddComponent(lType);
            }
        }

        // A GameObject named after the shape, with a mesh (a unit box, without vertices), a renderer and a collider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject lObject = new GameObject(type.ToString());
            Mesh lMesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, Vector3.one) };
            lObject.AddComponent<MeshFilter>().sharedMesh = lMesh;
            lObject.AddComponent<MeshRenderer>();
            // Each shape gets a BoxCollider, unlike Unity, which gives a sphere a SphereCollider,
            // a capsule a CapsuleCollider and a plane or quad a MeshCollider.
            lObject.AddComponent<BoxCollider>();
            return lObject;
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is stored, unlike Unity, which fails when the tag is not defined in the
            // project's tag list.
            set { m_Tag = value; }
        }

        public bool CompareTag(string tag)
        {
            // An undefined tag simply compares false here, whereas Unity reports an error.
            return m_Tag == tag;
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform lParent = m_Transform.parent;
                return m_ActiveSelf && !m_Destroyed && !m_Asset && (lParent == null || lParent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool lWasActive = activeInHierarchy;
            m_ActiveSelf = value;
            PlayerLoop.OnActiveChanged(this, lWasActive);
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent lRequire in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!lRequire.m_Type0.IsAbstract && GetComponent(lRequire.m_Type0) == null)
                {
                    AddComponent(lRequire.m_Type0);
                }
            }
            // A second Transform is created without complaint, unlike Unity, which refuses to add
            // one to a GameObject.
            Component lComponent = (Component)Activator.CreateInstance(componentType, true);
            lComponent.m_GameObject = this;
            m_Components.Add(lComponent);
            PlayerLoop.OnComponentAdded(lComponent);
            return lComponent;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component lComponent in m_Components)
            {
                if (type.IsInstanceOfType(lComponent))
                {
                    return lComponent;
                }
            }
            return null;
        }

        // By the name of the component's class.
        public Component GetComponent(string type)
        {
            return m_Components.Find(lComponent => lComponent.GetType().Name == type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponent<T>()
        {
            foreach (Component lComponent in m_Components)
            {
                if (lComponent is T lFound)
                {
                    return lFound;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> lResult = new List<T>();
            foreach (Component lComponent in m_Components)
            {
                if (lComponent is T lFound)
                {
                    lResult.Add(lFound);
                }
            }
            return lResult.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> lResult = new List<T>();
            GetComponentsInChildren(includeInactive, lResult);
            return lResult.Count > 0 ? lResult[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> lResult = new List<T>();
            GetComponentsInChildren(includeInactive, lResult);
            return lResult.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return Array.FindAll(GetComponentsInChildren<Component>(includeInactive), type.IsInstanceOfType);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(includeInactive, result);
        }

        private void Collect<T>(bool pIncludeInactive, List<T> pResult)
        {
            if (!pIncludeInactive && !activeInHierarchy)
            {
                return;
            }
            pResult.AddRange(GetComponents<T>());
            foreach (Transform lChild in m_Transform.m_Children)
            {
                lChild.gameObject.Collect(pIncludeInactive, pResult);
            }
        }

        /// <summary>
        /// Parents are searched whether active or not, unlike Unity, which by default passes over
        /// components on inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform lTransform = m_Transform; lTransform != null; lTransform = lTransform.parent)
            {
                T lFound = lTransform.gameObject.GetComponent<T>();
                if (lFound != null)
                {
                    return lFound;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> lResult = new List<T>();
            for (Transform lTransform = m_Transform; lTransform != null; lTransform = lTransform.parent)
            {
                if (includeInactive || lTransform.gameObject.activeInHierarchy)
                {
                    lResult.AddRange(lTransform.gameObject.GetComponents<T>());
                }
            }
            return lResult.ToArray();
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!PlayerLoop.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        private bool Broadcast(string pMethodName, object pParameter)
        {
            bool lReceived = PlayerLoop.Send(this, pMethodName, pParameter);
            foreach (Transform lChild in m_Transform.m_Children.ToArray())
            {
                lReceived |= lChild.gameObject.Broadcast(pMethodName, pParameter);
            }
            return lReceived;
        }

        // Finds an active GameObject by name, or by a path such as "Root/Child".
        public static GameObject Find(string name)
        {
            string[] lPath = name.TrimStart('/').Split('/');
            foreach (GameObject lGameObject in PlayerLoop.GameObjects())
            {
                if (lGameObject.name == lPath[lPath.Length - 1] && lGameObject.activeInHierarchy && MatchesPath(lGameObject.transform, lPath, name.StartsWith("/")))
                {
                    return lGameObject;
                }
            }
            return null;
        }

        private static bool MatchesPath(Transform pTransform, string[] pPath, bool pFromRoot)
        {
            for (int i = pPath.Length - 1; i >= 0; i--)
            {
                if (pTransform == null || pTransform.name != pPath[i])
                {
                    return false;
                }
                pTransform = pTransform.parent;
            }
            return !pFromRoot || pTransform == null;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed)
            {
                return;
            }
            foreach (Transform lChild in m_Transform.m_Children.ToArray())
            {
                lChild.gameObject.DestroyNow();
            }
            bool lWasActive = activeInHierarchy;
            for (int i = m_Components.Count - 1; i >= 1; i--)
            {
                PlayerLoop.OnComponentDestroyed(m_Components[i], lWasActive);
                m_Components[i].m_Destroyed = true;
            }
            m_Transform.SetParent(null, false);
            m_Transform.m_Destroyed = true;
            base.DestroyNow();
            PlayerLoop.Unregister(this);
        }
    }
}

// Stand-in for the Unity player's loop (Unity engine): holds the live objects, calls the MonoBehaviour messages
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy) by reflection, steps coroutines,
// Invoke and Destroy, and loads the scenes that the host registers. Step is the one call that moves a frame on.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Within Step the order is: a scene asked for by LoadScene replaces every root object not
    /// marked DontDestroyOnLoad, then the clock advances, posted actions run, and Start reaches
    /// each live behaviour not yet started. After that come FixedUpdate, Update, due Invokes,
    /// coroutines, LateUpdate, end-of-frame coroutines and due Destroys. Awake and OnEnable come as
    /// soon as a behaviour is added or its object activates, but behaviours created while a scene
    /// builds wait until the build ends. Each message name is looked up once per type, and the
    /// found MethodInfo, or null, is cached.
    /// </summary>
    public static class PlayerLoop
    {
        private sealed class Invocation
        {
            public MonoBehaviour m_Owner;
            public string m_MethodName;
            public float m_Time;
            public float m_RepeatRate;
        }

        private sealed class Scene
        {
            public int m_BuildIndex;
            public string m_Name;
            public Action m_Build;
        }

        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Invocation> s_Invocations = new List<Invocation>();
        private static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        private static readonly List<Scene> s_Scenes = new List<Scene>();
        private static readonly List<MonoBehaviour> s_Deferred = new List<MonoBehaviour>();
        private static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        private static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        private static Scene s_PendingScene;
        private static int s_Loading;

        // The host registers each scene of the build under its index and name; build creates its root objects.
        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            s_Scenes.RemoveAll(lScene => lScene.m_BuildIndex == buildIndex);
            s_Scenes.Add(new Scene { m_BuildIndex = buildIndex, m_Name = name, m_Build = build });
        }

        // Moves the game on by one frame of deltaTime seconds.
        public static void Step(float deltaTime)
        {
            if (s_PendingScene != null)
            {
                Scene lScene = s_PendingScene;
                s_PendingScene = null;
                Load(lScene);
            }
            Time.Advance(deltaTime);
            while (s_Posted.TryDequeue(out Action lPosted))
            {
                try
                {
                    lPosted();
                }
                catch (Exception lException)
                {
                    Debug.LogException(lException);
                }
            }
            foreach (MonoBehaviour lBehaviour in s_Behaviours.ToArray())
            {
                if (IsLive(lBehaviour) && !lBehaviour.m_Started)
                {
                    lBehaviour.m_Started = true;
                    if (Call(lBehaviour, "Start", null) is IEnumerator lRoutine)
                    {
                        StartCoroutine(lBehaviour, lRoutine);
                    }
                }
            }
            // FixedUpdate runs exactly once per Step, before Update, whatever deltaTime is; Unity
            // runs it on its fixed timestep, zero or more times per frame.
            CallAll("FixedUpdate");
            CallAll("Update");
            foreach (Invocation lInvocation in s_Invocations.ToArray())
            {
                if (lInvocation.m_Time <= Time.time && s_Invocations.Contains(lInvocation))
                {
                    if (lInvocation.m_RepeatRate >= 0f)
                    {
                        lInvocation.m_Time += Math.Max(lInvocation.m_RepeatRate, 0.0001f);
                    }
                    else
                    {
                        s_Invocations.Remove(lInvocation);
                    }
                    if (FindMethod(lInvocation.m_Owner.GetType(), lInvocation.m_MethodName, false) == null)
                    {
                        Debug.LogError("Trying to Invoke method: " + lInvocation.m_Owner.GetType().Name + "." + lInvocation.m_MethodName + " couldn't be called.");
                        continue;
                    }
                    Call(lInvocation.m_Owner, lInvocation.m_MethodName, null);
                }
            }
            StepCoroutines(false);
            CallAll("LateUpdate");
            StepCoroutines(true);
            foreach (KeyValuePair<Object, float> lDestroy in s_Destroys.ToArray())
            {
                if (lDestroy.Value <= Time.time)
                {
                    s_Destroys.Remove(lDestroy);
                    Object.DestroyImmediate(lDestroy.Key);
                }
            }
            Input.EndFrame();
        }

        // Runs an action on the game's thread at the start of the next frame: how answers that arrive meanwhile
        // (a finished download, a platform's callback) come into the game.
        internal static void Post(Action pAction)
        {
            s_Posted.Enqueue(pAction);
        }

        // Ends the game as the player does on quit: OnApplicationQuit, then PlayerPrefs are written.
        public static void Quit()
        {
            foreach (MonoBehaviour lBehaviour in s_Behaviours.ToArray())
            {
                if (IsLive(lBehaviour))
                {
                    Call(lBehaviour, "OnApplicationQuit", null);
                }
            }
            PlayerPrefs.Save();
        }

        // Empties the player: every object, scene, coroutine and timer, and the clock.
        public static void Reset()
        {
            foreach (GameObject lGameObject in s_GameObjects.ToArray())
            {
                if (lGameObject.transform.parent == null)
                {
                    Object.DestroyImmediate(lGameObject);
                }
            }
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invocations.Clear();
            s_Destroys.Clear();
            s_Scenes.Clear();
            s_Deferred.Clear();
            s_Posted.Clear();
            s_PendingScene = null;
            s_Loading = 0;
            AddedComponentsAreSceneContent = false;
            Time.Reset();
            Input.EndFrame();
        }

        internal static void LoadScene(int pBuildIndex, string pName)
        {
            Scene lScene = s_Scenes.Find(lFound => pName == null ? lFound.m_BuildIndex == pBuildIndex : lFound.m_Name == pName);
            if (lScene == null)
            {
                Debug.LogError("Scene '" + (pName ?? pBuildIndex.ToString()) + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            s_PendingScene = lScene;
        }

        private static void Load(Scene pScene)
        {
            foreach (GameObject lGameObject in s_GameObjects.ToArray())
            {
                if (lGameObject.transform.parent == null && !lGameObject.m_DontDestroyOnLoad)
                {
                    Object.DestroyImmediate(lGameObject);
                }
            }
            Debug.Log("Loading scene " + pScene.m_BuildIndex + " (" + pScene.m_Name + ")");
            Time.OnLevelLoaded();
            s_Loading++;
            try
            {
                pScene.m_Build();
            }
            finally
            {
                s_Loading--;
            }
            MonoBehaviour[] lDeferred = s_Deferred.ToArray();
            s_Deferred.Clear();
            foreach (MonoBehaviour lBehaviour in lDeferred)
            {
                Activate(lBehaviour);
            }
        }

        internal static void Register(GameObject pGameObject)
        {
            s_GameObjects.Add(pGameObject);
        }

        internal static void Unregister(GameObject pGameObject)
        {
            s_GameObjects.Remove(pGameObject);
        }

        internal static IEnumerable<GameObject> GameObjects()
        {
            return s_GameObjects.ToArray();
        }

        internal static IEnumerable<Object> FindObjects(Type pType)
        {
            foreach (GameObject lGameObject in s_GameObjects.ToArray())
            {
                if (!lGameObject.activeInHierarchy)
                {
                    continue;
                }
                if (pType.IsInstanceOfType(lGameObject))
                {
                    yield return lGameObject;
                }
                foreach (Component lComponent in lGameObject.m_Components.ToArray())
                {
                    if (pType.IsInstanceOfType(lComponent) && (!(lComponent is Behaviour lBehaviour) || lBehaviour.enabled))
                    {
                        yield return lComponent;
                    }
                }
            }
        }

        // While true, a component added with AddComponent counts as scene content, its serialised fields filled as a scene
        // file leaves them: for tests that build their scene that way. Reset sets it back to false.
        public static bool AddedComponentsAreSceneContent { get; set; }

        // A component that a scene or a copy deserialises has its serialised fields filled; one added at run time has not.
        internal static void OnComponentAdded(Component pComponent, bool pDeserialised = false)
        {
            if (pDeserialised || s_Loading > 0 || AddedComponentsAreSceneContent)
            {
                SerializedCopy.FillNulls(pComponent);
            }
            if (pComponent is MonoBehaviour lBehaviour)
            {
                s_Behaviours.Add(lBehaviour);
                if (s_Loading > 0)
                {
                    s_Deferred.Add(lBehaviour);
                }
                else
                {
                    Activate(lBehaviour);
                }
            }
        }

        internal static void OnActiveChanged(GameObject pGameObject, bool pWasActive)
        {
            bool lActive = pGameObject.activeInHierarchy;
            if (lActive == pWasActive || s_Loading > 0)
            {
                return;
            }
            foreach (MonoBehaviour lBehaviour in pGameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (lActive)
                {
                    Activate(lBehaviour);
                }
                else
                {
                    Deactivate(lBehaviour);
                }
            }
        }

        internal static void OnEnabledChanged(Behaviour pBehaviour)
        {
            MonoBehaviour lBehaviour = pBehaviour as MonoBehaviour;
            if (lBehaviour == null || !lBehaviour.m_Awoken || !lBehaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            if (lBehaviour.enabled && !lBehaviour.m_WasEnabled)
            {
                lBehaviour.m_WasEnabled = true;
                Call(lBehaviour, "OnEnable", null);
            }
            else if (!lBehaviour.enabled && lBehaviour.m_WasEnabled)
            {
                lBehaviour.m_WasEnabled = false;
                Call(lBehaviour, "OnDisable", null);
            }
        }

        internal static void OnComponentDestroyed(Component pComponent, bool pWasActive)
        {
            MonoBehaviour lBehaviour = pComponent as MonoBehaviour;
            if (lBehaviour == null)
            {
                return;
            }
            if (lBehaviour.m_WasEnabled)
            {
                lBehaviour.m_WasEnabled = false;
                Call(lBehaviour, "OnDisable", null);
            }
            if (lBehaviour.m_Awoken)
            {
                Call(lBehaviour, "OnDestroy", null);
            }
            s_Behaviours.Remove(lBehaviour);
            s_Deferred.Remove(lBehaviour);
            StopCoroutines(lBehaviour, lCoroutine => true);
            CancelInvoke(lBehaviour, null);
        }

        private static void Activate(MonoBehaviour pBehaviour)
        {
            if (pBehaviour.m_Destroyed || !pBehaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            if (!pBehaviour.m_Awoken)
            {
                pBehaviour.m_Awoken = true;
                Call(pBehaviour, "Awake", null);
            }
            if (pBehaviour.enabled && !pBehaviour.m_WasEnabled && !pBehaviour.m_Destroyed && pBehaviour.gameObject.activeInHierarchy)
            {
                pBehaviour.m_WasEnabled = true;
                Call(pBehaviour, "OnEnable", null);
            }
        }

        private static void Deactivate(MonoBehaviour pBehaviour)
        {
            if (pBehaviour.m_WasEnabled)
            {
                pBehaviour.m_WasEnabled = false;
                Call(pBehaviour, "OnDisable", null);
            }
            StopCoroutines(pBehaviour, lCoroutine => true);
        }

        private static bool IsLive(MonoBehaviour pBehaviour)
        {
            return !pBehaviour.m_Destroyed && pBehaviour.m_Awoken && pBehaviour.enabled && pBehaviour.gameObject.activeInHierarchy;
        }

        private static void CallAll(string pMethodName)
        {
            foreach (MonoBehaviour lBehaviour in s_Behaviours.ToArray())
            {
                if (IsLive(lBehaviour) && lBehaviour.m_Started)
                {
                    Call(lBehaviour, pMethodName, null);
                }
            }
        }

        internal static void QueueDestroy(Object pObject, float pDelay)
        {
            s_Destroys.Add(new KeyValuePair<Object, float>(pObject, Time.time + pDelay));
        }

        // Delivers a message to every MonoBehaviour of the object that has a method of that name.
        internal static bool Send(GameObject pGameObject, string pMethodName, object pValue)
        {
            if (!pGameObject.activeInHierarchy)
            {
                return false;
            }
            bool lReceived = false;
            foreach (Component lComponent in pGameObject.m_Components.ToArray())
            {
                if (lComponent is MonoBehaviour lBehaviour && FindMethod(lBehaviour.GetType(), pMethodName, pValue != null) != null)
                {
                    lReceived = true;
                    if (Call(lBehaviour, pMethodName, pValue) is IEnumerator lRoutine)
                    {
                        StartCoroutine(lBehaviour, lRoutine);
                    }
                }
            }
            return lReceived;
        }

        // Calls a method of the script by name, public or not, as Unity calls its messages; an exception is logged.
        internal static object Call(MonoBehaviour pTarget, string pMethodName, object pValue)
        {
            MethodInfo lMethod = FindMethod(pTarget.GetType(), pMethodName, pValue != null);
            if (lMethod == null)
            {
                return null;
            }
            try
            {
                return lMethod.Invoke(pTarget, lMethod.GetParameters().Length == 0 ? null : new[] { pValue });
            }
            catch (TargetInvocationException lException)
            {
                Debug.LogException(lException.InnerException);
                return null;
            }
        }

        private static MethodInfo FindMethod(Type pType, string pMethodName, bool pWithValue)
        {
            string lKey = pType.FullName + ":" + pMethodName + ":" + pWithValue;
            if (s_Methods.TryGetValue(lKey, out MethodInfo lFound))
            {
                return lFound;
            }
            MethodInfo lNoValue = null;
            for (Type lType = pType; lType != null && lFound == null; lType = lType.BaseType)
            {
                foreach (MethodInfo lMethod in lType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (lMethod.Name != pMethodName || lMethod.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    int lCount = lMethod.GetParameters().Length;
                    if (lCount == 1 && pWithValue)
                    {
                        lFound = lMethod;
                        break;
                    }
                    if (lCount == 0 && lNoValue == null)
                    {
                        lNoValue = lMethod;
                    }
                    if (lCount == 1 && lNoValue == null && !lMethod.GetParameters()[0].ParameterType.IsValueType)
                    {
                        lNoValue = lNoValue ?? (pWithValue ? lMethod : null);
                    }
                }
            }
            lFound = lFound ?? lNoValue;
            s_Methods[lKey] = lFound;
            return lFound;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour pOwner, IEnumerator pRoutine)
        {
            if (pRoutine == null)
            {
                return null;
            }
            if (!pOwner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + pOwner.name + "' is inactive!");
                return null;
            }
            Coroutine lCoroutine = new Coroutine(pOwner, pRoutine);
            s_Coroutines.Add(lCoroutine);
            Advance(lCoroutine);
            return lCoroutine;
        }

        private static void Advance(Coroutine pCoroutine)
        {
            try
            {
                pCoroutine.Advance();
            }
            catch (Exception lException)
            {
                pCoroutine.m_Done = true;
                Debug.LogException(lException);
            }
            if (pCoroutine.m_Done)
            {
                s_Coroutines.Remove(pCoroutine);
            }
        }

        private static void StepCoroutines(bool pEndOfFrame)
        {
            foreach (Coroutine lCoroutine in s_Coroutines.ToArray())
            {
                if (!lCoroutine.m_Done && s_Coroutines.Contains(lCoroutine) && lCoroutine.Ready(pEndOfFrame))
                {
                    Advance(lCoroutine);
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour pOwner, Predicate<Coroutine> pWhich)
        {
            foreach (Coroutine lCoroutine in s_Coroutines.ToArray())
            {
                if (lCoroutine.m_Owner == (object)pOwner && pWhich(lCoroutine))
                {
                    lCoroutine.m_Done = true;
                    s_Coroutines.Remove(lCoroutine);
                }
            }
        }

        internal static void Invoke(MonoBehaviour pOwner, string pMethodName, float pTime, float pRepeatRate)
        {
            s_Invocations.Add(new Invocation { m_Owner = pOwner, m_MethodName = pMethodName, m_Time = Time.time + pTime, m_RepeatRate = pRepeatRate });
        }

        internal static void CancelInvoke(MonoBehaviour pOwner, string pMethodName)
        {
            s_Invocations.RemoveAll(lInvocation => lInvocation.m_Owner == (object)pOwner && (pMethodName == null || lInvocation.m_MethodName == pMethodName));
        }
    }
}

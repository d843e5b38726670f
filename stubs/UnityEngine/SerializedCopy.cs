// Stand-in for Unity's serialiser (Unity engine): fills a component's serialised fields that are still null, as
// deserialising does, and copies a GameObject hierarchy's serialised fields for Instantiate (with the serialisation callbacks).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedCopy
    {
        /// <summary>
        /// Nested classes are filled and copied to seven levels here, while Unity's serialiser goes
        /// down ten levels.
        /// </summary>
        private const int MaxDepth = 7;

        private static readonly Type[] s_Bookkeeping = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject) };

        private static IEnumerable<FieldInfo> SerializedFields(Type pType)
        {
            for (Type lType = pType; lType != null && lType != typeof(object); lType = lType.BaseType)
            {
                if (Array.IndexOf(s_Bookkeeping, lType) >= 0)
                {
                    continue;
                }
                // The engine's own components keep all that is set on them.
                bool lEngine = lType.Assembly == typeof(SerializedCopy).Assembly && lType.Namespace == "UnityEngine";
                foreach (FieldInfo lField in lType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (lField.IsInitOnly || lField.IsNotSerialized)
                    {
                        continue;
                    }
                    // An auto-property's backing field is skipped even when it is marked with
                    // field: SerializeField, which Unity does serialise.
                    if (lEngine || (lField.IsPublic || lField.IsDefined(typeof(SerializeField), false)) && !lField.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
                    {
                        yield return lField;
                    }
                }
            }
        }

        private static bool IsSerializableClass(Type pType)
        {
            return pType.IsClass && !pType.IsAbstract && pType.IsSerializable && !typeof(Object).IsAssignableFrom(pType)
                && !typeof(Delegate).IsAssignableFrom(pType) && pType != typeof(string) && !pType.IsArray
                && !typeof(IDictionary).IsAssignableFrom(pType) && pType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        private static bool IsList(Type pType)
        {
            return pType.IsGenericType && pType.GetGenericTypeDefinition() == typeof(List<>);
        }

        public static void FillNulls(object pTarget)
        {
            FillNulls(pTarget, 0);
        }

        private static void FillNulls(object pTarget, int pDepth)
        {
            foreach (FieldInfo lField in SerializedFields(pTarget.GetType()))
            {
                if (lField.GetValue(pTarget) is Array lArray && pDepth < MaxDepth && IsSerializableClass(lArray.GetType().GetElementType()))
                {
                    // An array that the script sized holds an element for each slot, as the scene file lists them.
                    for (int i = 0; i < lArray.Length; i++)
                    {
                        if (lArray.GetValue(i) == null)
                        {
                            lArray.SetValue(Activator.CreateInstance(lArray.GetType().GetElementType(), true), i);
                            FillNulls(lArray.GetValue(i), pDepth + 1);
                        }
                    }
                }
                object lSet = lField.GetValue(pTarget);
                if (lSet != null)
                {
                    // A class that the script built is filled in as well.
                    if (pDepth < MaxDepth && IsSerializableClass(lSet.GetType()))
                    {
                        FillNulls(lSet, pDepth + 1);
                    }
                    continue;
                }
                Type lType = lField.FieldType;
                object lValue = null;
                if (lType == typeof(string))
                {
                    lValue = "";
                }
                else if (lType.IsArray && lType.GetArrayRank() == 1)
                {
                    lValue = Array.CreateInstance(lType.GetElementType(), 0);
                }
                else if (IsList(lType))
                {
                    lValue = Activator.CreateInstance(lType);
                }
                else if (pDepth < MaxDepth && IsSerializableClass(lType))
                {
                    lValue = Activator.CreateInstance(lType, true);
                    FillNulls(lValue, pDepth + 1);
                }
                if (lValue != null)
                {
                    lField.SetValue(pTarget, lValue);
                }
            }
        }

        // Copies the hierarchy under pSource; returns the map from each original object to its copy.
        public static Dictionary<Object, Object> CloneHierarchy(GameObject pSource, Action<Transform> pPlace)
        {
            Dictionary<Object, Object> lMap = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            GameObject lRoot = CreateCopies(pSource, lMap);
            pPlace?.Invoke(lRoot.transform);
            foreach (KeyValuePair<Object, Object> lPair in new List<KeyValuePair<Object, Object>>(lMap))
            {
                if (lPair.Key is Component && !(lPair.Key is Transform))
                {
                    (lPair.Key as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                    foreach (FieldInfo lField in SerializedFields(lPair.Key.GetType()))
                    {
                        lField.SetValue(lPair.Value, Copy(lField.GetValue(lPair.Key), lMap, 0));
                    }
                    (lPair.Value as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                }
                if (lPair.Key is Behaviour lBehaviour)
                {
                    ((Behaviour)lPair.Value).enabled = lBehaviour.enabled;
                }
            }
            // The copy stays inactive until its components are registered, then wakes as a whole.
            foreach (KeyValuePair<Object, Object> lPair in new List<KeyValuePair<Object, Object>>(lMap))
            {
                if (lPair.Value is Component lComponent && !(lComponent is Transform))
                {
                    PlayerLoop.OnComponentAdded(lComponent, true);
                }
            }
            lRoot.SetActive(pSource.activeSelf);
            return lMap;
        }

        private static GameObject CreateCopies(GameObject pSource, Dictionary<Object, Object> pMap)
        {
            GameObject lCopy = new GameObject(pMap.Count == 0 ? pSource.name + "(Clone)" : pSource.name);
            if (pMap.Count > 0)
            {
                lCopy.SetActive(pSource.activeSelf);
            }
            else
            {
                lCopy.SetActive(false);
            }
            lCopy.layer = pSource.layer;
            lCopy.tag = pSource.tag;
            pMap[pSource] = lCopy;
            pMap[pSource.transform] = lCopy.transform;
            lCopy.transform.localPosition = pSource.transform.localPosition;
            lCopy.transform.localRotation = pSource.transform.localRotation;
            lCopy.transform.localScale = pSource.transform.localScale;
            foreach (Component lComponent in pSource.m_Components)
            {
                if (lComponent is Transform)
                {
                    continue;
                }
                Component lNew = (Component)Activator.CreateInstance(lComponent.GetType(), true);
                lNew.m_GameObject = lCopy;
                lCopy.m_Components.Add(lNew);
                pMap[lComponent] = lNew;
            }
            foreach (Transform lChild in pSource.transform.m_Children)
            {
                CreateCopies(lChild.gameObject, pMap).transform.SetParent(lCopy.transform, false);
            }
            return lCopy;
        }

        private static object Copy(object pValue, Dictionary<Object, Object> pMap, int pDepth)
        {
            if (pValue == null || pValue is string || pValue.GetType().IsValueType)
            {
                return pValue;
            }
            if (pValue is Object lObject)
            {
                return pMap.TryGetValue(lObject, out Object lCopy) ? lCopy : pValue;
            }
            Type lType = pValue.GetType();
            if (lType.IsArray && lType.GetArrayRank() == 1)
            {
                Array lSource = (Array)pValue;
                Array lArray = Array.CreateInstance(lType.GetElementType(), lSource.Length);
                for (int i = 0; i < lSource.Length; i++)
                {
                    lArray.SetValue(Copy(lSource.GetValue(i), pMap, pDepth), i);
                }
                return lArray;
            }
            if (IsList(lType))
            {
                IList lList = (IList)Activator.CreateInstance(lType);
                foreach (object lItem in (IList)pValue)
                {
                    lList.Add(Copy(lItem, pMap, pDepth));
                }
                return lList;
            }
            if (pDepth < MaxDepth && IsSerializableClass(lType))
            {
                object lNew = Activator.CreateInstance(lType, true);
                (pValue as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                foreach (FieldInfo lField in SerializedFields(lType))
                {
                    lField.SetValue(lNew, Copy(lField.GetValue(pValue), pMap, pDepth + 1));
                }
                (lNew as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                return lNew;
            }
            // A value that Unity would not serialise is shared with the original here, as with a
            // dictionary, a class without the Serializable mark, or a class past the depth limit;
            // in Unity the copy keeps what its own constructor set.
            return pValue;
        }

        private sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(Object pA, Object pB)
            {
                return ReferenceEquals(pA, pB);
            }

            public int GetHashCode(Object pObject)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(pObject);
            }
        }
    }
}

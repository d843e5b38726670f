// Stand-in for UnityEngine.Object (Unity engine): names, instance ids, Destroy, Instantiate, Find, and Unity's null for destroyed objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceId;

        /// <summary>
        /// Ids count up from 1, unlike Unity, where objects made at run time get negative ids.
        /// </summary>
        private readonly int m_InstanceId = ++s_NextInstanceId;
        private string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public int GetInstanceID()
        {
            return m_InstanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            Object lOther = other as Object;
            if (other != null && lOther == null)
            {
                return false;
            }
            return this == lOther;
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        private static bool IsNull(Object pObject)
        {
            return ReferenceEquals(pObject, null) || pObject.m_Destroyed;
        }

        public static bool operator ==(Object pA, Object pB)
        {
            bool lANull = IsNull(pA);
            bool lBNull = IsNull(pB);
            if (lANull || lBNull)
            {
                return lANull && lBNull;
            }
            return ReferenceEquals(pA, pB);
        }

        public static bool operator !=(Object pA, Object pB)
        {
            return !(pA == pB);
        }

        public static implicit operator bool(Object pObject)
        {
            return !IsNull(pObject);
        }

        // Destroyed at the end of the frame, as Unity does.
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                PlayerLoop.QueueDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                obj.DestroyNow();
            }
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // The flag is ignored and assets are destroyed too, unlike Unity, which refuses to
            // destroy an asset unless it is true.
            DestroyImmediate(obj);
        }

        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject lGameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (lGameObject != null)
            {
                // A child's root is marked, unlike Unity, which accepts only root GameObjects and
                // warns for others.
                lGameObject.transform.root.gameObject.m_DontDestroyOnLoad = true;
            }
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Instantiate(original, parent, false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Clone(original, lTransform => lTransform.SetParent(parent, instantiateInWorldSpace));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, lTransform =>
            {
                lTransform.position = position;
                lTransform.rotation = rotation;
            });
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Clone(original, lTransform =>
            {
                lTransform.SetParent(parent, false);
                lTransform.position = position;
                lTransform.rotation = rotation;
            });
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        private static Object Clone(Object original, Action<Transform> place)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject lSource = original as GameObject ?? (original as Component)?.gameObject;
            if (lSource == null)
            {
                Object lCopy = (Object)original.MemberwiseClone();
                lCopy.m_Name = original.name + "(Clone)";
                return lCopy;
            }
            Dictionary<Object, Object> lMap = SerializedCopy.CloneHierarchy(lSource, place);
            return lMap[original];
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object lObject in PlayerLoop.FindObjects(type))
            {
                return lObject;
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return new List<Object>(PlayerLoop.FindObjects(type)).ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return new List<Object>(PlayerLoop.FindObjects(typeof(T))).ConvertAll(lObject => (T)lObject).ToArray();
        }
    }
}

// Stand-in for UnityEngine.Physics (Unity engine): sphere and capsule casts against the enabled box and sphere colliders of
// active objects, each taken as its box in world space; nothing is simulated. A collider that the shape already
// overlaps is hit at distance 0, triggers are hit too, as Unity's queries do by default.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return First(SphereCastAll(origin, radius, direction, maxDistance, layerMask), out hitInfo);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            return CapsuleCastAll(origin, origin, radius, direction, maxDistance, layerMask);
        }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return First(CapsuleCastAll(point1, point2, radius, direction, maxDistance, layerMask), out hitInfo);
        }

        // The capsule's box (its segment grown by the radius) is swept along the direction: a ray from its centre
        // against each collider's box grown by the capsule's half size.
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            Vector3 lOrigin = (point1 + point2) * 0.5f;
            Vector3 lHalf = new Vector3(Mathf.Abs(point1.x - point2.x), Mathf.Abs(point1.y - point2.y), Mathf.Abs(point1.z - point2.z)) * 0.5f + Vector3.one * radius;
            Vector3 lDirection = direction / Mathf.Max(direction.magnitude, 1e-6f);
            List<RaycastHit> lHits = new List<RaycastHit>();
            foreach (Object lFound in PlayerLoop.FindObjects(typeof(Collider)))
            {
                Collider lCollider = (Collider)lFound;
                if (!lCollider.enabled || (layerMask & (1 << lCollider.gameObject.layer)) == 0 || !WorldBox(lCollider, out Bounds lBox))
                {
                    continue;
                }
                if (Ray(lOrigin, lDirection, new Bounds(lBox.center, lBox.size + lHalf * 2f), out float lDistance) && lDistance <= maxDistance)
                {
                    lHits.Add(new RaycastHit { collider = lCollider, distance = lDistance, point = lOrigin + lDirection * lDistance, normal = -lDirection });
                }
            }
            lHits.Sort((lA, lB) => lA.distance.CompareTo(lB.distance));
            return lHits.ToArray();
        }

        private static bool First(RaycastHit[] pHits, out RaycastHit pHit)
        {
            pHit = pHits.Length > 0 ? pHits[0] : default(RaycastHit);
            return pHits.Length > 0;
        }

        // The box in world space around the collider's shape.
        private static bool WorldBox(Collider pCollider, out Bounds pBox)
        {
            Transform lTransform = pCollider.transform;
            Vector3 lCentre;
            Vector3 lHalf;
            if (pCollider is BoxCollider lBoxCollider)
            {
                lCentre = lBoxCollider.center;
                lHalf = lBoxCollider.size * 0.5f;
            }
            else if (pCollider is SphereCollider lSphere)
            {
                lCentre = lSphere.center;
                lHalf = Vector3.one * lSphere.radius;
            }
            else
            {
                pBox = default(Bounds);
                return false;
            }
            pBox = new Bounds(lTransform.TransformPoint(lCentre), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                pBox.Encapsulate(lTransform.TransformPoint(lCentre + new Vector3((i & 1) == 0 ? -lHalf.x : lHalf.x, (i & 2) == 0 ? -lHalf.y : lHalf.y, (i & 4) == 0 ? -lHalf.z : lHalf.z)));
            }
            return true;
        }

        // The slab test: the distance along the ray to the box, 0 from inside it.
        private static bool Ray(Vector3 pOrigin, Vector3 pDirection, Bounds pBox, out float pDistance)
        {
            float lNear = 0f;
            float lFar = float.MaxValue;
            float[] lMin = { pBox.min.x, pBox.min.y, pBox.min.z };
            float[] lMax = { pBox.max.x, pBox.max.y, pBox.max.z };
            float[] lOrigin = { pOrigin.x, pOrigin.y, pOrigin.z };
            float[] lDirection = { pDirection.x, pDirection.y, pDirection.z };
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(lDirection[i]) < 1e-6f)
                {
                    if (lOrigin[i] < lMin[i] || lOrigin[i] > lMax[i])
                    {
                        pDistance = 0f;
                        return false;
                    }
                    continue;
                }
                float lT1 = (lMin[i] - lOrigin[i]) / lDirection[i];
                float lT2 = (lMax[i] - lOrigin[i]) / lDirection[i];
                lNear = Mathf.Max(lNear, Mathf.Min(lT1, lT2));
                lFar = Mathf.Min(lFar, Mathf.Max(lT1, lT2));
            }
            pDistance = lNear;
            return lNear <= lFar;
        }
    }
}

// Stand-in for UnityEngine.Plane (Unity engine): replacement math that does the real work.
namespace UnityEngine
{
    public struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal;
            m_Normal.Normalize();
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        // True when the point is on the side that the normal points to.
        public bool GetSide(Vector3 point)
        {
            return Vector3.Dot(m_Normal, point) + m_Distance > 0f;
        }
    }
}

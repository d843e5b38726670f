// Stand-in for UnityEngine.Collider (Unity engine): a shape that this player does not simulate; it holds what is set on it.
namespace UnityEngine
{
    public class Collider : Component
    {
        private bool m_Enabled = true;
        public bool isTrigger;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }
    }
}

// Stand-in for UnityEngine.Renderer (Unity engine): draws nothing; holds its materials, shadow settings and enabled state.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material[] m_Materials = new Material[0];
        public bool castShadows = true;
        public bool receiveShadows = true;
        public bool useLightProbes = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        // The stand-in does not make a material copy per renderer: material and sharedMaterial are the same.
        public Material material
        {
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] lMaterials = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                lMaterials[0] = value;
                m_Materials = lMaterials;
            }
        }

        /// <summary>
        /// The stub returns the shared materials themselves, unlike Unity, which gives this
        /// renderer its own copies.
        /// </summary>
        public Material[] materials
        {
            get { return sharedMaterials; }
            set { sharedMaterials = value; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
    }
}

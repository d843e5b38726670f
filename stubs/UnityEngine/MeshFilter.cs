// Stand-in for UnityEngine.MeshFilter (Unity engine): holds the mesh of its GameObject.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        // The stand-in does not make a mesh copy per filter: mesh and sharedMesh are the same.
        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }
}

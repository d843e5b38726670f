// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity engine): draws nothing; holds its mesh and bones.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public bool updateWhenOffscreen;

        // No bone moves in this player, so the baked mesh is the shared mesh as it is.
        public void BakeMesh(Mesh mesh)
        {
            mesh.CopyFrom(sharedMesh);
        }
    }
}

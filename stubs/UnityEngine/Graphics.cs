// Stand-in for UnityEngine.Graphics (Unity engine): draws nothing.
namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>
        /// Draws nothing, unlike Unity, which submits the mesh to be rendered this frame.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture)
        {
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }
    }
}

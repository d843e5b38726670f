// Stand-in for UnityEngine.Camera (Unity engine): draws nothing; holds what is set on it.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float aspect = 1f;
        public float depth;
        public int cullingMask = -1;
        public Color backgroundColor;
        public CameraClearFlags clearFlags;
        public RenderTexture targetTexture;
        // No projection is computed, as nothing is drawn: the matrix is what was set, identity after a reset.
        public Matrix4x4 projectionMatrix = Matrix4x4.identity;

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Object lCamera in PlayerLoop.FindObjects(typeof(Camera)))
                {
                    if (((Camera)lCamera).CompareTag("MainCamera"))
                    {
                        return (Camera)lCamera;
                    }
                }
                return null;
            }
        }

        public void Render()
        {
        }

        public void ResetProjectionMatrix()
        {
            projectionMatrix = Matrix4x4.identity;
        }

        public void ResetWorldToCameraMatrix()
        {
        }
    }
}

// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): loads a scene that the host registered with PlayerLoop.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scene is loaded at the start of the next frame.
        public static void LoadScene(int sceneBuildIndex)
        {
            PlayerLoop.LoadScene(sceneBuildIndex, null);
        }

        public static void LoadScene(string sceneName)
        {
            PlayerLoop.LoadScene(-1, sceneName);
        }
    }
}

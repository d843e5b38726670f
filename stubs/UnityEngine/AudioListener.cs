// Stand-in for UnityEngine.AudioListener (Unity engine): hears nothing; holds the global volume.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}

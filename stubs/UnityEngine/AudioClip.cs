// Stand-in for UnityEngine.AudioClip (Unity engine): a sound that this player does not play; holds its length in seconds.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        // Set by whatever loads the clip; a placeholder clip lasts no time.
        public float length { get; internal set; }
    }
}

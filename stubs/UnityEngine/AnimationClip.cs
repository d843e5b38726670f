// Stand-in for UnityEngine.AnimationClip (Unity engine): a clip that this player does not play; holds its length in seconds.
namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        // Set by whatever loads the clip; a placeholder clip lasts no time.
        public float length { get; internal set; }

        // Nothing is posed in this player.
        public void SampleAnimation(GameObject go, float time)
        {
        }
    }
}

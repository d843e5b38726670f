// Stand-in for UnityEngine.AudioClip (Unity engine): a sound that this player does not play.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}

// Stand-in for UnityEngine.SocialPlatforms.IAchievement (Unity engine): an achievement of the social platform.
namespace UnityEngine.SocialPlatforms
{
    public interface IAchievement
    {
        string id { get; }
    }
}

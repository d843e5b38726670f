// Stand-in for UnityEngine.SocialPlatforms.ILocalUser (Unity engine): the player of this device on the social platform.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);

        bool authenticated { get; }
    }
}

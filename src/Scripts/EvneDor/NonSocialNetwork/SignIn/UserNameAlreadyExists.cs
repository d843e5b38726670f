// EvneDor sign-in without a social network (the maker's own code, missing from the first commit): the user name is taken.
using System.Collections.Generic;

namespace EvneDor.NonSocialNetwork.SignIn
{
    public class UserNameAlreadyExists : FuzzNetError
    {
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.NonSocialNetwork.SignIn.UserNameAlreadyExists";
        }
    }
}

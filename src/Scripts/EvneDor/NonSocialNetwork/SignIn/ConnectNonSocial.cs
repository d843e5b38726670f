// EvneDor sign-in without a social network (the maker's own code, missing from the first commit): names the anonymous account.
using System.Collections.Generic;

namespace EvneDor.NonSocialNetwork.SignIn
{
    // Gives the account of AnonymousIdentifier the user name UserName; answered with a ConnectNonSocialResponse,
    // or with UserNameAlreadyExists when another account has that name.
    public class ConnectNonSocial : FuzzNetRequest
    {
        public string AnonymousIdentifier;
        public string UserName;

        public ConnectNonSocial(string anonymousIdentifier, string userName)
        {
            AnonymousIdentifier = anonymousIdentifier;
            UserName = userName;
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.NonSocialNetwork.SignIn.ConnectNonSocial";
            json["AnonymousIdentifier"] = AnonymousIdentifier;
            json["UserName"] = UserName;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            AnonymousIdentifier = json.GetValueOrDefault<string>("AnonymousIdentifier");
            UserName = json.GetValueOrDefault<string>("UserName");
            base.Deserialise(json);
        }
    }
}

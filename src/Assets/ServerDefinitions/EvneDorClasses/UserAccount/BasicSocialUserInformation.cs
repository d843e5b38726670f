// EvneDor user accounts (the maker's own code, missing from the first commit): a user as others see them.
using System.Collections.Generic;
using UnityEngine;

namespace EvneDor.UserAccount.Common
{
    // Identifier, DisplayName and ImageUrl come from the server; Image is a profile picture already at
    // hand on the client, and is not sent.
    public class BasicSocialUserInformation : FuzzNetObject
    {
        public string Identifier;
        public string DisplayName;
        public string ImageUrl;
        public Texture2D Image;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.UserAccount.Common.BasicSocialUserInformation";
            json["Identifier"] = Identifier;
            json["DisplayName"] = DisplayName;
            json["ImageUrl"] = ImageUrl;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            Identifier = json.GetValueOrDefault<string>("Identifier");
            DisplayName = json.GetValueOrDefault<string>("DisplayName");
            ImageUrl = json.GetValueOrDefault<string>("ImageUrl");
            base.Deserialise(json);
        }
    }
}

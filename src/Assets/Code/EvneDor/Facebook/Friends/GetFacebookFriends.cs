/*
 * Carries the request for a user's Facebook friends and the response listing them as
 * BasicSocialUserInformation entries. Both use the shared dictionary pattern: base first when
 * serialising, base last when deserialising.
 */
using System.Web;
using System.Collections.Generic;

using EvneDor.UserAccount.Common;

namespace EvneDor.Facebook.Friends
{
    public class GetFacebookFriends : FuzzNetRequest
    {
        public string UserId;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Facebook.Friends.GetFacebookFriends";
            json["UserId"] = UserId;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            UserId = SafeDeserialisation.GetValueOrDefault<string>(json, "UserId");
            base.Deserialise(json);
        }

        /// <summary>
        /// As the only constructor, it removes the implicit parameterless one, so every request
        /// must be built with a user id.
        /// </summary>
        public GetFacebookFriends(string userId)
        {
            UserId = userId;
        }
    }

    public class GetFacebookFriendsResponse : FuzzNetResponse
    {
		public BasicSocialUserInformation[]		Friends;
		
		protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Facebook.Friends.GetFacebookFriendsResponse";
			json["Friends"] = this.Friends;
		}
		public override void Deserialise(Dictionary<string, object> json)
        {
            // Friends arrive as a list of objects, which is turned into an array and converted
            // element by element before the base reads its own fields.
            this.Friends = EvneDorTools.ConvertArray<BasicSocialUserInformation>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Friends")));
            base.Deserialise(json);
        }
    }
}

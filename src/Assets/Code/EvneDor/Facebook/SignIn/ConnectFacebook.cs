/*
 * Defines the Facebook sign-in messages: a connect request with a user id and optional access
 * token, and its response with a new token, display name and existing identifier. It also defines
 * an error type signalling that an email and password login is needed, and a disconnect request.
 * Each class serialises its own fields after the base and deserialises them before it. Each also
 * overwrites the "$classname" entry with its own full type name.
 */
using System.Web;
using System.Collections.Generic;


namespace EvneDor.Facebook.SignIn
{
    public class ConnectFacebook : FuzzNetRequest
    {
        public string UserId;
        public string AccessToken;


        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Facebook.SignIn.ConnectFacebook";

            json["UserId"] = UserId;
            json["AccessToken"] = AccessToken;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            UserId = SafeDeserialisation.GetValueOrDefault<string>(json, "UserId");
            AccessToken = SafeDeserialisation.GetValueOrDefault<string>(json, "AccessToken");
            base.Deserialise(json);
        }

        /// <summary>
        /// Leaves AccessToken null, so the serialised request carries a null "AccessToken" entry.
        /// With the two-argument constructor, this replaces the implicit parameterless constructor,
        /// so a user id is always supplied.
        /// </summary>
        public ConnectFacebook(string userId)
        {
            UserId = userId;
            AccessToken = null;
        }

        public ConnectFacebook(string userId, string accessToken)
        {
            UserId = userId;
            AccessToken = accessToken;
        }
    }


    public class ConnectFacebookResponse : FuzzNetResponse
    {
        public string NewAccessToken;
        public string DisplayName;
        public string ExistingIdentifier;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Facebook.SignIn.ConnectFacebookResponse";

            json["NewAccessToken"] = NewAccessToken;
            json["DisplayName"] = DisplayName;
            json["ExistingIdentifier"] = ExistingIdentifier;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            NewAccessToken = SafeDeserialisation.GetValueOrDefault<string>(json, "NewAccessToken");
            DisplayName = SafeDeserialisation.GetValueOrDefault<string>(json, "DisplayName");
            ExistingIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "ExistingIdentifier");
            base.Deserialise(json);
        }
    }

    /// <summary>
    /// Class to indicated that the account requires your to login with an email and password
    /// </summary>
    public class FacebookRequiresLogin : FuzzNetError
    {
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Facebook.SignIn.FacebookRequiresLogin";
            // The message field is inherited from FuzzNetError. Because it is written after the
            // base call, this assignment stands even if the base wrote the same key.
            json["message"] = message;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            message = SafeDeserialisation.GetValueOrDefault<string>(json, "message");
            base.Deserialise(json);
        }
    }



    /// <summary>
    /// Declares no constructor, so the default one applies. UserId must be set before serialising,
    /// or a null is written.
    /// </summary>
    public class DisconnectFacebook : FuzzNetRequest
    {
        public string UserId;
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Facebook.SignIn.DisconnectFacebook";
            json["UserId"] = UserId;
        }
        public override void Deserialise(Dictionary<string, object> json)
        {
            UserId = SafeDeserialisation.GetValueOrDefault<string>(json, "UserId");
            base.Deserialise(json);
        }
    }
}

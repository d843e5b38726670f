// EvneDor leaderboards (the maker's own code, missing from the first commit): one row of a leaderboard.
using System.Collections.Generic;
using EvneDor.UserAccount.Common;
using UnityEngine;

namespace EvneDor.Leaderboards.Standard
{
    // User, Score and IsMe come from the server; Image is the profile picture that the social platform
    // gives for a row made on the client, and is not sent.
    public class LeaderboardEntry : FuzzNetObject
    {
        public BasicSocialUserInformation User = new BasicSocialUserInformation();
        public int Score;
        public bool IsMe;
        public Texture2D Image;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Leaderboards.Standard.LeaderboardEntry";
            json["User"] = User;
            json["Score"] = Score;
            json["IsMe"] = IsMe;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            User = (BasicSocialUserInformation)EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string, object>>("User"));
            Score = (int)json.GetValueOrDefault<long>("Score");
            IsMe = json.GetValueOrDefault<bool>("IsMe");
            base.Deserialise(json);
        }
    }
}

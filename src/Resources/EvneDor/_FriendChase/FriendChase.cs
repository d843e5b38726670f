/*
 * Defines three types: a request for a friend chase stream carrying a score and a friend buffer
 * size, a per-friend score entry holding a score, display name and image URL, and the response
 * listing those entries. Each type writes its $classname and fields into a string-keyed dictionary
 * after the base has written, and reads them back before handing the dictionary to the base.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.FriendChase
{
    public class GetFriendChaseStream : FuzzNetRequest
    {
        public int Score;
        public int FriendBuffer;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChase.GetFriendChaseStream";
            json["Score"] = Score;
            json["FriendBuffer"] = FriendBuffer;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            Score = (int)json.GetValueOrDefault<long>("Score");
            FriendBuffer = (int)json.GetValueOrDefault<long>("FriendBuffer");
            base.Deserialise(json);
        }

        /// <summary>
        /// This is the only constructor, so the class has no parameterless one; leaving out
        /// friendBuffer sends 10.
        /// </summary>
        public GetFriendChaseStream(int score, int friendBuffer = 10)
        {
            Score = score;
            FriendBuffer = friendBuffer;
        }
    }

    public class FriendChaseScore : FuzzNetObject
    {
        public int Score;
        public string DisplayName;
        public string ImageUrl;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChase.FriendChaseScore";
            json["Score"] = Score;
            json["DisplayName"] = DisplayName;
            json["ImageUrl"] = ImageUrl;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            Score = (int)json.GetValueOrDefault<long>("Score");
            DisplayName = json.GetValueOrDefault<string>("DisplayName");
            ImageUrl = json.GetValueOrDefault<string>("ImageUrl");
            base.Deserialise(json);
        }
    }

    public class GetFriendChaseStreamResponse : FuzzNetResponse
    {
        public FriendChaseScore[] FriendChaseScores;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChase.GetFriendChaseStreamResponse";
            json["FriendChaseScores"] = FriendChaseScores;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // The FriendChaseScores value is read as a list of objects, turned into an object
            // array and passed to EvneDorTools.ConvertArray to build the FriendChaseScore array,
            // while serialising writes the typed array itself under the same key.
            FriendChaseScores = EvneDorTools.ConvertArray<FriendChaseScore>(json.GetValueOrDefault<List<object>>("FriendChaseScores").SafelyToArray<object>());
            base.Deserialise(json);
        }
    }
}

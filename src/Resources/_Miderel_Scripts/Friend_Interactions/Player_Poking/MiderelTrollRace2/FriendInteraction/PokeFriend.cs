/*
 * Defines a request that pokes a friend named by a string identifier; the constructor sets the
 * identifier, which is written to and read from a string-keyed dictionary alongside this type's
 * $classname.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.FriendInteraction
{
    public class PokeFriend : FuzzNetRequest
    {
        public string Identifier;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.FriendInteraction.PokeFriend";
            json["Identifier"] = Identifier;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            Identifier = json.GetValueOrDefault<string>("Identifier");
            base.Deserialise(json);
        }

        public PokeFriend(string identifier)
        {
            Identifier = identifier;
        }
    }
}

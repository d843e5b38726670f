/*
 * Friend leaderboard request built on the standard GetLeaderboard: serialising writes the base's
 * members, then stamps this class's name and stores LeaderboardKey, UserBuffer and Ascending;
 * deserialising reads those three before the base runs.
 */
using System.Collections.Generic;

namespace EvneDor.Leaderboards.Friend
{
    public class GetFriendLeaderboard : EvneDor.Leaderboards.Standard.GetLeaderboard
    {
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.Leaderboards.Friend.GetFriendLeaderboard";
            json[ "LeaderboardKey" ] = LeaderboardKey;
            json[ "UserBuffer" ] = UserBuffer;
            json[ "Ascending" ] = Ascending;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>( json, "LeaderboardKey" );
            // UserBuffer is fetched as long and narrowed to int by a cast.
            UserBuffer = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "UserBuffer" );
            Ascending = SafeDeserialisation.GetValueOrDefault<bool>( json, "Ascending" );
            base.Deserialise( json );
        }
    }
}

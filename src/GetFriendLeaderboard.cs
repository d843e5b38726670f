using System.Collections.Generic;

using EvneDor.Leaderboards.Standard;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
    /// <summary>
    /// Gets the friend leaderboard.
    /// </summary>
    public class GetFriendLeaderboard : EvneDor.Leaderboards.Friend.GetFriendLeaderboard
    {
        /// <summary>
        /// Serialises the fields of this object.
        /// </summary>
        /// <param name="json">The JSON dictionary to serialise to.</param>
        protected override void SerialiseMembers( Dictionary<string, object> json )
		{
			// Runs first so the class name set below overrides the one the friend request writes.
			base.SerialiseMembers( json );
            
            // Preload class name
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendLeaderboard";
            json[ "LeaderboardKey" ] = LeaderboardKey;
            json[ "UserBuffer" ] = UserBuffer;
            json[ "Ascending" ] = Ascending;
		}

        /// <summary>
        /// Deserialises this object from JSON.
        /// </summary>
        /// <param name="json"></param>
        public override void Deserialise( Dictionary<string, object> json )
        {
            LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>( json, "LeaderboardKey" );
            // Narrowing from long wraps outside int range in the default unchecked context, e.g.
            // 4294967297 becomes 1.
            UserBuffer = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "UserBuffer" );
            Ascending = SafeDeserialisation.GetValueOrDefault<bool>( json, "Ascending" );
            // Base runs last and reads the same three keys again.
            base.Deserialise( json );
        }
    }
}

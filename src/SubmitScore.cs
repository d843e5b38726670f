using System.Collections.Generic;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
    /// <summary>
    /// Submits a score to the standard leaderboard.
    /// </summary>
    public class SubmitScore : EvneDor.Leaderboards.Standard.SubmitScore
    {
        /// <summary>
        /// Serialises the fields of this object.
        /// </summary>
        /// <param name="json">The JSON dictionary to serialise to.</param>
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            // Base first, so the class name below overrides any the base writes.
            base.SerialiseMembers( json );
            
            // Preload class name
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.SubmitScore";
            // Score, LeaderboardKey and Ascending are fields of the base SubmitScore, written here
            // under this class name.
            json[ "Score" ] = Score;
            json[ "LeaderboardKey" ] = LeaderboardKey;
            json[ "Ascending" ] = Ascending;
        }

        /// <summary>
        /// Deserialises this object from JSON.
        /// </summary>
        /// <param name="json"></param>
        public override void Deserialise( Dictionary<string, object> json )
        {
            // Score is read as long and narrowed to int; 2147483648 would wrap to -2147483648.
            Score = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "Score" );
            LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>( json, "LeaderboardKey" );
            Ascending = SafeDeserialisation.GetValueOrDefault<bool>( json, "Ascending" );
            base.Deserialise( json );
        }
    }
}

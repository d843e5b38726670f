/*
 * Leaderboard response that adds the position of its first entry to the standard
 * GetLeaderboardResponse. It also writes and reads the inherited Entries array and personal
 * position estimate itself, under the same keys, before base.Deserialise receives the dictionary.
 */
namespace EvneDor.MiderelTrollRace2.EventChallengeLeaderboards
{
	public class GetChallengeLeaderboardResponse : EvneDor.Leaderboards.Standard.GetLeaderboardResponse
	{
		public int FirstEntryPosition;
		
		protected override void SerialiseMembers (System.Collections.Generic.Dictionary<string, object> json)
		{
			base.SerialiseMembers (json);
			
			// Assigned after the base call, so this name replaces the one GetLeaderboardResponse
			// stored.
			json["$classname"] = "EvneDor.MiderelTrollRace2.EventChallengeLeaderboards.GetChallengeLeaderboardResponse";
			json ["FirstEntryPosition"] = this.FirstEntryPosition;
			json ["Entries"] = this.Entries;
			json ["PersonalPositionEstimate"] = this.PersonalPositionEstimate;
		}
		
		public override void Deserialise (System.Collections.Generic.Dictionary<string, object> json)
		{
			// Both positions are read as long and narrowed to int, and the Entries list is
			// converted with LeaderboardEntry as the element type.
			this.FirstEntryPosition = (int)SafeDeserialisation.GetValueOrDefault<long> (json, "FirstEntryPosition");
			this.Entries = EvneDorTools.ConvertArray<EvneDor.Leaderboards.Standard.LeaderboardEntry> (SafeDeserialisation.SafelyToArray (SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>> (json, "Entries")));
			this.PersonalPositionEstimate = (int)SafeDeserialisation.GetValueOrDefault<long> (json, "PersonalPositionEstimate");
			base.Deserialise (json);
		}

	}
}

/*
 * Returns three values: a day number, a word string and a count of seconds. They are written after
 * the base members and read before base.Deserialise runs.
 */
namespace EvneDor.MiderelTrollRace2.DailyChallenge
{
	public class DailyChallengeResponse : FuzzNetResponse
	{
		public int DayOfYear;
		public string DailyWord;
		public int SecondsRemaining;
		
		protected override void SerialiseMembers (System.Collections.Generic.Dictionary<string, object> json)
		{
			base.SerialiseMembers (json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.DailyChallenge.DailyChallengeResponse";
			json ["DayOfYear"] = this.DayOfYear;
			json ["DailyWord"] = this.DailyWord;
			json ["SecondsRemaining"] = this.SecondsRemaining;
		}
		
		public override void Deserialise (System.Collections.Generic.Dictionary<string, object> json)
		{
			// Both integers arrive as long and are narrowed by explicit casts. The long is not
			// kept anywhere, so the part of a value beyond the int range is lost at this step.
			this.DayOfYear = (int)SafeDeserialisation.GetValueOrDefault<long> (json, "DayOfYear");
			this.DailyWord = SafeDeserialisation.GetValueOrDefault<string> (json, "DailyWord");
			this.SecondsRemaining = (int)SafeDeserialisation.GetValueOrDefault<long> (json, "SecondsRemaining");
			base.Deserialise (json);
		}

	}
}

/*
 * Sends a single long offset alongside the base request members. Its $classname string carries the
 * DailyChallenge namespace, which is what tells it apart from the field-less DailyChallengeRequest
 * in the Challenge namespace.
 */
namespace EvneDor.MiderelTrollRace2.DailyChallenge
{
	public class DailyChallengeRequest : FuzzNetRequest
	{
		public long TimeZoneOffset;
		
		protected override void SerialiseMembers (System.Collections.Generic.Dictionary<string, object> json)
		{
			base.SerialiseMembers (json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.DailyChallenge.DailyChallengeRequest";
			json ["TimeZoneOffset"] = this.TimeZoneOffset;
		}
		
		public override void Deserialise (System.Collections.Generic.Dictionary<string, object> json)
		{
			this.TimeZoneOffset = SafeDeserialisation.GetValueOrDefault<long> (json, "TimeZoneOffset");
			base.Deserialise (json);
		}

	}
}

/*
 * A request with no fields of its own. Serialising adds only its class name after the base
 * members, and deserialising leaves all the work to the base.
 */
namespace EvneDor.MiderelTrollRace2.Challenge
{
	public class DailyChallengeRequest : FuzzNetRequest
	{
		
		protected override void SerialiseMembers (System.Collections.Generic.Dictionary<string, object> json)
		{
			base.SerialiseMembers (json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.Challenge.DailyChallengeRequest";
		}
		
		public override void Deserialise (System.Collections.Generic.Dictionary<string, object> json)
		{
			base.Deserialise (json);
		}

	}
}

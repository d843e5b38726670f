/*
 * Carries an array of SelnorelChallengeBasic records in a response. SerialiseMembers writes the
 * base members first, then the class name and the array. Deserialise fills the array first and
 * then passes the same dictionary to the base.
 */
namespace EvneDor.MiderelTrollRace2.Challenge
{
	public class ChallengeResponse : FuzzNetResponse
	{
		public EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeBasic[] m_Challenges;
		
		protected override void SerialiseMembers (System.Collections.Generic.Dictionary<string, object> json)
		{
			base.SerialiseMembers (json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.Challenge.ChallengeResponse";
			json ["m_Challenges"] = this.m_Challenges;
		}
		
		public override void Deserialise (System.Collections.Generic.Dictionary<string, object> json)
		{
			// The list stored under m_Challenges goes through SafelyToArray and then ConvertArray,
			// and the element type named here decides what each entry is converted to.
			this.m_Challenges = EvneDorTools.ConvertArray<EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeBasic> (SafeDeserialisation.SafelyToArray (SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>> (json, "m_Challenges")));
			base.Deserialise (json);
		}

	}
}

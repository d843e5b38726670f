/*
 * A reward record made of a type string, an integer value and a collected flag. It is written to a
 * dictionary after the base members and read back before the base reads its own.
 */
namespace EvneDor.MiderelTrollRace2.Challenge
{
	public class SelnorelChallengeReward : FuzzNetObject
	{
		public string m_RewardType;
		public int m_RewardValue;
		public bool m_IsCollected;
		
		protected override void SerialiseMembers (System.Collections.Generic.Dictionary<string, object> json)
		{
			base.SerialiseMembers (json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeReward";
			json ["m_RewardType"] = this.m_RewardType;
			json ["m_RewardValue"] = this.m_RewardValue;
			json ["m_IsCollected"] = this.m_IsCollected;
		}
		
		public override void Deserialise (System.Collections.Generic.Dictionary<string, object> json)
		{
			this.m_RewardType = SafeDeserialisation.GetValueOrDefault<string> (json, "m_RewardType");
			// Read as long and narrowed to int by an explicit cast, so a value outside the int
			// range does not come through unchanged.
			this.m_RewardValue = (int)SafeDeserialisation.GetValueOrDefault<long> (json, "m_RewardValue");
			this.m_IsCollected = SafeDeserialisation.GetValueOrDefault<bool> (json, "m_IsCollected");
			base.Deserialise (json);
		}

	}
}

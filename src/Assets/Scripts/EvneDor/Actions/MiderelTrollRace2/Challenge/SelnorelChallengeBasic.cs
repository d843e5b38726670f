/*
 * Holds one challenge record of six public fields and copies each one to and from a dictionary,
 * under a key spelled exactly like the field. SerialiseMembers writes after the base call, and
 * Deserialise reads before it.
 */
namespace EvneDor.MiderelTrollRace2.Challenge
{
	public class SelnorelChallengeBasic : FuzzNetObject
	{
		public int m_ChallengeID;
		public string m_GoalType;
		public int m_TargetValue;
		public bool m_IsComplete;
		public bool m_InSingleRun;
		public string m_Character;
		
		protected override void SerialiseMembers (System.Collections.Generic.Dictionary<string, object> json)
		{
			base.SerialiseMembers (json);
			
			// This is assigned after the base call, so it replaces any $classname entry the base
			// wrote; SelnorelChallengeDaily overwrites it again with its own name.
			json["$classname"] = "EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeBasic";
			json ["m_ChallengeID"] = this.m_ChallengeID;
			json ["m_GoalType"] = this.m_GoalType;
			json ["m_TargetValue"] = this.m_TargetValue;
			json ["m_IsComplete"] = this.m_IsComplete;
			json ["m_InSingleRun"] = this.m_InSingleRun;
			json ["m_Character"] = this.m_Character;
		}
		
		public override void Deserialise (System.Collections.Generic.Dictionary<string, object> json)
		{
			// Integer fields are read as long and narrowed with an explicit cast, so in an
			// unchecked context a stored 2147483648 becomes -2147483648.
			this.m_ChallengeID = (int)SafeDeserialisation.GetValueOrDefault<long> (json, "m_ChallengeID");
			this.m_GoalType = SafeDeserialisation.GetValueOrDefault<string> (json, "m_GoalType");
			this.m_TargetValue = (int)SafeDeserialisation.GetValueOrDefault<long> (json, "m_TargetValue");
			this.m_IsComplete = SafeDeserialisation.GetValueOrDefault<bool> (json, "m_IsComplete");
			this.m_InSingleRun = SafeDeserialisation.GetValueOrDefault<bool> (json, "m_InSingleRun");
			this.m_Character = SafeDeserialisation.GetValueOrDefault<string> (json, "m_Character");
			base.Deserialise (json);
		}

	}
}

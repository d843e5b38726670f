/*
 * Daily event bulletin carrying item sets and two double discount values, plus an obsolete flat
 * array of item ids. Serialising writes its own four keys and then repeats every inherited key.
 * Deserialising fills its own fields and the inherited ones, then calls
 * DailyEventBulletin.Deserialise, which reads the inherited keys a second time.
 */
namespace EvneDor.MiderelTrollRace2.DailyEventBulletins
{
	public class DailyEventItemDiscount : DailyEventBulletin
	{
		/// <summary>
		/// Marked obsolete but still written and read, so the flat itemIds array and the itemSets
		/// array travel together in the same dictionary.
		/// </summary>
		[System.ObsoleteAttribute]
		public int[] itemIds;
		public ItemSet[] itemSets;
		/// <summary>
		/// Both discounts are doubles read with GetValueOrDefault&lt;double&gt;, so unlike the int
		/// fields they are not narrowed by a cast.
		/// </summary>
		public double gemDiscount;
		public double coinDiscount;
		
		protected override void SerialiseMembers (System.Collections.Generic.Dictionary<string, object> json)
		{
			base.SerialiseMembers (json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventItemDiscount";
			json ["itemIds"] = this.itemIds;
			json ["itemSets"] = this.itemSets;
			json ["gemDiscount"] = this.gemDiscount;
			json ["coinDiscount"] = this.coinDiscount;
			json ["EventDay"] = this.EventDay;
			json ["EventTag"] = this.EventTag;
			json ["EventParameterDictionary"] = this.EventParameterDictionary;
			json ["StartTimestamp"] = this.StartTimestamp;
			json ["EndTimestamp"] = this.EndTimestamp;
			json ["UniqueIdentifier"] = this.UniqueIdentifier;
			json ["Identifier"] = this.Identifier;
			json ["Priority"] = this.Priority;
		}
		
		public override void Deserialise (System.Collections.Generic.Dictionary<string, object> json)
		{
			this.itemIds = EvneDorTools.ConvertArray<int> (SafeDeserialisation.SafelyToArray (SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>> (json, "itemIds")));
			// The element type is written relative to the EvneDor namespace and resolves to the
			// same ItemSet class as the field's type.
			this.itemSets = EvneDorTools.ConvertArray<MiderelTrollRace2.DailyEventBulletins.ItemSet> (SafeDeserialisation.SafelyToArray (SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>> (json, "itemSets")));
			this.gemDiscount = SafeDeserialisation.GetValueOrDefault<double> (json, "gemDiscount");
			this.coinDiscount = SafeDeserialisation.GetValueOrDefault<double> (json, "coinDiscount");
			this.EventDay = (int)SafeDeserialisation.GetValueOrDefault<long> (json, "EventDay");
			this.EventTag = SafeDeserialisation.GetValueOrDefault<string> (json, "EventTag");
			this.EventParameterDictionary = EvneDorTools.ConvertArray<string> (SafeDeserialisation.SafelyToArray (SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>> (json, "EventParameterDictionary")));
			this.StartTimestamp = SafeDeserialisation.GetValueOrDefault<long> (json, "StartTimestamp");
			this.EndTimestamp = SafeDeserialisation.GetValueOrDefault<long> (json, "EndTimestamp");
			this.UniqueIdentifier = SafeDeserialisation.GetValueOrDefault<long> (json, "UniqueIdentifier");
			this.Identifier = SafeDeserialisation.GetValueOrDefault<string> (json, "Identifier");
			this.Priority = (int)SafeDeserialisation.GetValueOrDefault<long> (json, "Priority");
			base.Deserialise (json);
		}

	}
}

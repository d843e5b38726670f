/*
 * A named group of item ids, used as the element type of DailyEventItemDiscount.itemSets. It
 * writes both fields after the base members and reads them before base.Deserialise.
 */
namespace EvneDor.MiderelTrollRace2.DailyEventBulletins
{
	public class ItemSet : FuzzNetObject
	{
		public string debugName;
		public int[] itemIds;
		
		protected override void SerialiseMembers (System.Collections.Generic.Dictionary<string, object> json)
		{
			base.SerialiseMembers (json);
			
			json["$classname"] = "EvneDor.MiderelTrollRace2.DailyEventBulletins.ItemSet";
			json ["debugName"] = this.debugName;
			json ["itemIds"] = this.itemIds;
		}
		
		public override void Deserialise (System.Collections.Generic.Dictionary<string, object> json)
		{
			this.debugName = SafeDeserialisation.GetValueOrDefault<string> (json, "debugName");
			// The id list is converted with the same SafelyToArray and ConvertArray<int> chain
			// used for the bulletin item arrays.
			this.itemIds = EvneDorTools.ConvertArray<int> (SafeDeserialisation.SafelyToArray (SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>> (json, "itemIds")));
			base.Deserialise (json);
		}

	}
}

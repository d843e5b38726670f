/*
 * Response that carries the array of store fronts. It writes the array under "StoreFronts" and
 * reads it back through EvneDorTools.ConvertArray before the base class reads its own keys.
 */
using System.Collections.Generic;
using EvneDor;

namespace EvneDor.Store.Core
{
	public class GetStoreFrontsResponse : FuzzNetResponse
	{
		public StoreFront[] StoreFronts;

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.Core.GetStoreFrontsResponse";
			json["StoreFronts"] = StoreFronts;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			// The raw list is turned into an object array first, and then converted element by
			// element into StoreFront objects.
			StoreFronts = EvneDorTools.ConvertArray<StoreFront>(json.GetValueOrDefault<List<object>>("StoreFronts").SafelyToArray<object>());
			base.Deserialise(json);
		}
	}
}

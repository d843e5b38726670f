using EvneDor;
using System.Collections.Generic;

namespace EvneDor.Store.Core
{
	/// <summary>
	/// With ExcludeDoNotMigrate left false, its default, no exclusion is requested.
	/// </summary>
	public class GetStoreFronts : FuzzNetRequest
	{
		/// <summary>
		/// Ask to exclude StoreFronts that have the word "DoNotMigrate" in the name.
		/// </summary>
		public bool ExcludeDoNotMigrate;

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.Core.GetStoreFronts";
			json["ExcludeDoNotMigrate"] = ExcludeDoNotMigrate;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			ExcludeDoNotMigrate = json.GetValueOrDefault<bool>("ExcludeDoNotMigrate");
			base.Deserialise(json);
		}
	}
}

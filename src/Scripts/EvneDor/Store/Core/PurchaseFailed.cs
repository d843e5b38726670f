/*
 * Error type for a failed purchase. It writes and reads the message member inherited from
 * FuzzNetError under the key "message".
 */
using EvneDor;
using System.Collections.Generic;

namespace EvneDor.Store.Core
{
	public class PurchaseFailed : FuzzNetError
	{
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.Core.PurchaseFailed";
			// Set after the base call, so this entry replaces any "message" value the base may
			// have written.
			json["message"] = message;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			message = json.GetValueOrDefault<string>("message");
			base.Deserialise(json);
		}
	}
}

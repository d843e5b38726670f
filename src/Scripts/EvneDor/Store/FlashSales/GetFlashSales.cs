using System.Collections.Generic;
using EvneDor;

namespace EvneDor.Store.FlashSales
{
	public class GetFlashSales : FuzzNetRequest
	{
		/// <summary>
		/// Contains information about locale, version, revision number, and whatever else the client finds relevant.
		/// </summary>
		public Dictionary<string, object> ClientUserInfo;

		/// <summary>
		/// Starts with an empty map so callers can add entries at once; Deserialise replaces it
		/// with the received map.
		/// </summary>
		public GetFlashSales()
		{
			ClientUserInfo = new Dictionary<string, object>();
		}

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.FlashSales.GetFlashSales";
			json["ClientUserInfo"] = ClientUserInfo;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			ClientUserInfo = json.GetValueOrDefault<Dictionary<string, object>>("ClientUserInfo");
			base.Deserialise(json);
		}
	}
}

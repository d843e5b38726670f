/*
 * Request that names one flash sale by group id and sale id. Apart from the class name, its shape
 * matches PurchaseFlashSale.
 */
using EvneDor;
using System.Collections.Generic;

namespace EvneDor.Store.FlashSales
{
	public class WitnessFlashSale : FuzzNetRequest
	{
		public int FlashSaleGroupId;
		public int FlashSaleId;
		
		/// <summary>
		/// The parameters shadow the fields, so each assignment goes through "this.".
		/// </summary>
		public WitnessFlashSale(int FlashSaleGroupId , int FlashSaleId)
		{
			this.FlashSaleGroupId = FlashSaleGroupId;
			this.FlashSaleId = FlashSaleId;

		}
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.FlashSales.WitnessFlashSale";
			json["FlashSaleGroupId"] = FlashSaleGroupId;
			json["FlashSaleId"] = FlashSaleId;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			FlashSaleGroupId = (int)json.GetValueOrDefault<long>("FlashSaleGroupId");
			FlashSaleId = (int)json.GetValueOrDefault<long>("FlashSaleId");
			base.Deserialise(json);
		}
	}
}

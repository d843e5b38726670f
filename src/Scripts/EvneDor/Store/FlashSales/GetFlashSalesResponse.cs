/*
 * Defines the flash-sale response and the nested objects it carries. Groups hold sales, and each
 * sale holds restrictions, costs, rewards, and dialog and banner information. Each class lets its
 * base write first, then sets "$classname" to its full type name and writes its fields under fixed
 * keys. Deserialise reads the same keys and only then hands the dictionary to the base. Nested
 * arrays go through EvneDorTools.ConvertArray and single nested objects through
 * EvneDorTools.ConvertObject, so the key names in the two methods must match for a value to
 * survive a round trip.
 */
using System.Collections.Generic;
using EvneDor;

namespace EvneDor.Store.FlashSales
{
	/// <summary>
	/// Top-level reply that holds the flash-sale groups.
	/// </summary>
	public class GetFlashSalesResponse : FuzzNetResponse
	{
		public FlashSaleGroup[] FlashSaleGroups;

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.FlashSales.GetFlashSalesResponse";
			json["FlashSaleGroups"] = FlashSaleGroups;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			// The list under "FlashSaleGroups" becomes an object array and is then converted into
			// FlashSaleGroup instances.
			FlashSaleGroups = EvneDorTools.ConvertArray<FlashSaleGroup>(json.GetValueOrDefault<List<object>>("FlashSaleGroups").SafelyToArray<object>());
			base.Deserialise(json);
		}
	}
	
	/// <summary>
	/// Named, prioritised set of sales that is serialised along with its FlashSale array.
	/// </summary>
	public class FlashSaleGroup : FuzzNetObject
	{
		public int FlashSaleGroupId;
		/// <summary>
		/// Stored and sent only; nothing here sorts by it.
		/// </summary>
		public int Priority;
		public string Name;
		public FlashSale[] Sales;
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.FlashSales.FlashSaleGroup";
			json["FlashSaleGroupId"] = FlashSaleGroupId;
			json["Priority"] = Priority;
			json["Name"] = Name;
			json["Sales"] = Sales;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			FlashSaleGroupId = (int)json.GetValueOrDefault<long>("FlashSaleGroupId");
			Priority = (int)json.GetValueOrDefault<long>("Priority");
			Name = json.GetValueOrDefault<string>("Name");
			Sales = EvneDorTools.ConvertArray<FlashSale>(json.GetValueOrDefault<List<object>>("Sales").SafelyToArray<object>());
			base.Deserialise(json);
		}
	}
	
	/// <summary>
	/// Base restriction with no data. Its requirement check is virtual, so derived restrictions can
	/// supply their own test.
	/// </summary>
	public class FlashSalesRestriction : FuzzNetObject
	{
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.FlashSales.FlashSalesRestriction";
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			base.Deserialise(json);
		}

		/// <summary>
		/// If this Restriction is met (or this Restriction is disabled) then return True.
		/// </summary>
		public virtual bool IsRestrictionRequirementMet
		{
			get
			{
				// The base class never blocks a sale, so a restriction of this exact type counts
				// as met.
				return true;
			}
		}
	}

	/// <summary>
	/// One sale offer, covering its identity, the original item it stands for, restrictions, costs,
	/// rewards, timing, recurrence and purchase counts, and notification settings.
	/// </summary>
	public class FlashSale : FuzzNetObject
	{
		public int FlashSaleId;
		public bool SaleEnabled;
		public string Name;
		public int OriginalItemId;
		public string OriginalItemDisplayName;
		public int Priority;

		public FlashSalesRestriction[] Restrictions;

		public EvneDor.Store.Core.StoreCostPackage[] Costs;
		public EvneDor.Store.Core.StoreRewardPackage[] Rewards;
		/// <summary>
		/// StartTime and EndTime are kept as long and read without narrowing, unlike the int timing
		/// fields below.
		/// </summary>
		public long StartTime;
		public long EndTime;
		public int GraceTime;
		public int RecurrenceTime;
		public int RecurrenceTotal;
		public int PurchaseTotal;
		
		public bool MissedNotification;
		public int DisplayNotificationDialogMaxTimes;
		public int ClientDelay;
		public NotificationInformation DialogInfo;
		public BannerInformation BannerInfo;

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
		    json["$classname"] = "EvneDor.Store.FlashSales.FlashSale";
		    json["FlashSaleId"] = FlashSaleId;
		    json["SaleEnabled"] = SaleEnabled;
		    json["Name"] = Name;
		    json["OriginalItemId"] = OriginalItemId;
		    json["OriginalItemDisplayName"] = OriginalItemDisplayName;
		    json["Priority"] = Priority;
		    json["Restrictions"] = Restrictions;
		    json["Costs"] = Costs;
		    json["Rewards"] = Rewards;
		    json["StartTime"] = StartTime;
		    json["EndTime"] = EndTime;
		    json["GraceTime"] = GraceTime;
		    json["RecurrenceTime"] = RecurrenceTime;
		    json["RecurrenceTotal"] = RecurrenceTotal;
		    json["PurchaseTotal"] = PurchaseTotal;
		    json["MissedNotification"] = MissedNotification;
		    json["DisplayNotificationDialogMaxTimes"] = DisplayNotificationDialogMaxTimes;
		    json["ClientDelay"] = ClientDelay;
		    json["DialogInfo"] = DialogInfo;
		    json["BannerInfo"] = BannerInfo;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
		    // Integer fields arrive as long and are narrowed to int with an explicit cast.
		    FlashSaleId = (int)json.GetValueOrDefault<long>("FlashSaleId");
		    SaleEnabled = json.GetValueOrDefault<bool>("SaleEnabled");
		    Name = json.GetValueOrDefault<string>("Name");
		    OriginalItemId = (int)json.GetValueOrDefault<long>("OriginalItemId");
		    OriginalItemDisplayName = json.GetValueOrDefault<string>("OriginalItemDisplayName");
		    Priority = (int)json.GetValueOrDefault<long>("Priority");
		    // Restrictions, costs and rewards each become typed arrays through ConvertArray, using
		    // the shared store cost and reward base types.
		    Restrictions = EvneDorTools.ConvertArray<FlashSalesRestriction>(json.GetValueOrDefault<List<object>>("Restrictions").SafelyToArray<object>());
		    Costs = EvneDorTools.ConvertArray<EvneDor.Store.Core.StoreCostPackage>(json.GetValueOrDefault<List<object>>("Costs").SafelyToArray<object>());
		    Rewards = EvneDorTools.ConvertArray<EvneDor.Store.Core.StoreRewardPackage>(json.GetValueOrDefault<List<object>>("Rewards").SafelyToArray<object>());
		    StartTime = json.GetValueOrDefault<long>("StartTime");
		    EndTime = json.GetValueOrDefault<long>("EndTime");
		    GraceTime = (int)json.GetValueOrDefault<long>("GraceTime");
		    RecurrenceTime = (int)json.GetValueOrDefault<long>("RecurrenceTime");
		    RecurrenceTotal = (int)json.GetValueOrDefault<long>("RecurrenceTotal");
		    PurchaseTotal = (int)json.GetValueOrDefault<long>("PurchaseTotal");
		    MissedNotification = json.GetValueOrDefault<bool>("MissedNotification");
		    DisplayNotificationDialogMaxTimes = (int)json.GetValueOrDefault<long>("DisplayNotificationDialogMaxTimes");
		    ClientDelay = (int)json.GetValueOrDefault<long>("ClientDelay");
		    // ConvertObject's result is cast directly. A null result stays null, but an object of
		    // any other type throws InvalidCastException here.
		    DialogInfo = (NotificationInformation)EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string,object>>("DialogInfo"));
		    BannerInfo = (BannerInformation)EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string,object>>("BannerInfo"));
		    // Base is read last, after every field of this class.
		    base.Deserialise(json);
		}
	}
	
	/// <summary>
	/// Title, message and media link for a sale's dialog, kept as strings.
	/// </summary>
	public class NotificationInformation : FuzzNetObject
	{
		public string Title;
		public string Message;
		public string MediaURL;

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
		    json["$classname"] = "EvneDor.Store.FlashSales.NotificationInformation";
		    json["Title"] = Title;
		    json["Message"] = Message;
		    json["MediaURL"] = MediaURL;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
		    Title = json.GetValueOrDefault<string>("Title");
		    Message = json.GetValueOrDefault<string>("Message");
		    MediaURL = json.GetValueOrDefault<string>("MediaURL");
		    base.Deserialise(json);
		}
	}

	/// <summary>
	/// Message and media link for a sale's banner, kept as strings.
	/// </summary>
	public class BannerInformation : FuzzNetObject
	{
		public string Message;
		public string MediaURL;

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.FlashSales.BannerInformation";
			json["Message"] = Message;
			json["MediaURL"] = MediaURL;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			Message = json.GetValueOrDefault<string>("Message");
			MediaURL = json.GetValueOrDefault<string>("MediaURL");
			base.Deserialise(json);
		}
	}
}

/*
 * Defines global bulletins for store sales: a sale with the old cost packages, a reward item and a
 * time window, a push variant of that sale, and an outfit sale with only the reward item and time
 * window. Each one also writes and reads the inherited StartTimestamp, EndTimestamp,
 * UniqueIdentifier, Identifier and Priority under the same keys. Serialising runs the base first
 * and then overwrites $classname and the fields, and deserialising reads the fields before calling
 * the base.
 */
using EvneDor.Bulletin.Core;
using EvneDor.Leaderboards.Standard;
using EvneDor.Store.Core;
using EvneDor.UserAccount.Common;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.GameBulletins
{
    public class SalesBulletin : GlobalBulletin
    {
        public StoreCostPackage[] OldCosts;
        public StoreItem RewardItem;
        public int TimeWindow;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.GameBulletins.SalesBulletin";
            json["OldCosts"] = OldCosts;
            json["RewardItem"] = RewardItem;
            json["TimeWindow"] = TimeWindow;
            json["StartTimestamp"] = StartTimestamp;
            json["EndTimestamp"] = EndTimestamp;
            json["UniqueIdentifier"] = UniqueIdentifier;
            json["Identifier"] = Identifier;
            json["Priority"] = Priority;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // OldCosts comes from the list under OldCosts, copied to an object array and converted
            // element by element into StoreCostPackage values.
            OldCosts = EvneDorTools.ConvertArray<StoreCostPackage>(json.GetValueOrDefault<List<object>>("OldCosts").SafelyToArray<object>());
            // RewardItem is converted from a nested dictionary and cast to StoreItem; a result of
            // another type throws InvalidCastException.
            RewardItem = (StoreItem)EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string, object>>("RewardItem"));
            TimeWindow = (int)json.GetValueOrDefault<long>("TimeWindow");
            StartTimestamp = json.GetValueOrDefault<long>("StartTimestamp");
            EndTimestamp = json.GetValueOrDefault<long>("EndTimestamp");
            UniqueIdentifier = json.GetValueOrDefault<long>("UniqueIdentifier");
            Identifier = json.GetValueOrDefault<string>("Identifier");
            Priority = (int)json.GetValueOrDefault<long>("Priority");
            base.Deserialise(json);
        }
    }


    /// <summary>
    /// Adds no fields; only the $classname it writes differs from SalesBulletin.
    /// </summary>
    public class PushSalesBulletin : SalesBulletin
    {
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            // This base call runs SalesBulletin's SerialiseMembers, which already writes every key
            // below, so the re-written keys get the same values and only $classname changes to
            // this class's name.
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.GameBulletins.PushSalesBulletin";
            json["OldCosts"] = OldCosts;
            json["RewardItem"] = RewardItem;
            json["TimeWindow"] = TimeWindow;
            json["StartTimestamp"] = StartTimestamp;
            json["EndTimestamp"] = EndTimestamp;
            json["UniqueIdentifier"] = UniqueIdentifier;
            json["Identifier"] = Identifier;
            json["Priority"] = Priority;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            OldCosts = EvneDorTools.ConvertArray<StoreCostPackage>(json.GetValueOrDefault<List<object>>("OldCosts").SafelyToArray<object>());
            RewardItem = (StoreItem)EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string, object>>("RewardItem"));
            TimeWindow = (int)json.GetValueOrDefault<long>("TimeWindow");
            StartTimestamp = json.GetValueOrDefault<long>("StartTimestamp");
            EndTimestamp = json.GetValueOrDefault<long>("EndTimestamp");
            UniqueIdentifier = json.GetValueOrDefault<long>("UniqueIdentifier");
            Identifier = json.GetValueOrDefault<string>("Identifier");
            Priority = (int)json.GetValueOrDefault<long>("Priority");
            // base.Deserialise is SalesBulletin's, which reads the same keys again, so each field
            // ends with the value it was given here.
            base.Deserialise(json);
        }
    }


    /// <summary>
    /// Derives from GlobalBulletin rather than SalesBulletin, so it has no OldCosts.
    /// </summary>
    public class OutfitSaleBulletin : GlobalBulletin
    {
        public StoreItem RewardItem;
        public int TimeWindow;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.GameBulletins.OutfitSaleBulletin";
            json["RewardItem"] = RewardItem;
            json["TimeWindow"] = TimeWindow;
            json["StartTimestamp"] = StartTimestamp;
            json["EndTimestamp"] = EndTimestamp;
            json["UniqueIdentifier"] = UniqueIdentifier;
            json["Identifier"] = Identifier;
            json["Priority"] = Priority;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            RewardItem = (StoreItem)EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string, object>>("RewardItem"));
            TimeWindow = (int)json.GetValueOrDefault<long>("TimeWindow");
            StartTimestamp = json.GetValueOrDefault<long>("StartTimestamp");
            EndTimestamp = json.GetValueOrDefault<long>("EndTimestamp");
            UniqueIdentifier = json.GetValueOrDefault<long>("UniqueIdentifier");
            Identifier = json.GetValueOrDefault<string>("Identifier");
            Priority = (int)json.GetValueOrDefault<long>("Priority");
            base.Deserialise(json);
        }
    }
}

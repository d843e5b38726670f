/*
 * Defines a request that sends a quantity of a gift type to a target identifier, and the bulletin
 * that delivers such a gift. The bulletin adds the gift type, quantity and sender to the user
 * bulletin fields. Both write their fields into a string-keyed dictionary after the base writes,
 * and read them back before calling the base.
 */
using EvneDor.Bulletin.Core;
using EvneDor.Store.Core;
using EvneDor.UserAccount.Common;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.Gifting
{
    /// <summary>
    /// No constructor is declared, so the parameterless default is used and callers set the three
    /// fields directly.
    /// </summary>
    public class SendGift : FuzzNetRequest
    {
        public string GiftType;

        public int Quantity;

        public string TargetIdentifier;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.Gifting.SendGift";
            json["GiftType"] = GiftType;
            json["Quantity"] = Quantity;
            json["TargetIdentifier"] = TargetIdentifier;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            GiftType = json.GetValueOrDefault<string>("GiftType");
            Quantity = (int)json.GetValueOrDefault<long>("Quantity");
            TargetIdentifier = json.GetValueOrDefault<string>("TargetIdentifier");
            base.Deserialise(json);
        }
    }
    
    /// <summary>
    /// Besides its own fields, this type writes and reads the inherited UserBulletin fields itself,
    /// so the dictionary carries TargetUserIdentifier, SourceUserIdentifier, RequestedReceipt,
    /// SentTimestamp, UniqueIdentifier, Identifier and Priority under these exact keys.
    /// </summary>
    public class GiftBulletin : UserBulletin
    {
        public string GiftType;

        public int Quantity;

        public BasicSocialUserInformation Sender;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.Gifting.GiftBulletin";
            json["GiftType"] = GiftType;
            json["Quantity"] = Quantity;
            json["Sender"] = Sender;
            json["TargetUserIdentifier"] = TargetUserIdentifier;
            json["SourceUserIdentifier"] = SourceUserIdentifier;
            json["RequestedReceipt"] = RequestedReceipt;
            json["SentTimestamp"] = SentTimestamp;
            json["UniqueIdentifier"] = UniqueIdentifier;
            json["Identifier"] = Identifier;
            json["Priority"] = Priority;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            GiftType = json.GetValueOrDefault<string>("GiftType");
            Quantity = (int)json.GetValueOrDefault<long>("Quantity");
            // Sender arrives as a nested dictionary, is converted by EvneDorTools.ConvertObject
            // and then cast; a result of a different type throws InvalidCastException.
            Sender = (BasicSocialUserInformation)EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string, object>>("Sender"));
            TargetUserIdentifier = json.GetValueOrDefault<string>("TargetUserIdentifier");
            SourceUserIdentifier = json.GetValueOrDefault<string>("SourceUserIdentifier");
            RequestedReceipt = json.GetValueOrDefault<bool>("RequestedReceipt");
            // SentTimestamp and UniqueIdentifier stay long, while Quantity and Priority are
            // narrowed to int.
            SentTimestamp = json.GetValueOrDefault<long>("SentTimestamp");
            UniqueIdentifier = json.GetValueOrDefault<long>("UniqueIdentifier");
            Identifier = json.GetValueOrDefault<string>("Identifier");
            Priority = (int)json.GetValueOrDefault<long>("Priority");
            base.Deserialise(json);
        }
    }
}

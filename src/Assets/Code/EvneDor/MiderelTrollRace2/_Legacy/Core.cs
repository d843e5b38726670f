/*
 * Models bulletins: a base Bulletin with identifiers and a priority, and a user bulletin adding
 * sender, recipient, receipt flag and send time. A receipt bulletin adds a received time and an
 * embedded bulletin, and a global bulletin adds a start and end time. Each subclass calls the base
 * serialiser first and then writes its own class name and fields, so the most derived "$classname"
 * is the one left. Requests fetch active or debug bulletins and mark bulletins as read, and the
 * response returns active bulletins as a Bulletin array.
 */
using System.Web;
using System.Collections.Generic;

namespace EvneDor.Bulletin.Core
{
#region Bulletin class
    public class Bulletin : FuzzNetObject
    {
        /// <summary>
        /// Though marked obsolete, it is still written and read, so the dictionary keeps this field
        /// next to Identifier.
        /// </summary>
        [System.Obsolete("Use Identifier instead.")]
        public long UniqueIdentifier;

        public string Identifier;
        public int Priority;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);

            json["$classname"] = "EvneDor.Bulletin.Core.Bulletin";

            json["UniqueIdentifier"] = UniqueIdentifier;
            json["Identifier"] = Identifier;
            json["Priority"] = Priority;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            UniqueIdentifier = SafeDeserialisation.GetValueOrDefault<long>(json, "UniqueIdentifier");
            Identifier = SafeDeserialisation.GetValueOrDefault<string>(json, "Identifier");
            // Read as long and narrowed to int with an unchecked cast.
            Priority = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Priority");
            base.Deserialise(json);
        }
    }
#endregion
    public class UserBulletin : Bulletin
    {
        public string TargetUserIdentifier;
        public string SourceUserIdentifier;
        public bool RequestedReceipt;
        public long SentTimestamp;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            
			// Replaces the name Bulletin just wrote, so a UserBulletin serialises as
			// "EvneDor.Bulletin.Core.UserBulletin". ReceiptBulletin replaces it again one level
			// down.
			json["$classname"] = "EvneDor.Bulletin.Core.UserBulletin";
			
            json["TargetUserIdentifier"] = TargetUserIdentifier;
            json["SourceUserIdentifier"] = SourceUserIdentifier;
            json["RequestedReceipt"] = RequestedReceipt;
            json["SentTimestamp"] = SentTimestamp;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            TargetUserIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "TargetUserIdentifier");
            SourceUserIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "SourceUserIdentifier");
            RequestedReceipt = SafeDeserialisation.GetValueOrDefault<bool>(json, "RequestedReceipt");
            // Own fields are read before the base call. For a ReceiptBulletin the order is
            // ReceiptBulletin fields, then UserBulletin fields, then Bulletin fields.
            SentTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "SentTimestamp");
            base.Deserialise(json);
        }
    }

    /// <summary>
    /// Bulletin that includes a receipt
    /// </summary>
    public class ReceiptBulletin : UserBulletin
    {
        public long ReceivedTimestamp;
        /// <summary>
        /// Typed as the base Bulletin, so it can hold any subclass. It is serialised as a nested
        /// object.
        /// </summary>
        public Bulletin OriginalBulletin;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            
			json["$classname"] = "EvneDor.Bulletin.Core.ReceiptBulletin";
			
            json["ReceivedTimestamp"] = ReceivedTimestamp;
            json["OriginalBulletin"] = OriginalBulletin;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            ReceivedTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "ReceivedTimestamp");
            // ConvertObject converts the nested dictionary, and the result is cast to Bulletin. A
            // non-null result of an unrelated type makes the cast throw InvalidCastException.
            OriginalBulletin = (EvneDor.Bulletin.Core.Bulletin)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "OriginalBulletin"));
            base.Deserialise(json);
        }
    }

    /// <summary>
    /// Global announcement
    /// </summary>
    public class GlobalBulletin : Bulletin
    {
        public long StartTimestamp;
        public long EndTimestamp;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            
			json["$classname"] = "EvneDor.Bulletin.Core.GlobalBulletin";
            
			json["StartTimestamp"] = StartTimestamp;
            json["EndTimestamp"] = EndTimestamp;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            StartTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "StartTimestamp");
            EndTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "EndTimestamp");
            base.Deserialise(json);
        }
    }




#region requests and responses

    /// <summary>
    /// Request code to get all bulletins that are applicable
    /// </summary>
    public class GetActiveBulletins : FuzzNetRequest
    {
        /// <summary>
        /// Plain longs copied into and out of the dictionary with no conversion here.
        /// </summary>
        public long DebugTimeOffset;
        public long LocalTimeOffset;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Bulletin.Core.GetActiveBulletins";

            json["DebugTimeOffset"] = DebugTimeOffset;
            json["LocalTimeOffset"] = LocalTimeOffset;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            DebugTimeOffset = SafeDeserialisation.GetValueOrDefault<long>(json, "DebugTimeOffset");
            LocalTimeOffset = SafeDeserialisation.GetValueOrDefault<long>(json, "LocalTimeOffset");
            base.Deserialise(json);
        }
    }
	
	/// <summary>
	/// Sends only a document name, with no time offsets.
	/// </summary>
	public class GetDebugBulletins : FuzzNetRequest
    {
		public string DebugDocumentName;
		
		protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Bulletin.Core.GetDebugBulletins";

            json["DebugDocumentName"] = DebugDocumentName;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            DebugDocumentName = SafeDeserialisation.GetValueOrDefault<string>(json, "DebugDocumentName");
            base.Deserialise(json);
        }
    }
	
	

    /// <summary>
    /// Request code to mark a bulletin as read
    /// </summary>
    public class MarkBulletinsAsRead : FuzzNetRequest
    {
		/// <summary>
		/// Marked obsolete but still serialised and deserialised, so both identifier arrays go out
		/// with every request.
		/// </summary>
		[System.Obsolete()]
        public long[] UniqueIdentifiers;
        public string[] Identifiers;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Bulletin.Core.MarkBulletinsAsRead";

            json["UniqueIdentifiers"] = UniqueIdentifiers;
            json["Identifiers"] = Identifiers;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // Each array is read as a list of objects, turned into an object array and converted
            // element by element to the target type.
            UniqueIdentifiers = EvneDorTools.ConvertArray<long>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "UniqueIdentifiers")));
            Identifiers = EvneDorTools.ConvertArray<string>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Identifiers")));
            base.Deserialise(json);
        }
    }




    /// <summary>
    /// Mirror response to piece together the information
    /// Note that all time information is in UTC, and should be converted to local time
    /// </summary>
    public class GetActiveBulletinsResponse : FuzzNetResponse
    {
        /// <summary>
        /// The element type is the base Bulletin, so the array can hold UserBulletin,
        /// ReceiptBulletin and GlobalBulletin instances. Callers can test each element's runtime
        /// type.
        /// </summary>
        public Bulletin[] Bulletins;


        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Bulletin.Core.GetActiveBulletinsResponse";

            json["Bulletins"] = Bulletins;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            Bulletins = EvneDorTools.ConvertArray<Bulletin>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Bulletins")));
            base.Deserialise(json);
        }
    }

#endregion
}

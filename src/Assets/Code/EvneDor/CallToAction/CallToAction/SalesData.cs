/*
 * Defines the messages for fetching sales: an empty request, and a response that carries an array
 * of SalesData records. Each record holds an item id, start and end date strings, a weekly-repeat
 * flag and extra data. Every class writes its fields into a dictionary in SerialiseMembers and
 * reads them back in Deserialise. It calls the base class first when writing and last when
 * reading.
 */
using System.Web;
using System.Collections.Generic;

namespace EvneDor.CallToAction.CallToAction
{
    public class SalesDataRequest : EvneDor.FuzzNetRequest
    {
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            // This runs after base.SerialiseMembers, so this literal replaces any class name the
            // base wrote. It is not derived from the type, so renaming or moving the class needs
            // this string changed by hand.
            json["$classname"] = "EvneDor.CallToAction.CallToAction.SalesDataRequest";
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            base.Deserialise(json);
        }
    }
	public class SalesDataResponse : EvneDor.FuzzNetResponse
    {
        public SalesData[] sales;
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.CallToAction.CallToAction.SalesDataResponse";

            json["sales"] = sales;
        }
        public override void Deserialise(Dictionary<string, object> json)
        {
            // The "sales" entry is taken as a List<object>, turned into an object array, then
            // converted element by element into SalesData. Own fields are set before
            // base.Deserialise runs.
            sales = EvneDorTools.ConvertArray<SalesData>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "sales")));
            base.Deserialise(json);
        }
    }

    public class SalesData : FuzzNetObject
    {
        public string itemID;
        public string startDate;
        public string endDate;
        public bool repeatWeekly;
        /// <summary>
        /// Starts as an empty string, so a freshly built record serialises a string rather than
        /// null. Deserialise overwrites it with whatever is read.
        /// </summary>
        public string additionalData = "";

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);

            json["$classname"] = "EvneDor.CallToAction.CallToAction.SalesData";

            json["itemID"] = itemID;
            json["startDate"] = startDate;
            json["endDate"] = endDate;
            json["repeatWeekly"] = repeatWeekly;
            json["additionalData"] = additionalData;

        }

        public override void Deserialise(Dictionary<string, object> json)
        {
			itemID = SafeDeserialisation.GetValueOrDefault<string>(json, "itemID");
			startDate = SafeDeserialisation.GetValueOrDefault<string>(json, "startDate");
			endDate = SafeDeserialisation.GetValueOrDefault<string>(json, "endDate");
			repeatWeekly = SafeDeserialisation.GetValueOrDefault<bool>(json, "repeatWeekly");
			additionalData = SafeDeserialisation.GetValueOrDefault<string>(json, "additionalData");
            base.Deserialise(json);
        }
    }
}

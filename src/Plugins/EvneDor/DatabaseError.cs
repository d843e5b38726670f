/*
 * A FuzzNetError subtype that adds a utcBackOnlineAt long alongside the message, written to JSON
 * and read back under the keys utcBackOnlineAt and message.
 */
using MiniJSON;
using System.Collections.Generic;

namespace EvneDor {
    public class DownForMaintenanceError : FuzzNetError {
        public long utcBackOnlineAt;

        protected override void SerialiseMembers(Dictionary<string, object> json) {
            base.SerialiseMembers(json);

            // Set after the base call so it replaces the "EvneDor.FuzzNetError" class name that
            // the base writes.
            json["$classname"] = "EvneDor.DownForMaintenanceError";
            
            json["utcBackOnlineAt"] = utcBackOnlineAt;
            json["message"] = message;
        }

        public override void Deserialise(Dictionary<string, object> json) {
            utcBackOnlineAt = SafeDeserialisation.GetValueOrDefault<long>(json, "utcBackOnlineAt");
            message = SafeDeserialisation.GetValueOrDefault<string>(json, "message");
            base.Deserialise(json);
        }
    }
}

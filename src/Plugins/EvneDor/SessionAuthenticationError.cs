/*
 * A FuzzNetError subtype under its own class name. BasicFuzzNetter.HandleResponses checks for this
 * type to skip its warning log.
 */
using MiniJSON;
using System.Collections.Generic;

namespace EvneDor {
    public class SessionAuthenticationError : FuzzNetError {
        protected override void SerialiseMembers(Dictionary<string, object> json) {
            base.SerialiseMembers(json);

            json["$classname"] = "EvneDor.SessionAuthenticationError";
            json["message"] = message;
        }

        public override void Deserialise(Dictionary<string, object> json) {
            message = SafeDeserialisation.GetValueOrDefault<string>(json, "message");
            base.Deserialise(json);
        }
    }
}

/*
 * The base server error, carrying a message string. Subclasses call base.SerialiseMembers first
 * and then overwrite "$classname" with their own name.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

namespace EvneDor {
    public class FuzzNetError : FuzzNetResponse {
        public string message;
        
        protected override void SerialiseMembers(Dictionary<string, object> json) {
            base.SerialiseMembers(json);

            json["$classname"] = "EvneDor.FuzzNetError";
            json["message"] = message;
        }

        public override void Deserialise(Dictionary<string, object> json) {
            message = SafeDeserialisation.GetValueOrDefault<string> (json, "message");
            base.Deserialise(json);
        }
    }
}

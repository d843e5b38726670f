/*
 * A response with no fields of its own. Its JSON holds only the "$classname" entry naming
 * EvneDor.VoidResponse.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

namespace EvneDor {
    public class VoidResponse : FuzzNetResponse {

        protected override void SerialiseMembers(Dictionary<string, object> json) {
            base.SerialiseMembers(json);

            json["$classname"] = "EvneDor.VoidResponse";
        }

        public override void Deserialise(Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}

/*
 * Sets up the roots of the fuzznet payload types. FuzzNetObject supplies empty serialise and
 * deserialise steps, so every subclass can chain to the base. FuzzNetResponse is the type that
 * replies are cast to, and FuzzNetSession carries a session id and handler string.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

namespace EvneDor {
    /// <summary>
    /// An object that fuzznet works explicitly with.
    /// </summary>
    public class FuzzNetObject : FuzzNetSerialisable {

        protected override void SerialiseMembers(Dictionary<string, object> json) { }
        public override void Deserialise(Dictionary<string, object> json) { }
    }

    /// <summary>
    /// Response to a call to the fuzznet.
    /// </summary>
    public class FuzzNetResponse : FuzzNetObject {
    }

	public class FuzzNetSession : FuzzNetResponse {
        public string SessionId;
        public string SessionHandler;

		protected override void SerialiseMembers (Dictionary<string, object> json) {
			base.SerialiseMembers (json);

            // HandleResponses and EvneDorTools.ConvertObject pass this name to
            // FuzzNetObjectCreator.CreateObject to rebuild the type.
            json["$classname"] = "EvneDor.FuzzNetSession";
            json["SessionId"] = SessionId;
			json["SessionHandler"] = SessionHandler;
		}

		public override void Deserialise (Dictionary<string, object> json) {
			// Fields are read before the base call, matching the order the other subclasses use.
			SessionId = SafeDeserialisation.GetValueOrDefault<string>(json, "SessionId");
			SessionHandler = SafeDeserialisation.GetValueOrDefault<string>(json, "SessionHandler");
			base.Deserialise (json);
		}
	}
}

/*
 * Writes JSON text by hand. Serialise has the subclass fill a dictionary through SerialiseMembers,
 * then emits each entry, rendering values with ParseJSONValueElement. That method recurses into
 * arrays, nested serialisables and string-keyed dictionaries. Deserialise is the matching abstract
 * read step, which takes a parsed dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System.Text;
using System.Linq;
using System;

namespace EvneDor {
    /// <summary>
    /// A object that can be serialised to JSON >WITHOUT UNITY DEPENDENCIES< for use when you're trying to work as a normal item on a server or internal thing.
    /// </summary>
    public abstract class FuzzNetSerialisable {

        /// <summary>
        /// Base ParseJSONValueElement should work for all cases. It might be slightly more optimisable for special cases.
        /// </summary>
        protected void ParseJSONValueElement(StringBuilder output, object value) {
            if (value == null) {
                output.Append("null");

            } else if (value is string) {
                // Json.Serialize on a string yields it quoted and escaped.
                output.Append(Json.Serialize((string)value));

            } else if (value is bool) {
                output.Append(((bool)value) ? "true" : "false");

            } else if (value is float) {
                // The float is widened to double and formatted with the invariant culture, so the
                // decimal separator is always a dot. Widening means 0.1f is written with the extra
                // digits of its double value rather than as 0.1.
                output.Append(((double)(float)value).ToString(System.Globalization.CultureInfo.InvariantCulture));

            } else if (value.GetType().IsArray) {
                output.Append("[");

                Array valueAsArray = (Array)value;
                
                // Copying into object[] lets any element type be walked the same way. A
                // multi-dimensional array is enumerated flat, so a 2x2 array becomes one
                // four-element JSON list.
                object[] values = (from object item in valueAsArray
                                  select item).ToArray();

                for (int i = 0; i < values.Length; i++) {
                    if (i > 0) {
                        output.Append(",");
                    }

                    ParseJSONValueElement(output, values[i]);
                }

                output.Append("]");

            } else if (value is FuzzNetSerialisable) {
                output.Append(((FuzzNetSerialisable)value).Serialise());

            } else if (value is Dictionary<string, object>) {
                Dictionary<string, object> valueAsDictionary = (Dictionary<string, object>)value;

                output.Append("{");

                for (int i = 0; i < valueAsDictionary.Count; i++) {
                    if (i > 0) {
                        output.Append(",");
                    }

                    output.Append("\"" + valueAsDictionary.Keys.ToArray()[i] + "\" : ");
                    ParseJSONValueElement(output, valueAsDictionary.Values.ToArray()[i]);
                }

                output.Append("}");
            } else {
                // Other values, such as int, long and double, are written in the invariant culture
                // without quotes.
                output.Append(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public string Serialise() {
            Dictionary<string, object> output = new Dictionary<string, object>();
            SerialiseMembers(output);

            StringBuilder stringFile = new StringBuilder("{");

            // Both arrays come from the same unchanged dictionary, so index i pairs each key with
            // its own value.
            string[] keys = output.Keys.ToArray();
            object[] values = output.Values.ToArray();

            for (int i = 0; i < output.Count; i++) {
                // Entries are separated by a comma and CRLF. A VoidResponse serialises to
                // {"$classname": "EvneDor.VoidResponse"}.
                stringFile.Append((i > 0 ? ",\r\n" : "") + "\"" + keys[i] + "\": ");
				ParseJSONValueElement(stringFile, values[i]);
			}
			stringFile.Append("}");

            return stringFile.ToString();
        }

        /// <summary>
        /// Subclasses add their fields here after calling the base, and the last write to a key
        /// wins.
        /// </summary>
        protected abstract void SerialiseMembers(Dictionary<string, object> json);
        public abstract void Deserialise(Dictionary<string, object> json);


    }
}

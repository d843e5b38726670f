/*
 * Turns values produced by MiniJSON into typed objects. ConvertObject rebuilds a FuzzNetObject
 * from a dictionary's "$classname" entry through FuzzNetObjectCreator and then fills it with
 * Deserialise. ConvertArray applies that to each element and otherwise falls back to numeric
 * conversion of longs or a plain cast.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System.Linq;
using System;

namespace EvneDor {
	public static class EvneDorTools {
		public static object ConvertObject(object inputDictionary) {
			// Any input that is not a dictionary gives null. A dictionary with no "$classname" key
			// throws from the indexer.
			if (inputDictionary is Dictionary<string, object>) {
				object d = null;
				Dictionary<string, object> dictionary = (Dictionary<string, object>)inputDictionary;

				d = FuzzNetObjectCreator.CreateObject((string)dictionary["$classname"]);
                
				if (d != null) {
                    ((FuzzNetObject)d).Deserialise(dictionary);
                }

				return d;
			}

			return null;
		}

        public static TYPE[] ConvertArray<TYPE>(object[] array) {
			if (array == null) return null;

			TYPE[] finalArray = new TYPE[array.Length];

			for (int i = 0; i < array.Length; i++) {
				
				object converted = ConvertObject(array[i]);
				// Null here means the element was not a dictionary, or no object was created for
				// its class name.
				if (converted == null) {

					// Integers arrive as long. The int cast is unchecked by default, so 4294967297
					// becomes 1.
					if (array[i] is long) {
						if (typeof(TYPE) == typeof(int)) {
							finalArray[i] = (TYPE) (object) (int) (long)array[i];
						} else if (typeof(TYPE) == typeof(float)) {
							finalArray[i] = (TYPE) (object) (float) (long)array[i];
						} else if (typeof(TYPE) == typeof(double)) {
							finalArray[i] = (TYPE) (object) (double) (long)array[i];
						} else if (typeof(TYPE) == typeof(long)) {
							finalArray[i] = (TYPE) (object) (long)array[i];
						} else {
							throw new Exception("[FuzzNet] Casting from long to anything other than int, float, double or long is not allowed.");
						}
					} else {
                        // An element that cannot be cast, such as a string in an int array,
                        // becomes default(TYPE), here 0.
                        try { 
						    finalArray[i] = (TYPE)array[i];
                        } catch(System.InvalidCastException) {
                            finalArray[i] = default(TYPE);
                        }
                    }
				} else {
                    finalArray[i] = (TYPE) converted;
				}
			}

			return finalArray;
		}
	}
}

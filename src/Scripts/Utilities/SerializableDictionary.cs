/*
 * Lets Unity serialize a Dictionary by copying its pairs into two parallel lists, which Unity can
 * store, just before serialization, and rebuilding the dictionary from them just after
 * deserialization.
 */
using System.Collections.Generic;

using UnityEngine;

using Debug = UnityEngine.Debug;

[System.Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
	[SerializeField]
	private List<TKey> keys = new List<TKey>();
	
	[SerializeField]
	private List<TValue> values = new List<TValue>();



	public void OnBeforeSerialize()
	{
		Debug.Log(string.Format("SERIALIZE: About to serialize {0} with {1} keys.", GetHashCode(), Count));

		keys.Clear();
		values.Clear();
		foreach(var kvp in this)
		{
			keys.Add(kvp.Key);
			values.Add(kvp.Value);
		}

		Debug.Log(string.Format("SERIALIZE: Finished serializing {0} with {1} keys.", GetHashCode(), Count));
	}
	
	public void OnAfterDeserialize()
	{
		Debug.Log(string.Format("SERIALIZE: About to deserialize {0} with {1} keys.", GetHashCode(), keys.Count));

		Clear();
		
		// Keys and values pair up by index, so unequal lengths can't be rebuilt; Add also throws
		// on a duplicate key.
		if(keys.Count != values.Count)
			throw new System.Exception(string.Format("there are {0} keys and {1} values after deserialization. Make sure that both key and value types are serializable.", keys.Count, values.Count));
		
		for(int i = 0; i < keys.Count; i++)
			Add(keys[i], values[i]);

		Debug.Log(string.Format("SERIALIZE: Finished deserializing {0} with {1} keys.", GetHashCode(), keys.Count));
	}
}

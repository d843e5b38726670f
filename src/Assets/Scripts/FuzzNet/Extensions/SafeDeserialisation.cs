using System.Collections.Generic;
using UnityEngine;

//Provides several extensions which allow for safe deserialisation of a JSON response.
public static class SafeDeserialisation
{
    public static T[] SafelyToArray<T>(this List<T> self)
    {
        // A null list gives null rather than an empty array.
        if (self == null)
            return null;
        else
            return self.ToArray();
    }

    //Returns the value stored under the key, or the default if the key is missing. A stored long is
    //converted to double when a double is requested.
	public static T GetValueOrDefault<T>(this Dictionary<string, object> self, string key)
    {
        if (self.ContainsKey(key))
        {
            // Integral JSON numbers arrive boxed as long. Unboxing a long straight to double
            // throws, so it is converted first.
            if (self[key] is long && typeof(T) == typeof(double))
                return (T)(object)(double)((long)self[key]);

            // Any other type mismatch throws InvalidCastException. A missing key gives default(T)
            // instead.
            return (T)self[key];
        }
        else
        {
            return default(T);
        }

    }
}

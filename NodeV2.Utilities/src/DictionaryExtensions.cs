/*
 * Extensions for dictionaries that fetch or insert a default-constructed value, and that add an
 * entry only when its key is absent.
 */
using System.Collections.Generic;

namespace NodeV2.Utilities
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// On a miss the new instance is stored under the key, so later calls with the same key
        /// return that same object.
        /// </summary>
        public static TValue GetOrCreate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
            where TValue : new()
        {
            if (!dictionary.TryGetValue(key, out TValue value))
            {
                value = new TValue();
                dictionary[key] = value;
            }

            return value;
        }
        
        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key)) return false;

            dictionary.Add(key, value);
            return true;
        }

    }
}

using System.Collections.Generic;

namespace GameClient
{
    public static class IDictionaryExtensions
    {
        /// <summary>
        /// The value stored under the key, or defaultValue when the key is absent.
        /// </summary>
        public static TValue TryGetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;

using Turbine;

namespace GameShared
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the key value from the dictionary. If the key does not exist, a new value is 
        /// created using the default constructor TValue(), inserted into the dictionary and
        /// returned
        /// </summary>
        public static TValue FindOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                // Value types keep their default, e.g. 0 for int, and are stored as such; only a
                // null default triggers construction.
                value = default(TValue);
                if (value == null)
                    value = Activator.CreateInstance<TValue>();
                // The new value is stored, so repeated calls return the same instance.
                dictionary[key] = value;
            }
            return value;
        }

        /// <summary>
        /// Returns the key value from the dictionary. If the key does not exist, the default
        /// value of TValue is returned
        /// </summary>
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                // A miss leaves the dictionary untouched.
                return default(TValue);
            }
            return value;
        }

        /// <summary>
        /// Stringify a dictionary only accessible with an Extension method syntax
        /// </summary>
        public static string Stringify<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                // The null and empty markers carry no trailing newline, while each listed entry
                // ends with one.
                return "\tnull";
            }

            if (dictionary.Count == 0)
            {
                return "\tempty";
            }

            var sb = new StringBuilder();
            foreach (var item in dictionary)
            {
                // Example: {1: "a"} gives "\tKey[1] Value[a]\n"; a null value prints as empty
                // brackets.
                sb.Append(string.Format("\tKey[{0}] Value[{1}]\n", item.Key, item.Value));
            }

            return sb.ToString();
        }
    }
}

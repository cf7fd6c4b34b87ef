using System;
using System.Collections.Generic;
using System.Linq;

namespace Turbine.WebUtils
{
    /// <summary>
    /// Serializes to an Http style Query string.  Name Value Pairs are repeated with
    /// an '&' character rather than '?' at the beginning.
    /// </summary>
    public class QueryParameterCollection : IDictionary<string, string>
    {
        private readonly Dictionary<string, string> m_kvData;

        public QueryParameterCollection()
        {
            m_kvData = new Dictionary<string, string>();
        }

        public QueryParameterCollection(IDictionary<string, string> other)
        {
            // Copies the given pairs, so later changes to the source do not affect this
            // collection.
            m_kvData = new Dictionary<string, string>(other);
        }

        #region IDictionary<string,string> Members

        public ICollection<string> Keys
        {
            get { return m_kvData.Keys; }
        }

        public ICollection<string> Values
        {
            get { return m_kvData.Values; }
        }

        public string this[string key]
        {
            get
            {
                return m_kvData[key];
            }
            set
            {
                m_kvData[key] = value;
            }
        }

        public int Count
        {
            get { return m_kvData.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(KeyValuePair<string, string> item)
        {
            Add(item.Key, item.Value);
        }

        public void Add(string key, string value)
        {
            // Throws on a duplicate key, so each name appears once in the output; use the indexer
            // to overwrite.
            m_kvData.Add(key, value);
        }

        public void Clear()
        {
            m_kvData.Clear();
        }

        public bool Contains(KeyValuePair<string, string> item)
        {
            return m_kvData.Contains(item);
        }

        public bool ContainsKey(string key)
        {
            return m_kvData.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, string>>)m_kvData).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return m_kvData.GetEnumerator();
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            return ((ICollection<KeyValuePair<string, string>>)m_kvData).Remove(item);
        }

        public bool Remove(string key)
        {
            return m_kvData.Remove(key);
        }

        public bool TryGetValue(string key, out string value)
        {
            return m_kvData.TryGetValue(key, out value);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_kvData.GetEnumerator();
        }

        #endregion

        #region Add Methods

        /// <summary>
        /// Adds a key with no value to the result string.
        /// </summary>
        /// <param name="key">A name of any object</param>
        public void Add(string key)
        {
            // An empty value serializes as "key=", with the equals sign kept.
            Add(key, string.Empty);
        }

        public void Add(string key, DateTime value)
        {
            // UTC values get a literal Z suffix; other kinds get the local offset from "zzz", e.g.
            // "+02:00".
            if (value.Kind == DateTimeKind.Utc)
                Add(key, value.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"));
            else
                Add(key, value.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz"));        // We don't know the timezone, so we'll assume the current timezone
        }

        /// <summary>
        ///  Converts an be enumerated to a comma seperateg list
        /// </summary>
        /// <typeparam name="T">The type of the enumerable</typeparam>
        /// <param name="key">The name of the value</param>
        /// <param name="value">The enumberable.</param>
        public void Add<T>(string key, IEnumerable<T> value)
        {
            // A null or empty sequence adds nothing at all, not even the key, unlike Add(key)
            // which adds the key with an empty value.
            if (value == null || !value.Any())
                return;

            // Each element's ToString is used, so a null element throws here.
            IEnumerable<string> valueStrings = from val in value select val.ToString();
            // Elements are joined before escaping, so the commas become %2C in the query string,
            // e.g. [1,2,3] gives "1%2C2%2C3".
            string joinedValues = string.Join(",", valueStrings.ToArray());
            Add(key, joinedValues);
        }

        #endregion

        #region Output Methods

        /// <summary>
        /// Generates the Query String.  
        /// </summary>
        public string GetQueryString()
        {
            // Returns null rather than an empty string when there are no pairs, so callers must
            // null-check before appending.
            if (this.Count == 0)
                return null;

            // Both key and value are percent-escaped with Uri.EscapeDataString, so "a b"="x&y"
            // becomes "a%20b=x%26y". Pair order follows dictionary enumeration, which is not
            // guaranteed to be insertion order.
            IEnumerable<string> strings = from KeyValuePair<string, string> kv in m_kvData
                                           select string.Format( "{0}={1}", Uri.EscapeDataString( kv.Key ), Uri.EscapeDataString( kv.Value ) );
            return string.Join( "&", strings.ToArray() );
        }

        #endregion
    }
}

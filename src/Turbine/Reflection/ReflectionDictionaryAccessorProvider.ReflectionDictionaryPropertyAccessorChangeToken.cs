/*
 * Change token over a dictionary that raises collection-change events, firing only for entries
 * whose key equals the watched property name. The base token handles the collection and asks
 * IsMatch about each entry. Matching reads the entry's Key through the shared dictionary info.
 */
using System.Collections.Specialized;
namespace Turbine.Reflection
{
    /// <summary>
    ///     A <see cref="IAccessorProvider" /> implementation that uses reflection for emitting accessor implementations
    ///     for instances of <see cref="IDictionary{TKey, TValue}" />.
    /// </summary>
    public partial class ReflectionDictionaryAccessorProvider
    {
        private class ReflectionDictionaryPropertyAccessorChangeToken : ComponentModel.NotifyCollectionKeyChangedToken
        {
            public ReflectionDictionaryPropertyAccessorChangeToken(INotifyCollectionChanged collection, ReflectionDictionaryInfo dictionaryInfo, string propertyName) : base(collection)
            {
                Guard.Argument.IsNotNull(dictionaryInfo, "dictionaryInfo");

                DictionaryInfo = dictionaryInfo;
                PropertyName = propertyName;
            }

            public ReflectionDictionaryInfo DictionaryInfo
            {
                get;
                private set;
            }

            public string PropertyName
            {
                get;
                private set;
            }

            protected override bool IsMatch(object entry)
            {
                // The entry is read as `KeyValuePair<string, TValue>`. String == compares
                // ordinally and case-sensitively, so "Title" does not match "title".
                return (string)DictionaryInfo.KeyValuePairKeyPropertyInfo.GetValue(entry) == PropertyName;
            }
        }
    }
}

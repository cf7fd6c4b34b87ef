/*
 * Holds the reflection members that the dictionary property accessor and its change token need for
 * one concrete `IDictionary<string, TValue>` type. These are the value type, the Item indexer,
 * TryGetValue, a read-only flag and the Key property of `KeyValuePair<string, TValue>`. The
 * provider builds it once per concrete type and caches it, so all accessors for that type share
 * one instance.
 */
using System.Collections.Generic;
using System.Reflection;
using System;

namespace Turbine.Reflection
{
    /// <summary>
    ///     A <see cref="IAccessorProvider" /> implementation that uses reflection for emitting accessor implementations
    ///     for instances of <see cref="IDictionary{TKey, TValue}" />.
    /// </summary>
    public partial class ReflectionDictionaryAccessorProvider
    {
        private class ReflectionDictionaryInfo
        {
            /// <summary>
            /// TValue of the dictionary, reported as the static type of every key.
            /// </summary>
            public Type ValueType
            {
                get;
                private set;
            }

            public PropertyInfo ItemPropertyInfo
            {
                get;
                private set;
            }

            public MethodInfo TryGetMethodInfo
            {
                get;
                private set;
            }

            /// <summary>
            /// Set only at construction and checked by CanSetValue. The provider passes false.
            /// </summary>
            public bool IsReadOnly
            {
                get;
                private set;
            }

            /// <summary>
            /// Reads the key from each entry in a collection-change event so that change tokens can
            /// match entries by name.
            /// </summary>
            public PropertyInfo KeyValuePairKeyPropertyInfo
            {
                get;
                private set;
            }

            public ReflectionDictionaryInfo(Type valueType, PropertyInfo itemPropertyInfo, MethodInfo tryGetMethodInfo, bool isReadOnly, PropertyInfo keyValuePairKeyPropertyInfo)
            {
                // Every reference member is guarded here, so the accessors read these members
                // without checking for null.
                Turbine.Guard.Argument.IsNotNull(valueType, "valueType");
                Turbine.Guard.Argument.IsNotNull(itemPropertyInfo, "itemPropertyInfo");
                Turbine.Guard.Argument.IsNotNull(tryGetMethodInfo, "tryGetMethodInfo");
                Turbine.Guard.Argument.IsNotNull(keyValuePairKeyPropertyInfo, "keyValuePairKeyPropertyInfo");

                ValueType = valueType;
                ItemPropertyInfo = itemPropertyInfo;
                TryGetMethodInfo = tryGetMethodInfo;
                IsReadOnly = isReadOnly;
                KeyValuePairKeyPropertyInfo = keyValuePairKeyPropertyInfo;
            }
        }
    }
}

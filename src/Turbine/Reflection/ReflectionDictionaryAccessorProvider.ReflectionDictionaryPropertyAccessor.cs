/*
 * Presents one string key of a dictionary as if it were a property. Reads call TryGetValue by
 * reflection with the key. Writes go through the Item indexer. The value type comes from the
 * shared dictionary info. Change tracking prefers collection-change notifications filtered by key,
 * then INotifyPropertyChanged on the key name, and otherwise a token that never fires.
 * TargetInvocationException from either reflective call is handed to RethrowInnerException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using Turbine.ComponentModel;
using System.ComponentModel;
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
        private class ReflectionDictionaryPropertyAccessor : IPropertyAccessor
        {
            public ReflectionDictionaryPropertyAccessor(ReflectionDictionaryInfo dictionaryInfo, string propertyName)
            {
                Guard.Argument.IsNotNull(dictionaryInfo, "dictionaryInfo");
                Guard.Argument.IsNotNull(propertyName, "propertyName");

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

            /// <summary>
            /// Existence of the key is not checked. A missing key is reported by GetValue returning
            /// Value.Undefined, not by this method.
            /// </summary>
            public bool CanGetValue(object source)
            {
                return source != null;
            }

            public bool CanSetValue(object source)
            {
                return source != null && !DictionaryInfo.IsReadOnly;
            }

            public IChangeToken CreateChangeToken(object source)
            {
                // When the source raises both kinds of notification, the collection-change token
                // wins.
                if(DictionaryInfo.KeyValuePairKeyPropertyInfo != null)
                {
                    INotifyCollectionChanged notifyCollectionChanged = source as INotifyCollectionChanged;

                    if (notifyCollectionChanged != null)
                    {
                        return new ReflectionDictionaryPropertyAccessorChangeToken(notifyCollectionChanged, DictionaryInfo, PropertyName);
                    }
                }

                INotifyPropertyChanged notifyPropertyChanged = source as INotifyPropertyChanged;

                if (notifyPropertyChanged != null)
                {
                    return new NotifyPropertyChangedToken(notifyPropertyChanged, PropertyName);
                }

                return ChangeToken.Never;
            }
            
            public IEnumerable<Attribute> GetAttributes(object source)
            {
                return Enumerable.Empty<Attribute>();
            }

            public object GetValue(object source)
            {
                try
                {
                    // The second slot receives TryGetValue's out parameter, because reflection
                    // writes out values back into the argument array. For example, with key
                    // "Title" mapped to "x", arguments[1] becomes "x".
                    object[] arguments = new object[]{ PropertyName, null };

                    if ((bool)DictionaryInfo.TryGetMethodInfo.Invoke(source, arguments))
                    {
                        return arguments[1];
                    }
                }
                catch (TargetInvocationException exception)
                {
                    exception.RethrowInnerException();
                }

                // Reached when the key is absent, which keeps a missing key distinct from a stored
                // null value.
                return Value.Undefined;
            }

            public Type GetValueType(object source)
            {
                return DictionaryInfo.ValueType;
            }

            public void SetValue(object source, object value)
            {
                try
                {
                    // The key is passed as the single index argument of Item. The value must be
                    // assignable to ValueType, or reflection rejects it with an ArgumentException.
                    DictionaryInfo.ItemPropertyInfo.SetValue(source, value, new string[]{ PropertyName });
                }
                catch (TargetInvocationException exception)
                {
                    exception.RethrowInnerException();
                }
            }
        }
    }
}

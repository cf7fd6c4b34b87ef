/*
 * Wraps a source accessor provider so that property accessors for a fixed table of UI control type
 * and property pairs come back decorated, while any other accessor lookup returns null and
 * property listings pass straight through. A lookup takes the runtime type of the instance, finds
 * the table entry with the same type and property name, asks the source provider for the base
 * accessor, and wraps it through that entry's factory. The wrapper passes each written value
 * through the entry's selector before delegating to the base accessor. Its change tokens subscribe
 * to the control's UnityEvent, with one listener per token.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Turbine.ComponentModel;
using Turbine.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Turbine.Unity.UI.Bindings
{
    /// <summary>
    /// Decorates accessors for a fixed set of UI control properties: values are normalized on write
    /// and the control's change event is exposed as a change token.
    /// </summary>
    public class UnityUIAccessorProvider : IAccessorProvider
    {
        #region Static

        /// <summary>
        /// Resolved through StringLookup once, when the class is initialized; a Text's text
        /// receives it in place of null or an empty string.
        /// </summary>
        private static readonly String SingleSpace = StringLookup.Current.GetString(" ");

        /// <summary>
        /// Matching is by exact type, so subclasses of these controls are not handled.
        /// </summary>
        private static readonly IUnityPropertyAccessorFactory[] UnityProperties = new IUnityPropertyAccessorFactory[]
        {
            new UnityEventProperty<Boolean>(typeof(Toggle), "isOn", o => ((Toggle)o).onValueChanged),
            new UnityEventProperty<Int32>(typeof(Dropdown), "value", o => ((Dropdown)o).onValueChanged),
            new UnityEventProperty<Single>(typeof(Scrollbar), "value", o => ((Scrollbar)o).onValueChanged),
            new UnityEventProperty<Vector2>(typeof(ScrollRect), "normalizedPosition", o => ((ScrollRect)o).onValueChanged),
            new UnityEventProperty<Single>(typeof(Slider), "value", o => ((Slider)o).onValueChanged),

            new UnityEventProperty<String>(typeof(InputField), "text", o => ((InputField)o).onValueChanged, value => value ?? String.Empty),
            new UnityEventProperty<String>(typeof(UnityEngine.UI.Text), "text", null, value => { return value == null || (value is String && ((String)value).Length == 0) ? UnityUIAccessorProvider.SingleSpace : value; }),
        };

        /// <summary>
        /// Each entry pairs a control type and property name with an optional event accessor and a
        /// value selector. Being a struct, it is copied into every accessor created from it.
        /// </summary>
        private struct UnityEventProperty<T> : IUnityPropertyAccessorFactory
        {
            public Type Type { get; }
            public String PropertyName { get; }
            public Func<object, UnityEvent<T>> EventAccessor { get; }
            public Func<object, object> ValueSelector { get; }

            public UnityEventProperty(Type type, String propertyName, Func<object, UnityEvent<T>> eventAccessor, Func<object, object> valueSelector = null)
            {
                Guard.Argument.IsNotNull(type, "type");
                Guard.Argument.IsNotNull(propertyName, "propertyName");

                this.Type = type;
                this.PropertyName = propertyName;
                this.EventAccessor = eventAccessor;
                // With no selector given, a null write becomes default(T); for example, a null
                // written to ScrollRect.normalizedPosition becomes Vector2.zero.
                this.ValueSelector = valueSelector ?? DefaultValueSelector;
            }

            /// <summary>
            /// A null value becomes default(T), for example false for Toggle.isOn or 0 for
            /// Slider.value.
            /// </summary>
            public static object DefaultValueSelector(object value)
            {
                // Non-null values are returned as they are, without conversion to T.
                return value ?? default(T);
            }

            public IPropertyAccessor Create(IPropertyAccessor basePropertyAccessor)
            {
                return new UnityPropertyAccessor<T>(this, basePropertyAccessor);
            }
        }

        private class UnityPropertyAccessor<T> : PropertyAccessorDecorator
        {
            private UnityEventProperty<T> Owner { get; }

            public UnityPropertyAccessor(UnityEventProperty<T> owner, IPropertyAccessor basePropertyAccessor)
                : base(basePropertyAccessor)
            {
                Guard.Argument.IsNotNull(owner, "owner");
                this.Owner = owner;
            }

            public override void SetValue(object source, object value)
            {
                // Normalizing before delegating means the control never receives the raw value:
                // writing null to InputField.text stores String.Empty, and writing "" to Text.text
                // stores SingleSpace.
                base.SetValue(source, Owner.ValueSelector(value));
            }

            /// <summary>
            /// Text has no change event, so its properties report ChangeToken.Never.
            /// </summary>
            public override IChangeToken CreateChangeToken(object source)
            {
                if (Owner.EventAccessor != null)
                {
                    // Each call builds a new token bound to this source's event. The source must
                    // be of the entry's control type, because the event accessor casts it.
                    return new UnityEventChangeToken<T>(Owner.EventAccessor(source));
                }
                else
                    return ChangeToken.Never;
            }

        }

        private class UnityEventChangeToken<T> : IChangeToken
        {
            private UnityEvent<T> UnityEvent { get; }

            public UnityEventChangeToken(UnityEvent<T> unityEvent)
            {
                Guard.Argument.IsNotNull(unityEvent, "unityEvent");
                this.UnityEvent = unityEvent;
            }

            private event EventHandler<EventArgs> changed;
            /// <summary>
            /// Only one listener is attached to the UnityEvent, added with the first handler and
            /// removed when the last one leaves.
            /// </summary>
            public event EventHandler<EventArgs> Changed
            {
                add
                {
                    // Testing before adding means the UnityEvent gains the listener only on the
                    // change from no handlers to one, however many handlers follow.
                    if (changed == null)
                        UnityEvent.AddListener(OnValueChanged);
                    changed += value;
                }
                remove
                {
                    changed -= value;
                    // After the removal, null means the last handler has gone, so the single
                    // listener is detached.
                    if (changed == null)
                        UnityEvent.RemoveListener(OnValueChanged);
                }
            }

            private void OnValueChanged(T value)
            {
                // The new value from the UnityEvent is dropped; handlers get only EventArgs.Empty
                // and must read the value through the accessor.
                changed?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// Removes the shared listener if handlers remain; the handler list itself is not
            /// cleared.
            /// </summary>
            public void Dispose()
            {
                if (changed != null)
                    UnityEvent.RemoveListener(OnValueChanged);
            }
        }

        private interface IUnityPropertyAccessorFactory
        {
            Type Type { get; }
            String PropertyName { get; }
            IPropertyAccessor Create(IPropertyAccessor basePropertyAccessor);
        }

        #endregion

        public IAccessorProvider SourceProvider { get; }

        public UnityUIAccessorProvider(IAccessorProvider sourceProvider)
        {
            Guard.Argument.IsNotNull(sourceProvider, "sourceProvider");
            this.SourceProvider = sourceProvider;
        }

        /// <summary>
        /// Element access is not offered for UI controls; null is returned for every instance.
        /// </summary>
        public IElementAccessor GetElementAccessor(object instance)
        {
            return null;
        }

        public IPropertyAccessor GetPropertyAccessor(object instance, String propertyName, BindingFlags flags)
        {
            // A null instance yields a null type, which the by-type lookup turns into a null
            // accessor.
            Type instanceType = instance?.GetType();
            return GetPropertyAccessorByType(instanceType, propertyName, flags);
        }

        public IPropertyAccessor GetPropertyAccessorByType(Type instanceType, String propertyName, BindingFlags flags)
        {
            if (instanceType == null)
                return null;

            for (Int32 i = 0; i < UnityProperties.Length; ++i)
            {
                IUnityPropertyAccessorFactory unityProperty = UnityProperties[i];
                // Both checks are exact: the Type must be equal and the name comparison is
                // case-sensitive, so "IsOn" does not match Toggle's "isOn". The flags are not used
                // for matching and are only forwarded to the source provider.
                if (instanceType == unityProperty.Type && propertyName.Equals(unityProperty.PropertyName))
                {
                    // A matching entry returns null rather than falling through when the source
                    // provider has no accessor for that property.
                    IPropertyAccessor basePropertyAccessor = SourceProvider.GetPropertyAccessorByType(instanceType, propertyName, flags);
                    if (basePropertyAccessor == null)
                        return null;

                    // The factory wraps the base accessor, so reads and anything not overridden
                    // still go through the source provider's accessor.
                    return unityProperty.Create(basePropertyAccessor);
                }                
            }

            // Reached only when no entry matches the type and name; the source provider is never
            // asked for unlisted properties.
            return null;
        }

        public IEnumerable<PropertyDescription> GetProperties(object instance, BindingFlags flags)
        {
            // Listings are not filtered by the table, so properties may be listed here that
            // GetPropertyAccessor returns null for.
            return SourceProvider.GetProperties(instance, flags);
        }

        public IEnumerable<PropertyDescription> GetPropertiesByType(Type instanceType, BindingFlags flags)
        {
            return SourceProvider.GetPropertiesByType(instanceType, flags);
        }
    }
}

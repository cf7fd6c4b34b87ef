/*
 * Reads and writes one named property on its source through an IPropertyAccessor from
 * BindingSystem.Current.AccessorProvider. The accessor is built lazily on the first use of
 * PropertyAccessor and discarded whenever PropertyName or Source changes, so the next access
 * rebuilds it for the new pair. A rebuild also sets TargetType, the default binding mode and the
 * change token. The token's Changed event becomes ValueChanged, and tokens and disposable
 * accessors are disposed as soon as they are replaced.
 */
using System;
using System.Linq;
using System.Reflection;
using Turbine.ComponentModel;
using Turbine.Reflection;

namespace Turbine.Bindings
{
    public class PropertyBinding : SingleSourceDataBinding
    {
        public static readonly IBindingTarget PropertyNameProperty = PropertyBindingTarget.Register<PropertyBinding>(nameof(PropertyName));

        /// <summary>
        /// Stored so that the delegate subscribed to a token is the same one later unsubscribed.
        /// </summary>
        private EventHandler<EventArgs> propertyChangedHandler;
        private string propertyName;
        private IPropertyAccessor propertyAccessorInternal;
        private IChangeToken changeToken;

        public override Type TargetType => TargetTypeInternal;
        protected Type TargetTypeInternal { get; set; }

        public string PropertyName
        {
            get => propertyName;
            set => SetProperty(ref propertyName, value, nameof(PropertyName), InvalidatePropertyAccessor);
        }

        public IPropertyAccessor PropertyAccessor
        {
            get
            {
                if (null == PropertyAccessorInternal)
                {
                    RebuildPropertyAccessor();
                }
                return PropertyAccessorInternal;
            }
        }
        
        private IPropertyAccessor PropertyAccessorInternal
        {
            get => propertyAccessorInternal;
            set
            {
                // Assigning the current accessor again is ignored, so an accessor still in use is
                // not disposed.
                if (ReferenceEquals(propertyAccessorInternal, value))
                {
                    return;
                }
                
                var disposable = propertyAccessorInternal as IDisposable;
                disposable?.Dispose();

                propertyAccessorInternal = value;
            }
        }

        private IChangeToken ChangeToken
        {
            get => changeToken;
            set
            {
                if (ReferenceEquals(changeToken, value))
                {
                    return;
                }

                // The old token is unsubscribed and disposed before the new one is stored and
                // subscribed.
                if (changeToken != null)
                {
                    changeToken.Changed -= propertyChangedHandler;
                    changeToken.Dispose();
                }
                
                changeToken = value;
 
                if (changeToken != null)
                {
                    propertyChangedHandler = propertyChangedHandler ?? OnPropertyChanged;
                    changeToken.Changed += propertyChangedHandler;
                }
            }
        }

        private void OnPropertyChanged(object sender, EventArgs e)
        {
            RaiseValueChanged();
        }

        protected override void OnDisposed()
        {
            PropertyAccessorInternal = null;
            ChangeToken              = null;
            
            propertyChangedHandler = null;
            
            base.OnDisposed();
        }
        
        public override string ToString()
        {
            return $"PropertyBinding({PropertyName})";
        }

        public override void UpdateBindings(UpdateBindingsContext context)
        {
            if (IsDisposed)
            {
                return;
            }
            base.UpdateBindings(context);
            RaiseValueChanged();
        }

        protected void InvalidatePropertyAccessor()
        {
            PropertyAccessorInternal = null;
            InvalidateCachedValue();
        }

        protected void RebuildPropertyAccessor()
        {
            var accessorProvider = BindingSystem.Current.AccessorProvider;
            // Tries a public instance property first, then a public static one, and falls back to
            // Noop, so the accessor is never null and the PropertyAccessor reads below do not
            // trigger another rebuild.
            PropertyAccessorInternal = accessorProvider.GetPropertyAccessor(Source, PropertyName, BindingFlags.Instance | BindingFlags.Public) 
                    ?? accessorProvider.GetPropertyAccessor(Source, PropertyName, BindingFlags.Static | BindingFlags.Public) 
                    ?? Turbine.Reflection.PropertyAccessor.Noop;
            TargetTypeInternal = PropertyAccessor.GetValueType(Source);

            var defaultMode = PropertyAccessor.GetAttributes(Source)?.OfType<DefaultBindingModeAttribute>().FirstOrDefault();
            // A DefaultBindingModeAttribute on the property sets the default mode; without one the
            // mode is OneWay.
            DefaultMode        = defaultMode?.Mode ?? BindingMode.OneWay;
            
            // Change tracking is set up only when ShouldNotifyChanged holds; otherwise assigning
            // null disposes any existing token.
            ChangeToken = (ShouldNotifyChanged) ? PropertyAccessor.CreateChangeToken(Source) : null;
        }

        protected override void RegisterForSourceChanges()
        {
            // Reading PropertyAccessor may first rebuild the accessor, and that rebuild can create
            // a token, which this assignment then replaces and disposes.
            ChangeToken = PropertyAccessor.CreateChangeToken(Source);
        }

        protected override void UnregisterForSourceChanges()
        {
            ChangeToken = null;
        }

        protected override void OnSourceChanged(object oldValue, object newValue)
        {
            // The accessor depends on the source, so it is dropped before the base handler raises
            // the change and anything reads the value.
            InvalidatePropertyAccessor();
            base.OnSourceChanged(oldValue, newValue);
        }

        protected override object GetRawValue()
        {
            // A null or Undefined source gives TargetNullValue without using the accessor.
            if (Source == null || Source == BindingValue.Undefined)
            {
                return TargetNullValue;
            }
            
            return PropertyAccessor.GetValue(Source);
        }

        protected override void SetRawValue(object value)
        {
            PropertyAccessor.SetValue(Source, value);
        }
    }
}

/*
 * Combines several child bindings into one value. To read, it collects each child's GetValue into
 * an object array in collection order and passes that array to the IMultiValueConverter. To write,
 * it asks the converter to split a value back into an array, using each child's TargetType, and
 * gives element i to child i. It listens to every child's ValueChanged, and to add, remove and
 * clear notifications when the collection provides them, so any such change raises its own
 * ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Turbine.Collections;

namespace Turbine.Bindings
{
    public class MultiBinding : DataBinding
    {
        /// <summary>
        /// These registrations run when the type is initialized and go through
        /// BindingSystem.Current.AccessorProvider, so a binding system must exist before
        /// MultiBinding is first used.
        /// </summary>
        public static readonly IBindingTarget ConverterProperty = PropertyBindingTarget.Register<MultiBinding>(nameof(Converter));
        public static readonly IBindingTarget BindingsProperty  = PropertyBindingTarget.Register<MultiBinding>(nameof(Bindings));
        
        public override Type TargetType => typeof(object);

        public IMultiValueConverter Converter
        {
            get => converter;
            set
            {
                // Only a real change drops the cached value and notifies; assigning the same
                // converter again does nothing.
                if (SetProperty(ref converter, value, nameof(Converter)))
                {
                    InvalidateCachedValue();
                    RaiseValueChanged();
                }
            }
        }

        public ICollection<BindingBase> Bindings
        {
            get => bindings;
            // The change callback moves the subscriptions from the old collection to the new one.
            set => SetProperty(ref bindings, value, nameof(Bindings), OnBindingsChanged);
        }

        private IMultiValueConverter converter;
        private ICollection<BindingBase> bindings;

        /// <summary>
        /// Detaches from every child and from the old collection's notifications, attaches to the
        /// new collection, then raises ValueChanged. Either side may be null, and Dispose sets the
        /// new side to null. A child present in both collections is removed and then added, so it
        /// keeps a single subscription.
        /// </summary>
        private void OnBindingsChanged(ICollection<BindingBase> oldValue, ICollection<BindingBase> newValue)
        {
            if (oldValue != null)
            {
                foreach (BindingBase binding in oldValue)
                {
                    binding.ValueChanged -= OnSourceBindingValueChangedHandler;
                }
            }
            
            var oldNotifyCollectionChanged = oldValue as INotifyCollectionChanged;
            if (oldNotifyCollectionChanged != null)
            {
                oldNotifyCollectionChanged.CollectionChanged -= onSourceCollectionChangedHandler;
            }
            
            var oldCollectionClearing = oldValue as INotifyCollectionClearing;
            if (oldCollectionClearing != null)
            {
                oldCollectionClearing.CollectionClearing -= onSourceCollectionClearingHandler;
            }
            
            if (newValue != null)
            {
                foreach (BindingBase binding in newValue)
                {
                    binding.ValueChanged += OnSourceBindingValueChangedHandler;
                }
            }
            
            var newNotifyCollectionChanged = newValue as INotifyCollectionChanged;
            if (newNotifyCollectionChanged != null)
            {
                newNotifyCollectionChanged.CollectionChanged += OnSourceCollectionChangedHandler;
            }
            
            var newCollectionClearing = newValue as INotifyCollectionClearing;
            if (newCollectionClearing != null)
            {
                newCollectionClearing.CollectionClearing += OnSourceCollectionClearingHandler;
            }
            
            RaiseValueChanged();
        }

        /// <summary>
        /// Keeps subscriptions in step with added and removed items and raises ValueChanged,
        /// since the combined value changes with the set of children.
        /// </summary>
        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                // OfType skips items that are not bindings instead of failing on a cast.
                foreach (BindingBase binding in e.OldItems.OfType<BindingBase>())
                {
                    binding.ValueChanged -= OnSourceBindingValueChangedHandler;
                }
            }
            
            if (e.NewItems != null)
            {
                foreach (BindingBase binding in e.NewItems.OfType<BindingBase>())
                {
                    binding.ValueChanged += OnSourceBindingValueChangedHandler;
                }
            }
            
            RaiseValueChanged();
        }

        /// <summary>
        /// A clear may be reported without the removed items, so the children are detached here
        /// while Bindings still holds them.
        /// </summary>
        private void OnSourceCollectionClearing(object sender, EventArgs e)
        {
            foreach (BindingBase binding in Bindings)
            {
                binding.ValueChanged -= OnSourceBindingValueChangedHandler;
            }
        }

        private void OnSourceBindingValueChanged(object sender, EventArgs e)
        {
            RaiseValueChanged();
        }
        
        /// <summary>
        /// Each handler delegate is created once and stored in a field, so the instance added with
        /// += is the same one later removed with -=.
        /// </summary>
        private NotifyCollectionChangedEventHandler OnSourceCollectionChangedHandler => onSourceCollectionChangedHandler ?? (onSourceCollectionChangedHandler = OnSourceCollectionChanged);
        private EventHandler<EventArgs>             OnSourceCollectionClearingHandler => onSourceCollectionClearingHandler ?? (onSourceCollectionClearingHandler = OnSourceCollectionClearing);
        private EventHandler<EventArgs>             OnSourceBindingValueChangedHandler => onSourceBindingValueChangedHandler ?? (onSourceBindingValueChangedHandler = OnSourceBindingValueChanged);
        
        private NotifyCollectionChangedEventHandler onSourceCollectionChangedHandler;
        private EventHandler<EventArgs> onSourceCollectionClearingHandler;
        private EventHandler<EventArgs> onSourceBindingValueChangedHandler;

        /// <summary>
        /// Disposes every child first, then clears Bindings, which detaches all handlers through
        /// OnBindingsChanged and raises ValueChanged, and only then runs the base cleanup.
        /// </summary>
        protected override void OnDisposed()
        {
            foreach (BindingBase binding in Bindings)
            {
                binding.Dispose();
            }
            Bindings = null;
            base.OnDisposed();
        }

        /// <summary>
        /// Updates itself before its children, and gives every child the same context, in
        /// collection order.
        /// </summary>
        public override void UpdateBindings(UpdateBindingsContext context)
        {
            if (IsDisposed)
            {
                return;
            }
            base.UpdateBindings(context);
            foreach (BindingBase binding in Bindings)
            {
                binding.UpdateBindings(context);
            }
        }

        protected override object ConvertValue(object value)
        {
            object[] values = value as object[];
            // Children yielding 1 and "a" give the array { 1, "a" }; with no converter, or a
            // converter that returns null, that raw array becomes the value.
            return Converter?.Convert(values, TargetType, ConverterParameter, ConverterCulture ?? BindingSystem.Current.DefaultConverterCultureInfoProvider()) ?? value;
        }

        protected override object ConvertValueBack(object value)
        {
            // For children of types int and string, ConvertBack receives the target types { int,
            // string }; a null result leaves the value unchanged.
            return Converter?.ConvertBack(value, Bindings.Select(b => b.TargetType).ToArray(), ConverterParameter, ConverterCulture ?? BindingSystem.Current.DefaultConverterCultureInfoProvider()) ?? value;
        }

        protected override object GetRawValue()
        {
            return Bindings.Select(b => b.GetValue()).ToArray();
        }

        protected override void SetRawValue(object value)
        {
            object[] values = value as object[];
            int i = 0;
            foreach (BindingBase binding in Bindings)
            {
                // Element i goes to child i, so with three children and a two-element array the
                // third child gets null, and extra array elements are ignored.
                object element = (i < values.Length) ? values[i] : null;
                i++;
                binding.SetValue(element, false);
            }
        }
    }
}

/*
 * Serves as the base of every binding: it turns a raw value into a final value and caches it, and
 * it raises ValueChanged when that value changes. GetValue serves the cache and otherwise runs
 * GetUncachedValue, which calls the subclass's GetRawValue and then ConvertValue, and substitutes
 * FallbackValue for Undefined results or thrown exceptions. SetValue runs the reverse path through
 * ConvertValueBack and SetRawValue, and a DoNothing result skips the write. The binding's own
 * properties can in turn be bound via the registered IBindingTarget fields, whose bindings live in
 * a BindingsCollection owned by this instance.
 */
using System;
using System.Diagnostics;
using Turbine.ComponentModel;

namespace Turbine.Bindings
{
    public abstract class BindingBase : DisposableNotificationObject, IBindable, INotifyValueChanged
    {
        /// <summary>
        /// These registered targets are the keys passed to SetBinding/GetBinding when another
        /// binding should drive one of this binding's own properties.
        /// </summary>
        public static readonly IBindingTarget DelayToSourceProperty = PropertyBindingTarget.Register<BindingBase>("DelayToSource");
        public static readonly IBindingTarget DelayFromSourceProperty = PropertyBindingTarget.Register<BindingBase>("DelayFromSource");
        public static readonly IBindingTarget FallbackValueProperty = PropertyBindingTarget.Register<BindingBase>("FallbackValue");
        public static readonly IBindingTarget StringFormatProperty = PropertyBindingTarget.Register<BindingBase>("StringFormat");
        public static readonly IBindingTarget TargetNullValueProperty = PropertyBindingTarget.Register<BindingBase>("TargetNullValue");
        public static readonly IBindingTarget DebugFlagsProperty = PropertyBindingTarget.Register<BindingBase>("DebugFlags");

        /// <summary>
        /// Subclasses report the type of value they produce; ElementBinding, for example, returns
        /// the element type its accessor resolved.
        /// </summary>
        public abstract Type TargetType { get; }

        #region DelayToSource

        private TimeSpan delayToSource;

        public TimeSpan DelayToSource
        {
            get { return delayToSource; }
            set { SetProperty(ref delayToSource, value, "DelayToSource"); }
        }

        #endregion

        #region DelayFromSource

        private TimeSpan delayFromSource;

        public TimeSpan DelayFromSource
        {
            get { return delayFromSource; }
            set { SetProperty(ref delayFromSource, value, "DelayFromSource"); }
        }

        #endregion

        #region FallbackValue

        /// <summary>
        /// Starts as Undefined; GetUncachedValue returns it whenever the computed value is
        /// Undefined or evaluation throws.
        /// </summary>
        private object fallbackValue = BindingValue.Undefined;

        public object FallbackValue
        {
            get { return fallbackValue; }
            set
            {
                // A changed fallback can change the visible value, so the value is re-evaluated;
                // listeners are notified only if the result differs from the cache.
                if (SetProperty(ref fallbackValue, value, "FallbackValue"))
                    RaiseValueChanged();
            }
        }

        #endregion

        #region StringFormat

        private string stringFormat;

        public string StringFormat
        {
            get { return stringFormat; }
            set { SetProperty(ref stringFormat, value, "StringFormat"); }
        }

        #endregion

        #region TargetNullValue

        /// <summary>
        /// Starts as Undefined; BindingsCollection substitutes it when the value sent to a target
        /// is null, and ElementBinding returns it when its source is null or Undefined.
        /// </summary>
        private object targetNullValue = BindingValue.Undefined;

        public object TargetNullValue
        {
            get { return targetNullValue; }
            set
            {
                if (SetProperty(ref targetNullValue, value, "TargetNullValue"))
                    RaiseValueChanged();
            }
        }

        #endregion

        #region DebugFlags

        private BindingDebugFlags debugFlags;

        /// <summary>
        /// Gets or sets debug flags for this bindings.
        /// </summary>
        public BindingDebugFlags DebugFlags
        {
            get { return debugFlags; }
            set { SetProperty(ref debugFlags, value, "DebugFlags"); }
        }

        #endregion

        #region CachedValue, IsCacheValid

        /// <summary>
        /// Gets the cached value for this binding.
        /// </summary>
        protected object CachedValue { get; private set; } = BindingValue.Undefined;

        /// <summary>
        /// False until the first GetValue or RaiseValueChanged. InvalidateCachedValue clears only
        /// this flag and keeps CachedValue, so RaiseValueChanged can still compare a new value
        /// against the old one.
        /// </summary>
        private bool IsCacheValid { get; set; }

        #endregion

        #region Exception

        private Exception exception;

        /// <summary>
        /// Holds the exception from the most recent failed evaluation; every evaluation resets it
        /// to null before it starts.
        /// </summary>
        public Exception Exception
        {
            get { return exception; }
            private set { SetProperty(ref exception, value, "Exception"); }
        }

        #endregion

        protected BindingBase()
        {
            // The collection is created here and set to null on disposal, so GetBinding and
            // SetBinding must not be called after the binding is disposed.
            bindings = new BindingsCollection(this);
        }

        protected override void OnDisposed()
        {
            CachedValue = Value.Undefined;

            if (bindings != null)
            {
                // Disposing the collection disposes every binding attached to this binding's own
                // properties.
                bindings.Dispose();
                bindings = null;
            }

            base.OnDisposed();
        }

        protected void CacheValue(object value)
        {
            CachedValue = value;
            IsCacheValid = true;
        }

        protected void InvalidateCachedValue()
        {
            IsCacheValid = false;
        }

        /// <summary>
        /// A fallback result is cached just like a real value, so it is returned until something
        /// invalidates the cache or raises a change.
        /// </summary>
        public object GetValue()
        {
            if (IsCacheValid)
                return CachedValue;

            CacheValue(GetUncachedValue());
            return CachedValue;
        }

        /// <summary>
        /// The order is raw value, then conversion, then the Undefined check. A converter that
        /// returns Undefined therefore also yields FallbackValue, and a FallbackValue left at
        /// Undefined passes Undefined through.
        /// </summary>
        protected object GetUncachedValue()
        {
            try
            {
                Exception = null;

                var value = GetRawValue();

                value = ConvertValue(value);

                if (value == BindingValue.Undefined)
                    return FallbackValue;

                return value;
            }
            catch (Exception ex)
            {
                Exception = ex;
                // The exception is reported and swallowed; callers always get a value back, never
                // the exception.
                BindingSystem.Current?.Debugger?.OnValueException(this, ex);
                return FallbackValue;
            }
        }

        protected abstract object GetRawValue();

        /// <summary>
        /// Subclasses override this hook to apply converters to the raw value; the default passes
        /// it through unchanged.
        /// </summary>
        protected virtual object ConvertValue(object value)
        {
            return value;
        }

        /// <summary>
        /// Write failures are reported to the debugger and swallowed, so a caller cannot tell from
        /// this method whether the write succeeded.
        /// </summary>
        public void SetValue(object value, bool skipDelay = false)
        {
            try
            {
                var convertedValue = ConvertValueBack(value);
                // ConvertValueBack can return DoNothing to cancel a write entirely, which differs
                // from writing null.
                if (convertedValue != BindingValue.DoNothing)
                    SetRawValue(convertedValue);
            }
            catch (Exception ex)
            {
                BindingSystem.Current?.Debugger?.OnSetValueException(this, value, ex);
            }
        }

        /// <summary>
        /// Subclasses that accept writes override this; without an override every SetValue is a
        /// no-op.
        /// </summary>
        protected virtual void SetRawValue(object value)
        {
            // By default, we are read-only.
        }

        protected virtual object ConvertValueBack(object value)
        {
            return value;
        }

        #region ValueChanged

        public event EventHandler<EventArgs> ValueChanged;

        protected virtual void OnValueChanged(EventArgs args)
        {
            var handler = ValueChanged;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// The new value is compared with CachedValue using Object.Equals, even when the cache has
        /// been invalidated. For example, if 5 is cached and the source still yields 5, no event is
        /// raised and the cache keeps its old validity flag.
        /// </summary>
        protected void RaiseValueChanged(bool skipDelay = false)
        {
            var oldValue = CachedValue;

            var newValue = GetUncachedValue();
            if (Object.Equals(oldValue, newValue))
                return;

            RaiseValueChanged(oldValue, newValue, skipDelay);
        }

        protected void RaiseValueChanged(object oldTransformedValue, object newTransformedValue, bool skipDelay = false)
        {
            // The cache is updated before handlers run, so a handler that calls GetValue receives
            // the new value without re-evaluating.
            CacheValue(newTransformedValue);

            var bindingSystem = BindingSystem.Current;
            bindingSystem?.Debugger?.OnValueChanged(this, oldTransformedValue, newTransformedValue);

            OnValueChanged(EventArgs.Empty);
        }

        #endregion

        #region Bindings

        private BindingsCollection bindings;

        public BindingBase GetBinding(IBindingTarget target)
        {
            return bindings.GetBinding(target);
        }

        public void SetBinding(IBindingTarget target, BindingBase binding)
        {
            bindings.SetBinding(target, binding);
        }

        /// <inheritdoc />
        public virtual void UpdateBindings(UpdateBindingsContext context)
        {
            if (IsDisposed)
                return;

            // This binding stays on the context's stack while the bindings on its own properties
            // update, and is popped afterward.
            context.BindingsStack.Push(this);
            bindings.UpdateBindings(context);
            context.BindingsStack.Pop();
        }

        #endregion
    }
}

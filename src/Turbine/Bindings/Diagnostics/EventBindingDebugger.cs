/*
 * Turns the debugger callbacks into events. Each public OnX method packs its arguments into the
 * matching event args and passes them to a protected virtual OnX overload, which raises the event.
 * A subclass can override that overload to filter or log before raising, or instead of raising. An
 * event with no subscribers does nothing, but its args are still built first, so a null binding,
 * exception or target throws from their constructors. Bindings reach this class through
 * BindingSystem.Current.Debugger, for example when a source or value changes.
 */
using System;

namespace Turbine.Bindings.Diagnostics
{
    public class EventBindingDebugger : IBindingDebugger
    {
        public event EventHandler<BindingTargetExceptionEventArgs> SetTargetException;

        protected virtual void OnSetTargetException(BindingTargetExceptionEventArgs args)
        {
            SetTargetException?.Invoke(this, args);
        }

        public event EventHandler<BindingSetValueExceptionEventArgs> SetValueException;

        protected virtual void OnSetValueException(BindingSetValueExceptionEventArgs args)
        {
            SetValueException?.Invoke(this, args);
        }

        public event EventHandler<BindingValueChangedEventArgs> SourceChanged;

        protected virtual void OnSourceChanged(BindingValueChangedEventArgs args)
        {
            SourceChanged?.Invoke(this, args);
        }
        
        public event EventHandler<BindingValueChangedEventArgs> ValueChanged;

        protected virtual void OnValueChanged(BindingValueChangedEventArgs args)
        {
            ValueChanged?.Invoke(this, args);
        }

        public event EventHandler<BindingExceptionEventArgs> ValueException;

        protected virtual void OnValueException(BindingExceptionEventArgs args)
        {
            ValueException?.Invoke(this, args);
        }

        public void OnSetTargetException(BindingBase binding, IBindingTarget bindingTarget, object value, bool isFallback, Exception exception)
        {
            OnSetTargetException(new BindingTargetExceptionEventArgs(binding, bindingTarget, value, isFallback, exception));
        }

        public void OnSetValueException(BindingBase binding, object value, Exception exception)
        {
            OnSetValueException(new BindingSetValueExceptionEventArgs(binding, value, exception));
        }

        /// <summary>
        /// The old and new source go into OldValue and NewValue of the same args type used for
        /// value changes, so SourceChanged and ValueChanged handlers read them the same way.
        /// </summary>
        public void OnSourceChanged(BindingBase binding, object oldSource, object newSource)
        {
            OnSourceChanged(new BindingValueChangedEventArgs(binding, oldSource, newSource));
        }

        public void OnValueChanged(BindingBase binding, object oldValue, object newValue)
        {
            OnValueChanged(new BindingValueChangedEventArgs(binding, oldValue, newValue));
        }

        public void OnValueException(BindingBase binding, Exception exception)
        {
            OnValueException(new BindingExceptionEventArgs(binding, exception));
        }
    }
}

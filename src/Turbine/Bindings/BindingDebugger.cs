/*
 * Implements every IBindingDebugger hook as a no-op. A subclass can override only the
 * notifications it needs, such as value changes and evaluation or write failures that BindingBase
 * and BindingsCollection report.
 */
using System;

namespace Turbine.Bindings
{
    public class BindingDebugger : IBindingDebugger
    {
        public virtual void OnValueChanged(BindingBase binding, object oldValue, object newValue)
        {
        }

        public virtual void OnValueException(BindingBase binding, Exception exception)
        {
        }

        public virtual void OnSetValueException(BindingBase binding, object value, Exception exception)
        {
        }

        public virtual void OnSourceChanged(BindingBase binding, object oldSource, object newSource)
        {
        }

        /// <summary>
        /// isFallback is true when the failed write was itself the FallbackValue, written after a
        /// first attempt had failed.
        /// </summary>
        public virtual void OnSetTargetException(BindingBase binding, IBindingTarget bindingTarget, object value, bool isFallback, Exception exception)
        {
        }
    }
}

using System;

namespace Turbine.Bindings
{
    /// <summary>
    /// Represents an interface used to described a debugger of binding activity.
    /// </summary>
    public interface IBindingDebugger
    {
        /// <summary>
        /// Called when the value changed.
        /// </summary>
        /// <param name="binding">Source binding.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        void OnValueChanged(BindingBase binding, object oldValue, object newValue);

        /// <summary>
        /// Called when an exception occured while trying to get the value.
        /// </summary>
        /// <param name="binding">Source binding.</param>
        /// <param name="exception">The exception.</param>
        void OnValueException(BindingBase binding, Exception exception);

        /// <summary>
        /// Called when an exception occured while trying to set the value.
        /// </summary>
        /// <param name="binding">Source binding.</param>
        /// <param name="value">The value.</param>
        /// <param name="exception">The exception.</param>
        void OnSetValueException(BindingBase binding, object value, Exception exception);

        /// <summary>
        /// Called when the source changed.
        /// </summary>
        /// <param name="binding">Source binding.</param>
        /// <param name="oldSource">The old source.</param>
        /// <param name="newSource">The new source.</param>
        void OnSourceChanged(BindingBase binding, object oldSource, object newSource);

        /// <summary>
        /// Called when an exception occured while trying to set the value to a target.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <param name="bindingTarget">The binding target.</param>
        /// <param name="value">The value.</param>
        /// <param name="isFallback">Is fallback target?</param>
        /// <param name="exception">The exception.</param>
        void OnSetTargetException(BindingBase binding, IBindingTarget bindingTarget, object value, bool isFallback, Exception exception);
    }
}

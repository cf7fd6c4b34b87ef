/*
 * Holds a binding's old and new value; EventBindingDebugger also uses it for source changes, with
 * the old and new source in OldValue and NewValue.
 */
namespace Turbine.Bindings.Diagnostics
{
    public class BindingValueChangedEventArgs : BindingEventArgs
    {
        public object OldValue { get; }
        public object NewValue { get; }

        public BindingValueChangedEventArgs(BindingBase binding, object oldValue, object newValue) : base(binding)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}

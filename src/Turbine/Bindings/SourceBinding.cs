/*
 * Base for bindings that supply a source object rather than read one; their raw value is
 * Undefined.
 */
using System;

namespace Turbine.Bindings
{
    public abstract class SourceBinding : BindingBase
    {
        public override Type TargetType => typeof(object);
        
        protected override object GetRawValue()
        {
            return BindingValue.Undefined;
        }

        protected void RaiseValueChanged(bool skipDelay = false)
        {
            // The debugger receives null as the old value and CachedValue as the new one.
            BindingSystem.Current?.Debugger?.OnValueChanged(this, null, CachedValue);
            OnValueChanged(EventArgs.Empty);
        }
    }
}

/*
 * Stores one object as the binding's value, which GetRawValue returns as-is; TargetType reports
 * object whatever Value holds.
 */
using System;

namespace Turbine.Bindings.Diagnostics
{
    public class FixedValueBinding : BindingBase
    {
        private object value;

        public object Value
        {
            get => value;
            set
            {
                // ValueChanged is raised even when the value did not change.
                SetProperty(ref this.value, value, nameof(Value));
                RaiseValueChanged();
            }
        }

        public override Type TargetType => typeof(object);
        
        protected override object GetRawValue()
        {
            return Value;
        }

        protected override void SetRawValue(object value)
        {
            // Going through the property setter means a write from the binding also raises
            // ValueChanged, just like a direct assignment to Value.
            Value = value;
        }
    }
}

/*
 * Binds to one source through delegates supplied by the caller instead of a named property:
 * ValueGetter reads from the source and ValueSetter writes to it.
 */
using System;
using Turbine.Collections;

namespace Turbine.Bindings.Diagnostics
{
    public class FixedSingleSourceValueBinding : SingleSourceDataBinding
    {
        private Func<object, object> valueGetter;
        private Action<object, object> valueSetter;

        public Func<object, object> ValueGetter
        {
            get => valueGetter;
            set
            {
                SetProperty(ref valueGetter, value, nameof(ValueGetter));
                // Raised even when the same delegate is assigned again, because the result of
                // SetProperty is not checked.
                RaiseValueChanged();
            }
        }
        
        public Action<object, object> ValueSetter
        {
            get => valueSetter;
            set
            {
                SetProperty(ref valueSetter, value, nameof(ValueSetter));
                RaiseValueChanged();
            }
        }

        public override Type TargetType => typeof(object);
        
        protected override object GetRawValue()
        {
            if (Source == null || Source == BindingValue.Undefined)
            {
                return TargetNullValue;
            }
            
            var value = ValueGetter?.Invoke(Source);
            // A missing getter and a getter that returns null both give Undefined, so later code
            // cannot tell the two apart.
            return value ?? BindingValue.Undefined;
        }

        protected override void SetRawValue(object value)
        {
            // A null or Undefined source is skipped, as in the getter.
            if (Source != null && Source != BindingValue.Undefined)
            {
                // Without a setter the write is silently dropped.
                ValueSetter?.Invoke(Source, value);
            }
        }
    }
}

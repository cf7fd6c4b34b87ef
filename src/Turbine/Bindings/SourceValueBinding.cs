/*
 * Passes Source through unchanged as the value; TargetType is the source's runtime type, or null
 * when there is no source.
 */
using System;

namespace Turbine.Bindings
{
    public class SourceValueBinding : SingleSourceDataBinding
    {
        public override Type TargetType => Source?.GetType();
        
        protected override object GetRawValue()
        {
            return Source;
        }

        protected override void OnSourceChanged(object oldValue, object newValue)
        {
            base.OnSourceChanged(oldValue, newValue);
            // Raised here regardless of ShouldNotifyChanged.
            RaiseValueChanged();
        }
    }
}

/*
 * Base for bindings that take their value from one Source object and pass it through an optional
 * IValueConverter. A Source change is reported to the debugger and, when ShouldNotifyChanged
 * holds, drops the cached value and raises ValueChanged; subclasses override OnSourceChanged to
 * reset their own source-dependent state. Conversion in both directions uses ConverterCulture, or
 * the default culture from BindingSystem.Current when it is unset.
 */
namespace Turbine.Bindings
{
    public abstract class SingleSourceDataBinding : DataBinding
    {
        public static readonly IBindingTarget ConverterProperty = PropertyBindingTarget.Register<SingleSourceDataBinding>(nameof(Converter));
        public static readonly IBindingTarget SourceProperty    = PropertyBindingTarget.Register<SingleSourceDataBinding>(nameof(Source));

        public IValueConverter Converter
        {
            get => converter;
            set
            {
                // With notification off, a new converter is stored but the cached value is kept.
                if (SetProperty(ref converter, value, nameof(Converter)) && ShouldNotifyChanged)
                {
                    InvalidateCachedValue();
                    RaiseValueChanged();
                }
            }
        }
        
        public object Source
        {
            get => source;
            set => SetProperty(ref source, value, nameof(Source), OnSourceChanged);
        }

        private IValueConverter converter;
        private object source;

        protected virtual void OnSourceChanged(object oldValue, object newValue)
        {
            // The debugger hears of every source change, even when notification is off.
            BindingSystem.Current?.Debugger?.OnSourceChanged(this, oldValue, newValue);

            if (ShouldNotifyChanged)
            {
                InvalidateCachedValue();
                RaiseValueChanged();
            }
        }
        
        protected override object ConvertValue(object value)
        {
            IValueConverter converter = Converter;
            if (converter != null)
            {
                value = converter.Convert(value, TargetType, ConverterParameter, ConverterCulture ?? BindingSystem.Current.DefaultConverterCultureInfoProvider());
            }
            return value;
        }

        protected override object ConvertValueBack(object value)
        {
            IValueConverter converter = Converter;
            if (converter != null)
            {
                value = converter.ConvertBack(value, TargetType, ConverterParameter, ConverterCulture ?? BindingSystem.Current.DefaultConverterCultureInfoProvider());
            }
            return value;
        }
    }
}

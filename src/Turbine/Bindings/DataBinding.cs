/*
 * Adds converter culture, converter parameter and binding mode to a binding. EffectiveMode is Mode
 * unless Mode is Default, in which case DefaultMode applies (OneWay unless a subclass changes it).
 * When the effective mode crosses between notifying (OneWay/TwoWay) and non-notifying modes, the
 * source-change hooks are registered or unregistered, and an "EffectiveMode" property change lets
 * BindingsCollection rewire the target.
 */
using System.Globalization;

namespace Turbine.Bindings
{
    public abstract class DataBinding : BindingBase
    {
        public static readonly IBindingTarget ConverterCultureProperty = PropertyBindingTarget.Register<DataBinding>("ConverterCulture");
        public static readonly IBindingTarget ConverterParameterProperty = PropertyBindingTarget.Register<DataBinding>("ConverterParameter");
        public static readonly IBindingTarget BindingModeProperty = PropertyBindingTarget.Register<DataBinding>("Mode");

        #region ConverterCulture

        private CultureInfo converterCulture;

        public CultureInfo ConverterCulture
        {
            get { return converterCulture; }
            set
            {
                // Converted values can depend on the culture, so a change invalidates the cache
                // and re-evaluates.
                if (SetProperty(ref converterCulture, value, "ConverterCulture"))
                {
                    InvalidateCachedValue();
                    RaiseValueChanged();
                }
            }
        }

        #endregion

        #region ConverterParameter

        private object converterParameter;

        public object ConverterParameter
        {
            get { return converterParameter; }
            set { SetProperty(ref converterParameter, value, "ConverterParameter"); }
        }

        #endregion

        #region Mode

        private BindingMode mode;

        public BindingMode Mode
        {
            get { return mode; }
            set
            {
                // The effective mode is read before and after the assignment. Changing Mode from
                // Default to OneWay while DefaultMode is OneWay changes Mode but not
                // EffectiveMode, so no rewiring happens.
                BindingMode oldValue = EffectiveMode;
                if (SetProperty(ref mode, value, "Mode", OnModeChanged))
                {
                    BindingMode newValue = EffectiveMode;
                    if (oldValue != newValue)
                    {
                        OnEffectiveModeChanged(oldValue, newValue);

                        RaisePropertyChanged("EffectiveMode");
                    }
                }
            }
        }

        protected virtual void OnModeChanged(BindingMode oldValue, BindingMode newValue)
        {
        }

        /// <summary>
        /// Only crossing the notification boundary matters. For example, OneTime to TwoWay
        /// registers for changes and refreshes, and TwoWay to OneTime unregisters; TwoWay to OneWay
        /// does nothing here.
        /// </summary>
        protected virtual void OnEffectiveModeChanged(BindingMode oldValue, BindingMode newValue)
        {
            bool oldRequiresNotification = RequiresSourceChangeNotifications(oldValue);
            bool newRequiresNotification = RequiresSourceChangeNotifications(newValue);

            if (!oldRequiresNotification && newRequiresNotification)
            {
                RegisterForSourceChanges();

                // Changes that happened while the binding was not listening are picked up by
                // forcing a fresh evaluation.
                InvalidateCachedValue();
                RaiseValueChanged();
            }
            else
            if (oldRequiresNotification && !newRequiresNotification)
                UnregisterForSourceChanges();
        }

        protected virtual void RegisterForSourceChanges()
        {
        }

        protected virtual void UnregisterForSourceChanges()
        {
        }

        public virtual BindingMode EffectiveMode
        {
            get
            {
                if (Mode != BindingMode.Default)
                    return Mode;

                return DefaultMode;
            }
        }

        protected bool ShouldNotifyChanged
        {
            get { return RequiresSourceChangeNotifications(EffectiveMode); }
        }

        /// <summary>
        /// OneWay and TwoWay are the only modes that need the source to report changes.
        /// </summary>
        protected bool RequiresSourceChangeNotifications(BindingMode mode)
        {
            return (mode == BindingMode.OneWay) || (mode == BindingMode.TwoWay);
        }

        /// <summary>
        /// Assigning DefaultMode directly does not pass through the Mode setter, so it raises no
        /// EffectiveMode change and registers nothing.
        /// </summary>
        protected BindingMode DefaultMode { get; set; } = BindingMode.OneWay;

        #endregion
    }
}

using System;
using System.ComponentModel;

namespace Turbine.Bindings.Converters
{
    /// <summary>
    /// A converter that forces a pre-defined result when converting.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ForceValueConverter : ValueConverter
    {
        /// <summary>
        /// Gets or sets the value for the Convert method.
        /// </summary>
        public object ConvertValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value for the ConvertBack method.
        /// </summary>
        public object ConvertBackValue
        {
            get;
            set;
        }


        /// <summary>
        /// Initializes a new instance of the ForceValueConverter class.
        /// </summary>
        public ForceValueConverter()
        {
            // Only ConvertValue gets DoNothing here; ConvertBackValue keeps its default of null.
            this.ConvertValue = BindingValue.DoNothing;
        }

        /// <summary>
        /// Initializes a new instance of the ForceValueConverter class.
        /// </summary>
        public ForceValueConverter(object value)
        {
            this.ConvertValue = value;
            this.ConvertBackValue = value;
        }

        /// <summary>
        /// Initializes a new instance of the ForceValueConverter class.
        /// </summary>
        public ForceValueConverter(object convertValue, object convertBackValue)
        {
            this.ConvertValue = convertValue;
            this.ConvertBackValue = convertBackValue;
        }


        /// <summary>
        /// Converts a value into another.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture informations.</param>
        /// <returns>The converted value.</returns>
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // DoNothing is compared by reference, and it is the only input that bypasses the
            // forced value and goes to the base converter.
            if (value != BindingValue.DoNothing)
                return this.ConvertValue;

            // This line is reached only when the input is DoNothing.
            return base.Convert(value, targetType, parameter, culture);
        }

        /// <summary>
        /// Converts back a value back into another.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture informations.</param>
        /// <returns>The converted back value.</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This mirrors Convert: any input other than DoNothing returns ConvertBackValue, even
            // when that value is null.
            if (value != BindingValue.DoNothing)
                return this.ConvertBackValue;

            return base.ConvertBack(value, targetType, parameter, culture);
        }
    }
}

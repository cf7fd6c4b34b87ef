using System;
using System.Globalization;

namespace Turbine.Bindings
{
    /// <summary>
    /// Represents an object that can convert a value into another.
    /// </summary>
    public interface IValueConverter
    {
        /// <summary>
        /// Converts a value into another.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture informations.</param>
        /// <returns>The converted value.</returns>
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        /// <summary>
        /// Converts back a value back into another.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture informations.</param>
        /// <returns>The converted back value.</returns>
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

using System;
using System.Globalization;

namespace Turbine.Bindings
{
    /// <summary>
    /// Represents an object that can convert several values into one.
    /// </summary>
    public interface IMultiValueConverter
    {
        /// <summary>
        /// Converts values into another value.
        /// </summary>
        /// <param name="values">The values to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture informations.</param>
        /// <returns>The converted values.</returns>
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        /// <summary>
        /// Converts back a value into several values.
        /// </summary>
        /// <param name="value">The value to convert back.</param>
        /// <param name="targetTypes">The types of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture informations.</param>
        /// <returns>The converted values.</returns>
        object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture);
    }
}

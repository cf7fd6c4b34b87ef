/*
 * Binding converter that shows the magnitude of a signed number: long, int, double and float
 * values come back as their absolute value in the same type.
 */
using System;
using System.Globalization;
using Turbine.Bindings;

namespace GameClient
{
    public class AbsoluteValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checks go by the boxed runtime type, so a short or a decimal falls through to return
            // false. int.MinValue or long.MinValue make Math.Abs throw OverflowException.
            if (value is long)
            {
                long negativeNumber = (long)value;
                return Math.Abs(negativeNumber);
            }
            if (value is int)
            {
                int negativeNumber = (int)value;
                return Math.Abs(negativeNumber);
            }
            if (value is double)
            {
                double negativeNumber = (double)value;
                return Math.Abs(negativeNumber);
            }
            if (value is float)
            {
                float negativeNumber = (float)value;
                return Math.Abs(negativeNumber);
            }

            return false;
        }

        /// <summary>
        /// Binds one way only; writing back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Converter base that returns values unchanged in both directions, so a subclass overrides only
 * the direction it needs.
 */
using System;
using System.Globalization;

namespace Turbine.Bindings
{
    public abstract class ValueConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

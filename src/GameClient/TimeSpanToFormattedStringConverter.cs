/*
 * Binding converter that formats a TimeSpan with TimeUtils.GetTimeString; any other value,
 * including null, becomes an empty string, and converting back throws.
 */
using System;
using Assets.Scripts.Utils;
using Turbine.Bindings;

namespace GameClient
{
    public class TimeSpanToFormattedStringConverter : IValueConverter
    {
        public TimeSpanToFormattedStringConverter()
        {
        }

        public object Convert(object value, System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            if (value is TimeSpan)
            {
                return TimeUtils.GetTimeString((TimeSpan)value);
            }

            return String.Empty;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

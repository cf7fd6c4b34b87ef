/*
 * A binding converter that turns a DateTime into text in local time, formatted with the binding's
 * culture; it works one way only.
 */
using System;

public class TimestampStringConverter : Turbine.Bindings.IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is DateTime)
        {
            // ToLocalTime treats a DateTime of Unspecified kind as UTC; any value that is not a
            // DateTime, including null, becomes an empty string.
            return ((DateTime)value).ToLocalTime().ToString(culture);
        }
        return string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Always throws, so this converter suits one-way bindings only.
        throw new NotSupportedException();
    }
}

/*
 * One-way binding converter that gives true for a non-empty string. Null and non-string values
 * give false, and ConvertBack throws.
 */
using System;
using System.Globalization;
using Turbine.Bindings;

public class StringNotEmptyConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        return string.IsNullOrEmpty(value as string) == false;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}

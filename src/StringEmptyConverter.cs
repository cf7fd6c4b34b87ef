/*
 * Binding converter that yields true for null, empty or non-string values and false for any
 * non-empty string; converting back is unsupported.
 */
using System;
using System.Globalization;
using Turbine.Bindings;

public class StringEmptyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The as cast turns a non-string value into null, which then counts as empty.
        string strVal = value as string;
        if (string.IsNullOrEmpty(strVal))
        {
            return true;
        }

        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

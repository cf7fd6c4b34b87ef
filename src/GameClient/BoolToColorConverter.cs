/*
 * One-way binding converter that maps a value to TrueColor or FalseColor by how
 * System.Convert.ToBoolean reads it.
 */
using System;
using System.Globalization;
using Turbine.Bindings;
using UnityEngine;

namespace GameClient
{
    public class BoolToColorConverter : IValueConverter
    {
        public Color TrueColor { get; set; }
        public Color FalseColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null reads as false, giving FalseColor. A string must be "True" or "False" in any
            // case, or ToBoolean throws FormatException.
            return System.Convert.ToBoolean(value) ? TrueColor : FalseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
